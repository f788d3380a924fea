/*
 * Runs a one-shot test of the native camera library against device index 0 and writes each call's
 * return code to a text log. The calls go in a fixed order: open, library version, CCD and board
 * temperature, a 500 ms exposure, one clear, a readiness check, abort and close. Every call after
 * the open uses the handle the open returned.
 */
using System;
using USBCam;
using System.Windows.Forms;
using System.IO;



namespace USBCam
{
    class TestMityCam
    {
        /// <summary>
        /// Holds the return code of the most recent call, and each step overwrites it before it is
        /// logged.
        /// </summary>
        private int Success;
        /// <summary>
        /// Appends a timestamped line with each library call's return code to the log at path.
        /// </summary>
        public void TestMity(String path)
        {
            // The log is opened before the try, so a failure to open it propagates to the caller.
            // File.AppendText creates the file if needed.
            StreamWriter logWriter = File.AppendText(path);
            try
            {
                // Timestamps use a 12-hour clock with an AM/PM marker.
                logWriter.WriteLine("\r\n" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Testing Mity Camera");
                Int32 cameraHandle = Mity.CLOpenHSUSBCamera(0);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Open USB Mity Camera return: " + cameraHandle);
                Success = Mity.CLGetDllVersion();
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Get DLL Version return: " + Success);
                
                // One shared buffer takes both temperature readings, and only the return codes are
                // logged, not the values.
                short[] tempBuffer = new short[1];
                Success = Mity.CLGetCCDTemp(cameraHandle, tempBuffer);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Get Temperature return: " + Success);
                Success = Mity.CLGetBoardTemp(cameraHandle, tempBuffer);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Get board Temperature return: " + Success);


                Success = Mity.CLSetExposure(cameraHandle, 500);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Set Exposure return: " + Success);
                Success = Mity.CLClearCCD(cameraHandle, 1, 0);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Clear Camera return: " + Success);
                Success = Mity.CLisCameraReady(cameraHandle);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Camera ready return: " + Success);
                Success = Mity.CLAbortRead(cameraHandle);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Abort Camera return: " + Success);
                Success = Mity.CLCloseCamera(cameraHandle);
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mity Test: Close Camera return: " + Success);
            }
            catch
            {
                // Exceptions from the native calls, such as a missing library, end the sequence
                // here, and the log is still closed below.
                logWriter.WriteLine("Error connecting to the Mity Camera");
            }
            logWriter.Close();
        }
    }
}
