#region USINGS
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
#endregion

namespace USBCam
{
    /// <summary>
    /// Drives three Avantes channels through AVS5216: it starts them, polls them from a worker loop
    /// and joins their spectra into one wavelength axis.
    /// </summary>
    class GalacticaRealTimeGrab
    {
        #region Canera Settings
        /// <summary>                                                                                                                       
        /// settings for the control of the camera and teh application in general, 
        /// these settings are stored in an xml file that can be defined as startup.                                                        
        /// </summary>
        public struct ImageControl
        {
            [XmlElement("Revision")]
            public int _exposureTime;
        }
        #endregion

        #region Variables
        // callback delegates. The delegate occurs they generate an image and pass the results to the calling thread
        // they also keep the c# representation when unmanaged code calls them back...the whole trick to making them
        // work and not crash is to have a reference to the delegate around somewhere so the garbage collector doesn't
        // destroy it. So, we keep one in the class.
        public FrameCallbackDelegate frameDelegate;

        /// <summary>
        /// The form is kept so the worker loop can read settings and marshal results back with
        /// Invoke.
        /// </summary>
        ZoomReset mainWindow = null;        // access to the main window and the functions in it...call a function in it using "mainWindow.functionForMainWindow"

        ImageControl _imgControl = new ImageControl();

        public double[][] Gal_plot;

        long m_DeviceHandle;
        long[] m_DeviceHandleG = new long[3];
        bool leave = false;
        #endregion

        public GalacticaRealTimeGrab(ZoomReset window) 
        {
            _imgControl._exposureTime = 50000;
            mainWindow = window;
        }

        /// <summary>
        /// Activates the three devices in l_Id order and starts continuous measurement on each,
        /// with one shared configuration covering all 2048 pixels. Handles are returned in the same
        /// order as l_Id.
        /// </summary>
        public long[] initiateGALACTICA(int exposure, int averaging, AVS5216.AvsIdentityType[] l_Id)
        {
            int status = AVS5216.AVS_Init(0);
            AVS5216.AvsIdentityType deviceIdentity = l_Id[0];
            m_DeviceHandleG[0] = (long)AVS5216.AVS_Activate(ref deviceIdentity);
            deviceIdentity = l_Id[1];
            m_DeviceHandleG[1] = (long)AVS5216.AVS_Activate(ref deviceIdentity);
            deviceIdentity = l_Id[2];
            m_DeviceHandleG[2] = (long)AVS5216.AVS_Activate(ref deviceIdentity);

            AVS5216.AVS_UseHighResAdc((IntPtr)(m_DeviceHandleG[0]), true);
            AVS5216.AVS_UseHighResAdc((IntPtr)(m_DeviceHandleG[1]), true);
            AVS5216.AVS_UseHighResAdc((IntPtr)(m_DeviceHandleG[2]), true);


            AVS5216.MeasConfigType measConfig = new AVS5216.MeasConfigType();

            measConfig.m_StartPixel = 0;
            measConfig.m_StopPixel = 2048 - 1;
            measConfig.m_IntegrationTime = exposure; //in ms

            double TempVal = 0;
            // With TempVal at 0 this gives 6 * 20.84 / 125 = 1.0, which truncates to 1.
            uint RegVal = (uint)((6 * (TempVal + 20.84) / 125)); //20.84 is the minimum value

            measConfig.m_IntegrationDelay = RegVal;
            measConfig.m_NrAverages = (uint)(averaging);
            measConfig.m_Trigger.m_Mode = 0;		    // 0 = normal mode, 1 = start on rising edge, 2 = start on falling edge, 3 = laser toggle mode
            measConfig.m_Trigger.m_Source = 0;          // The parameter m_Source could have the values: 0: sw_trigger, 1: hw_trigger on edge 2
            measConfig.m_Trigger.m_SourceType = 0;
            measConfig.m_SaturationDetection = 0;
            measConfig.m_CorDynDark.m_Enable = 1;       // The parameter m_Enable could have the values: 0 or 1; For the moment experimental, use only with active trigger
            measConfig.m_CorDynDark.m_ForgetPercentage = 100; // The parameter m_ForgetPercentage could have a range of [0 .. 100]; For the moment experimental, use only with active trigger
            measConfig.m_Smoothing.m_SmoothPix = 0;		// The parameter Smooth.SmoothPix could have a range of [0 .. 16]; Number of pixels

            measConfig.m_Smoothing.m_SmoothModel = 0;	// The parameter Smooth.SmoothModel could have the values: 0: non-recursive smoothing; 1: recursive smoothing;

            measConfig.m_Control.m_StrobeControl = 0; /* a duration of zero means no pulse
            The parameter StrobeControl could have a range of [1 .. 65535]; 1 defines 16 us, one count is 16 us.*/
            TempVal = 0;
            RegVal = (uint)((6 * TempVal / 125));
            measConfig.m_Control.m_LaserDelay = RegVal;

            TempVal = 0;
            RegVal = (uint)((6 * TempVal / 125));
            measConfig.m_Control.m_LaserWidth = RegVal;

            measConfig.m_Control.m_LaserWaveLength = 0;

            measConfig.m_Control.m_StoreToRam = 0; // numbers of scans to be stored on the device
            // A count of -1 asks AVS_Measure for continuous scanning; the loop then polls for each
            // scan.
            short nrOfScans = -1;
            int ret = AVS5216.AVS_PrepareMeasure((IntPtr)m_DeviceHandleG[0], ref measConfig);
            AVS5216.AVS_PrepareMeasure((IntPtr)m_DeviceHandleG[1], ref measConfig);
            AVS5216.AVS_PrepareMeasure((IntPtr)m_DeviceHandleG[2], ref measConfig);

            ret = AVS5216.AVS_Measure((IntPtr)m_DeviceHandleG[0], (IntPtr)(0), nrOfScans);
            AVS5216.AVS_Measure((IntPtr)m_DeviceHandleG[1], (IntPtr)(0), nrOfScans);
            AVS5216.AVS_Measure((IntPtr)m_DeviceHandleG[2], (IntPtr)(0), nrOfScans);

            return (m_DeviceHandleG);
        }

