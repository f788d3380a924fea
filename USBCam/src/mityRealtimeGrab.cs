/*
 * Drives one selected camera from a worker thread. It finds the device whose serial number matches
 * the main window's selected entry, opens it, and applies gain, cooling, target temperature,
 * exposure, bin table and offset. It then repeats single binned reads until a stop condition is
 * met. Settings live on the ZoomReset window and are re-read every pass, so UI changes take effect
 * on the next frame, and a changed temperature or exposure first closes and reopens the camera.
 * Each good frame goes to the window's callback, and redraws run on the UI thread through Invoke.
 */
namespace USBCam
{
    using System;
    using System.Threading;

    using System.Windows.Forms;
    using System.Windows;

    /// <summary>
    /// Runs camera access away from the UI thread. It reaches form controls only through
    /// mainWindow.Invoke.
    /// </summary>
    public class mityRealtimeGrab
    {
        // Global Variables Introduced for Mightex

        public FrameCallbackDelegate frameDelegate;
        /// <summary>
        /// This window is the source of every setting and flag the loops read, and the target of
        /// all UI calls.
        /// </summary>
        private ZoomReset mainWindow; // parent (caller) CameraControl
        /// <summary>
        /// Holds the handle from the latest CLOpenHSUSBCamera call. It is replaced on each reopen,
        /// and a negative value means the open failed.
        /// </summary>
        private int cameraHandle;
        /// <summary>
        /// Single-slot buffer for CLGetCCDTemp, whose reading is in tenths of a degree, so 235
        /// becomes 23.5 °C.
        /// </summary>
        short[] temp = new short[1];
        public mityRealtimeGrab(ZoomReset window)
        {
            mainWindow = window;
        }

        /// <summary>
        /// Aborts a read on whatever handle was opened last. Before any open, the field is 0.
        /// </summary>
        public void mityAbortRead()
        {
            Mity.CLAbortRead(cameraHandle);
        }

