/*
 * Starts the application: it fixes the culture, turns on visual styles and runs the ZoomReset form
 * as the main window.
 */
using System;
using System.Windows.Forms;
using USBCam.Properties;
using System.Globalization;

namespace USBCam
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.CurrentCulture = new CultureInfo("en-US");
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ZoomReset());
        }
    }
}
