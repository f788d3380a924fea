using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using ATMCD32CS;
using mightex.SDK.CameraDriver;

namespace USBCam
{
    public partial class ZoomReset : Form
    {
        #region Variables
        // Calibration: wavelength (nm) = A * p^2 + B * p + C at pixel p; globalOffset is the
        // excitation wavelength for Raman shift, 0 for none.
        public double A = 0, B = 1, C = 0, globalOffset = 0;
        public bool showPixels = true;

        // Acquisition settings and state shared with the grab workers
        public uint frameSizeGlobal;
        public int exposureGlobal, interexposureGlobal, numExposureGlobal = 1, framecountGlobal;
        public int selectedCameraIndex, AvantesCameraSelect;
        public int averageCount, seriesSaveCount, saveNumber;
        public int _globaltemp, _globalGain, _callbackCount;
        public int _numCamsMightex, _numCamsAvantes, _numCamsAndor;
        // Cosmic-ray rejection drops readings 4 sigma above the mean, which a single spike can only
        // reach with 19 or more exposures in the average.
        public int numberAveragesCosmic = 20;
        public double averageGlobal;
        public uint pixelAverage;
        public double[] currentPlotGlobal, xaxisGlobal, rawGlobal, pixelArrayGlobal, baselineCorrectionGlobal;
        public double[] overplotCounts, overplotWL, overplotWN;
        public double[] peakPixelLocations, peakXAxisLocations, peakIntensities;
        public double[,] averageFrames;

        // Room for every camera listed, including those the add buttons append
        public bool[] cameraEnabled = new bool[32];
        public bool[] cameraStarted = new bool[32];
        public List<string> serialNumbers = new List<string>();

        public bool collectBreak, collectSingle, pauseRequested, TSSChangeIntegration, seriesSaveActive, singleFileSave, useSPC;
        public bool gridstatus = true, invertScheme, cosmicRayFiltering, peakFindingEnabled, andorReady, overplotSameX;
        public bool _coolingEnabled, _camEngineStarted, _startedContFG;
        public camera cameraSelection = camera.UNKNOWN;

        // Galactica: three Avantes channels stitched into one spectrum (Galactica.csv)
        public double[] Gal_plotGlobal, Gal_baseline = new double[3 * 2048], Gal_baselineTemp;
        public double[] Gal_A = new double[3], Gal_B = new double[3], Gal_C = new double[3];
        public double[][] Gal_TP = new double[3][];
        public double Gal_threshold;
        public int Gal_Size;
        public string[] Gal_serial_num = new string[3];

        // Settings file and saving
        public XDocument config;
        public string configFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "USBCam.config.xml");
        public string filePathSave, filePathSaveTemp;
        public StreamWriter fileSaveWriter;
        public FileStream fileSPCSaveWriter;
        public DateTime spcStart;

        // Devices and workers
        public Thread workThread;
        public mityRealtimeGrab workerObjectMity;
        private FliRealTimeGrab workerObjectFli;
        public AndorSDK andor;
        public MightexCamera myUSBCam;
        public long m_DeviceHandle;
        public ImageProperty CurrentImageProperty;
        public IntPtr JalvaLiaPowerRequest;
        // The TSS board delivers 2060 samples per frame.
        private const uint TSSFrameSize = 2060;

        private CreateSPCFile createSPCFile = new CreateSPCFile();
        internal MathForPeakStatistics mathForPeakStatistics = new MathForPeakStatistics();
        public Form peakStatisticsForm, spectralCalibrationPrompt;
        public addListItem myDelegate, myDelegateGALACTICA;
        #endregion

