/*
 * Declares the managed side of the native camera library clcamiface3.dll, loaded from the
 * Resources folder. Each extern method maps one exported function with the Cdecl convention, and
 * the structs give the byte layouts that cross that boundary. Callers in this program first locate
 * cameras into a tsUSBData buffer and open one by its position to get an integer handle. They pass
 * that handle to every setting, read and temperature call, and close it at the end. Callers treat
 * a negative handle as a failed open and a return code of 0 as success.
 */
namespace USBCam
{
    using System;
    using System.IO.Ports;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class Mity
    {
        // this is the maximum number of pixels for any kind of Mity camera (Note this needs not
        // necessarily be the total number of "active" pixels, because we may read additional pixels
        // related to optical blackout, temperature monitors, etc.)
        public const int MAX_NR_PIXELS = 2048;

        /// <summary>
        /// Pack 1 with a by-value array makes the struct marshal as exactly MAX_NR_PIXELS unsigned
        /// 16-bit values, 4096 bytes with no padding, so Value must hold that many elements when it
        /// is passed to native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PixelArrayType
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_NR_PIXELS)]
            public ushort[] Value;
        }

        /// <summary>
        /// Returns the library version as an integer, which the test routine logs as is.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLGetDllVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLGetDllVersion();
        /// <summary>
        /// deviceIndex is the camera's position in the array filled by CLLocateHSUSBCameras.
        /// Callers keep the returned handle and treat a negative value as failure.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLOpenHSUSBCamera", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLOpenHSUSBCamera(Int32 deviceIndex);
        /// <summary>
        /// Takes the exposure in milliseconds. Callers pass a 32-bit value, which widens to Int64.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLSetExposure", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLSetExposure(Int32 cameraHandle, Int64 milliseconds);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLClearCCD", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLClearCCD(Int32 cameraHandle, Int32 NTimes, Int32 binning);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLReadCCDArea", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLReadCCDArea(Int32 cameraHandle, ushort[] lpData, UInt16 numImages, UInt16 numClears);
        /// <summary>
        /// Blocks until the running acquisition ends or the timeout passes. The work loop allows
        /// the exposure plus 9000 ms.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLWaitCompletion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLWaitCompletion(Int32 cameraHandle, Int32 timeoutTime_Ms);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLCloseCamera", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLCloseCamera(Int32 cameraHandle);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLGetCCDArea", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLGetCCDArea(Int32 cameraHandle, Int16 rowstart, Int16 colstart, Int16 nrows, Int16 ncols);
        /// <summary>
        /// [Out] copies the native records back into the managed array after the call. anNumBuffers
        /// caps how many records may be written, and callers use the return value as the count of
        /// filled entries.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLLocateHSUSBCameras", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLLocateHSUSBCameras([Out] tsUSBData[] apData, int anNumBuffers);

        /// <summary>
        /// The offsets must match the native record byte for byte. The 64 chars marshal as 64
        /// bytes held in place (ANSI text), which is why the serial number sits at 12
        /// + 64 = 76. Being a ushort, it pushes the availability flag to offset 78.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public unsafe struct tsUSBData
        {
            [FieldOffset(0)] public Int32 mnDeviceIndex;
            [FieldOffset(4)] public Int32 mnVendorID;
            [FieldOffset(8)] public Int32 mnProductID;
            [FieldOffset(12)] public fixed byte maDescription[64];
            [FieldOffset(76)] public ushort mnSerialNo;
            [FieldOffset(78)] public Int32 mbAvailable;
        }
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLGetTimingData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CLGetTimingData();
        /// <summary>
        /// Fills data with one Int32 per pixel. Callers size the array to MAX_NR_PIXELS and pass 0
        /// for MaxPixel.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLReadCCDBinned", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLReadCCDBinned(Int32 cameraHandle, Int32[] data, UInt16 MaxPixel, Int32 numImages, Int32 NumClears);
        /// <summary>
        /// The delegate is marshalled as a function pointer, so the delegate object must stay
        /// referenced for as long as the native side may call it.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLSetImageDataCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLSetImageDataCallback(Int32 cameraHandle, Delegate FrameCallBack);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLisCameraReady", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLisCameraReady(Int32 cameraHandle);
        /// <summary>
        /// coolingEnabled is 1 to turn cooling on and 0 to turn it off, as the callers use it.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLSetCooling", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLSetCooling(Int32 cameraHandle, Int32 coolingEnabled);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLSetCCDTargetTemp", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLSetCCDTargetTemp(Int32 cameraHandle, float anSetPointDegC);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLGetBoardTemp", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLGetBoardTemp(Int32 cameraHandle, short[] temp);
        /// <summary>
        /// Callers pass a target of 400 with zero-mean off and repeat the call after each reopen of
        /// the handle.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLSetCCDOffset", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLSetCCDOffset(Int32 cameraHandle, UInt16 target, Boolean ApplyZeroMean);
        /// <summary>
        /// The reading arrives in temp[0] in tenths of a degree, as the work loop divides it by 10,
        /// so 235 reads as 23.5.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLGetCCDTemp", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLGetCCDTemp(Int32 cameraHandle, short[] temp);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLGetBinParam", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLGetBinParam(Int32 cameraHandle, Int32 index, char[] binCode, Int32 binCodeSize);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLSetBinParam", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLSetBinParam(Int32 cameraHandle, Byte[] binCodes, Int32 binNumber);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLGetGainConfig", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLGetGainConfig(Int32 cameraHandle, Int16 NumSettings, float[] Gains, Int16 CurrentSetting);
        /// <summary>
        /// Setting is a gain index. The cooling dialog produces 0 or 1 for its 1x and 3x choices.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLSetGain", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLSetGain(Int32 cameraHandle, Int32 Setting);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLOverrideImageTimout", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLOverrideImageTimout(Int32 cameraHandle, Int32 Timeout_Ms);
        /// <summary>
        /// Cancels a running read on the given handle. The grab class calls it with its stored
        /// handle.
        /// </summary>
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLAbortRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLAbortRead(Int32 cameraHandle);
        [DllImport("Resources/clcamiface3.dll", EntryPoint = "CLCameraReset", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CLCameraReset(Int32 cameraHandle);

        public struct tsImageData
        {
            private enum teImageType : byte { eeArea, eeBinned, eeMaskHorizontal, eeMaskVertical, eeCustom };
        }
    }
}
