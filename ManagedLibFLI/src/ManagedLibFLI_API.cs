/*
 * Wraps native camera, filter wheel and focuser calls in an instance class that callers drive with
 * integer device handles. Most methods pass their arguments straight to FliNativeMethods and
 * return its integer status code unchanged, with zero meaning success. The list and text methods
 * work differently: they fill fixed sbyte buffers through same-named overloads, throw
 * ApplicationException on any nonzero status, and turn the null-terminated ASCII bytes into
 * strings. The class keeps no enumeration state of its own, so a caller runs _FLICreateList, then
 * _FLIListFirst and _FLIListNext, then _FLIDeleteList. The two grab methods copy native output
 * through a temporary unmanaged block into an array the caller supplies.
 */
using System;
using System.Runtime.InteropServices;

namespace ManagedLibFLI
{
public partial class ManagedLibFLI_API : IDisposable
{
    /// <summary>
    /// These constants are public, mutable statics. The static constructor at the end of the class
    /// sets them before first use. The frame type values go to _FLISetFrameType, and the device
    /// values serve as the domain for _FLICreateList.
    /// </summary>
    public static int _FLI_FRAME_TYPE_NORMAL;

    public static int _FLI_FRAME_TYPE_DARK;

    public static int _FLIDEVICE_NONE;

    public static int _FLIDEVICE_CAMERA;

    public static int _FLIDEVICE_FILTERWHEEL;

    public static int _FLIDEVICE_FOCUSER;

    /// <summary>
    /// The class has no instance fields, so construction does nothing. Each method identifies the
    /// hardware only through the handle passed to it.
    /// </summary>
    public ManagedLibFLI_API()
    {
    }

