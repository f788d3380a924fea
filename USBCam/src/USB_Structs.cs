using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace USBCam
{
    /// <summary>
    /// SPC File format structures - Description from Galactic's SPC file format documentation
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SPCHDR
    {
        /// <summary>
        ///  Flags, see SPC_Constants (TSPREC etc)
        /// </summary>
        public byte ftflgs;
        /// <summary>
        /// 'K' New Version, 'M' Old Version, 'L' Even Older Version
        /// </summary>
        public byte fversn;
        /// <summary>
        /// Instrument technique code (see SPC_Constants)
        /// </summary>
        public byte fexper;
        /// <summary>
        /// Fractional Exponent: for Y axis (7FH = Floating point)
        /// </summary>
        public byte fexp;
        /// <summary>
        /// Number of points
        /// </summary>
        public uint fnpts;
        /// <summary>
        /// Floating X value of first point
        /// </summary>
        public double ffirst;
        /// <summary>
        /// Floating X value of last point
        /// </summary>
        public double flast;
        /// <summary>
        /// Integer number of subfiles (TMULTI)
        /// </summary>
        public uint fnsub;
        /// <summary>
        /// Code for X axis units, see SPC_Constants
        /// </summary>
        public byte fxtype;
        /// <summary>
        /// Code for Y axis units, see SPC_Constants
        /// </summary>
        public byte fytype;
        /// <summary>
        /// Code for Z axis units, see SPC_Constants
        /// </summary>
        public byte fztype;
        /// <summary>
        /// Set non-zero if subfile directory exists
        /// </summary>
        public byte fpost;
        /// <summary>
        /// Date in compressed format
        /// </summary>
        public uint fdate;
        /// <summary>
        /// Resolution description text (null terminated)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public byte[] fres;
        /// <summary>
        /// Source instrument description text (null term)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public byte[] fsource;
        /// <summary>
        /// Peak point number for interferograms (0=not known)
        /// </summary>
        public ushort fpeakpt;
        /// <summary>
        /// Used for spectra with non-data evenly spaced X values
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] fspare;

        /// <summary>
        /// Byte coded comment (null terminated)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 130)]
        public byte[] fcmnt;
        /// <summary>
        /// X,Y,Z axis label strings if ftflgs TALABS is set
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] fcatxt;
        /// <summary>
        /// Offset in file to Log Block (or zero if not present)
        /// </summary>
        public uint flogoff;
        /// <summary>
        /// File Modification Flags
        /// </summary>
        public uint fmods;
        /// <summary>
        /// Processing code
        /// </summary>
        public byte fprocs;
        /// <summary>
        /// Calibration level plus one
        /// </summary>
        public byte flevel;
        /// <summary>
        /// Sub-sampling input pick-up points
        /// </summary>
        public ushort fsampin;
        /// <summary>
        /// Floating data multiplier concentration factor (IEEE-32)
        /// </summary>
        public float ffactor;
        /// <summary>
        /// Method name for TGC (null terminated)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] fmethod;
        /// <summary>
        /// For TGC files (else 1.0)
        /// </summary>
        public float fzinc;
        /// <summary>
        /// Number of planes for 4D with Wtflgs TWPLANES only = 0 // For future use (New style floating Z per subfile)
        /// </summary>
        public uint fwplanes;
        /// <summary>
        /// Wplane spacing for 4D parameter
        /// </summary>
        public float fwinc;
        /// <summary>
        ///  units of 4D axis
        /// </summary>
        public byte fwtype;
        /// <summary>
        /// Reserved area (must be set to zero)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 187)]
        public byte[] freserv;
    }

    /// <summary>
    /// Subfile header structure, 32 bytes, written before each subfile's Y values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SUBHDR
    {
        /// <summary>
        /// Flags as defined in Galactic's documentation
        /// </summary>
        public byte subflgs;
        /// <summary>
        /// Exponent for the sub-file's Y values (128 means they are floats)
        /// </summary>
        public byte subexp;
        /// <summary>
        /// Index number of the subfile (0 = first)
        /// </summary>
        public ushort subindx;
        /// <summary>
        /// Z value of the subfile's start
        /// </summary>
        public float subtime;
        /// <summary>
        /// Z value of the next subfile
        /// </summary>
        public float subnext;
        /// <summary>
        /// Noise value for peak picking
        /// </summary>
        public float subnois;
        /// <summary>
        /// Number of points if XYXY, else 0
        /// </summary>
        public uint subnpts;
        /// <summary>
        /// Number of co-added scans
        /// </summary>
        public uint subscan;
        /// <summary>
        /// W axis value
        /// </summary>
        public float subwlevel;
        /// <summary>
        /// Reserved area (must be set to zero)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] subresv;
    }

    /// <summary>
    /// Log entry structure. Description from Galactic's documentation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LOGSTC
    {
        /// <summary>
        /// On-disk size
        /// </summary>
        public uint logsizd;
        /// <summary>
        /// In-memory size
        /// </summary>
        public uint logsizm;
        /// <summary>
        /// Offset in Log block to Text
        /// </summary>
        public uint logtxto;
        /// <summary>
        /// Offset in Log block to Binary portion
        /// </summary>
        public uint logbins;
        /// <summary>
        /// More offsets if needed
        /// </summary>
        public uint logdsks;
        /// <summary>
        /// 44 byte reserved area, must be set to 0
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 44)]
        public byte[] logspar;
    }

    /// <summary>
    /// Subfile directory entry. Descriptions from Galactic's documentation:
    /// fsfposn    4   Pointer to subfile starting position (bytes)
    /// fsfsize    4   Pointer to subfile size (bytes)
    /// fstime     4   Subfile Time (float or date format)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SSFSTC
    {
        /// <summary>
        /// Pack = 1 and three 4-byte fields make each directory entry exactly 12 bytes. Field order
        /// follows the on-disk entry.
        /// </summary>
        public uint ssfposn;
        public uint ssfsize;
        /// <summary>
        /// This is a float. Per the original field description, the subfile time can be float or
        /// date format.
        /// </summary>
        public float ssftime;
    }
}
