using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
/*
Class: spc_constants
Description: Constants used to define the SPC file format - refer to 
             documentation on this file for use

Notes:  I decided to put all constants in a separate class so they can be accessed
        without explicitly instantiating spc_file
*/
namespace USBCam
{
    /// <summary>
    /// Holds the SPC format codes and the byte-level readers and writers for its header structures.
    /// Everything is static, so no SPC file object is needed to use them.
    /// </summary>
    public static class SPC_Constants
    {
        /// <summary>
        /// Subfile flag bits. Each is a single bit (1, 8, 128), so they can be OR-ed together into
        /// one flags byte.
        /// </summary>
        public const int SUBCHGD = 1;
        public const int SUBNOPT = 8;
        public const int SUBMODF = 128;

        /// <summary>
        /// Units of x-axis
        /// </summary> 
        public const int XARB = 0;
        /// <summary>
        /// X unit codes are written into the one-byte fxtype field, so every value must stay within
        /// 0..255.
        /// </summary>
        public const int XWAVEN = 1;
        public const int XUMETR = 2;
        public const int XNMETR = 3;
        public const int XSECS = 4;
        public const int XMINUTS = 5;
        public const int XHERTZ = 6;
        public const int XKHERTZ = 7;
        public const int XMHERTZ = 8;
        public const int XMUNITS = 9;
        public const int XPPM = 10;
        public const int XDAYS = 11;
        public const int XYEARS = 12;
        public const int XRAMANS = 13;
        public const int XEV = 14;
        public const int ZTEXTL = 15;
        public const int XDIODE = 16;
        public const int XCHANL = 17;
        public const int XDEGRS = 18;
        public const int XDEGRF = 19;
        public const int XDEGRC = 20;
        public const int XDEGRK = 21;
        public const int XPOINT = 22;
        public const int XMSEC = 23;
        public const int XUSEC = 24;
        public const int XNSEC = 25;
        public const int XGHERTZ = 26;
        public const int XCM = 27;
        public const int XMETERS = 28;
        public const int XMMETR = 29;
        public const int XHOURS = 30;
        public const int XDBLIGM = 255;

        /// <summary>
        /// Units of y-axis
        /// </summary>
        public const int YARB = 0;
        /// <summary>
        /// Y unit codes go into the one-byte fytype field. Codes from 128 up sit in a separate
        /// block after the plain units.
        /// </summary>
        public const int YIGRAM = 1;
        public const int YABSRB = 2;
        public const int YKMONK = 3;
        public const int YCOUNT = 4;
        public const int YVOLTS = 5;
        public const int YDEGRS = 6;
        public const int YAMPS = 7;
        public const int YMETERS = 8;
        public const int YMVOLTS = 9;
        public const int YLOGDR = 10;
        public const int YPERCNT = 11;
        public const int YINTENS = 12;
        public const int YRELINT = 13;
        public const int YENERGY = 14;
        public const int YDECBL = 16;
        public const int YDEGRF = 19;
        public const int YDEGRC = 20;
        public const int YDEGRK = 21;
        public const int YINDRF = 22;
        public const int YEXTCF = 23;
        public const int YREAL = 24;
        public const int YIMAG = 25;
        public const int YCMPLX = 26;
        public const int YTRANS = 128;
        public const int YREFLEC = 129;
        public const int YVALLEY = 130;
        public const int YEMISN = 131;

        /// <summary>
        /// Experiment Types
        /// </summary>
        public const int TSPREC = 1;
        /// <summary>
        /// Experiment-type flags are distinct powers of two that share the ftflgs byte. Test them
        /// with bitwise AND, not with equality.
        /// </summary>
        public const int TCGRAM = 2;
        public const int TMULTI = 4;
        public const int TRANDM = 8;
        public const int TORDRD = 16;
        public const int TALABS = 32;
        public const int TXYXYS = 64;
        public const int TXVALS = 128;

        /// <summary>
        /// Class instrument code
        /// </summary>
        public const int SPCGEN = 0;
        /// <summary>
        /// Instrument technique codes are written into the one-byte fexper field.
        /// </summary>
        public const int SPCGC = 1;
        public const int SPCCGM = 2;
        public const int SPCHPLC = 3;
        public const int SPCFTIR = 4;
        public const int SPCNIR = 5;
        public const int SPCUV = 7;
        public const int SPCXRY = 8;
        public const int SPCMS = 9;
        public const int SPCNMR = 10;
        public const int SPCRMN = 11;
        public const int SPCFLR = 12;
        public const int SPCATM = 13;
        public const int SPCDAD = 14;

