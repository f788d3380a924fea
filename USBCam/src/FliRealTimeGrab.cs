using System;

namespace USBCam
{
    class FliRealTimeGrab
    {
        public FrameCallbackDelegate frameDelegate2;
        private ZoomReset mainThread;
        private int cameraHandle;
        private int Success;
        FLICamera flicam = new FLICamera();
        public FliRealTimeGrab(ZoomReset mainWindow)
        {
            mainThread = mainWindow;
        }

        public FliRealTimeGrab()
        {
            // This constructor locks the camera and sets frame type and binning but does not open
            // it; mainThread stays null, so FliWorkLoop needs the other constructor.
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
            while (mainThread.TSSpause == false)
            {
                //This is for frame data of the camera. In this case USB camera returns an array of 2048 so we need an array to hold that frame data.
                short[] frameCapture = new short[2048];
                double[] frameValues = new double[2048];
                Success = flicam.SetDefaultParameterForFli(mainThread.exposureGrab());
                Success = flicam.Flush();
                Success = flicam.ExposeFrame();
                mainThread.cameraStarted[mainThread.selectedCameraIndex] = true;
                mainThread.cameraEnabled[mainThread.selectedCameraIndex] = true;
                frameCapture = flicam.GrabRowForFliCamera(mainThread.exposureGrab());
                // A failed grab passes no frame on; the next pass exposes again.
                if (frameCapture == null)
                    continue;
                // Counts are copied to doubles because the display callback takes a double array.
                // The camera's counts are unsigned 16-bit values.
                frameValues = Array.ConvertAll(frameCapture, count => (double)(ushort)count);
                if (mainThread.TSSpause == true)
                {
                    break;
                }
                mainThread.mainThreadCallback(frameValues);
                // With one exposure per grab every frame updates the display; otherwise it only
                // updates when the averaging count has returned to zero.
                if (mainThread.numExpsoureGrab() == 1)
                {
                    if (mainThread.TSSpause == false)
                    {
                        try
                        {
                            // Invoke marshals the update to the UI thread; exceptions are
                            // swallowed so a closing form does not end the loop.
                            mainThread.Invoke(mainThread.myDelegate);
                        }
                        catch
                        {
                        }
                    }
                    if (mainThread.collectBreak == true)
                        break;
                }
                else
                {
                    if (mainThread.TSSAverageCount == 0)
                    {
                        if (mainThread.TSSpause == false)
                        {
                            try
                            {
                                mainThread.Invoke(mainThread.myDelegate);
                            }
                            catch
                            {
                            }
                        }
                        if (mainThread.collectBreak == true)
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