        /// <summary>
        /// Worker loop that runs until pauseRequested is set. When exposure or averaging changes it stops
        /// all three devices and starts them again.
        /// </summary>
        public void workLoopGALACTICA()
        {
            //Avantes Variables Initialization
            double[] ava_rawData = new double[3 * 2048];
            int nrAvailable = 3; //returned value
            //list of avantes spectrometers on the USB port
            int status = AVS5216.AVS_Init(0);
            uint RequiredSize;
            uint AvailableSize = 0;
            RequiredSize = (uint)(nrAvailable * Marshal.SizeOf(typeof(AVS5216.AvsIdentityType)));
            AvailableSize = RequiredSize;
            AVS5216.AvsIdentityType[] l_idlist = new AVS5216.AvsIdentityType[nrAvailable]; //max devices is 3
            // The list is filled in device order. Channel order is set later by matching serial
            // numbers, not by list position.
            nrAvailable = AVS5216.AVS_GetList(AvailableSize, ref RequiredSize, l_idlist);

            int currentExposure = mainWindow.exposureGrab();
            int currentAveraging = mainWindow.averageGrab();

            double[] arrayData = new double[3 * 2048];
            int iteration = 0;
            m_DeviceHandleG = initiateGALACTICA(currentExposure, currentAveraging, l_idlist);
            uint timestamp = 0;

            AVS5216.PixelArrayType[] pData = new AVS5216.PixelArrayType[3];
            leave = false;
            while (!leave)
            {
                iteration++;
                // A 10 ms sleep between polls keeps the loop from spinning at full CPU.
                System.Threading.Thread.Sleep(10);

                if (mainWindow.pauseRequested)
                {
                    mainWindow.pauseRequested = false;
                    break;
                }
                if (mainWindow.exposureGrab() != currentExposure)
                {
                    currentExposure = mainWindow.exposureGrab();
                    currentAveraging = mainWindow.averageGrab();
                    AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[0]);
                    AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[1]);
                    AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[2]);
                    m_DeviceHandleG = initiateGALACTICA(currentExposure, currentAveraging, l_idlist);
                }
                if (mainWindow.averageGrab() != currentAveraging)
                {
                    currentExposure = mainWindow.exposureGrab();
                    currentAveraging = mainWindow.averageGrab();
                    AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[0]);
                    AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[1]);
                    AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[2]);
                    m_DeviceHandleG = initiateGALACTICA(currentExposure, currentAveraging, l_idlist);
                }
                // All three scans share one timestamp variable, so after the reads it holds the
                // last device's value.
                timestamp = 0;

                int done = AVS5216.AVS_PollScan((IntPtr)m_DeviceHandleG[0]);
            
                if (done > 0)
                {
                    AVS5216.AVS_GetScopeData((IntPtr)m_DeviceHandleG[0], ref timestamp, ref pData[0]);
                }

                int done2 = AVS5216.AVS_PollScan((IntPtr)m_DeviceHandleG[1]);
            
                if (done2 > 0) 
                {
                    AVS5216.AVS_GetScopeData((IntPtr)m_DeviceHandleG[1], ref timestamp, ref pData[1]);
                }

                int done3 = AVS5216.AVS_PollScan((IntPtr)m_DeviceHandleG[2]);          
                if (done3 > 0)
                {
                    AVS5216.AVS_GetScopeData((IntPtr)m_DeviceHandleG[2], ref timestamp, ref pData[2]);
                }
                // Data is handed on only when all three devices returned a scan in the same pass.
                if (done > 0)
                    if (done2 > 0)
                        if (done3 > 0)
                        {
                            // tmpSpectra is allocated here but never read.
                            double[][] tmpSpectra = new double[3][] { new double[2048], new double[2048], new double[2048] } ;
                            // Each device's block in arrayData is placed by serial number order in
                            // Gal_serial_num, not by list order. If a serial is not matched, that
                            // block keeps the previous frame's data.
                            for (int j = 0; j < 3; j++)
                                if (l_idlist[j].m_SerialNumber == mainWindow.Gal_serial_num[0])
                                {
                                    for (int i = 0; i < 2048; i++)
                                    {
                                        //CH1
                                        arrayData[i] = pData[j].Value[i];
                                    }
                                }
                            for (int j = 0; j < 3; j++)
                                if (l_idlist[j].m_SerialNumber == mainWindow.Gal_serial_num[1])
                                {
                                    for (int i = 0; i < 2048; i++)
                                    {
                                        //CH2
                                        arrayData[i + 2048] = pData[j].Value[i];
                                    }
                                }
                            for (int j = 0; j < 3; j++)
                                if (l_idlist[j].m_SerialNumber == mainWindow.Gal_serial_num[2])
                                {
                                    for (int i = 0; i < 2048; i++)
                                    {
                                        //CH3
                                        arrayData[i + 2048 * 2] = pData[j].Value[i];
                                    }
                                }

                            mainWindow.mainThreadCallbackGALACTICA(arrayData, iteration, currentExposure, l_idlist);
                            // The loop blocks until the UI thread has run the delegate, so frames
                            // cannot pile up.
                            mainWindow.Invoke(mainWindow.myDelegateGALACTICA);
                        }
            }

            AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[0]);
            AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[1]);
            AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandleG[2]);
        }

        /// <summary>
        /// Joins the three 2048-pixel spectra into one axis. Each channel's wavelength comes from
        /// Gal_C * j^2 + Gal_B * j + Gal_A. In overlap zones both spectra are blended, weighted by
        /// their Gal_TP values.
        /// </summary>
        public void stitch(double[] rawSpectra)
        {
            double[][] TPData = new double[3][] { new double[2048], new double[2048], new double[2048] };
            double[] overlapWidth = new double[2];
            int[] crossPoints = new int[2]; //0,1
            int[] overlapStart = new int[2];
            double[][] bothSpec;
            int c;
            double x, x1, xh, y, y1, upperWavelength, targetWavelength;
            int nextUpperIndex, upperIndex;

            //assign TP split data into jagged array
            for (int u = 0; u < 3; u++)
                for (int p = 0; p < 2048; p++)
                {
                    TPData[u][p] = rawSpectra[p + 2048 * u];
                }

            double[][] newtpe = new double[3][];
            newtpe[0] = new double[2048];
            newtpe[1] = new double[2048];
            newtpe[2] = new double[2048];

            Gal_plot = newtpe;

            double[] min = new double[3];
            double[] max = new double[3];

            for (int i = 0; i < 3; i++)
            {
                // The minimum starts above any wavelength; max starts at 0.
                min[i] = double.MaxValue;
                for (int j = 0; j < 2048; j++)
                {
                    Gal_plot[i][j] = ((mainWindow.Gal_C[i] * (j * j)) + (mainWindow.Gal_B[i] * j) + (mainWindow.Gal_A[i]) * 1);
                    if (min[i] > Gal_plot[i][j])
                        min[i] = Gal_plot[i][j];
                    if (max[i] < Gal_plot[i][j])
                        max[i] = Gal_plot[i][j];
                }
            }

            // Chooses which channel goes first, which goes in the middle (run) and which goes
            // last, all by their maximum wavelength.
            int minArrayNum = 2, run = 1, maxArrayNum = 0;

            if (max[0] > max[1])
            {
                if (max[0] > max[2])
                {
                    minArrayNum = 0;

                    if (max[1] > max[2])
                    {
                        maxArrayNum = 2;
                        run = 1;
                    }
                    else
                    {
                        maxArrayNum = 1;
                        run = 2;
                    }
                }
                else
                {
                    minArrayNum = 2;

                    if (max[0] > max[1])
                    {
                        maxArrayNum = 1;
                        run = 0;
                    }
                }
            }
            else if (max[1] > max[2])
            {
                minArrayNum = 1;

                if (max[0] > max[2])
                {
                    maxArrayNum = 2;
                    run = 0;
                }
                else
                {
                    run = 2;
                }
            }
            else
            {
                minArrayNum = 2;

                if (max[0] > max[1])
                {
                    maxArrayNum = 1;
                    run = 0;
                }
            }

            // A positive value means the two neighbouring channels overlap in wavelength.
            overlapWidth[0] = max[maxArrayNum] - min[run];
            overlapWidth[1] = max[run] - min[minArrayNum];

            if (overlapWidth[0] > 0)
            {
                for (int j = 0; j < 2048; j++)
                {
                    if (Gal_plot[maxArrayNum][j] > min[run])
                    {
                        overlapStart[0] = 2047 - j;
                    }
                }
            }
            else
            {
                overlapWidth[0] = 0;
                overlapStart[0] = 2048;
            }

            if (overlapWidth[1] > 0)
            {
                for (int j = 0; j < 2048; j++)
                {
                    if (Gal_plot[run][j] > min[minArrayNum])
                    {
                        overlapStart[1] = j;
                        break;
                    }
                }
            }
            else
            {
                overlapWidth[1] = 0;
                overlapStart[1] = 2048;
            }

            // The outer channels are reversed so that index 0 sits at the overlap edge. The middle
            // channel is left as it is.
            System.Array.Reverse(Gal_plot[maxArrayNum]);
            System.Array.Reverse(TPData[maxArrayNum]);
            System.Array.Reverse(Gal_plot[minArrayNum]);
            System.Array.Reverse(TPData[minArrayNum]);
            // Their throughput is reversed with them, so each value stays with its own pixel.
            double[][] Gal_TP = { mainWindow.Gal_TP[0], mainWindow.Gal_TP[1], mainWindow.Gal_TP[2] };
            Gal_TP[maxArrayNum] = Gal_TP[maxArrayNum].Reverse().ToArray();
            Gal_TP[minArrayNum] = Gal_TP[minArrayNum].Reverse().ToArray();

            double[] stitchedSpec = new double[3 * 2048];

            for (int i = 0; i < 2048; i++)
            {
                stitchedSpec[i] = TPData[maxArrayNum][i];               //Sets up stitchedSpec array, which after this will have the spectrum before the stitch
            }
            for (int i = 0; i < 2048; i++)
            {
                stitchedSpec[i + 2048] = TPData[run][i];
            }
            for (int i = 0; i < 2048; i++)
            {
                stitchedSpec[i + (2048 * 2)] = TPData[minArrayNum][i];
            }

            for (int i = 0; i < 2048; i++)
            {
                if (Gal_plot[run][i] > max[maxArrayNum])
                {
                    crossPoints[0] = i;                                 // start of the overlap on choice 2/middle
                    break;
                }
            }
            for (int i = 0; i < 2048; i++)
            {
                if (Gal_plot[minArrayNum][i] > max[run])
                {
                    crossPoints[1] = i;                                 // stop of the overlap on choice 2/middle
                    break;
                }
            }
            bothSpec = new double[2][] { new double[2048], new double[2048] };  //sets up jagged array for overlap area
            c = 1;                                                              //hold variable

            // Builds the first overlap: the middle channel's value at each pixel, plus the first
            // channel linearly interpolated at that wavelength. Each is weighted by its Gal_TP,
            // and the sum is divided by the sum of the squared weights.
            if (2048 - overlapStart[0] <= crossPoints[0])                         //You do not reach the cross point before the end of the array / You have two overlaps
            {
                for (int i = 0; i < crossPoints[0]; i++)                            //fill the first part of the overlapping zone
                {
                    bothSpec[0][i] = (TPData[run][i] * Gal_TP[run][i]);
                }
                for (int i = 0; i < crossPoints[0]; i++)                                //Go into overlapping zone calculating the new spectrum
                {
                    x = Gal_plot[maxArrayNum][c - 1 + overlapStart[0]];
                    x1 = Gal_plot[maxArrayNum][c + overlapStart[0]];
                    xh = Gal_plot[run][i];
                    y = TPData[maxArrayNum][c - 1 + overlapStart[0]];
                    y1 = TPData[maxArrayNum][c + overlapStart[0]];
                    upperIndex = c + overlapStart[0];
                    upperWavelength = Gal_plot[maxArrayNum][upperIndex];
                    targetWavelength = Gal_plot[run][i];

                    // Linear interpolation between x and x1. For example, x=500, x1=501, xh=500.25
                    // gives weights 0.25 on y1 and 0.75 on y.
                    bothSpec[0][i] = bothSpec[0][i] + (((xh - x) / (x1 - x) * y1 + (x1 - xh) / (x1 - x) * y) * Gal_TP[maxArrayNum][c + overlapStart[0]]);
                    bothSpec[0][i] *= 1 / ((Gal_TP[maxArrayNum][c + overlapStart[0]] * Gal_TP[maxArrayNum][c + overlapStart[0]]) +
                                    (Gal_TP[run][i] * Gal_TP[run][i]));

                    //Start of the overlap loop that goes through and calculates the new spectrum portion
                    if (upperWavelength < targetWavelength)//Goes thru the second wavelength axis
                    {
                        c++;
                        nextUpperIndex = c + overlapStart[0];
                        if (nextUpperIndex == 2048) //overlap ended prematurly due to the fifth switch not detecting and cross point and being forced to close out.
                        {
                            break;
                        }
                    }
                }
            }

            c = 1;
            if (2048 - overlapStart[1] > crossPoints[1])
            {
                for (int i = 0; i < 2048 - overlapStart[1]; i++)
                {
                    bothSpec[1][i] = (TPData[run][i + overlapStart[1]] / Gal_TP[run][i + overlapStart[1]]);
                }
            }
            else
            {
                for (int i = 0; i < crossPoints[1]; i++)
                {
                    bothSpec[1][i] = TPData[minArrayNum][i] * Gal_TP[minArrayNum][i];
                }
                for (int i = 0; i < crossPoints[1]; i++)
                {
                    x = Gal_plot[run][c - 1 + overlapStart[1]];
                    x1 = Gal_plot[run][c + overlapStart[1]];
                    xh = Gal_plot[minArrayNum][i];

                    y = TPData[run][c - 1 + overlapStart[1]];
                    y1 = TPData[run][c + overlapStart[1]];

                    upperIndex = c + overlapStart[1];
                    upperWavelength = Gal_plot[run][upperIndex];
                    targetWavelength = Gal_plot[minArrayNum][i];

                    bothSpec[1][i] = bothSpec[1][i] + ((((xh - x) / (x1 - x) * y1) + (x1 - xh) / (x1 - x) * y)) * Gal_TP[run][c + overlapStart[1]];
                    bothSpec[1][i] *= 1 / (Gal_TP[run][c + overlapStart[1]] * Gal_TP[run][c + overlapStart[1]] + (Gal_TP[minArrayNum][i] * Gal_TP[minArrayNum][i]));

                    if (upperWavelength < targetWavelength)
                    {
                        c++;
                        nextUpperIndex = c + overlapStart[1];
                        if (nextUpperIndex == 2048) //overlap ended prematurly due to the fifth switch not detecting and cross point and being forced to close out.
                        {
                            break;
                        }
                    }
                }
            }

            //Finally get together the entire stitched spectrum line
            mainWindow.Gal_plotGlobal = new double[stitchedSpec.Length];
            // Regions whose Gal_TP is at or below the threshold are written as 0. Other values are
            // divided by Gal_TP and scaled by the threshold.
            double threshValue = mainWindow.Gal_threshold;
            c = 0;

            for (int i = 0; i < overlapStart[0]; i++)                            //Add the first line with some masking and scaling
            {
                mainWindow.Gal_plotGlobal[c] = Gal_plot[maxArrayNum][i];        //Sets up Line X values ("Stitched Data should be all 'Up to' this point")

                if (Gal_TP[maxArrayNum][i] > threshValue)            //Threshold Switch to confirm that the Y value is ready
                    mainWindow.currentPlotGlobal[c] = (stitchedSpec[i] / Gal_TP[maxArrayNum][i]) * threshValue;
                else mainWindow.currentPlotGlobal[i] = 0;
                c++;
            }

            for (int i = 0; i < crossPoints[0]; i++)                        //add the overlap area from the jagged array
            {
                mainWindow.Gal_plotGlobal[c] = Gal_plot[run][i];
                mainWindow.currentPlotGlobal[c] = bothSpec[0][i] * (threshValue);
                c++;
            }

            for (int i = crossPoints[0]; i < overlapStart[1]; i++)               //Add in the extended area to the middle of the plot
            {
                mainWindow.Gal_plotGlobal[c] = Gal_plot[run][i];

                if (Gal_TP[run][i] > threshValue)
                    mainWindow.currentPlotGlobal[c] = (stitchedSpec[i + (2048)] / Gal_TP[run][i]) * threshValue;
                else mainWindow.currentPlotGlobal[c] = 0;
                c++;
            }

            for (int i = 0; i < crossPoints[1]; i++)                        //Add in the next overlap section from the jagged array
            {
                mainWindow.Gal_plotGlobal[c] = Gal_plot[run][i + overlapStart[1]];
                mainWindow.currentPlotGlobal[c] = bothSpec[1][i] * threshValue;
                c++;
            }

            for (int i = crossPoints[1]; i < 2048; i++)                     //Add in the rest of the lines with some masking and scaling
            {
                mainWindow.Gal_plotGlobal[c] = Gal_plot[minArrayNum][i];

                if (Gal_TP[minArrayNum][i] > threshValue)
                    mainWindow.currentPlotGlobal[c] = (stitchedSpec[i + (2048 * 2)] / Gal_TP[minArrayNum][i]) * threshValue;
                else mainWindow.currentPlotGlobal[c] = 0;

                c++;
            }

            // Gal_Size is the number of points actually filled; entries past it are not part of
            // the stitched result.
            mainWindow.Gal_Size = c;
        }
    }
}
