/*
 * Runs continuous frame acquisition on a worker thread, using TSS_Readout for single register
 * reads and writes and a burst read for frame data. It first spins until a read of 0x60800004
 * returns nonzero, writes 1 to 0x60800008, and then polls 0x60800004 for bit 0x8. Each hit is
 * acknowledged, and one frame of 2060 values goes to the main window. State is shared with
 * ZoomReset through pauseRequested, TSSChangeIntegration and averageCount, and this loop clears
 * the first two after acting on them.
 */
using System;
using System.Drawing.Imaging;
using System.Xml.Serialization;

namespace USBCam
{
    class TSSRealTimeGrab
    {
        public FrameCallbackDelegate frameDelegate;
        private ZoomReset mainWindow;
        private long m_DeviceHandle;
        private TSS_Readout tSS_Readout = new TSS_Readout();
        private bool leave = false;
        private long[] m_DeviceHandleG = new long[3];
        private ImageControl _imgControl = new ImageControl();

        public TSSRealTimeGrab(ZoomReset window)
        {
            _imgControl._exposureTime = 50000;
            mainWindow = window;
        }

        /// <summary>
        /// Runs on its own thread. The loop leaves only when pauseRequested is set, and in that case it
        /// first writes 0 to the control register.
        /// </summary>
        public unsafe void workLoopTSS()
        {
            int integrationTime = mainWindow.exposureGrab();
            bool threadDone = false;
            uint adrs = 0;
            uint addr = 0x60800004;
            uint data = 0;
            uint statusWord = 0;

            // Spins with no delay; threadDone is never set, so the break is the only way out.
            while (threadDone == false)
            {
                statusWord = tSS_Readout.readout(addr, data);
                if (statusWord != 0)
                {
                    break;
                }
            }

            IntPtr ptr;
            int len = 5;

            addr = 0x60800008;
            data = 0x00000001;
            tSS_Readout.writeout(addr, data);
            // One buffer is reused for every frame, so whatever mainThreadCallback receives is
            // overwritten by the next frame. Only the first 2060 of the 2066 slots are filled.
            double[] frameValues = new double[2066];
            int iteration = 0;
            while (threadDone == false)
            {
                // Checked once per pass, before polling, so a pause takes effect within one poll
                // cycle.
                if (mainWindow.pauseRequested == true)
                {
                    addr = 0x60800008;
                    data = 0x00000000;
                    tSS_Readout.writeout(addr, data);
                    mainWindow.pauseRequested = false;
                    return;
                }

                if (mainWindow.TSSChangeIntegration == true)
                {
                    integrationTime = mainWindow.exposureGrab();
                    adrs = 0x6080000C;
                    // The integration value is multiplied by 1000 before it is written; for
                    // example, 50 becomes 50000. Then 2 is written to 0x60800008.
                    data = (uint)(integrationTime * 1000);
                    tSS_Readout.writeout(adrs, data);
                    addr = 0x60800008;
                    data = 0x00000002;
                    tSS_Readout.writeout(addr, data);
                    mainWindow.TSSChangeIntegration = false;
                }

                // Poll the status register
                data = 0;
                addr = 0x60800004;
                statusWord = 0;
                statusWord = tSS_Readout.readout(addr, data);

                uint adrsBURST = 0;                
                // Example: status 0x00030018 has bits 0x8 and 0x10 set, so the burst address is
                // 0x607C0004 and 0x00030000 is written back. With bit 0x10 clear, the burst
                // address is 0x60740004.
                if ((0x000000008 & statusWord) == 0x000000008)
                {
                    iteration++;
                    if ((0x00000010 & statusWord) == 0x000000010)
                    {
                        adrsBURST = 0x607C0004;
                    }
                    else
                    {
                        adrsBURST = 0x60740004;
                    }
                    addr = 0x60800004;
                    data = (0xFFFF0000 & statusWord);
                    // The upper 16 bits of the status are written back, with the low 16 bits as
                    // zero, before the burst read.
                    tSS_Readout.writeout(addr, data);

                    ptr = TSS_Readout.BurstRead(adrsBURST, ref len);
                    uint* source = (uint*)ptr;
                    for (int i = 0; i < 6; i++)
                    {
                        source++;
                    }

                    // The pointer is advanced before each read, so words 7 to 2066 of the burst
                    // land in frameValues[0] to frameValues[2059]. Words 0 to 6 are skipped.
                    for (int i = 0; i < 2060; i++)
                    {
                        source++;
                        frameValues[i] = *source;
                    }

                    if (iteration == 9999999) iteration = 0;
                    // The callback gets the frame before any redraw is requested.
                    mainWindow.mainThreadCallback(frameValues);

                    // The redraw delegate is invoked only when averageCount is 0.
                    if (mainWindow.averageCount == 0)
                    {
                        // As in the other workers, a redraw that fails (Stop interrupting the
                        // wait, a closing window) does not end the thread with an exception.
                        try
                        {
                            mainWindow.Invoke(mainWindow.myDelegate);
                        }
                        catch { }
                    }
                }
            }
        }

        public struct ImageControl
        {
            [XmlElement("Revision")]
            public Int32 _exposureTime;
        }
    }
}
