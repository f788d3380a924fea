/*
 * Runs a spectrometer through the AVS5216 library on a polling loop. The loop reads the device
 * list, activates the device the ZoomReset window selects, starts a continuous measurement and
 * checks every 2 ms for a finished scan. Each scan is passed to the window's mainThreadCallback,
 * and the window's myDelegate may then be invoked on the UI thread. Exposure and averaging
 * settings are read from the window on every pass, and a change to either restarts the
 * measurement. stopAvantes ends the loop through the shared leave flag.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace USBCam
{
    public class avantesRealtimeGrab
    {
        public FrameCallbackDelegate frameDelegate;
        /// <summary>
        /// Serializes _exposureTime under the XML element name Revision.
        /// </summary>
        public struct ImageControl
        {
            [XmlElement("Revision")]
            public Int32 _exposureTime;
        }
        private ImageControl _imgControl = new ImageControl();
        /// <summary>
        /// Holds five identity slots filled by AVS_GetList; InitializeAvantes indexes it with the
        /// window's camera selection, so a selection of 5 or more is out of range.
        /// </summary>
        public AVS5216.AvsIdentityType[] l_Id = new AVS5216.AvsIdentityType[5];

        /// <summary>
        /// Polled at the top of each loop pass; stopAvantes sets it to true to end workLoopAvantes.
        /// </summary>
        private bool leave = false;
        private ZoomReset mainWindow;
        private long m_DeviceHandle = AVS5216.INVALID_AVS_HANDLE_VALUE;
        private long[] m_DeviceHandleG = new long[3];

        /*
        REALTIME PORTION OF CODE SETS HARDWARE PARAMETERS THEN SPINS CHECKING FOR FRAMES
        EVERY 2 MS.  WHEN FRAMES ARRIVE THEY ARE CALL-BACKED BACK TO ZOOMRESET MAINTREAD
        */


        #region STARTED HERE!
        public avantesRealtimeGrab(ZoomReset window)
        {
            // Default exposure stored in the image-control struct when the object is created.
            _imgControl._exposureTime = 50000;
            mainWindow = window;
        }

        public int InitDevice()
        {
            int ret;

            // Initialize the library 
            ret = AVS5216.AVS_Init(0);
            // Returns the library's result code unchanged so the caller decides how to handle a
            // failed init.
            return ret;
        }
        public int GetNrOfDevices()
        {
            int ret;

            ret = AVS5216.AVS_GetNrOfDevices();
            return ret;
        }
        #endregion
        #region NOT USED
        public string serialGrab(int deviceNum)
        {
            AVS5216.AvsIdentityType[] m_AvsIdentList = new AVS5216.AvsIdentityType[deviceNum];
            string avantesSN;
            avantesSN = m_AvsIdentList[0].m_SerialNumber;

            return avantesSN;
        }
        #endregion

        /*SPIN TO CHECK FOR FRAMES...  THIS REALTIME BLOCK DOES THE HARDWARE CONFIGURATION */
        public void workLoopAvantes()
        {
            double[] D = new double[2048];

            bool breakRequested;
            int frameCounter = 0;
            // Snapshots the window's settings so the loop can detect later changes by comparison.
            int camera_exposure = mainWindow.exposureGrab();
            int camera_average = mainWindow.averageGrab();
            int camera_select = mainWindow.AvantesCameraSelect;
            // Get the number of devices

            UInt32 requiredSize = 0;
            UInt32 availableSize = 0;

            int m_NrOfDevices;
            try
            {
                m_NrOfDevices = AVS5216.AVS_GetNrOfDevices();
            }
            catch
            {
                // Reaching this point means the library was not usable; the program exits instead
                // of continuing without a device count.
                System.Windows.Forms.MessageBox.Show("HF785 not properly initialized.  Please restart software.");
                System.Environment.Exit(0);
                return;
            }
            // Gives the byte size of the identity list for the reported device count, for example
            // 2 devices times the struct size.
            requiredSize = (UInt32)(m_NrOfDevices * Marshal.SizeOf(typeof(AVS5216.AvsIdentityType)));
            availableSize = requiredSize;


            // Fills l_Id and replaces the count with the value the library returns.
            m_NrOfDevices = AVS5216.AVS_GetList(availableSize, ref requiredSize, l_Id);

            IntPtr m_DeviceHandle = InitializeAvantes(camera_exposure, camera_average, camera_select);

            // Get the last spectrum           
            AVS5216.PixelArrayType scanData = new AVS5216.PixelArrayType();
            uint timestamp = 0;
            leave = false;
            while (!leave)
            {
                // The pause flag is reset before breaking, so one request stops the loop once.
                if (mainWindow.pauseRequested == true)
                {
                    mainWindow.pauseRequested = false;
                    break;
                }
                // A new exposure requires stopping the running measurement and activating and
                // configuring the device again with the new value.
                if ((mainWindow.exposureGrab() != camera_exposure))
                {
                    AVS5216.AVS_StopMeasure(m_DeviceHandle);
                    camera_exposure = mainWindow.exposureGrab();
                    m_DeviceHandle = InitializeAvantes(camera_exposure, camera_average, camera_select);
                }
                if (mainWindow.averageGrab() != camera_average)
                {
                    AVS5216.AVS_StopMeasure(m_DeviceHandle);
                    camera_average = mainWindow.averageGrab();
                    m_DeviceHandle = InitializeAvantes(camera_exposure, camera_average, camera_select);
                }
                Thread.Sleep(2);
                // A return of 1 means a scan is ready; only then is data fetched and handed on.
                int retval = AVS5216.AVS_PollScan(m_DeviceHandle);
                if (retval == 1)
                {
                    frameCounter += 1;
                    // Return values go into Mightex Variable
                    AVS5216.AVS_GetScopeData(m_DeviceHandle, ref timestamp, ref scanData);
                }

                breakRequested = mainWindow.collectBreak;
                if (retval == 1)
                {
                    // The window receives the pixel values before any UI update is triggered.
                    mainWindow.mainThreadCallback(scanData.Value);
                    // With one exposure requested, each scan triggers the UI delegate. Otherwise
                    // the delegate runs only when the window's averageCount is 0.
                    if (mainWindow.numExposureGrab() == 1)
                    {
                        if (!mainWindow.pauseRequested)
                        {
                            try
                            {
                                // Any exception from Invoke is discarded so the acquisition loop
                                // keeps running.
                                mainWindow.Invoke(mainWindow.myDelegate);
                            }
                            catch { }
                        }
                        if (mainWindow.collectBreak == true)
                        {
                            break;
                        }
                    }
                    else //Are we in live mode?
                    {
                        if (mainWindow.averageCount == 0)
                        {
                            if (!mainWindow.pauseRequested)
                            {
                                try
                                {
                                    mainWindow.Invoke(mainWindow.myDelegate);
                                }
                                catch { }
                            }
                            if (mainWindow.collectBreak == true)
                            {
                                break;
                            }
                        }
                    }
                }
                //Wait for next exposure
                if ((!leave) && (mainWindow.interexposureGlobal > 0) && (mainWindow.averageCount == 0))
                {
                    try
                    {
                        System.Threading.Thread.Sleep(mainWindow.interexposureGlobal);
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                        break;
                    }
                }

            } // leave == true

            // Stops the measurement on the handle that was last returned, including one from a
            // restart.
            AVS5216.AVS_StopMeasure(m_DeviceHandle);
        }

        /// <summary>
        /// Activates the identity at cameraSelected, stores its handle in the field used by
        /// stopAvantes, configures a measurement and starts it. Returns the same handle as an
        /// IntPtr.
        /// </summary>
        public IntPtr InitializeAvantes(int exposure, int numAverage, int cameraSelected)
        {

            // Get the device handle
            m_DeviceHandle = (Int64)AVS5216.AVS_Activate(ref l_Id[cameraSelected]);
            AVS5216.AVS_UseHighResAdc((IntPtr)m_DeviceHandle, true);

            // Initialize it    

            AVS5216.MeasConfigType measureConfig = new AVS5216.MeasConfigType();
            measureConfig.m_StartPixel = 0;
            // Covers pixels 0 through 2047, which is 2048 values.
            measureConfig.m_StopPixel = 2048 - 1;
            measureConfig.m_IntegrationTime = exposure;
            double offset = 0;
            // With offset 0 this gives 6 × 20.84 / 125 = 1.00032, truncated to 1.
            uint delay = (uint)((6.000) * (offset + 20.84) / (125.000));
            measureConfig.m_IntegrationDelay = delay;
            measureConfig.m_NrAverages = 1;
            measureConfig.m_Trigger.m_Mode = 0; // software-trigger automatically alternates with External when an external signal
            measureConfig.m_Trigger.m_Source = 0; // External 0, Software 1
            measureConfig.m_Trigger.m_SourceType = 0; // edge trigger
            measureConfig.m_SaturationDetection = 0;
            measureConfig.m_CorDynDark.m_Enable = 1; //0 = OFF if you do not want to use it
            measureConfig.m_CorDynDark.m_ForgetPercentage = 100;
            measureConfig.m_Smoothing.m_SmoothPix = 0;
            measureConfig.m_Smoothing.m_SmoothModel = 0;
            measureConfig.m_Control.m_StrobeControl = 0;
            offset = 0;
            // With offset 0 this and the laser width below both come out as 0.
            delay = (uint)((6.000) * offset / (125.000));
            measureConfig.m_Control.m_LaserDelay = delay;
            offset = 0;
            delay = (uint)((6.000) * offset / (125.000));
            measureConfig.m_Control.m_LaserWidth = delay;
            measureConfig.m_Control.m_LaserWaveLength = 0;
            measureConfig.m_Control.m_StoreToRam = 0;




            int measureResult = AVS5216.AVS_PrepareMeasure((IntPtr)m_DeviceHandle, ref measureConfig);


            // measurements with software trigger           
            short numMeasurements = -1;
            // Passes -1 as the measurement count; workLoopAvantes then polls for each scan.
            measureResult = AVS5216.AVS_Measure((IntPtr)m_DeviceHandle, new IntPtr(0), numMeasurements);

            // Marks the camera as started and enabled in the window's arrays at its selected
            // index.
            mainWindow.cameraStarted[mainWindow.selectedCameraIndex] = true;
            mainWindow.cameraEnabled[mainWindow.selectedCameraIndex] = true;

            return (IntPtr)m_DeviceHandle;

        }
        /*END OF REALTIME PORTION OF THE CODE */
        public void stopAvantes()
        {
            // Release the device
            if (m_DeviceHandle != AVS5216.INVALID_AVS_HANDLE_VALUE)
            {
                // Only a valid stored handle is stopped; a nonzero result code is shown to the
                // user.
                int ret = AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandle);
                if (ret != 0)
                {
                    MessageBox.Show("Error in AVS_StopMeasure, code: " + ret.ToString(), "Avantes", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            // Releases the library before setting leave, so the loop sees the flag on its next
            // check.
            AVS5216.AVS_Done();
            leave = true;
        }
    }
}
