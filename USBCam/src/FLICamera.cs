using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using ManagedLibFLI;

namespace USBCam
{
    class FLICamera
    {
        private int Success;
        private ManagedLibFLI.ManagedLibFLI_API fliApi = new ManagedLibFLI.ManagedLibFLI_API();
        private int Device = 0;

        const string FLIDLL = "libfli.dll";
        private string DeviceName = "flipro0";
        /// <summary>
        /// USB and camera flags are ORed so the open looks only for camera devices on the USB bus.
        /// </summary>
        private int deviceDomain = (ManagedLibFLI.ManagedLibFLI_API._FLIDOMAIN_USB | ManagedLibFLI.ManagedLibFLI_API._FLIDEVICE_CAMERA);
        /*The Domain member specifies where to look in this case USB as a camera*/
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PixelArrayTypeFli
        {
            /// <summary>
            /// The row buffer is fixed at 2048 elements to match one line of the sensor; with Pack
            /// = 1 the marshalled struct has no padding.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
            public long[] Value;
        };
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct String16Type
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string String16;
        };
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIOpen(long* dev, string name, long domain);
        [DllImport(FLIDLL)]
        public static extern int FLIClose(long dev);
        [DllImport(FLIDLL)]
        public static extern int FLIGetLibVersion(out String16Type ver, double len);
        [DllImport(FLIDLL)]
        public static extern int FLIGetModel(long dev, out String16Type model, double len);
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIGetPixelSize(long dev, double* pixel_x, double* pixel_y);
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIGetFWRevision(long dev, long* fwrev);
        [DllImport(FLIDLL)]
        public static extern int FLIGetHWRevision(long dev, out long hwrev);
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIGetArrayArea(long dev, long* ul_x, long* ul_y, long* lr_x, long* lr_y);
        /*FLIGetVisibleArea returns the visible area.
         * On the FLI camera the visible area is a subset of the
         * array area - larger than the image area*/
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIGetVisibleArea(long dev, long* ul_x, long* ul_y, long* lr_x, long* lr_y);
        [DllImport(FLIDLL)]
        public static extern int FLISetExposureTime(long dev, long exptime);
        [DllImport(FLIDLL)]
        public static extern int FLISetImageArea(long dev, long ul_x, long ul_y, long lr_x, long lr_y);
        /*Set image information*/
        [DllImport(FLIDLL)]
        public static extern int FLISetHBin(long dev, long hbin);
        [DllImport(FLIDLL)]
        public static extern int FLISetVBin(long dev, long vbin);
        /*Set exposure type*/
        [DllImport(FLIDLL)]
        public static extern int FLISetFrameType(long dev, long frametype);
        [DllImport(FLIDLL)]
        public static extern int FLICancelExposure(long dev);
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIGetExposureStatus(long dev, long* timeleft);
        [DllImport(FLIDLL)]
        public static extern int FLISetTemperature(long dev, double temperature);
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIGetTemperature(long dev, double* temperature);
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIGrabRow(long dev, void* buff, double width);
        [DllImport(FLIDLL)]
        public static extern int FLIExposeFrame(long dev);
        [DllImport(FLIDLL)]
        public static extern int FLIFlushRow(long dev, long rows, long repeat);
        [DllImport(FLIDLL)]
        public static extern int FLISetNFlushes(long dev, long nflushes);
        [DllImport(FLIDLL)]
        public static extern int FLISetBitDepth(long dev, long bitdepth);
        [DllImport(FLIDLL)]
        public static extern int FLILockDevice(long dev);
        [DllImport(FLIDLL)]
        public static extern int FLIUnlockDevice(long dev);
        /*List functions*/
        [DllImport(FLIDLL)]
        public static extern unsafe int FLIList(long domain, char*** names);
        [DllImport(FLIDLL)]
        /*Free the list of devices*/
        public static extern unsafe int FLIFreeList(char** names);
        [DllImport(FLIDLL)]
        /*Create a new list*/
        public static extern int FLICreateList(long domain);
        [DllImport(FLIDLL)]
        /*Delete a list*/
        public static extern int FLIDeleteList();
        [DllImport(FLIDLL)]
        /*Get the first device in the list*/
        public static extern unsafe int FLIListFirst(long* domain, char* filename, double fnlen, char* name, double namelen);
        [DllImport(FLIDLL)]
        /*Get the next device in the list*/
        public static extern unsafe int FLIListNext(long* domain, char* filename, double fnlen, char* name, double namelen);
        /// <summary>
        /// Dev and pDev are not used; the handle that is kept comes from OpenCamera through the
        /// Device field.
        /// </summary>
        public unsafe int InitDevice()
        {
            long Dev = 0;
            long* pDev = &Dev;
            Success = this.OpenCamera();
            return Success;
        }

        public int OpenCamera()
        {
            return fliApi._FLIOpen(ref Device, DeviceName, deviceDomain);
        }

        public int CloseCamera()
        {
            return fliApi._FLIClose(Device);
        }

