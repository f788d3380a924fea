/*
 * Declares entry points of a native library through P/Invoke and wraps them in register access
 * helpers used by the acquisition loop. readout hands the address straight to one native read call
 * and returns its result. writeout reaches the target register indirectly, through a fixed series
 * of single writes to low offsets that carry the target address and data. Both writeout and
 * readoutINTERNAL start by writing 1 to offset 0x8 and end by writing 0 there.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// Performs low-level register communication with the spectrometer circuitry.
    	                                                                                                                           
namespace USBCam
{
    public class TSS_Readout
    {
        [DllImport(@"Resources/Jan15Dll.dll")]
        public static extern Int32 Fx3SglRegWrite(UInt32 addr, UInt32 data);

        [DllImport(@"Resources/Jan15Dll.dll")]
        public static extern Int32 Fx3SglRegRead(UInt32 addr, byte[] databuf);

        [DllImport(@"Resources/Jan15Dll.dll")]
        public static extern Int32 getNumDevice();

        [DllImport(@"Resources/Jan15Dll.dll")]
        public static extern Int32 GetFx3Device();

        [DllImport(@"Resources/Jan15Dll.dll")]
        public static extern void Close();

        [DllImport(@"Resources/Jan15Dll.dll")]
        public static extern UInt32 OnBnClickedButtonSglRead(UInt32 addr, UInt32 data);

        /// <summary>
        /// Returns a pointer that TSSRealTimeGrab reads as 32-bit words. The length is passed by
        /// reference.
        /// </summary>
        [DllImport(@"Resources/Jan15Dll.dll")]
        public static extern IntPtr BurstRead(uint address, ref int result);

        /// <summary>
        /// The data argument is passed through unchanged to the native call, and only that call's
        /// return value comes back.
        /// </summary>
        public uint readout(uint adrs, uint data)
        {
            uint result = OnBnClickedButtonSglRead(adrs, data);
            return result;
        }

        /// <summary>
        /// Uses the same framing as writeout, but each return code is overwritten without a check,
        /// so the whole sequence runs even if a step fails.
        /// </summary>
        public void readoutINTERNAL(uint adrs, uint data)
        {
            bool b0077 = true;
            Int32 retVal = 0;
            byte[] buf = new byte[32];
            if (b0077 == true)
            {
                UInt32 addr = 0x8;
                UInt32 data2 = 0x1;
                UInt32 addr0010 = 0x3C;
                UInt32 data0010 = 0x12000000;
                UInt32 addr0012 = 0x38;
                UInt32 data0012 = 0x48;
                UInt32 addr0013 = 0x4C;
                UInt32 data0013 = 0x1;
                UInt32 addr0015 = 0x54;
                UInt32 data0015 = 0x1;
                byte[] Buffer3 = new byte[16];
                char[] rgchValues3 = new char[16];

                retVal = Fx3SglRegWrite(addr, data2);
                retVal = Fx3SglRegRead(addr0010, Buffer3);
                retVal = Fx3SglRegWrite(addr0010, data0010);
                retVal = Fx3SglRegWrite(addr0012, adrs);
                retVal = Fx3SglRegWrite(data0012, data0013);
                retVal = Fx3SglRegRead(addr0013, buf);
                retVal = Fx3SglRegWrite(addr0015, data0015);
                retVal = Fx3SglRegWrite(addr0010, data);
                retVal = Fx3SglRegWrite(addr, 0x00000000);
            }
        }

        /// <summary>
        /// Trace for writeout(0x60800008, 1): it writes 1 to 0x8 and reads 0x14. It then writes
        /// 0x12000000 to 0x14, 0x60800008 to 0x10, 1 to 0x20, 1 to 0x24, 0xF03 to 0x2C, 1 to 0x14,
        /// and finally 0 to 0x8.
        /// </summary>
        public void writeout(uint adrs, uint data)
        {
            byte[] Buffer = new byte[16];
            Int32 retVal = 0;
            bool b0077 = true;

            Int32 errorCode = 0;
            
            if (b0077 == true)
            {
                UInt32 addr = 0x8;
                UInt32 data2 = 0x1;
                UInt32 addr0004 = 0x00000014;     // Offset 0014h: HP1 Command    
                UInt32 data0004 = 0x12000000;     // Value 12000000h: Write command
                UInt32 addr0002 = 0x10;      // Offset 0010h: Address to write to
                UInt32 addr0003 = 0x20;      // Offset 0020h: Mode 
                UInt32 data0003 = 0x1;       // Value 0001h: Load internally 
                UInt32 addr0005 = 0x24;     // Offset 0024h: data to write
                UInt32 addr0006 = 0x2C;
                UInt32 data0006 = 0x00000F03;

                // Each step returns on a nonzero native result, so a failure skips every later
                // write, including the closing write of 0 to 0x8.
                retVal = Fx3SglRegWrite(addr, data2);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }

                // The current contents of offset 0x14 are read into Buffer before the write
                // command is stored there.
                retVal = Fx3SglRegRead(addr0004, Buffer);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }

                retVal = Fx3SglRegWrite(addr0004, data0004);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }

                // The caller's target address goes to offset 0x10, and its data goes to 0x24
                // below.
                retVal = Fx3SglRegWrite(addr0002, adrs);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }

                retVal = Fx3SglRegWrite(addr0003, data0003);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }

                retVal = Fx3SglRegWrite(addr0005, data);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }

                retVal = Fx3SglRegWrite(addr0006, data0006);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }

              
                // After the 0x2C write, offset 0x14 is written again, this time with the caller's
                // data instead of the command value.
                retVal = Fx3SglRegWrite(addr0004, data);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }
                // Reached only if every earlier step returned 0.
                retVal = Fx3SglRegWrite(addr, 0x00000000);
                if (retVal != 0)
                {
                    errorCode = retVal;
                    return;
                }
            }
        }
    }
}
