using ATMCD32CS;
using System;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace USBCam
{
    /*Andor416cs.cs
     * Andor sx36 and ...
     * Abstraction of the ATMCD32CS.cs class to create a model of the Andor Cams
     * to be able to obtain useful information from the camera and incorporated
     * into the TSS program.
     */
    public class Andor416
    {
        /// <summary>
        /// Each method builds its own AndorSDK instance and stores it in AndorThread, so the last
        /// method started owns the field; the camera settings come from the ZoomReset passed in.
        /// </summary>
        public class AndorGrab
        {
            AndorSDK AndorThread;
            public FrameCallbackDelegate frameDelegate2;
            ZoomReset mainThread;
            

            public AndorGrab(ZoomReset mightexCamera)
            {
                mainThread = mightexCamera;
            }
            /*startAndorCooling does the same task as andorWorkloop
             * except it only cools the cam to the designated temp
             * and doesn't actually grab anything from the cam
             * it is useful for alignment
             * */
            public void startAndorCooling()
            {
                AndorThread = new AndorSDK();
                int intHandle = 0;
                
                int numCams = -1;
                uint response = AndorThread.GetAvailableCameras(ref numCams);
                if (numCams < 1) return; //no andor cameras connected

                //get camera handle
                int iCnt, cameraSelected = 0, iH;
                for (iCnt = 0; iCnt < numCams; iCnt++)
                {
                    iH = -1;
                    AndorThread.SelectDevice(iCnt);
                    // Unlike andorWorkLoop, this loop initializes every device it visits, not only
                    // the one finally chosen.
                    AndorThread.Initialize("");
                    response = AndorThread.GetCameraSerialNumber(ref iH);
                    // The SDK serial number is an int, so it is turned into a string to compare
                    // with the entry in serialNumbers at selectedCameraIndex.
                    if ((iH + "").Equals(mainThread.serialNumbers[mainThread.selectedCameraIndex]))
                    {
                        // If no serial matches, cameraSelected stays 0 and the first camera is
                        // used.
                        cameraSelected = iCnt;
                        break;
                    }
                }

                // The handle is looked up by the index found above, and SetCurrentCamera makes
                // later SDK calls go to that camera.
                AndorThread.GetCameraHandle(cameraSelected, ref intHandle);
                AndorThread.SetCurrentCamera(intHandle);

                //set temp
                AndorThread.SetTemperature(mainThread._globaltemp);
                //possibly cool down
                if (mainThread._coolingEnabled)
                    AndorThread.CoolerON();
                else
                    AndorThread.CoolerOFF();
            }

            /*
             * andorWorkLoop() Is the principal loop that controls the creation of data and is started by the
             * main Thread, unless something external kills the Andor Cam or another error is found.
             * Default configurations - For the Fastest operation rate we use 1mhz.
             * */
            public void andorWorkLoop()
            {
                AndorThread = new AndorSDK();
                int intHandle = 0;
                float temp=0;
                int numCams = -1;
                uint response = AndorThread.GetAvailableCameras(ref numCams);
                if (numCams < 1) return; //no andor cameras connected

                //get camera handle
                int iCnt, cameraSelected = 0, iH;
                for (iCnt = 0; iCnt < numCams; iCnt++)
                {
                    iH = -1;
                    AndorThread.SelectDevice(iCnt);
                    response = AndorThread.GetCameraSerialNumber(ref iH);
                    if ((iH + "").Equals(mainThread.serialNumbers[mainThread.selectedCameraIndex]))
                    {
                        cameraSelected = iCnt;
                        break;
                    }
                }

                AndorThread.GetCameraHandle(cameraSelected, ref intHandle);
                AndorThread.SetCurrentCamera(intHandle);

                //get detector sizes
                int xpixels = 0, ypixels = 0;
                int status = -5;
                
                AndorThread.GetDetector(ref xpixels, ref ypixels);
                // Buffers hold one value per detector column, so each read gives a single line
                // spectrum xpixels long.
                int[] arr = new int[xpixels];
                double[] darr = new double[xpixels];
                //setting for quick ABS Values
                AndorThread.SetHSSpeed(1, 0); //1mhz
                // Read mode 0 is set once before the loop and is not changed inside it.
                AndorThread.SetReadMode(0);
                while (!mainThread.TSSpause)//looping 
                {                    
                    
                    // Temperature, cooler, gain and exposure are sent again on every pass, so
                    // edits made in the main window take effect on the next acquisition.
                    AndorThread.SetTemperature(mainThread._globaltemp);
                    if (mainThread._coolingEnabled)
                    {
                        AndorThread.CoolerON();
                    }
                    else
                    {
                        AndorThread.CoolerOFF();
                    }
                    AndorThread.SetPreAmpGain(mainThread._globalGain);
                    // For example, exposureGlobal 250 gives 0.25 seconds.
                    float exposureTime = mainThread.exposureGlobal / 1000f; //convert exposure from ms to sec
                    AndorThread.SetExposureTime(exposureTime);
                    
                    mainThread.cameraStarted[mainThread.selectedCameraIndex] = true;
                    mainThread.cameraEnabled[mainThread.selectedCameraIndex] = true;
                    AndorThread.StartAcquisition();                    
                    uint wait = AndorThread.GetStatus(ref status); 
                    // Polls while the status code equals 20072; TSSpause is checked on each pass
                    // so a pause can end the wait before data is read.
                    while (status == 20072)
                    {
                        if (mainThread.TSSpause){
                            break;
                    }
                        AndorThread.GetStatus(ref status);
                        Thread.Sleep(0);
                    }
                    // Leaving here skips GetAcquiredData, so a paused acquisition never reaches
                    // the chart.
                    if (mainThread.TSSpause)
                    {
                        break;
                    }
                    AndorThread.GetAcquiredData(arr, (uint)xpixels);
                    darr = Array.ConvertAll<int, double>(arr, Convert.ToDouble);
                    // andorReady is cleared before the callback gets the new spectrum.
                    mainThread.andorReady= false;
                    mainThread.mainThreadCallback(darr);

                    AndorThread.GetTemperatureF(ref temp);
                    mainThread.setTemp(Math.Round(temp));

                    // With one exposure per grab the chart is redrawn on every pass; otherwise
                    // only when TSSAverageCount is 0.
                    if (mainThread.numExpsoureGrab() == 1)
                    {
                        if (!mainThread.TSSpause)
                        {
                            // Update the chart UI
                            try
                            {
                                // Invoke marshals the redraw onto the UI thread; any exception,
                                // such as a closed window, is swallowed so the loop keeps running.
                                mainThread.Invoke(mainThread.myDelegate);
                            }
                            catch { };
                        }
                        if (mainThread.collectBreak)
                        {
                            break;
                        }
                    }
                    else
                        if (mainThread.TSSAverageCount == 0)
                        {
                            if (!mainThread.TSSpause)
                            {
                                // Update the chart UI
                                try
                                {
                                    mainThread.Invoke(mainThread.myDelegate);
                                }
                                catch { };
                            }
                            if (mainThread.collectBreak)
                            {
                                break;
                            }
                        }

                    // The wait between exposures is skipped while an average is still being built,
                    // so averaged frames follow each other directly.
                    if (!mainThread.TSSpause && mainThread.interexposureGlobal > 0 && mainThread.TSSAverageCount == 0)
                    {
                        try
                        {
                            Thread.Sleep(mainThread.interexposureGlobal);
                        }
                        catch (ThreadInterruptedException)
                        {
                            // An interrupt during the sleep ends the loop.
                            break;
                        }
                    }
                    
                }
            }
        }
    }
}
