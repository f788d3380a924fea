using System;

namespace USBCam
{
    class FliRealTimeGrab
    {
        public FrameCallbackDelegate frameDelegate;
        private ZoomReset mainWindow;
        private int cameraHandle;
        private int Success;
        FLICamera flicam = new FLICamera();
        public FliRealTimeGrab(ZoomReset window)
        {
            mainWindow = window;
        }

        public FliRealTimeGrab()
        {
            // This constructor locks the camera and sets frame type and binning but does not open
            // it; mainWindow stays null, so FliWorkLoop needs the other constructor.
            Success = flicam.SetDefaultParameterForFli();
        }

        public void FliAbort()
        {
            flicam.Flush();
            flicam.UnlockDevice();
        }

        public void FliClose()
        {
            flicam.CloseCamera();
        }
        public void FliWorkLoop()
        {
            flicam.InitDevice();
            flicam.SetDefaultParameterForFli();

            // The pause flag is checked before each frame and again after the grab, so a pause set
            // during the exposure drops that frame instead of passing it on.
            while (mainWindow.pauseRequested == false)
            {
                //This is for frame data of the camera. In this case USB camera returns an array of 2048 so we need an array to hold that frame data.
                short[] frameCapture = new short[2048];
                double[] frameValues = new double[2048];
                Success = flicam.SetDefaultParameterForFli(mainWindow.exposureGrab());
                Success = flicam.Flush();
                Success = flicam.ExposeFrame();
                mainWindow.cameraStarted[mainWindow.selectedCameraIndex] = true;
                mainWindow.cameraEnabled[mainWindow.selectedCameraIndex] = true;
                frameCapture = flicam.GrabRowForFliCamera(mainWindow.exposureGrab());
                // A failed grab passes no frame on; the next pass exposes again.
                if (frameCapture == null)
                    continue;
                // Counts are copied to doubles because the display callback takes a double array.
                // The camera's counts are unsigned 16-bit values.
                frameValues = Array.ConvertAll(frameCapture, count => (double)(ushort)count);
                if (mainWindow.pauseRequested == true)
                {
                    break;
                }
                mainWindow.mainThreadCallback(frameValues);
                // With one exposure per grab every frame updates the display; otherwise it only
                // updates when the averaging count has returned to zero.
                if (mainWindow.numExposureGrab() == 1)
                {
                    if (mainWindow.pauseRequested == false)
                    {
                        try
                        {
                            // Invoke marshals the update to the UI thread; exceptions are
                            // swallowed so a closing form does not end the loop.
                            mainWindow.Invoke(mainWindow.myDelegate);
                        }
                        catch
                        {
                        }
                    }
                    if (mainWindow.collectBreak == true)
                        break;
                }
                else
                {
                    if (mainWindow.averageCount == 0)
                    {
                        if (mainWindow.pauseRequested == false)
                        {
                            try
                            {
                                mainWindow.Invoke(mainWindow.myDelegate);
                            }
                            catch
                            {
                            }
                        }
                        if (mainWindow.collectBreak == true)
                            break;
                    }
                }

                // The row is flushed again after each frame so the next exposure starts from
                // cleared pixels.
                flicam.Flush();
            }
            FliClose();
        }

    }
}