        public int UnlockDevice()
        {
            return fliApi._FLIUnlockDevice(Device);
        }

        /// <summary>
        /// This opens the camera through the raw libfli entry point, not the managed wrapper, and
        /// returns the open status; the handle it gets is closed again.
        /// </summary>
        public static unsafe int CheckIfFliIsConnected()
        {
            String fli_device_name = "flipro0";
            int fliDomain = (ManagedLibFLI.ManagedLibFLI_API._FLIDOMAIN_USB | ManagedLibFLI.ManagedLibFLI_API._FLIDEVICE_CAMERA);
            long fli_device = 0;
            long* _fli_device = &fli_device;
            int status = FLIOpen(_fli_device, fli_device_name, fliDomain);
            if (status == 0)
                FLIClose(fli_device);
            return status;
        }

        public int SetDefaultParameterForFli(int exposure)
        {
            // This overload sets only the exposure time, and it is called before every frame so a
            // changed exposure takes effect on the next scan.
            Success = fliApi._FLISetExposureTime(Device, exposure);
            return Success;
        }

        public int SetDefaultParameterForFli()
        {
            // Return codes are OR-ed together, so a failure of any call is returned as nonzero.
            Success = fliApi._FLILockDevice(Device);
            Success |= fliApi._FLISetFrameType(Device, ManagedLibFLI.ManagedLibFLI_API._FLI_FRAME_TYPE_NORMAL);
            Success |= fliApi._FLISetHBin(Device, 1);
            // Vertical binning of 255 sums up to 255 sensor rows into each read row, so a single
            // grabbed row holds the whole spectrum.
            Success |= fliApi._FLISetVBin(Device, 255);
            return Success;
        }

        public int Flush()
        {
            // One row is flushed 16 times and the camera is set to 16 flushes before each
            // exposure, clearing charge left from the last read.
            Success = fliApi._FLIFlushRow(Device, 1, 16);
            Success = fliApi._FLISetNFlushes(Device, 16);
            return Success;
        }


        public int ExposeFrame()//This function should be in a thread which can be aborted at any time of the scan
        {
            Success = fliApi._FLIExposeFrame(Device);
            return Success;
        }


        public short[] GrabRowForFliCamera(int exposure)//It is in C# In C++ you can just input hte pointer of the buffer to the function FLIGrabRow
        {
            // The row width is fixed at 2048 pixels, the length of one spectrum; the same count
            // sizes the copies made by the caller.
            int BUFF_ROW = 2048;
            short[] pixel_array = new short[BUFF_ROW];
            short[] pixel_array1 = new short[BUFF_ROW];
            // The wait is the exposure plus 100 ms, so with an exposure of 500 the thread sleeps
            // 600 ms before the row is read.
            SleepThread(exposure);
            // The managed wrapper takes the array itself, so no pinned pointer is needed here. A
            // failed grab returns null rather than a row of zeros.
            Success = fliApi._FLIGrabRow(Device, pixel_array, (uint)BUFF_ROW);
            // The returned array is pixel_array, so this copy does not reach the caller.
            Array.Copy(pixel_array, pixel_array1, 2048);
            return Success == 0 ? pixel_array : null;
        }

        public void SleepThread(int Sleep)
        {
            try
            {
                // Sleep runs only when the current thread is in the Running state, background or
                // not; any exception from the check or the sleep is swallowed, so the grab can go
                // ahead without the wait.
                if ((System.Threading.Thread.CurrentThread.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.Running)
                {
                    System.Threading.Thread.Sleep(100 + Sleep);
                }
            }

            catch
            {
            }
        }
        /*Test a brand new camera*/
        public unsafe void TestAllMethodForFLIDLL()
        {
            double ccdTemperature = 0;
            double* pCcdTemperature = &ccdTemperature;
            UIntPtr len;
            len = (UIntPtr)sizeof(int);
            long fli_device = 0;
            long* _fli_device = &fli_device;
            int returnCode;
            String fli_device_name = "flipro0";
            long fliDomain = (ManagedLibFLI.ManagedLibFLI_API._FLIDOMAIN_USB | ManagedLibFLI.ManagedLibFLI_API._FLIDEVICE_CAMERA);
            //FLI functions Starts here
            returnCode = FLIOpen(_fli_device, fli_device_name, fliDomain);
            returnCode = FLIClose(fli_device);
            returnCode = FLIOpen(_fli_device, fli_device_name, fliDomain);
            returnCode = FLISetExposureTime(fli_device, 500);
            // The temperature read back goes into ccdTemperature through the pointer passed to
            // FLIGetTemperature.
            returnCode = FLISetTemperature(fli_device, 45);
            returnCode = FLISetHBin(fli_device, 1);
            returnCode = FLISetVBin(fli_device, 1);
            returnCode = FLIGetTemperature(fli_device, pCcdTemperature);
            returnCode = FLIExposeFrame(fli_device);
            returnCode = FLIClose(fli_device);
        }
    }
}