        /// <summary>
        /// Turns cooling on at the window's target temperature and closes the camera again. It does
        /// nothing when no camera is located, and it shows a message when the serial number is not
        /// found or the device is unpowered.
        /// </summary>
        public void mityStartCooling()
        {
            int rReturn;
            Int32 cameraCount;


            // Attempts to open a connection to a Mighex cameras
            Mity.tsUSBData[] mityBuffers;
            const int knNumConnectedCameras = 10;
            mityBuffers = new Mity.tsUSBData[knNumConnectedCameras];
            const int knReturnAllCams = 10;

            // At most 10 records are written into the buffer, and the return value is taken as how
            // many of them are valid.
            cameraCount = Mity.CLLocateHSUSBCameras(mityBuffers, knReturnAllCams);

            if (cameraCount < 1)
            {
            }
            else
            {
                int selectedDeviceIndex = -1;
                for (int i = 0; i < cameraCount; i++)
                {
                    // Serial numbers are compared as decimal text, so a device serial of 1234
                    // matches the entry "1234". The first match wins.
                    if (string.Format("{0}", mityBuffers[i].mnSerialNo).Equals(mainWindow.serialNumbers[mainWindow.selectedCameraIndex]))
                    {
                        selectedDeviceIndex = i;
                        break;
                    }
                }

                if (selectedDeviceIndex < 0)
                {
                    MessageBox.Show("Unable to find Mity camera with serial #");
                }
                else
                {
                    // confirm device is ready to operate.  Must have power.
                    if (mityBuffers[selectedDeviceIndex].mbAvailable == 0)
                    {
                        MessageBox.Show("Unpowered Mity camera detected--please power on, wait a few seconds and try again.");
                        // dual threaded so access to .net is not possible, must access via the "parent" form

                        if (mainWindow.IsHandleCreated)
                        {
                            // Invoke runs the block on the UI thread and waits for it, and the
                            // handle check avoids calling Invoke on a form that has no window yet.
                            // The block re-enables the start controls and clicks Stop.
                            mainWindow.Invoke((Action)(() =>
                            {
                                mainWindow.BContFG.Enabled = true;
                                mainWindow.BSingleFG.Enabled = true;
                                mainWindow.buttonCooling.Enabled = true;
                                mainWindow.buttonCalibrate.Enabled = true;
                                mainWindow.buttonStop.Enabled = false;
                                mainWindow.CBCameraSelect.Enabled = true;
                                mainWindow.buttonStop.PerformClick();
                            }));
                        }
                    }
                    else
                    {
                        // The camera is opened by its position in the located list, not by its
                        // serial number.
                        cameraHandle = Mity.CLOpenHSUSBCamera(selectedDeviceIndex);
                        if (cameraHandle < 0)
                            return;

                        Mity.CLSetCooling(cameraHandle, 1);
                        int oldTemp = mainWindow._globaltemp;
                        Mity.CLSetCCDTargetTemp(cameraHandle, mainWindow._globaltemp);
                        rReturn = Mity.CLCloseCamera(cameraHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Runs until a stop condition below and then closes the camera. It returns without a
        /// message when no camera is located or the first open fails.
        /// </summary>
        public void mityWorkLoop()
        {
            Int32 averages = 0;
            Boolean haltedExposureLoop = false;
            UInt16[] timingData = new UInt16[524288];

            Int32[] roiData = new Int32[Mity.MAX_NR_PIXELS];
            float[] gains = new float[10];
            Int32 finalGain = mainWindow._globalGain; // potentially manually adjust this number if the gains are questionable setting. 

            Int32 cameraCount;

            // Attempts to open a connection to a Mighex cameras
            Mity.tsUSBData[] mityBuffers;
            const int knNumConnectedCameras = 10;
            mityBuffers = new Mity.tsUSBData[knNumConnectedCameras];
            const int knReturnAllCams = 10;

            cameraCount = Mity.CLLocateHSUSBCameras(mityBuffers, knReturnAllCams);

            // With no camera located, the method ends without any message.
            if (cameraCount < 1)
            {
            }
            else
            {
                int selectedDeviceIndex = -1;
                for (int i = 0; i < cameraCount; i++)
                {
                    if (string.Format("{0}", mityBuffers[i].mnSerialNo).Equals(mainWindow.serialNumbers[mainWindow.selectedCameraIndex]))
                    {
                        selectedDeviceIndex = i;
                        break;
                    }
                }

                if (selectedDeviceIndex < 0)
                {
                    MessageBox.Show("Unable to find Mity camera with serial #");
                }
                else
                {
                    // confirm device is ready to operate.  Must have power.
                    if (mityBuffers[selectedDeviceIndex].mbAvailable == 0)
                    {
                        // An unpowered device is reported, the start controls are reset on the UI
                        // thread, and nothing is opened.
                        MessageBox.Show("Unpowered Mity camera detected--please power on, wait a few seconds and try again.");
                        // dual threaded so access to .net is not possible, must access via the "parent" form
                        mainWindow.Invoke((Action)(() =>
                       {
                           mainWindow.BContFG.Enabled = true;
                           mainWindow.BSingleFG.Enabled = true;
                           mainWindow.buttonCooling.Enabled = true;
                           mainWindow.buttonCalibrate.Enabled = true;
                           mainWindow.buttonStop.Enabled = false;
                           mainWindow.CBCameraSelect.Enabled = true;
                           mainWindow.buttonStop.PerformClick();
                       }));
                    }
                    else
                    {
                        cameraHandle = Mity.CLOpenHSUSBCamera(selectedDeviceIndex);
                        if (cameraHandle < 0)
                            return;

                        // Initial configuration, in order: gain, cooling on or off from the window
                        // flag, target temperature, then the exposure from exposureGrab.
                        Mity.CLSetGain(cameraHandle, mainWindow._globalGain);

                        if (mainWindow._coolingEnabled)
                            Mity.CLSetCooling(cameraHandle, 1);
                        else
                            Mity.CLSetCooling(cameraHandle, 0);
                        Int32 oldTemp = mainWindow._globaltemp;
                        Mity.CLSetCCDTargetTemp(cameraHandle, mainWindow._globaltemp);

                        Int32 oldExposure = mainWindow.exposureGrab();
                        Int32 rReturn = Mity.CLSetExposure(cameraHandle, oldExposure);

                        // Sets the clearing time (no clearing time in our case)
                        Byte[] binCodes = new Byte[127];
                        // Only the last of the 127 bytes is nonzero, and the table is sent as bin
                        // number 0.
                        for (int i = 0; i < 125; ++i)
                            binCodes[i] = 0;
                        binCodes[126] = 5;

                        Mity.CLSetBinParam(cameraHandle, binCodes, 0);

                        // Sets an offset target of 400 without zero-mean. The loop reapplies this
                        // after every reopen.
                        Mity.CLSetCCDOffset(cameraHandle, 400, false);


                        // Marks the selected camera as started and ready for callbacks before the
                        // first read.
                        mainWindow.cameraStarted[mainWindow.selectedCameraIndex] = true;
                        // Set the global variable that signifies we are ready for callbacks.
                        mainWindow.cameraEnabled[mainWindow.selectedCameraIndex] = true;

                        // Counts consecutive failed passes. A good frame resets it to 0, and the
                        // third failure in a row stops the loop.
                        Int32 mityErrorCount = 0;
                        // The work loop for TriggerMode=0
                        while (!haltedExposureLoop)
                        {
                            // The return codes of every call in this pass are ORed together, so
                            // any nonzero code (for example 0 | 0 | -1 = -1) marks the pass as
                            // failed.
                            Int32 errorCheck = 0;
                            // Gain is sent again each pass so that a change in _globalGain applies
                            // to the next frame.
                            errorCheck |= Mity.CLSetGain(cameraHandle, mainWindow._globalGain);

                            // Reinitiate the exposure settings.  Costs time...
                            if (mainWindow._coolingEnabled)
                            {
                                errorCheck |= Mity.CLSetCooling(cameraHandle, 1);
                                // Only update the cooling setting if new and reopen the camera...
                                if (oldTemp != mainWindow._globaltemp)
                                {
                                    // A new target temperature is applied by closing and reopening
                                    // the handle, then setting the offset and the new target. This
                                    // check runs only while cooling is on.
                                    oldTemp = mainWindow._globaltemp;
                                    errorCheck |= Mity.CLCloseCamera(cameraHandle);
                                    cameraHandle = Mity.CLOpenHSUSBCamera(selectedDeviceIndex);
                                    errorCheck |= Mity.CLSetCCDOffset(cameraHandle, 400, false);
                                    errorCheck |= Mity.CLSetCCDTargetTemp(cameraHandle, oldTemp);
                                }
                            }
                            else
                            {
                                errorCheck |= Mity.CLSetCooling(cameraHandle, 0);
                            }
                            // A changed exposure takes the same close, reopen and offset path
                            // before the new exposure is set, so moving from 500 to 1000 ms
                            // reopens the camera once.
                            if (oldExposure != mainWindow.exposureGrab())
                            {
                                oldExposure = mainWindow.exposureGrab();
                                errorCheck |= Mity.CLCloseCamera(cameraHandle);
                                cameraHandle = Mity.CLOpenHSUSBCamera(selectedDeviceIndex);
                                errorCheck |= Mity.CLSetCCDOffset(cameraHandle, 400, false);
                                errorCheck |= Mity.CLSetExposure(cameraHandle, oldExposure);
                            }
                            // Exit loop conditions.
                            if (mainWindow.pauseRequested == true)
                            {
                                // The pause flag is reset to false as it ends the loop, so it does
                                // not also stop the next run.
                                mainWindow.pauseRequested = false;
                                break;
                            }
                            // A failed reopen above leaves a negative handle, which ends the loop
                            // before any read.
                            if (cameraHandle < 0)
                            {
                                break;
                            }

                            {
                                averages++;
                                // Each pass does one clear, a binned read of one image into
                                // roiData, and then a wait of the exposure plus 9000 ms, for
                                // example 9500 ms for a 500 ms exposure.
                                errorCheck |= Mity.CLClearCCD(cameraHandle, 1, 0);
                                errorCheck |= Mity.CLReadCCDBinned(cameraHandle, roiData, 0, 1, 1);
                                errorCheck |= Mity.CLWaitCompletion(cameraHandle, oldExposure + 9000);

                                if (errorCheck != 0)
                                {
                                    mityErrorCount++;
                                    // On the third straight failure, the window's Stop button is
                                    // clicked on the UI thread and the camera is closed. An error
                                    // box owned by the window is then shown before the loop ends.
                                    if (mityErrorCount > 2)
                                    {
                                        try
                                        {
                                            mainWindow.Invoke(new Action(() =>
                                            {
                                                mainWindow.buttonStop.PerformClick();
                                            }));
                                        }
                                        catch
                                        {
                                        }
                                        // Close the camera
                                        Mity.CLCloseCamera(cameraHandle);
                                        mainWindow.Invoke(new Action(() =>
                                        {
                                            System.Windows.Forms.MessageBox.Show(mainWindow, "Error Capturing Mity Data.  Please retry.");
                                        }));
                                        break;
                                    }
                                }
                                else
                                {
                                    mityErrorCount = 0;
                                    // Copies the binned counts into a new double array with one
                                    // entry per pixel, so each frame passed on is a separate
                                    // array.
                                    double[] spectrum = new double[Mity.MAX_NR_PIXELS];
                                    for (int i = 0; i < Mity.MAX_NR_PIXELS; ++i)
                                        spectrum[i] = roiData[i];

                                    // This second check after the read keeps a frame taken during
                                    // a pause request from being passed on. Otherwise the frame
                                    // goes to mainThreadCallback, which is called directly on this
                                    // worker thread. The temperature display then updates only
                                    // when the read returns 0.
                                    if (mainWindow.pauseRequested == true)
                                    {
                                        mainWindow.pauseRequested = false;
                                        break;
                                    }

                                    // Send the data to the main thread
                                    mainWindow.mainThreadCallback(spectrum);

                                    // Update the temperature
                                    if (Mity.CLGetCCDTemp(cameraHandle, temp) == 0)
                                        if (temp != null && temp.Length > 0)
                                            mainWindow.setTemp((double)temp[0] / 10);


                                    // Update graph depending on the number of averages...
                                    if (mainWindow.numExposureGrab() == 1)
                                    {
                                        // With one exposure per result, the graph is redrawn after
                                        // every frame unless a pause has been requested.
                                        if (!mainWindow.pauseRequested)
                                        {
                                            try
                                            {
                                                // Invoke waits until the UI thread has run
                                                // myDelegate, and any exception it raises is
                                                // ignored.
                                                mainWindow.Invoke(mainWindow.myDelegate);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        // Exit loop conditions.
                                        if (mainWindow.collectBreak)
                                        {
                                            // collectBreak ends the loop after the frame that was
                                            // just drawn.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // With averaging, the graph is redrawn only when
                                        // averageCount is back at 0.
                                        if (mainWindow.averageCount == 0)
                                        {
                                            if (!mainWindow.pauseRequested)
                                            {
                                                try
                                                {
                                                    mainWindow.Invoke(mainWindow.myDelegate);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // Exit loop conditions.
                                            if (mainWindow.collectBreak)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    // The inter-exposure delay, in milliseconds, runs only when
                                    // averageCount is 0. At any other count the next frame is
                                    // taken at once.
                                    if (!haltedExposureLoop && mainWindow.interexposureGlobal > 0 && mainWindow.averageCount == 0)
                                        try
                                        {
                                            Thread.Sleep(mainWindow.interexposureGlobal);
                                        }
                                        catch (ThreadInterruptedException)
                                        {
                                            // Interrupting this thread during the delay ends the
                                            // loop, and the camera is then closed below.
                                            break;
                                        }
                                }
                            }
                        }

                        // Every exit from the loop ends here, which excludes the early return
                        // after a failed first open.
                        rReturn = Mity.CLCloseCamera(cameraHandle);
                    }
                }
            }
        }
    }
}
