using System;
using System.Runtime.InteropServices;

namespace ManagedLibFLI
{
/// <summary>
/// Entry points of the FLI camera library (libfli.dll). Device handles are 32-bit ints, lengths
/// and widths are passed as the wrappers in ManagedLibFLI_API pass them. Every function returns 0
/// on success and a negative error code otherwise.
/// </summary>
public static unsafe class FliNativeMethods
{
    private const string FLIDLL = "libfli.dll";

    [DllImport(FLIDLL)]
    public static extern int FLIOpen(ref int dev, string name, int domain);

    [DllImport(FLIDLL)]
    public static extern int FLIClose(int dev);

    [DllImport(FLIDLL)]
    public static extern int FLICreateList(int domain);

    [DllImport(FLIDLL)]
    public static extern int FLIDeleteList();

    // The name buffers are filled by the library with NUL-terminated ASCII text.
    [DllImport(FLIDLL)]
    public static extern int FLIListFirst(ref int domain, [Out] sbyte[] filename, int fnlen, [Out] sbyte[] name, int namelen);

    [DllImport(FLIDLL)]
    public static extern int FLIListNext(ref int domain, [Out] sbyte[] filename, int fnlen, [Out] sbyte[] name, int namelen);

    [DllImport(FLIDLL)]
    public static extern int FLIGetLibVersion([Out] sbyte[] ver, int len);

    [DllImport(FLIDLL)]
    public static extern int FLIGetModel(int dev, [Out] sbyte[] model, int len);

    [DllImport(FLIDLL)]
    public static extern int FLILockDevice(int dev);

    [DllImport(FLIDLL)]
    public static extern int FLIUnlockDevice(int dev);

    [DllImport(FLIDLL)]
    public static extern int FLISetExposureTime(int dev, int exptime);

    [DllImport(FLIDLL)]
    public static extern int FLISetFrameType(int dev, int frametype);

    [DllImport(FLIDLL)]
    public static extern int FLISetHBin(int dev, int hbin);

    [DllImport(FLIDLL)]
    public static extern int FLISetVBin(int dev, int vbin);

    [DllImport(FLIDLL)]
    public static extern int FLISetImageArea(int dev, int ul_x, int ul_y, int lr_x, int lr_y);

    [DllImport(FLIDLL)]
    public static extern int FLISetNFlushes(int dev, int nflushes);

    [DllImport(FLIDLL)]
    public static extern int FLIExposeFrame(int dev);

    [DllImport(FLIDLL)]
    public static extern int FLICancelExposure(int dev);

    // width is a pixel count; buff receives width 16-bit pixels.
    [DllImport(FLIDLL)]
    public static extern int FLIGrabRow(int dev, void* buff, uint width);

    [DllImport(FLIDLL)]
    public static extern int FLIFlushRow(int dev, int rows, int repeat);

    [DllImport(FLIDLL)]
    public static extern int FLISetTemperature(int dev, double temperature);

    [DllImport(FLIDLL)]
    public static extern int FLIWriteIOPort(int dev, int ioportset);

    [DllImport(FLIDLL)]
    public static extern int FLIConfigureIOPort(int dev, int ioportset);

    [DllImport(FLIDLL)]
    public static extern int FLIControlShutter(int dev, int shutter);

    [DllImport(FLIDLL)]
    public static extern int FLIControlBackgroundFlush(int dev, int bgflush);

    [DllImport(FLIDLL)]
    public static extern int FLISetDAC(int dev, uint dacset);

    [DllImport(FLIDLL)]
    public static extern int FLISetFilterPos(int dev, int filter);

    [DllImport(FLIDLL)]
    public static extern int FLIStepMotor(int dev, int steps);

    [DllImport(FLIDLL)]
    public static extern int FLIStepMotorAsync(int dev, int steps);

    [DllImport(FLIDLL)]
    public static extern int FLIHomeFocuser(int dev);

    [DllImport(FLIDLL)]
    public static extern int FLIHomeDevice(int dev);

    [DllImport(FLIDLL)]
    public static extern int FLISetCameraMode(int dev, int mode_index);

    [DllImport(FLIDLL)]
    public static extern int FLISetTDI(int dev, int tdi_rate, int flags);

    // size is a byte count; buff receives size bytes.
    [DllImport(FLIDLL)]
    public static extern int FLIGrabVideoFrame(int dev, void* buff, uint size);

    [DllImport(FLIDLL)]
    public static extern int FLIStartVideoMode(int dev);

    [DllImport(FLIDLL)]
    public static extern int FLIStopVideoMode(int dev);
}

public partial class ManagedLibFLI_API
{
    /// <summary>
    /// Interface part of a domain: the device is on USB. ORed with one of the _FLIDEVICE_* values.
    /// </summary>
    public static int _FLIDOMAIN_USB = 0x02;

    /// <summary>
    /// Opens the device with file name name (as listed by _FLIListFirst/_FLIListNext) in domain and
    /// stores its handle in dev. Returns 0 on success.
    /// </summary>
    public int _FLIOpen(ref int dev, string name, int domain)
    {
        int result = FliNativeMethods.FLIOpen(ref dev, name, domain);
        return result;
    }

    private int _FLIListFirst(ref int domain, sbyte[] filename, int fnlen, sbyte[] name, int namelen)
    {
        int result = FliNativeMethods.FLIListFirst(ref domain, filename, fnlen, name, namelen);
        return result;
    }

    private int _FLIListNext(ref int domain, sbyte[] filename, int fnlen, sbyte[] name, int namelen)
    {
        int result = FliNativeMethods.FLIListNext(ref domain, filename, fnlen, name, namelen);
        return result;
    }

    private int _FLIGetLibVersion(sbyte[] ver, int len)
    {
        int result = FliNativeMethods.FLIGetLibVersion(ver, len);
        return result;
    }

    private int _FLIGetModel(int dev, sbyte[] model, int len)
    {
        int result = FliNativeMethods.FLIGetModel(dev, model, len);
        return result;
    }
}
}
