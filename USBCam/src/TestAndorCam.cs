/*
 * Appends a timestamped log of a basic Andor camera check to the file at path. The log holds the
 * return codes of SelectDevice, Initialize and GetTemperatureF, plus the temperature that was
 * read. If any call throws, the remaining steps are skipped and one fixed error line is written
 * instead, then the writer is closed.
 */
using ATMCD32CS;
using System;
using System.IO;


namespace USBCam
{
    class TestAndorCam
    {
        AndorSDK andor = new AndorSDK();
        uint Success;
        float temperature = 0;
        public void TestAndor(string path)
        {
            StreamWriter outputWriter = File.AppendText(path);
            try
            {
                // hh with tt gives a 12-hour clock with an AM/PM marker.
                outputWriter.WriteLine("\r\n"+DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Testing Andor Camera");
                Success = andor.SelectDevice(-1);
                outputWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Andor Test: Andor Select Device return: " + Success);
                Success = andor.Initialize("");
                outputWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Andor Test: Andor Initialize return: " + Success);

                
                Success = andor.GetTemperatureF(ref temperature);
                outputWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + " Andor Test: Andor Get Temperature return: " + Success + " Temperature: " + temperature);
            }
            catch
            {
                outputWriter.WriteLine("Error connecting to the Fli Camera");
            }
            outputWriter.Close();

        }
    }
}
