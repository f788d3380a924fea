/*
 * Appends a timestamped Mightex diagnostic to the log, recording the device count and the serial
 * number read for device 0.
 */
using System;
using System.IO;
using mightex.SDK.CameraDriver;

namespace USBCam
{
    class TestMightexCam
    {
        private int Success;

        public void TestMightex(string path)
        {
            // An exception from opening the log is not caught here and reaches the caller.
            StreamWriter log = File.AppendText(path);
            try
            {
                // The hh and tt format codes give a 12-hour clock with an AM/PM marker.
                log.WriteLine("\r\n" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Testing Mightex Camera");
                MightexCamera mightexCamera = new MightexCamera();
                Success = mightexCamera.GetDeviceCount();
                log.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mightex Test: Get Device Count return: " + Success);
                log.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Mightex Test: Get Serial Number return: " + mightexCamera.GetSerialNumber(0));
            }
            catch
            {
                // Any failure after the log is open is recorded as this single line, and the log
                // is still closed.
                log.WriteLine("Error connecting to the Mightex Camera");
            }
            log.Close();
        }

        
    }
}
