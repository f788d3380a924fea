using System.IO;

namespace USBCam
{
    class TestMightexCam
    {
        private int Success;

        public void TestMightex(string path)
        {
            // AppendText creates the log if it is missing. If it throws, TestCam shows the
            // message.
            StreamWriter log = File.AppendText(path);
            try
            {
            }
            catch
            {
                log.WriteLine("Error connecting to the Mightex Camera");
            }
            log.Close();
        }

        
    }
}