    /// <summary>
    /// Holds one enumeration result. _FLIListFirst and _FLIListNext each build a new one, and
    /// neither of its strings contains the terminating zero byte.
    /// </summary>
    public class DeviceStruct
    {
        // device domain ID
        public int DomainID;
        // device file name
        public string FileName;
        // human readable device name
        public string DeviceName;
    }

    
    /// <summary>
    /// Only Dispose(true) reaches this method. The public Dispose calls SuppressFinalize again
    /// right after, and the second call has no further effect.
    /// </summary>
    private void ReleaseManagedResources()
    {
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only when Dispose is called with false, and it releases nothing.
    /// </summary>
    private void ReleaseUnmanagedResources()
    {
    }

    /// <summary>
    /// The status comes back unchecked. A failed list creation shows only through this value, or
    /// when a later _FLIListFirst throws.
    /// </summary>
    public int _FLICreateList(int domain)
    {
        // create a list of devices of type domain
        int result = FliNativeMethods.FLICreateList(domain);
        return result;
    }

    public DeviceStruct _FLIListFirst()
    {
        // retrieves the first device in the current list created with _FLICreateList()
        // returns as a structure of strings

        int domainId = 0;
        int result;
        // FLISDK expects sbyte[] and not byte[]
        sbyte[] deviceNameBuffer;
        sbyte[] fileNameBuffer;
        DeviceStruct device;
        string message;

        // Each buffer is one byte longer than the length passed to the native call (31 versus 30).
        // The native side writes at most 30 bytes, so the last slot stays unused.
        fileNameBuffer = new sbyte[31];
        deviceNameBuffer = new sbyte[31];

        result = _FLIListFirst(ref domainId, fileNameBuffer, 30, deviceNameBuffer, 30);

        // Any nonzero status becomes an ApplicationException that carries the code. A partly
        // filled DeviceStruct is never returned.
        if ((result != 0))
        {
            message = "Operation failed. The error code is: " + result.ToString();
            throw new System.ApplicationException(message);
        }
        else
        {
            device = new DeviceStruct();

            device.DomainID = domainId;

            System.Text.ASCIIEncoding fileNameEncoding = new System.Text.ASCIIEncoding();
            System.Text.ASCIIEncoding deviceNameEncoding = new System.Text.ASCIIEncoding();

            byte[] fileNameBytes;
            fileNameBytes = new byte[fileNameBuffer.Length];

            byte[] deviceNameBytes;
            deviceNameBytes = new byte[deviceNameBuffer.Length];

            // Only the first 30 bytes are copied, so the last byte of each byte array stays zero.
            // The scan below therefore stops by index 30, even when the native name fills all 30
            // bytes with no terminator.
            Buffer.BlockCopy(fileNameBuffer, 0, fileNameBytes, 0, fileNameBuffer.Length - 1);
            Buffer.BlockCopy(deviceNameBuffer, 0, deviceNameBytes, 0, deviceNameBuffer.Length - 1);

            int index;

            // Finds the first zero byte. For "cam0" followed by a zero, the loop stops at index 4
            // and GetString decodes bytes 0 to 3. An empty name gives index 0 and an empty string.
            for (index = 0; (index < fileNameBuffer.Length); index = (index + 1))
            {
                if ((fileNameBytes[index] == 0))
                {
                    break;

                }
            }

            // ASCIIEncoding replaces any byte above 127 with '?', so names with non-ASCII bytes
            // are not kept exactly.
            device.FileName = fileNameEncoding.GetString(fileNameBytes, 0, index);

            for (index = 0; (index < deviceNameBuffer.Length); index = (index + 1))
            {
                if ((deviceNameBytes[index] == 0))
                {
                    break;

                }
            }

            device.DeviceName = deviceNameEncoding.GetString(deviceNameBytes, 0, index);

            return device;
        }
    }


    /// <summary>
    /// Uses the same buffer sizes, terminator handling and error path as _FLIListFirst, and only
    /// the native call differs. A change to one method should be mirrored in the other.
    /// </summary>
    public DeviceStruct _FLIListNext()
    {
        // retrieves the next device from the current list
        // returns as a structure of strings

        int domainId = 0;
        int result;
        // FLISDK expects sbyte[] and not byte[]
        sbyte[] deviceNameBuffer;
        sbyte[] fileNameBuffer;
        DeviceStruct device = null;
        string message = null;


        fileNameBuffer = new sbyte[31];
        deviceNameBuffer = new sbyte[31];

        // The length argument 30 must stay one less than the array size. Otherwise the zero byte
        // that the copy below leaves at the end is no longer guaranteed.
        result = _FLIListNext(ref domainId, fileNameBuffer, 30, deviceNameBuffer, 30);

        if ((result != 0))
        {

            message = "Operation failed. The error code is: " + result.ToString();
            throw new System.ApplicationException(message);

        }
        else
        {

            device = new DeviceStruct();

            device.DomainID = domainId;

            System.Text.ASCIIEncoding fileNameEncoding = new System.Text.ASCIIEncoding();
            System.Text.ASCIIEncoding deviceNameEncoding = new System.Text.ASCIIEncoding();
            byte[] fileNameBytes;
            fileNameBytes = new byte[fileNameBuffer.Length];
            byte[] deviceNameBytes;
            deviceNameBytes = new byte[deviceNameBuffer.Length];


            Buffer.BlockCopy(fileNameBuffer, 0, fileNameBytes, 0, fileNameBuffer.Length - 1);
            Buffer.BlockCopy(deviceNameBuffer, 0, deviceNameBytes, 0, deviceNameBuffer.Length - 1);

            int index;

            for (index = 0; (index < fileNameBuffer.Length); index = (index + 1))
            {
                if ((fileNameBytes[index] == 0))
                {
                    break;

                }
            }

            device.FileName = fileNameEncoding.GetString(fileNameBytes, 0, index);

            for (index = 0; (index < deviceNameBuffer.Length); index = (index + 1))
            {
                if ((deviceNameBytes[index] == 0))
                {
                    break;

                }
            }

            device.DeviceName = deviceNameEncoding.GetString(deviceNameBytes, 0, index);

            return device;

        }

    }

    /// <summary>
    /// Ends the enumeration begun by _FLICreateList. A failure here is returned as a status, not
    /// thrown.
    /// </summary>
    public int _FLIDeleteList()
    {
        // deletes the current list of devices
        int result = FliNativeMethods.FLIDeleteList();
        return result;

    }

    /// <summary>
    /// Uses a 61-byte buffer with 60 passed as the length, so the version text is capped at 60
    /// characters. The same copy-then-scan steps as the list methods cut it at the first zero byte.
    /// </summary>
    public string _FLIGetLibVersion()
    {

        int index;

        sbyte[] buffer = null;

        byte[] bytes;

        int result;

        System.Text.ASCIIEncoding encoding;

        string message = null;

        encoding = null;

        bytes = null;

        buffer = new sbyte[61];

        result = _FLIGetLibVersion(buffer, 60);

        // Unlike the plain wrappers, a failure here throws, so callers never get a partial version
        // string.
        if ((result != 0))
        {

            message = "Operation failed. The error code is: " + result.ToString();
            throw new System.ApplicationException(message);

        }
        else
        {

            encoding = new System.Text.ASCIIEncoding();

            bytes = new byte[buffer.Length];

            Buffer.BlockCopy(buffer, 0, bytes, 0, buffer.Length - 1);

            for (index = 0; (index < buffer.Length); index = (index + 1))
            {
                if ((bytes[index] == 0))
                {
                    break;

                }
            }

            return encoding.GetString(bytes, 0, index);

        }

    }

    /// <summary>
    /// Decodes the model text of handle dev exactly as _FLIGetLibVersion decodes the version. A
    /// nonzero native status raises ApplicationException with that code.
    /// </summary>
    public string _FLIGetModel(int dev)
    {

        int index;

        sbyte[] buffer = null;

        byte[] bytes;

        int result;

        System.Text.ASCIIEncoding encoding;

        string message = null;

        encoding = null;

        bytes = null;

        buffer = new sbyte[61];

        result = _FLIGetModel(dev, buffer, 60);

        if ((result != 0))
        {

            message = "Operation failed. The error code is: " + result.ToString();
            throw new System.ApplicationException(message);

        }
        else
        {

            encoding = new System.Text.ASCIIEncoding();

            bytes = new byte[buffer.Length];

            Buffer.BlockCopy(buffer, 0, bytes, 0, buffer.Length - 1);

            for (index = 0; (index < buffer.Length); index = (index + 1))
            {
                if ((bytes[index] == 0))
                {
                    break;

                }
            }

            return encoding.GetString(bytes, 0, index);

        }


    }

    /// <summary>
    /// No range or sign check happens here, and the value reaches the native call as given.
    /// </summary>
    public int _FLISetExposureTime(int dev, int exptime)
    {

        int result = FliNativeMethods.FLISetExposureTime(dev, exptime);
        return result;


    }


    public int _FLIClose(int dev)
    {
        // closes device
        int result = FliNativeMethods.FLIClose(dev);
        return result;

    }

    /// <summary>
    /// Reads one row of 16-bit pixels and allocates width * 2 bytes for it, so width 1024 gives a
    /// 2048-byte block. buff must be an Int16[] with at least width elements; otherwise the cast or
    /// Marshal.Copy throws after the native read has run.
    /// </summary>
    public unsafe int _FLIGrabRow(int dev, object buff, uint width)
    {

        int result;
        IntPtr memory;

        memory = Marshal.AllocHGlobal((int)(width * 2));

        try
        {
            result = FliNativeMethods.FLIGrabRow(dev, memory.ToPointer(), width);

            // The caller's array is written only on success. On a nonzero status it keeps its old
            // contents, and the status is returned rather than thrown.
            if ((result == 0))
            {
                Marshal.Copy(memory, (Int16[])buff, 0, (int)width);

            }

            return result;

        }
        finally
        {
            // Frees the block on every path, including when the cast or the copy throws, so no
            // memory is held per row.
            Marshal.FreeHGlobal(memory);

        }

    }

    public int _FLILockDevice(int dev)
    {
        // lock device so no other app can capture/control it
        int result = FliNativeMethods.FLILockDevice(dev);
        return result;

    }

    public int _FLISetFrameType(int dev, int frametype)
    {
        // set frametype to normal or dark
        int result = FliNativeMethods.FLISetFrameType(dev, frametype);
        return result;

    }

    public int _FLISetHBin(int dev, int hbin)
    {
        // sets horizontal binning factor
        int result = FliNativeMethods.FLISetHBin(dev, hbin);
        return result;

    }

    public int _FLISetVBin(int dev, int vbin)
    {
        // set vertical binning factor
        int result = FliNativeMethods.FLISetVBin(dev, vbin);
        return result;

    }

    /// <summary>
    /// The four corner values go to the native call as given. Nothing here checks that the
    /// upper-left corner lies above and to the left of the lower-right one.
    /// </summary>
    public int _FLISetImageArea(int dev, int ul_x, int ul_y, int lr_x, int lr_y)
    {
        // sets the image area on the CCD
        int result = FliNativeMethods.FLISetImageArea(dev, ul_x, ul_y, lr_x, lr_y);
        return result;
    }

    public int _FLISetNFlushes(int dev, int nflushes)
    {
        // set number of *pre-exposure* CCD flushes
        int result = FliNativeMethods.FLISetNFlushes(dev, nflushes);
        return result;

    }

    public int _FLIExposeFrame(int dev)
    {
        // start exposure
        int result = FliNativeMethods.FLIExposeFrame(dev);
        return result;

    }

    public int _FLICancelExposure(int dev)
    {
        // cancel the current exposure, no image is taken
        int result = FliNativeMethods.FLICancelExposure(dev);
        return result;

    }

    public int _FLISetTemperature(int dev, double temperature)
    {
        // set CCD temperature in degrees Celcius
        int result = FliNativeMethods.FLISetTemperature(dev, temperature);
        return result;
    }

    /// <summary>
    /// Both counts pass through unchecked, and the status is returned rather than thrown.
    /// </summary>
    public int _FLIFlushRow(int dev, int rows, int repeat)
    {
        // flush specified rows the repeat specified times
        int result = FliNativeMethods.FLIFlushRow(dev, rows, repeat);
        return result;
    }

    public int _FLIWriteIOPort(int dev, int ioportset)
    {
        // set state of I/O at output pin
        int result = FliNativeMethods.FLIWriteIOPort(dev, ioportset);
        return result;
    }

    public int _FLIConfigureIOPort(int dev, int ioportset)
    {
        int result = FliNativeMethods.FLIConfigureIOPort(dev, ioportset);
        return result;

    }

    public int _FLIUnlockDevice(int dev)
    {
        // unlock device so other apps can capture.control it
        int result = FliNativeMethods.FLIUnlockDevice(dev);
        return result;
    }

    public int _FLIControlShutter(int dev, int shutter)
    {
        // control shutter
        int result = FliNativeMethods.FLIControlShutter(dev, shutter);
        return result;
    }

    public int _FLIControlBackgroundFlush(int dev, int bgflush)
    {
        // control the background flushing of the camera

        int result = FliNativeMethods.FLIControlBackgroundFlush(dev, bgflush);
        return result;
    }

    /// <summary>
    /// dacset is unsigned, unlike the other setting arguments, so callers cannot pass a negative
    /// value through this wrapper.
    /// </summary>
    public int _FLISetDAC(int dev, uint dacset)
    {
        // set debug dac output
        int result = FliNativeMethods.FLISetDAC(dev, dacset);
        return result;
    }

    public int _FLISetFilterPos(int dev, int filter)
    {
        // set filter wheel position
        int result = FliNativeMethods.FLISetFilterPos(dev, filter);
        return result;
    }

    public int _FLIStepMotor(int dev, int steps)
    {
        // move focusser by the given number of steps
        int result = FliNativeMethods.FLIStepMotor(dev, steps);
        return result;
    }

    /// <summary>
    /// Differs from _FLIStepMotor only in the native entry point it calls. This wrapper itself
    /// returns as soon as that call returns.
    /// </summary>
    public int _FLIStepMotorAsync(int dev, int steps)
    {
        // move focusser by the given number of steps, don't wait until we get there
        int result = FliNativeMethods.FLIStepMotorAsync(dev, steps);
        return result;
    }

    public int _FLIHomeFocuser(int dev)
    {
        // park or home focusser
        int result = FliNativeMethods.FLIHomeFocuser(dev);
        return result;
    }

    public int _FLISetCameraMode(int dev, int mode_index)
    {
        // select camera mode of operation
        int result = FliNativeMethods.FLISetCameraMode(dev, mode_index);
        return result;
    }

    public int _FLIHomeDevice(int dev)
    {
        // homes Device
        int result = FliNativeMethods.FLIHomeDevice(dev);
        return result;
    }

    public int _FLISetTDI(int dev, int tdi_rate, int flags)
    {
        // set TDI rate and image output flip state
        int result = FliNativeMethods.FLISetTDI(dev, tdi_rate, flags);
        return result;
    }

    /// <summary>
    /// Follows the same pattern as _FLIGrabRow but counts in bytes. It allocates and copies size
    /// bytes, so buff must be a byte[] with at least size elements, and it writes the array only
    /// when the status is zero.
    /// </summary>
    public unsafe int _FLIGrabVideoFrame(int dev, object buff, uint size)
    {
        int result;
        IntPtr memory;

        memory = Marshal.AllocHGlobal((int)size);

        try
        {
            result = FliNativeMethods.FLIGrabVideoFrame(dev, memory.ToPointer(), size);

            if ((result == 0))
            {
                Marshal.Copy(memory, (byte[])buff, 0, (int)size);
            }

            return result;

        }
        finally
        {
            // Frees the block whether the native call succeeds, fails or the copy throws.
            Marshal.FreeHGlobal(memory);

        }
    }

    public int _FLIStopVideoMode(int dev)
    {
        // stop video mode

        int result = FliNativeMethods.FLIStopVideoMode(dev);
        return result;
    }

    public int _FLIStartVideoMode(int dev)
    {
        // start video mode
        int result = FliNativeMethods.FLIStartVideoMode(dev);
        return result;
    }

    

    /// <summary>
    /// true releases managed resources and false releases unmanaged ones. The branches are
    /// exclusive, so a true call never runs ReleaseUnmanagedResources. The MarshalAs attribute only
    /// shapes how the flag is marshaled across interop.
    /// </summary>
    protected  virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseManagedResources();
        }
        else
        {
            ReleaseUnmanagedResources();
        }
    }


    /// <summary>
    /// A repeated call just runs the same steps again, and none of them holds anything to release
    /// twice.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs once, before the first instance is created or a static member is read, so the constants
    /// are set before any method can see them. The fields are not readonly, so other code can still
    /// overwrite them later.
    /// </summary>
    static ManagedLibFLI_API()
    {
        _FLIDEVICE_FOCUSER = 768;
        _FLIDEVICE_FILTERWHEEL = 512;
        _FLIDEVICE_CAMERA = 256;
        _FLIDEVICE_NONE = 0;
        _FLI_FRAME_TYPE_DARK = 1;
        _FLI_FRAME_TYPE_NORMAL = 0;
    }
}
}
