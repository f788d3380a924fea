using System.Linq;
using System.IO;
using ATMCD32CS;
using System.Threading;
using System.Windows.Media.Imaging;

namespace USBCam
{
    /// <summary>
    /// Works with device 0 only and reads a 2000 by 256 area as one 16-bit image.
    /// </summary>
    class CalibrateAndorAndTroubleshooting
    {
        int camerahandle = 0;
        AndorSDK AndorTestThread = new AndorSDK();
        uint statuses;
        int status = -5;
        int xpixels = 512000;
        /// <summary>
        /// 512000 equals 2000 times 256, the area asked for in SetImage.
        /// </summary>
        int[] data = new int[512000];
        ushort[] unShortdata = new ushort[512000];

        public void InitializeCamera()
        {
            AndorTestThread.SelectDevice(0);
            AndorTestThread.GetCameraHandle(0, ref camerahandle);
            AndorTestThread.SetCurrentCamera(camerahandle);

            // Read mode 4 with SetImage(1, 1, 1, 2000, 1, 256) asks for unbinned pixels 1 to 2000
            // across and 1 to 256 down.
            AndorTestThread.SetReadMode(4);
            statuses = AndorTestThread.SetImage(1, 1, 1, 2000, 1, 256);
        }

        /*
        * Usage is to get the whole chip
        * */
        public int[] GetFullImage(ZoomReset mainThread)
        {
            InitializeCamera();
            AndorTestThread.SetTemperature(mainThread._globaltemp);
            AndorTestThread.SetPreAmpGain(mainThread._globalGain);
            float exposureTime = mainThread.exposureGlobal / 1000f; //convert exposure from ms to sec
            AndorTestThread.SetExposureTime(exposureTime);

            AndorTestThread.StartAcquisition();
            uint wait = AndorTestThread.GetStatus(ref status);
            // If TSSpause stops the wait, the most recent image is read anyway.
            while (status == 20072)
            {
                if (mainThread.TSSpause)
                {
                    break;
                }
                AndorTestThread.GetStatus(ref status);
                Thread.Sleep(0);
            }

            int bitdepth = 0;
            int minimumImageLength = 0;

            statuses = AndorTestThread.GetMinimumImageLength(ref minimumImageLength);
            statuses = AndorTestThread.GetBitDepth(0, ref bitdepth);

            statuses = AndorTestThread.GetMostRecentImage16(unShortdata, (uint)xpixels);

            MakeImageFromData(unShortdata);
            // The pixels go into unShortdata, the file and the int array returned here.
            System.Array.Copy(unShortdata, data, xpixels);
            return data;
        }

        /*
         * Make image but it's in 2D... 
         * */
        public void MakeImageFromData(ushort[] data)
        {
            BitmapPalette myPalette = BitmapPalettes.Gray16;
            // The stride of 4000 bytes is 2000 pixels at 2 bytes each for Gray16.
            BitmapSource myImage = BitmapSource.Create(2000, 256, 96, 96, System.Windows.Media.PixelFormats.Gray16, myPalette, data, 4000);

            // FileMode.Create overwrites empty.tif in the working directory on every call.
            using (FileStream stream = new FileStream("empty.tif", FileMode.Create))
            {
                TiffBitmapEncoder encoder = new TiffBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(myImage));
                encoder.Save(stream);
            }
        }

        public void BreakTheArrayInToIndividualRow(int data)
        {
        }
    }
}