        public ZoomReset()
        {
            InitializeComponent();
            myDelegate = new addListItem(plotRefresh);
            myDelegateGALACTICA = new addListItem(plotRefreshGALACTICA);
            toolStripStatusLabelVersion.Text = "Version " + Application.ProductVersion;

            // A new account may not have its application-data folder yet.
            Directory.CreateDirectory(Path.GetDirectoryName(configFileName));
            if (File.Exists(configFileName))
            {
                config = XDocument.Load(configFileName);
                applySettings();
            }
            // The globals follow the boxes from the start, not only once a box is changed.
            NUpDownExposureTime_ValueChanged(null, null);
            numericUpDownNumExp_ValueChanged(null, null);
            NUpDownInterexposureTime_ValueChanged(null, null);
            loadGalacticaData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Galactica.csv"));

            // Keeps the PC awake while the program runs; cleared again in FUSBCam_FormClosed.
            if (System.Environment.OSVersion.Version >= new Version(6, 1))
            {
                PowerManagement.POWER_REQUEST_CONTEXT context;
                context.Version = PowerManagement.POWER_REQUEST_CONTEXT_VERSION;
                context.Flags = PowerManagement.POWER_REQUEST_CONTEXT_SIMPLE_STRING;
                context.SimpleReasonString = "Spectrum acquisition";
                JalvaLiaPowerRequest = PowerManagement.PowerCreateRequest(ref context);
                PowerManagement.PowerSetRequest(JalvaLiaPowerRequest, PowerManagement.PowerRequestType.PowerRequestSystemRequired);
            }

            detectCameras();
        }

        /// <summary>
        /// Applies what saveSettings, buttonCalibrate_Click and buttonCooling_Click wrote to the
        /// configuration file.
        /// </summary>
        private void applySettings()
        {
            string value;
            if ((value = configValue("settings_config", "averaging")) != null) numericUpDownNumExp.Value = decimal.Parse(value);
            if ((value = configValue("settings_config", "export_count")) != null) numericUpDownDelta.Value = decimal.Parse(value);
            if ((value = configValue("settings_config", "exposure_time_ms")) != null) NUpDownExposureTime.Value = decimal.Parse(value);
            if ((value = configValue("settings_config", "interexposure_time_ms")) != null) NUpDownInterexposureTime.Value = decimal.Parse(value);
            if (configValue("settings_config", "color_invert") == "True") buttonColors_Click(null, null);
            if (configValue("settings_config", "show_grid") == "False") buttonGrid_Click(null, null);
            checkBoxAxesChange.Checked = configValue("settings_config", "reverse_plot") == "True";

            if ((value = configValue("calibration_config", "A")) != null) A = double.Parse(value);
            if ((value = configValue("calibration_config", "B")) != null) B = double.Parse(value);
            if ((value = configValue("calibration_config", "C")) != null) C = double.Parse(value);
            if ((value = configValue("calibration_config", "wavelength_offset")) != null) globalOffset = double.Parse(value);
            if ((value = configValue("calibration_config", "show_pixels")) != null) showPixels = value == "True";
            checkBoxWaveNumber.Checked = !showPixels && configValue("settings_config", "show_wn") == "True";

            if ((value = configValue("camera_config", "temperature")) != null) numericUpDownCooling.Value = int.Parse(value);
            if ((value = configValue("camera_config", "gain")) != null) _globalGain = int.Parse(value);
            checkBoxCooling.Checked = configValue("camera_config", "cooling_enabled") == "True";
        }

        private string configValue(string section, string name)
        {
            XElement element = config.Element("configuration")?.Element(section)?.Element(name);
            return element?.Value;
        }

