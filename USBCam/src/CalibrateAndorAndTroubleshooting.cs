/*
 * Captures one full-chip frame from the first Andor camera and saves it as a TIFF. GetFullImage
 * drives the steps: InitializeCamera selects device 0 and sets the image region, then the
 * temperature, gain and exposure are copied from the ZoomReset window. Acquisition starts and the
 * status is polled, then the 16-bit frame is read into rawImage, written to disk by
 * MakeImageFromData and copied into data. Both buffers are fields reused by every call, so each
 * capture overwrites the last.
 */
using System.Linq;
using System.IO;
using ATMCD32CS;
using System.Threading;
using System.Windows.Media.Imaging;

namespace USBCam
{
    class CalibrateAndorAndTroubleshooting
    {
        int camerahandle = 0;
        AndorSDK andorSdk = new AndorSDK();
        uint sdkResult;
        int status = -5;
        /// <summary>
        /// 2000 columns × 256 rows = 512000, the size every buffer and read here relies on.
        /// </summary>
        int imagePixelCount = 512000;
        int[] data = new int[512000];
        ushort[] rawImage = new ushort[512000];

        public void InitializeCamera()
        {
            andorSdk.SelectDevice(0);
            andorSdk.GetCameraHandle(0, ref camerahandle);
            andorSdk.SetCurrentCamera(camerahandle);

            andorSdk.SetReadMode(4);
            // No binning over columns 1 to 2000 and rows 1 to 256, which matches the 512000-pixel
            // buffers.
            sdkResult = andorSdk.SetImage(1, 1, 1, 2000, 1, 256);
        }

        /*
        * Usage is to get the whole chip
        * */
        public int[] GetFullImage(ZoomReset mainWindow)
        {
            InitializeCamera();
            andorSdk.SetTemperature(mainWindow._globaltemp);
            andorSdk.SetPreAmpGain(mainWindow._globalGain);
            float exposureTime = mainWindow.exposureGlobal / 1000f; //convert exposure from ms to sec
            andorSdk.SetExposureTime(exposureTime);

            andorSdk.StartAcquisition();
            uint wait = andorSdk.GetStatus(ref status);
            // If pauseRequested stops the wait, the most recent image is read anyway.
            while (status == 20072)
            {
                if (mainWindow.pauseRequested)
                {
                    break;
                }
                andorSdk.GetStatus(ref status);
                Thread.Sleep(0);
            }

            int bitdepth = 0;
            int minimumImageLength = 0;

            sdkResult = andorSdk.GetMinimumImageLength(ref minimumImageLength);
            sdkResult = andorSdk.GetBitDepth(0, ref bitdepth);

            sdkResult = andorSdk.GetMostRecentImage16(rawImage, (uint)imagePixelCount);

            MakeImageFromData(rawImage);
            // The pixels go into rawImage, the file and the int array returned here.
            System.Array.Copy(rawImage, data, imagePixelCount);
            return data;
        }

        /*
         * Make image but it's in 2D... 
         * */
        public void MakeImageFromData(ushort[] data)
        {
            BitmapPalette myPalette = BitmapPalettes.Gray16;
            // The stride is 4000 bytes: 2000 Gray16 pixels at two bytes each.
            BitmapSource myImage = BitmapSource.Create(2000, 256, 96, 96, System.Windows.Media.PixelFormats.Gray16, myPalette, data, 4000);

            // FileMode.Create replaces empty.tif in the working directory on every call.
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
