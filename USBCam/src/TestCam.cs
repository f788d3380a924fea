/*
 * Runs a diagnostic for one camera type at a time. Every test appends to one shared log file in
 * the user's roaming application data folder. If a test throws, the exception is caught and a
 * message box is shown.
 */
using System;
using System.IO;

namespace USBCam
{
    class TestCam
    {
        TestFliCam testFliCam = new TestFliCam();
        TestMityCam testMityCam = new TestMityCam();
        TestMightexCam testMightexCam = new TestMightexCam();
		TestAndorCam testAndorCam = new TestAndorCam();
        private string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TestCam.log";

        /// <summary>
        /// The log is deleted once it reaches 10,485,760 bytes (10 MiB), which bounds its growth
        /// across runs.
        /// </summary>
        public TestCam() {
            if (File.Exists(path)) {
                FileInfo file = new FileInfo(path);
                if (file.Length >= 10485760) { 
					File.Delete(path);
                }
            }
        }

        public void TestMity()
        {
            try
            {

                testMityCam.TestMity(path);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("LogFile Not created");
            }
        }

        public void TestFli()
        {
            try
            {
                testFliCam.TestFli(path);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("LogFile Not created");
            }
        }

        public void TestMightex()
        {
            try
            {
                testMightexCam.TestMightex(path);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("LogFile Not created");
            }
        }
		
		public void TestAndor() {
			try {
				testAndorCam.TestAndor(path);
			} catch {
				System.Windows.Forms.MessageBox.Show("LogFile Not created");
			}
		}
 
    }
}
