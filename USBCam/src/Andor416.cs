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
        /// Each method builds its own AndorSDK instance and stores it in andorSdk, so the last
        /// method started owns the field; the camera settings come from the ZoomReset passed in.
        /// </summary>
        public class AndorGrab
        {
            AndorSDK andorSdk;
            public FrameCallbackDelegate frameDelegate;
            ZoomReset mainWindow;
            

            public AndorGrab(ZoomReset window)
            {
                mainWindow = window;
            }
            /*startAndorCooling does the same task as andorWorkloop
             * except it only cools the cam to the designated temp
             * and doesn't actually grab anything from the cam
             * it is useful for alignment
             * */
            public void startAndorCooling()
            {
                andorSdk = new AndorSDK();
                int intHandle = 0;
                
                int numCams = -1;
                uint response = andorSdk.GetAvailableCameras(ref numCams);
                if (numCams < 1) return; //no andor cameras connected

                //get camera handle
                int deviceNumber, cameraSelected = 0, serialNumber;
                for (deviceNumber = 0; deviceNumber < numCams; deviceNumber++)
                {
                    serialNumber = -1;
                    andorSdk.SelectDevice(deviceNumber);
                    // Unlike andorWorkLoop, this loop initializes every device it visits, not only
                    // the one finally chosen.
                    andorSdk.Initialize("");
                    response = andorSdk.GetCameraSerialNumber(ref serialNumber);
                    // The SDK serial number is an int, so it is turned into a string to compare
                    // with the entry in serialNumbers at selectedCameraIndex.
                    if ((serialNumber + "").Equals(mainWindow.serialNumbers[mainWindow.selectedCameraIndex]))
                    {
                        // If no serial matches, cameraSelected stays 0 and the first camera is
                        // used.
                        cameraSelected = deviceNumber;
                        break;
                    }
                }

                // The handle is looked up by the index found above, and SetCurrentCamera makes
                // later SDK calls go to that camera.
                andorSdk.GetCameraHandle(cameraSelected, ref intHandle);
                andorSdk.SetCurrentCamera(intHandle);

                //set temp
                andorSdk.SetTemperature(mainWindow._globaltemp);
                //possibly cool down
                if (mainWindow._coolingEnabled)
                    andorSdk.CoolerON();
                else
                    andorSdk.CoolerOFF();
            }

            /*
             * andorWorkLoop() Is the principal loop that controls the creation of data and is started by the
             * main Thread, unless something external kills the Andor Cam or another error is found.
             * Default configurations - For the Fastest operation rate we use 1mhz.
             * */
            public void andorWorkLoop()
            {
                andorSdk = new AndorSDK();
                int intHandle = 0;
                float temp=0;
                int numCams = -1;
                uint response = andorSdk.GetAvailableCameras(ref numCams);
                if (numCams < 1) return; //no andor cameras connected

                //get camera handle
                int deviceNumber, cameraSelected = 0, serialNumber;
                for (deviceNumber = 0; deviceNumber < numCams; deviceNumber++)
                {
                    serialNumber = -1;
                    andorSdk.SelectDevice(deviceNumber);
                    response = andorSdk.GetCameraSerialNumber(ref serialNumber);
                    if ((serialNumber + "").Equals(mainWindow.serialNumbers[mainWindow.selectedCameraIndex]))
                    {
                        cameraSelected = deviceNumber;
                        break;
                    }
                }

                andorSdk.GetCameraHandle(cameraSelected, ref intHandle);
                andorSdk.SetCurrentCamera(intHandle);

                //get detector sizes
                int xpixels = 0, ypixels = 0;
                int status = -5;
                
                andorSdk.GetDetector(ref xpixels, ref ypixels);
                // Buffers hold one value per detector column, so each read gives a single line
                // spectrum xpixels long.
                int[] detectorCounts = new int[xpixels];
                double[] spectrumValues = new double[xpixels];
                //setting for quick ABS Values
                andorSdk.SetHSSpeed(1, 0); //1mhz
                // Read mode 0 is set once before the loop and is not changed inside it.
                andorSdk.SetReadMode(0);
                while (!mainWindow.pauseRequested)//looping 
                {                    
                    
                    // Temperature, cooler, gain and exposure are sent again on every pass, so
                    // edits made in the main window take effect on the next acquisition.
                    andorSdk.SetTemperature(mainWindow._globaltemp);
                    if (mainWindow._coolingEnabled)
                    {
                        andorSdk.CoolerON();
                    }
                    else
                    {
                        andorSdk.CoolerOFF();
                    }
                    andorSdk.SetPreAmpGain(mainWindow._globalGain);
                    // For example, exposureGlobal 250 gives 0.25 seconds.
                    float exposureTime = mainWindow.exposureGlobal / 1000f; //convert exposure from ms to sec
                    andorSdk.SetExposureTime(exposureTime);
                    
                    mainWindow.cameraStarted[mainWindow.selectedCameraIndex] = true;
                    mainWindow.cameraEnabled[mainWindow.selectedCameraIndex] = true;
                    andorSdk.StartAcquisition();                    
                    uint wait = andorSdk.GetStatus(ref status); 
                    // Polls while the status code equals 20072; pauseRequested is checked on each pass
                    // so a pause can end the wait before data is read.
                    while (status == 20072)
                    {
                        if (mainWindow.pauseRequested){
                            break;
                    }
                        andorSdk.GetStatus(ref status);
                        Thread.Sleep(0);
                    }
                    // Leaving here skips GetAcquiredData, so a paused acquisition never reaches
                    // the chart.
                    if (mainWindow.pauseRequested)
                    {
                        break;
                    }
                    andorSdk.GetAcquiredData(detectorCounts, (uint)xpixels);
                    spectrumValues = Array.ConvertAll<int, double>(detectorCounts, Convert.ToDouble);
                    // andorReady is cleared before the callback gets the new spectrum.
                    mainWindow.andorReady= false;
                    mainWindow.mainThreadCallback(spectrumValues);

                    andorSdk.GetTemperatureF(ref temp);
                    mainWindow.setTemp(Math.Round(temp));

                    // With one exposure per grab the chart is redrawn on every pass; otherwise
                    // only when averageCount is 0.
                    if (mainWindow.numExposureGrab() == 1)
                    {
                        if (!mainWindow.pauseRequested)
                        {
                            // Update the chart UI
                            try
                            {
                                // Invoke marshals the redraw onto the UI thread; any exception,
                                // such as a closed window, is swallowed so the loop keeps running.
                                mainWindow.Invoke(mainWindow.myDelegate);
                            }
                            catch { };
                        }
                        if (mainWindow.collectBreak)
                        {
                            break;
                        }
                    }
                    else
                        if (mainWindow.averageCount == 0)
                        {
                            if (!mainWindow.pauseRequested)
                            {
                                // Update the chart UI
                                try
                                {
                                    mainWindow.Invoke(mainWindow.myDelegate);
                                }
                                catch { };
                            }
                            if (mainWindow.collectBreak)
                            {
                                break;
                            }
                        }

                    // The wait between exposures is skipped while an average is still being built,
                    // so averaged frames follow each other directly.
                    if (!mainWindow.pauseRequested && mainWindow.interexposureGlobal > 0 && mainWindow.averageCount == 0)
                    {
                        try
                        {
                            Thread.Sleep(mainWindow.interexposureGlobal);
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