        /// <summary>
        /// Reads the Galactica instrument: the threshold line, then one line per channel with its
        /// serial number, A, B and C (wavelength = C * j^2 + B * j + A at pixel j) and the
        /// throughput of its 2048 pixels.
        /// </summary>
        private void loadGalacticaData(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName).Where(line => !line.StartsWith("#")).ToArray();
            Gal_threshold = double.Parse(lines[0].Split(',')[1], CultureInfo.InvariantCulture);
            for (int channel = 0; channel < 3; channel++)
            {
                string[] fields = lines[channel + 1].Split(',');
                Gal_serial_num[channel] = fields[0];
                Gal_A[channel] = double.Parse(fields[1], CultureInfo.InvariantCulture);
                Gal_B[channel] = double.Parse(fields[2], CultureInfo.InvariantCulture);
                Gal_C[channel] = double.Parse(fields[3], CultureInfo.InvariantCulture);
                Gal_TP[channel] = fields.Skip(4).Select(field => double.Parse(field, CultureInfo.InvariantCulture)).ToArray();
            }
        }

        /// <summary>
        /// Lists every connected camera of each family in CBCameraSelect as "Camera #N: FAMILY
        /// serial", with its serial number in serialNumbers at the same index.
        /// </summary>
        private void detectCameras()
        {
            myUSBCam = new MightexCamera();
            _numCamsMightex = myUSBCam.GetDeviceCount();
            for (int i = 0; i < _numCamsMightex; i++)
                addCamera(camera.MIGHTEX, myUSBCam.GetSerialNumber(i));

            Mity.tsUSBData[] mityBuffers = new Mity.tsUSBData[10];
            int numCamsMity = Mity.CLLocateHSUSBCameras(mityBuffers, 10);
            for (int i = 0; i < numCamsMity; i++)
                addCamera(camera.MITY, string.Format("{0}", mityBuffers[i].mnSerialNo));

            andor = new AndorSDK();
            andor.GetAvailableCameras(ref _numCamsAndor);
            for (int i = 0; i < _numCamsAndor; i++)
            {
                int serial = 0;
                andor.SelectDevice(i);
                andor.Initialize("");
                andor.GetCameraSerialNumber(ref serial);
                addCamera(camera.ANDOR, serial + "");
            }

            avantesRealtimeGrab avantes = new avantesRealtimeGrab(this);
            avantes.InitDevice();
            _numCamsAvantes = avantes.GetNrOfDevices();
            if (_numCamsAvantes > 0)
            {
                AVS5216.AvsIdentityType[] avantesList = new AVS5216.AvsIdentityType[_numCamsAvantes];
                uint listSize = (uint)(_numCamsAvantes * Marshal.SizeOf(typeof(AVS5216.AvsIdentityType)));
                AVS5216.AVS_GetList(listSize, ref listSize, avantesList);
                foreach (AVS5216.AvsIdentityType identity in avantesList)
                    addCamera(camera.AVANTES, identity.m_SerialNumber);
            }

            if (FLICamera.CheckIfFliIsConnected() == 0)
                addCamera(camera.Fli, "flipro0");
        }

        private void addCamera(camera family, string serial)
        {
            CBCameraSelect.Items.Add(string.Format("Camera #{0}: {1} {2}", CBCameraSelect.Items.Count + 1, family, serial));
            serialNumbers.Add(serial);
        }

        /// <summary>
        /// Makes the chosen list entry the active camera: its family, frame size and, for Mity and
        /// Andor, cooling with the saved settings.
        /// </summary>
        private void CBCameraSelect_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (CBCameraSelect.SelectedIndex < 0)
                return;
            selectedCameraIndex = CBCameraSelect.SelectedIndex;
            string entry = CBCameraSelect.SelectedItem.ToString();
            cameraSelection = (camera)Enum.Parse(typeof(camera), entry.Split(' ')[2]);
            AvantesCameraSelect = CBCameraSelect.Items.Cast<object>().Take(selectedCameraIndex).Count(item => item.ToString().Split(' ')[2] == camera.AVANTES.ToString());
            switch (cameraSelection)
            {
                case camera.MIGHTEX:
                    frameSizeGlobal = myUSBCam.FrameSize;
                    break;
                case camera.MITY:
                    frameSizeGlobal = Mity.MAX_NR_PIXELS;
                    new mityRealtimeGrab(this).mityStartCooling();
                    break;
                case camera.ANDOR:
                    int xpixels = 0, ypixels = 0;
                    andor.GetDetector(ref xpixels, ref ypixels);
                    frameSizeGlobal = (uint)xpixels;
                    new Andor416.AndorGrab(this).startAndorCooling();
                    break;
                case camera.TSS:
                    frameSizeGlobal = TSSFrameSize;
                    break;
                default: // Avantes and FLI read 2048-pixel rows
                    frameSizeGlobal = 2048;
                    break;
            }
            toolStripStatusCamera.Text = entry;
            groupBoxAcquisition.Enabled = true;
            groupBoxProcessing.Enabled = true;
            NUpDownExposureTime.Enabled = true;

            initiateChartArea();
            currentPlotGlobal = new double[frameSizeGlobal];
            zoomResetScales();
            plotRefresh();
        }

        private void BContFG_Click(object sender, EventArgs e)
        {
            // Same start as a single collect; the sender makes it continuous, until Stop.
            BSingleFG_Click(sender, e);
        }

        /// <summary>
        /// Starts the cameras that have no worker of their own: Mightex (engine once, frame
        /// callback, exposure, frame grabbing) and the TSS board (its loop on workThread).
        /// </summary>
        public void startCams()
        {
            if (cameraSelection == camera.MIGHTEX)
            {
                if (!_camEngineStarted)
                {
                    myUSBCam.StartCameraEngine();
                    myUSBCam.InstallFrameHooker(callbackMIGHTEX);
                    _camEngineStarted = true;
                }
                myUSBCam.SetExposureTime(exposureGlobal);
                if (!_startedContFG)
                {
                    myUSBCam.StartFrameGrab();
                    _startedContFG = true;
                }
            }
            if (cameraSelection == camera.TSS)
            {
                frameSizeGlobal = TSSFrameSize;
                initiateChartArea();
                currentPlotGlobal = new double[frameSizeGlobal];
                pauseRequested = false;
                collectBreak = false;
                // The loop writes the exposure to the board when this is set.
                TSSChangeIntegration = true;
                TSSRealTimeGrab tssGrab = new TSSRealTimeGrab(this);
                workThread = new Thread(tssGrab.workLoopTSS);
                workThread.Start();
                buttonStop.Enabled = true;
            }
            cameraStarted[selectedCameraIndex] = true;
            cameraEnabled[selectedCameraIndex] = true;
        }

        /// <summary>
        /// Fills xaxisGlobal with frameSizeGlobal points in pixels or wavelength and clears the
        /// plot.
        /// </summary>
        public void initiateChartArea()
        {
            xaxisGlobal = new double[frameSizeGlobal];
            for (int i = 0; i < frameSizeGlobal; i++)
            {
                if (showPixels)
                    xaxisGlobal[i] = i;
                else
                    xaxisGlobal[i] = A * (i * i) + B * (i) + C;
            }
            foreach (Series series in chart1.Series)
                series.Points.Clear();
            setupXAxis();
        }

        /// <summary>
        /// Fits the chart's X limits to the range of xaxisGlobal.
        /// </summary>
        public void setupXAxis()
        {
            if (xaxisGlobal == null || xaxisGlobal.Length < 2)
                return;
            chart1.ChartAreas["ChartArea1"].AxisX.Minimum = Math.Floor(xaxisGlobal.Min());
            chart1.ChartAreas["ChartArea1"].AxisX.Maximum = Math.Ceiling(xaxisGlobal.Max());
        }

        /// <summary>
        /// Sets the X scale again after a zoom reset or a change of view.
        /// </summary>
        public void setXAxisScale()
        {
            setupXAxis();
        }

        /// <summary>
        /// What Stop restores once a single collect has ended.
        /// </summary>
        public void enableButtons()
        {
            BContFG.Enabled = true;
            BSingleFG.Enabled = true;
            buttonCooling.Enabled = true;
            buttonCalibrate.Enabled = true;
            buttonStop.Enabled = false;
            CBCameraSelect.Enabled = true;
        }

        /// <summary>
        /// Enables Stop only once the Mity worker has started its camera, since stopping a camera
        /// that was never started stalls the program.
        /// </summary>
        public void delayedStopEnable()
        {
            System.Windows.Forms.Timer stopEnableTimer = new System.Windows.Forms.Timer { Interval = 100 };
            int cameraIndex = selectedCameraIndex;
            stopEnableTimer.Tick += (timer, tick) =>
            {
                bool running = workThread != null && workThread.IsAlive;
                if (cameraStarted[cameraIndex] || !running)
                {
                    stopEnableTimer.Stop();
                    stopEnableTimer.Dispose();
                    // A single collect that has already ended leaves Stop off.
                    buttonStop.Enabled = cameraStarted[cameraIndex] && running && !collectBreak;
                }
            };
            stopEnableTimer.Start();
        }

        /// <summary>
        /// Stops Mightex frame grabbing and releases the driver.
        /// </summary>
        private void CleanUpResources()
        {
            if (_startedContFG)
            {
                myUSBCam.StopFrameGrab();
                _startedContFG = false;
            }
            if (_camEngineStarted)
            {
                myUSBCam.StopCameraEngine();
                _camEngineStarted = false;
            }
        }

        private void buttonTestCamera_Click(object sender, EventArgs e)
        {
            // The four self-tests append to one log, TestCam.log in the user's application data.
            TestCam testCam = new TestCam();
            testCam.TestMightex();
            testCam.TestMity();
            testCam.TestAndor();
            testCam.TestFli();
        }
    }
}
