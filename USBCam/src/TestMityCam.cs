using System;
using USBCam;
using System.Windows.Forms;
using System.IO;



namespace USBCam
{
    class TestMityCam
    {
        private int Success;
        /// <summary>
        /// Appends a timestamped line with each library call's return code to the log at Path.
        /// </summary>
        public void TestMity(String Path)
        {
            // Opened outside the try, so a bad path throws to the caller rather than being logged.
            StreamWriter outFile1 = File.AppendText(Path);
            try
            {
                // hh is the 12-hour clock, so tt is needed to tell morning from afternoon.
                outFile1.WriteLine("\r\n" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Testing Mity Camera");
                // Always opens device index 0, not the camera selected by serial number.
                Int32 cameraHandle = Mity.CLOpenHSUSBCamera(0);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Open USB Mity Camera return: " + cameraHandle);
                Success = Mity.CLGetDllVersion();
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Get DLL Version return: " + Success);
                
                short[] tempBuffer = new short[1];
                // Every later call still runs and is logged even if the open returned a negative
                // handle.
                Success = Mity.CLGetCCDTemp(cameraHandle, tempBuffer);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Get Temperature return: " + Success);
                Success = Mity.CLGetBoardTemp(cameraHandle, tempBuffer);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Get board Temperature return: " + Success);


                Success = Mity.CLSetExposure(cameraHandle, 500);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Set Exposure return: " + Success);
                Success = Mity.CLClearCCD(cameraHandle, 1, 0);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Clear Camera return: " + Success);
                Success = Mity.CLisCameraReady(cameraHandle);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Camera ready return: " + Success);
                Success = Mity.CLAbortRead(cameraHandle);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Abort Camera return: " + Success);
                Success = Mity.CLCloseCamera(cameraHandle);
                outFile1.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Close Camera return: " + Success);
            }
            catch
            {
                outFile1.WriteLine("Error connecting to the Mity Camera");
            }
            outFile1.Close();
        }
    }
}
