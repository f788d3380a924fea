/*
 * Runs a one-shot camera check through the managed wrapper: open, expose one frame, close,
 * appending a timestamped line with each call's return code to a log file. Return codes are only
 * logged, so the expose and close calls run even when the open fails.
 */
using System;
using System.IO;
using ManagedLibFLI;

namespace USBCam
{
    class TestFliCam
    {
        private int Success;
        private int Device = 0;

        private string DeviceName = "flipro0";
        private int deviceDomain = (ManagedLibFLI.ManagedLibFLI_API._FLIDOMAIN_USB | ManagedLibFLI.ManagedLibFLI_API._FLIDEVICE_CAMERA);



        public void TestFli(String path)
        {
            // AppendText sits outside the try, so a bad path throws to the caller; inside, any
            // exception is caught and logged as one line, and the writer is still closed.
            StreamWriter sw = File.AppendText(path);

            try
            {
                ManagedLibFLI.ManagedLibFLI_API fliApi = new ManagedLibFLI.ManagedLibFLI_API();
                // The hh and tt parts give a 12-hour clock with an AM or PM suffix.
                sw.WriteLine("\r\n" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Testing Fli Camera");
                Success = fliApi._FLIOpen(ref Device, DeviceName, deviceDomain);
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Fli Test: " + "Fli Open return: " + Success);
                Success = fliApi._FLIExposeFrame(Device);
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Fli Test: " + "Fli Expose Frame return: " + Success);
                Success = fliApi._FLIClose(Device);
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Fli Test: " + "Fli Close return: " + Success);
            }
            catch
            {
                sw.WriteLine("Error connecting to the Fli Camera");
            }
            sw.Close();
        }
    }
}