        /// <summary>
        /// Sizes of data structures
        /// </summary>
        public static readonly int SPCHSZ = Marshal.SizeOf(new SPCHDR());
        public static readonly int SUBHSZ = Marshal.SizeOf(new SUBHDR());
        /// <summary>
        /// LOGSTC has five uints plus a 44-byte spare area, which comes to 64 bytes.
        /// </summary>
        public static readonly int LOGHSZ = Marshal.SizeOf(new LOGSTC());



        ///*********** METHODS FOR READING IN AND WRITING OUT *********
        /// NOTE: I purposefully avoided C#'s BinaryReader and BinaryWriter classes
        ///       because the data needs to be stored in little endian format 
        ///       to be consistent with the C and BASIC implementations.

        /// <summary>
        /// Serialize the SPCHDR structure into a flat byte array
        /// </summary>
        /// <param name="header">SPCHDR structure to serialize</param>
        /// <returns>Flat byte array representation of SPCHDR</returns>
        public static byte[] getSPCHDRBytes(SPCHDR header)
        {
            // The bytes come out in the in-memory layout of the running machine, which is little
            // endian on x86 Windows. They are not converted to any other byte order.
            byte[] arr = new byte[SPCHSZ];
            IntPtr ptr = Marshal.AllocHGlobal(SPCHSZ);
            // Zeroed first, so reserved fields left null are written as zeros.
            Marshal.Copy(arr, 0, ptr, SPCHSZ);
            Marshal.StructureToPtr(header, ptr, true);
            Marshal.Copy(ptr, arr, 0, SPCHSZ);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// Deserialize the flat byte array into a SPCHDR structure
        /// </summary>
        /// <param name="arr">Flat byte array from SPC file</param>
        /// <returns>SPCHDR structure</returns>
        public static SPCHDR fromBytesSPCHDR(byte[] arr)
        {
            SPCHDR header = new SPCHDR();
            IntPtr ptr = Marshal.AllocHGlobal(SPCHSZ);
            // arr must hold at least SPCHSZ bytes, or Marshal.Copy throws. Bytes beyond SPCHSZ are
            // ignored.
            Marshal.Copy(arr, 0, ptr, SPCHSZ);
            header = (SPCHDR)Marshal.PtrToStructure(ptr, header.GetType());
            Marshal.FreeHGlobal(ptr);
            return header;
        }

        /// <summary>
        /// Serialize the SUBHDR structure into a flat byte array
        /// </summary>
        /// <param name="header">SUBHDR structure to serialize</param>
        /// <returns>Flat byte array representation of SUBHDR</returns>
        public static byte[] getSUBHDRBytes(SUBHDR header)
        {
            byte[] arr = new byte[SUBHSZ];
            IntPtr ptr = Marshal.AllocHGlobal(SUBHSZ);
            Marshal.StructureToPtr(header, ptr, true);
            Marshal.Copy(ptr, arr, 0, SUBHSZ);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// Deserialize the flat byte array into a SUBHDR structure
        /// </summary>
        /// <param name="arr">Flat byte array from SPC file</param>
        /// <returns>SUBHDR structure</returns>
        public static SUBHDR fromBytesSUBHDR(byte[] arr)
        {
            SUBHDR header = new SUBHDR();
            IntPtr ptr = Marshal.AllocHGlobal(SUBHSZ);
            // arr must hold at least SUBHSZ bytes, or Marshal.Copy throws.
            Marshal.Copy(arr, 0, ptr, SUBHSZ);
            header = (SUBHDR)Marshal.PtrToStructure(ptr, header.GetType());
            Marshal.FreeHGlobal(ptr);
            return header;
        }

        /// <summary>
        /// Serialize the LOGSTC structure into a flat byte array
        /// </summary>
        /// <param name="header">LOGSTC structure to serialize</param>
        /// <returns>Flat byte array representation of LOGSTC</returns>
        public static byte[] getLOGSTCBytes(LOGSTC header)
        {
            byte[] arr = new byte[LOGHSZ];
            IntPtr ptr = Marshal.AllocHGlobal(LOGHSZ);
            Marshal.StructureToPtr(header, ptr, true);
            Marshal.Copy(ptr, arr, 0, LOGHSZ);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// Deserialize the flat byte array into a LOGSTC structure
        /// </summary>
        /// <param name="arr">Flat byte array from SPC file</param>
        /// <returns>LOGSTC structure</returns>
        public static LOGSTC fromBytesLOGSTC(byte[] arr)
        {
            LOGSTC header = new LOGSTC();
            IntPtr ptr = Marshal.AllocHGlobal(LOGHSZ);
            // arr must hold at least LOGHSZ bytes, or Marshal.Copy throws.
            Marshal.Copy(arr, 0, ptr, LOGHSZ);
            header = (LOGSTC)Marshal.PtrToStructure(ptr, header.GetType());
            Marshal.FreeHGlobal(ptr);
            return header;
        }

        /// <summary>
        /// Concatenation of Keys and Values into ASCII-encoded byte array
        /// for use as LOG BLOCK.  This is the same as LOG BLOCK as described
        /// in the SPC documentation.
        /// </summary>
        /// <param name="keys">Array of metadata keys to write</param>
        /// <param name="values">Array of metadata values to write</param>
        /// <returns></returns>
        public static byte[] getLogTextBytes(string[] keys, string[] values)
        {
            // A count mismatch does not throw. It returns a single NUL byte instead, so callers
            // see one byte of text rather than an error. Two empty arrays return a zero-length
            // array.
            if (keys.Length != values.Length)
            {
                byte[] failure = new byte[1];
                failure[0] = (byte)'\0';
                return failure;
            }

            int lenTotal = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                // Each entry adds five bytes beyond its text: space, '=', space, CR and LF. For
                // example, key "Gain" with value "2" takes 4 + 1 + 5 = 10 bytes.
                lenTotal += keys[i].Length + values[i].Length + 5;
            }

            byte[] result = new byte[lenTotal];
            int position = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                // Keys are upper-cased and values are not. Each char is cast straight to a byte,
                // so only its low 8 bits are written.
                char[] entry = keys[i].ToUpper().ToCharArray();
                for (int j = 0; j < entry.Length; j++)
                {
                    result[position++] = (byte)entry[j];
                }
                // TALABS is 32, the ASCII space code, so each entry reads "KEY = value" followed
                // by CR LF.
                result[position++] = SPC_Constants.TALABS;
                result[position++] = (byte)'=';
                result[position++] = SPC_Constants.TALABS;

                entry = values[i].ToCharArray();
                for (int j = 0; j < entry.Length; j++)
                {
                    result[position++] = (byte)entry[j];
                }

                result[position++] = (byte)'\r';
                result[position++] = (byte)'\n';
            }
            return result;
        }

        /// <summary>
        /// Read data from the given stream, parse into an SPCHDR object
        /// </summary>
        /// <param name="input">Stream from which to read data</param>
        /// <returns>SPCHDR object read from stream</returns>
        public static SPCHDR readSPCHDR(Stream input)
        {
            byte[] buf = new byte[SPCHSZ];
            // This reads one header's worth from the current position and leaves the stream
            // positioned after it. The header must therefore be read before the data that follows
            // it.
            input.Read(buf, 0, buf.Length);
            return SPC_Constants.fromBytesSPCHDR(buf);

        }

        /// <summary>
        /// Read data from the given stream, parse into an SUBHDR object
        /// </summary>
        /// <param name="input">Stream from which to read data</param>
        /// <returns>SUBHDR object read from stream</returns>
        public static SUBHDR readSUBHDR(Stream input)
        {
            byte[] buf = new byte[SUBHSZ];
            // This reads from the current stream position, so it must be called where a subfile
            // header begins.
            input.Read(buf, 0, buf.Length);
            return SPC_Constants.fromBytesSUBHDR(buf);
        }

        /// <summary>
        /// Read data from the given stream, parse into an LOGSTC object
        /// </summary>
        /// <param name="input">Stream from which to read data</param>
        /// <returns>LOGSTC object read from stream</returns>
        public static LOGSTC readLOGSTC(Stream input)
        {

            byte[] buf = new byte[LOGHSZ];
            // Call this only after seeking to the flogoff offset taken from the main header.
            input.Read(buf, 0, buf.Length);
            LOGSTC log = SPC_Constants.fromBytesLOGSTC(buf);
            return log;
        }
    }
}
