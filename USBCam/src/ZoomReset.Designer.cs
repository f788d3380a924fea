namespace USBCam
{
    partial class ZoomReset
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series4 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series5 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusCamera = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusFrameCount = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusExposureTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusPixelAverage = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusCooling = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusDate = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.GBCameraSelect = new System.Windows.Forms.GroupBox();
            this.CBCameraSelect = new System.Windows.Forms.ComboBox();
            this.buttonTestCamera = new System.Windows.Forms.Button();
            this.buttonGalactica = new System.Windows.Forms.Button();
            this.buttonFX3 = new System.Windows.Forms.Button();
            this.buttonStartTSS = new System.Windows.Forms.Button();
            this.buttonAddMity = new System.Windows.Forms.Button();
            this.buttonMityStart = new System.Windows.Forms.Button();
            this.groupBoxAcquisition = new System.Windows.Forms.GroupBox();
            this.labelExposure = new System.Windows.Forms.Label();
            this.NUpDownExposureTime = new System.Windows.Forms.NumericUpDown();
            this.labelAveraging = new System.Windows.Forms.Label();
            this.numericUpDownNumExp = new System.Windows.Forms.NumericUpDown();
            this.labelInterexposure = new System.Windows.Forms.Label();
            this.NUpDownInterexposureTime = new System.Windows.Forms.NumericUpDown();
            this.filterCosmicRaysCheckBox = new System.Windows.Forms.CheckBox();
            this.BSingleFG = new System.Windows.Forms.Button();
            this.BContFG = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.buttonCooling = new System.Windows.Forms.Button();
            this.checkBoxCooling = new System.Windows.Forms.CheckBox();
            this.numericUpDownCooling = new System.Windows.Forms.NumericUpDown();
            this.groupBoxProcessing = new System.Windows.Forms.GroupBox();
            this.buttonBaseCor = new System.Windows.Forms.Button();
            this.loadBaselineButton = new System.Windows.Forms.Button();
            this.loadOverlayButton = new System.Windows.Forms.Button();
            this.checkBoxBaseCor = new System.Windows.Forms.CheckBox();
            this.checkBoxBaseCorView = new System.Windows.Forms.CheckBox();
            this.overplotCheckBox = new System.Windows.Forms.CheckBox();
            this.checkBoxAxesChange = new System.Windows.Forms.CheckBox();
            this.buttonCalibrate = new System.Windows.Forms.Button();
            this.checkBoxWaveNumber = new System.Windows.Forms.CheckBox();
            this.peakFindingButton = new System.Windows.Forms.Button();
            this.peakStatisticsButton = new System.Windows.Forms.Button();
            this.calibrateButton = new System.Windows.Forms.Button();
            this.groupBoxSave = new System.Windows.Forms.GroupBox();
            this.buttonSaveData = new System.Windows.Forms.Button();
            this.buttonSaveRaw = new System.Windows.Forms.Button();
            this.labelDelta = new System.Windows.Forms.Label();
            this.numericUpDownDelta = new System.Windows.Forms.NumericUpDown();
            this.buttonMultiSave = new System.Windows.Forms.Button();
            this.buttonMultiFileSave = new System.Windows.Forms.Button();
            this.buttonPlotImage = new System.Windows.Forms.Button();
            this.buttonSaveSettings = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelProgBar = new System.Windows.Forms.Label();
            this.groupBoxView = new System.Windows.Forms.GroupBox();
            this.buttonZoomReset = new System.Windows.Forms.Button();
            this.buttonColors = new System.Windows.Forms.Button();
            this.buttonGrid = new System.Windows.Forms.Button();
            this.saveFileDialogGen = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.GBCameraSelect.SuspendLayout();
            this.groupBoxAcquisition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NUpDownExposureTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNumExp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NUpDownInterexposureTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCooling)).BeginInit();
            this.groupBoxProcessing.SuspendLayout();
            this.groupBoxSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDelta)).BeginInit();
            this.groupBoxView.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.AutoScroll = true;
            this.splitContainer1.Panel1.Controls.Add(this.GBCameraSelect);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxAcquisition);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxProcessing);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxSave);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Panel2.Controls.Add(this.chart1);
            this.splitContainer1.Size = new System.Drawing.Size(1264, 728);
            this.splitContainer1.SplitterDistance = 360;
            this.splitContainer1.TabIndex = 0;
            this.GBCameraSelect.Controls.Add(this.CBCameraSelect);
            this.GBCameraSelect.Controls.Add(this.buttonTestCamera);
            this.GBCameraSelect.Controls.Add(this.buttonGalactica);
            this.GBCameraSelect.Controls.Add(this.buttonFX3);
            this.GBCameraSelect.Controls.Add(this.buttonStartTSS);
            this.GBCameraSelect.Controls.Add(this.buttonAddMity);
            this.GBCameraSelect.Controls.Add(this.buttonMityStart);
            this.groupBoxAcquisition.Controls.Add(this.labelExposure);
            this.groupBoxAcquisition.Controls.Add(this.NUpDownExposureTime);
            this.groupBoxAcquisition.Controls.Add(this.labelAveraging);
            this.groupBoxAcquisition.Controls.Add(this.numericUpDownNumExp);
            this.groupBoxAcquisition.Controls.Add(this.labelInterexposure);
            this.groupBoxAcquisition.Controls.Add(this.NUpDownInterexposureTime);
            this.groupBoxAcquisition.Controls.Add(this.filterCosmicRaysCheckBox);
            this.groupBoxAcquisition.Controls.Add(this.BSingleFG);
            this.groupBoxAcquisition.Controls.Add(this.BContFG);
            this.groupBoxAcquisition.Controls.Add(this.buttonStop);
            this.groupBoxAcquisition.Controls.Add(this.buttonCooling);
            this.groupBoxAcquisition.Controls.Add(this.checkBoxCooling);
            this.groupBoxAcquisition.Controls.Add(this.numericUpDownCooling);
            this.groupBoxProcessing.Controls.Add(this.buttonBaseCor);
            this.groupBoxProcessing.Controls.Add(this.loadBaselineButton);
            this.groupBoxProcessing.Controls.Add(this.loadOverlayButton);
            this.groupBoxProcessing.Controls.Add(this.checkBoxBaseCor);
            this.groupBoxProcessing.Controls.Add(this.checkBoxBaseCorView);
            this.groupBoxProcessing.Controls.Add(this.overplotCheckBox);
            this.groupBoxProcessing.Controls.Add(this.checkBoxAxesChange);
            this.groupBoxProcessing.Controls.Add(this.buttonCalibrate);
            this.groupBoxProcessing.Controls.Add(this.checkBoxWaveNumber);
            this.groupBoxProcessing.Controls.Add(this.peakFindingButton);
            this.groupBoxProcessing.Controls.Add(this.peakStatisticsButton);
            this.groupBoxProcessing.Controls.Add(this.calibrateButton);
            this.groupBoxSave.Controls.Add(this.buttonSaveData);
            this.groupBoxSave.Controls.Add(this.buttonSaveRaw);
            this.groupBoxSave.Controls.Add(this.labelDelta);
            this.groupBoxSave.Controls.Add(this.numericUpDownDelta);
            this.groupBoxSave.Controls.Add(this.buttonMultiSave);
            this.groupBoxSave.Controls.Add(this.buttonMultiFileSave);
            this.groupBoxSave.Controls.Add(this.buttonPlotImage);
            this.groupBoxSave.Controls.Add(this.buttonSaveSettings);
            this.groupBoxSave.Controls.Add(this.progressBar1);
            this.groupBoxSave.Controls.Add(this.labelProgBar);
            this.groupBoxView.Controls.Add(this.buttonZoomReset);
            this.groupBoxView.Controls.Add(this.buttonColors);
            this.groupBoxView.Controls.Add(this.buttonGrid);
            // 
            // chart1
            // 
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Black;
            chartArea1.AxisX.MinorGrid.LineColor = System.Drawing.Color.Black;
            chartArea1.AxisX.Title = "Pixel Number";
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.Black;
            chartArea1.AxisY.MinorGrid.LineColor = System.Drawing.Color.Black;
            chartArea1.AxisY.Title = "Counts";
            chartArea1.AxisY2.Title = "Counts";
            chartArea1.BackColor = System.Drawing.Color.WhiteSmoke;
            chartArea1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            chartArea1.BackSecondaryColor = System.Drawing.Color.White;
            chartArea1.BorderColor = System.Drawing.Color.Black;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.Name = "ChartArea1";
            this.chart1.BackColor = System.Drawing.Color.White;
            this.chart1.ChartAreas.Add(chartArea1);
            this.chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Enabled = false;
            legend1.Name = "Legend1";
            this.chart1.Legends.Add(legend1);
            this.chart1.Location = new System.Drawing.Point(0, 0);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(122)))), ((int)(((byte)(17)))));
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chart1.Series.Add(series1);
            series2.ChartArea = "ChartArea1";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series2.Color = System.Drawing.Color.Green;
            series2.Legend = "Legend1";
            series2.Name = "Series2";
            this.chart1.Series.Add(series2);
            series3.ChartArea = "ChartArea1";
            series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series3.Color = System.Drawing.Color.Purple;
            series3.Legend = "Legend1";
            series3.Name = "Series3";
            this.chart1.Series.Add(series3);
            series4.ChartArea = "ChartArea1";
            series4.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series4.Color = System.Drawing.Color.Blue;
            series4.Legend = "Legend1";
            series4.Name = "Series4";
            this.chart1.Series.Add(series4);
            series5.ChartArea = "ChartArea1";
            series5.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series5.Color = System.Drawing.Color.Red;
            series5.Legend = "Legend1";
            series5.Name = "Series5";
            this.chart1.Series.Add(series5);
            this.chart1.Size = new System.Drawing.Size(956, 728);
            this.chart1.TabIndex = 0;
            this.chart1.Text = "chart1";
            this.chart1.AxisViewChanging += new System.EventHandler<System.Windows.Forms.DataVisualization.Charting.ViewEventArgs>(this.chart1_AxisViewChanging);
            // 
            // GBCameraSelect
            // 
            this.GBCameraSelect.Location = new System.Drawing.Point(6, 6);
            this.GBCameraSelect.Name = "GBCameraSelect";
            this.GBCameraSelect.Size = new System.Drawing.Size(290, 110);
            this.GBCameraSelect.TabIndex = 1;
            this.GBCameraSelect.Text = "Camera";
            // 
            // CBCameraSelect
            // 
            this.CBCameraSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CBCameraSelect.Location = new System.Drawing.Point(8, 19);
            this.CBCameraSelect.Name = "CBCameraSelect";
            this.CBCameraSelect.Size = new System.Drawing.Size(274, 21);
            this.CBCameraSelect.TabIndex = 2;
            this.CBCameraSelect.SelectionChangeCommitted += new System.EventHandler(this.CBCameraSelect_SelectionChangeCommitted);
            // 
            // buttonTestCamera
            // 
            this.buttonTestCamera.Location = new System.Drawing.Point(8, 46);
            this.buttonTestCamera.Name = "buttonTestCamera";
            this.buttonTestCamera.Size = new System.Drawing.Size(88, 23);
            this.buttonTestCamera.TabIndex = 3;
            this.buttonTestCamera.Text = "Test Camera";
            this.buttonTestCamera.UseVisualStyleBackColor = true;
            this.buttonTestCamera.Click += new System.EventHandler(this.buttonTestCamera_Click);
            // 
            // buttonGalactica
            // 
            this.buttonGalactica.Location = new System.Drawing.Point(101, 46);
            this.buttonGalactica.Name = "buttonGalactica";
            this.buttonGalactica.Size = new System.Drawing.Size(88, 23);
            this.buttonGalactica.TabIndex = 4;
            this.buttonGalactica.Text = "Galactica";
            this.buttonGalactica.UseVisualStyleBackColor = true;
            this.buttonGalactica.Click += new System.EventHandler(this.buttonGalactica_Click);
            // 
            // buttonFX3
            // 
            this.buttonFX3.Location = new System.Drawing.Point(194, 46);
            this.buttonFX3.Name = "buttonFX3";
            this.buttonFX3.Size = new System.Drawing.Size(88, 23);
            this.buttonFX3.TabIndex = 5;
            this.buttonFX3.Text = "FX3 Board";
            this.buttonFX3.UseVisualStyleBackColor = true;
            this.buttonFX3.Click += new System.EventHandler(this.buttonFX3_Click);
            // 
            // buttonStartTSS
            // 
            this.buttonStartTSS.Location = new System.Drawing.Point(8, 75);
            this.buttonStartTSS.Name = "buttonStartTSS";
            this.buttonStartTSS.Size = new System.Drawing.Size(88, 23);
            this.buttonStartTSS.TabIndex = 6;
            this.buttonStartTSS.Text = "Start TSS";
            this.buttonStartTSS.UseVisualStyleBackColor = true;
            this.buttonStartTSS.Click += new System.EventHandler(this.buttonStartTSS_Click);
            // 
            // buttonAddMity
            // 
            this.buttonAddMity.Location = new System.Drawing.Point(101, 75);
            this.buttonAddMity.Name = "buttonAddMity";
            this.buttonAddMity.Size = new System.Drawing.Size(88, 23);
            this.buttonAddMity.TabIndex = 7;
            this.buttonAddMity.Text = "Add MITY";
            this.buttonAddMity.UseVisualStyleBackColor = true;
            this.buttonAddMity.Click += new System.EventHandler(this.buttonAddMity_Click);
            // 
            // buttonMityStart
            // 
            this.buttonMityStart.Location = new System.Drawing.Point(194, 75);
            this.buttonMityStart.Name = "buttonMityStart";
            this.buttonMityStart.Size = new System.Drawing.Size(88, 23);
            this.buttonMityStart.TabIndex = 8;
            this.buttonMityStart.Text = "Start MITY";
            this.buttonMityStart.UseVisualStyleBackColor = true;
            this.buttonMityStart.Click += new System.EventHandler(this.buttonMityStart_Click);
            // 
            // groupBoxAcquisition
            // 
            this.groupBoxAcquisition.Location = new System.Drawing.Point(6, 120);
            this.groupBoxAcquisition.Name = "groupBoxAcquisition";
            this.groupBoxAcquisition.Size = new System.Drawing.Size(290, 190);
            this.groupBoxAcquisition.TabIndex = 9;
            this.groupBoxAcquisition.Text = "Acquisition";
            this.groupBoxAcquisition.Enabled = false;
            // 
            // labelExposure
            // 
            this.labelExposure.AutoSize = true;
            this.labelExposure.Location = new System.Drawing.Point(8, 22);
            this.labelExposure.Name = "labelExposure";
            this.labelExposure.Size = new System.Drawing.Size(80, 13);
            this.labelExposure.TabIndex = 10;
            this.labelExposure.Text = "Exposure (ms)";
            // 
            // NUpDownExposureTime
            // 
            this.NUpDownExposureTime.Location = new System.Drawing.Point(150, 20);
            this.NUpDownExposureTime.Name = "NUpDownExposureTime";
            this.NUpDownExposureTime.Size = new System.Drawing.Size(132, 20);
            this.NUpDownExposureTime.TabIndex = 11;
            this.NUpDownExposureTime.Maximum = new decimal(new int[] { 600000, 0, 0, 0 });
            this.NUpDownExposureTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.NUpDownExposureTime.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.NUpDownExposureTime.ValueChanged += new System.EventHandler(this.NUpDownExposureTime_ValueChanged);
            this.NUpDownExposureTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NUpDownExposureTime_KeyDown);
            this.NUpDownExposureTime.Validated += new System.EventHandler(this.NUpDownExposureTime_Validated);
            // 
            // labelAveraging
            // 
            this.labelAveraging.AutoSize = true;
            this.labelAveraging.Location = new System.Drawing.Point(8, 48);
            this.labelAveraging.Name = "labelAveraging";
            this.labelAveraging.Size = new System.Drawing.Size(80, 13);
            this.labelAveraging.TabIndex = 12;
            this.labelAveraging.Text = "Averaging";
            // 
            // numericUpDownNumExp
            // 
            this.numericUpDownNumExp.Location = new System.Drawing.Point(150, 46);
            this.numericUpDownNumExp.Name = "numericUpDownNumExp";
            this.numericUpDownNumExp.Size = new System.Drawing.Size(132, 20);
            this.numericUpDownNumExp.TabIndex = 13;
            this.numericUpDownNumExp.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numericUpDownNumExp.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownNumExp.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownNumExp.ValueChanged += new System.EventHandler(this.numericUpDownNumExp_ValueChanged);
            this.numericUpDownNumExp.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDownNumExp_KeyDown);
            this.numericUpDownNumExp.Validated += new System.EventHandler(this.numericUpDownNumExp_Validated);
            // 
            // labelInterexposure
            // 
            this.labelInterexposure.AutoSize = true;
            this.labelInterexposure.Location = new System.Drawing.Point(8, 74);
            this.labelInterexposure.Name = "labelInterexposure";
            this.labelInterexposure.Size = new System.Drawing.Size(80, 13);
            this.labelInterexposure.TabIndex = 14;
            this.labelInterexposure.Text = "Inter-exposure (ms)";
            // 
            // NUpDownInterexposureTime
            // 
            this.NUpDownInterexposureTime.Location = new System.Drawing.Point(150, 72);
            this.NUpDownInterexposureTime.Name = "NUpDownInterexposureTime";
            this.NUpDownInterexposureTime.Size = new System.Drawing.Size(132, 20);
            this.NUpDownInterexposureTime.TabIndex = 15;
            this.NUpDownInterexposureTime.Maximum = new decimal(new int[] { 600000, 0, 0, 0 });
            this.NUpDownInterexposureTime.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.NUpDownInterexposureTime.Value = new decimal(new int[] { 0, 0, 0, 0 });
            this.NUpDownInterexposureTime.ValueChanged += new System.EventHandler(this.NUpDownInterexposureTime_ValueChanged);
            this.NUpDownInterexposureTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NUpDownInterexposureTime_KeyDown);
            this.NUpDownInterexposureTime.Validated += new System.EventHandler(this.NUpDownInterexposureTime_Validated);
            // 
            // filterCosmicRaysCheckBox
            // 
            this.filterCosmicRaysCheckBox.AutoSize = true;
            this.filterCosmicRaysCheckBox.Location = new System.Drawing.Point(8, 98);
            this.filterCosmicRaysCheckBox.Name = "filterCosmicRaysCheckBox";
            this.filterCosmicRaysCheckBox.Size = new System.Drawing.Size(150, 17);
            this.filterCosmicRaysCheckBox.TabIndex = 16;
            this.filterCosmicRaysCheckBox.Text = "Cosmic ray filter";
            this.filterCosmicRaysCheckBox.UseVisualStyleBackColor = true;
            this.filterCosmicRaysCheckBox.CheckedChanged += new System.EventHandler(this.filterCosmicRaysCheckBox_CheckedChanged);
            // 
            // BSingleFG
            // 
            this.BSingleFG.Location = new System.Drawing.Point(8, 121);
            this.BSingleFG.Name = "BSingleFG";
            this.BSingleFG.Size = new System.Drawing.Size(88, 23);
            this.BSingleFG.TabIndex = 17;
            this.BSingleFG.Text = "Single";
            this.BSingleFG.UseVisualStyleBackColor = true;
            this.BSingleFG.Click += new System.EventHandler(this.BSingleFG_Click);
            // 
            // BContFG
            // 
            this.BContFG.Location = new System.Drawing.Point(101, 121);
            this.BContFG.Name = "BContFG";
            this.BContFG.Size = new System.Drawing.Size(88, 23);
            this.BContFG.TabIndex = 18;
            this.BContFG.Text = "Continuous";
            this.BContFG.UseVisualStyleBackColor = true;
            this.BContFG.Click += new System.EventHandler(this.BContFG_Click);
            // 
            // buttonStop
            // 
            this.buttonStop.Location = new System.Drawing.Point(194, 121);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(88, 23);
            this.buttonStop.TabIndex = 19;
            this.buttonStop.Text = "Stop";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Enabled = false;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // buttonCooling
            // 
            this.buttonCooling.Location = new System.Drawing.Point(8, 153);
            this.buttonCooling.Name = "buttonCooling";
            this.buttonCooling.Size = new System.Drawing.Size(88, 23);
            this.buttonCooling.TabIndex = 20;
            this.buttonCooling.Text = "Cooling...";
            this.buttonCooling.UseVisualStyleBackColor = true;
            this.buttonCooling.Click += new System.EventHandler(this.buttonCooling_Click);
            // 
            // checkBoxCooling
            // 
            this.checkBoxCooling.AutoSize = true;
            this.checkBoxCooling.Location = new System.Drawing.Point(101, 156);
            this.checkBoxCooling.Name = "checkBoxCooling";
            this.checkBoxCooling.Size = new System.Drawing.Size(80, 17);
            this.checkBoxCooling.TabIndex = 21;
            this.checkBoxCooling.Text = "Cooling";
            this.checkBoxCooling.UseVisualStyleBackColor = true;
            this.checkBoxCooling.CheckedChanged += new System.EventHandler(this.checkBoxCooling_CheckedChanged);
            // 
            // numericUpDownCooling
            // 
            this.numericUpDownCooling.Location = new System.Drawing.Point(194, 155);
            this.numericUpDownCooling.Name = "numericUpDownCooling";
            this.numericUpDownCooling.Size = new System.Drawing.Size(88, 20);
            this.numericUpDownCooling.TabIndex = 22;
            this.numericUpDownCooling.Maximum = new decimal(new int[] { 25, 0, 0, 0 });
            this.numericUpDownCooling.Minimum = new decimal(new int[] { 80, 0, 0, -2147483648 });
            this.numericUpDownCooling.ValueChanged += new System.EventHandler(this.numericUpDownCooling_ValueChanged);
            // 
            // groupBoxProcessing
            // 
            this.groupBoxProcessing.Location = new System.Drawing.Point(6, 314);
            this.groupBoxProcessing.Name = "groupBoxProcessing";
            this.groupBoxProcessing.Size = new System.Drawing.Size(290, 190);
            this.groupBoxProcessing.TabIndex = 23;
            this.groupBoxProcessing.Text = "Processing";
            this.groupBoxProcessing.Enabled = false;
            // 
            // buttonBaseCor
            // 
            this.buttonBaseCor.Location = new System.Drawing.Point(8, 19);
            this.buttonBaseCor.Name = "buttonBaseCor";
            this.buttonBaseCor.Size = new System.Drawing.Size(88, 23);
            this.buttonBaseCor.TabIndex = 24;
            this.buttonBaseCor.Text = "Take Baseline";
            this.buttonBaseCor.UseVisualStyleBackColor = true;
            this.buttonBaseCor.Enabled = false;
            this.buttonBaseCor.Click += new System.EventHandler(this.buttonBaseCor_Click);
            // 
            // loadBaselineButton
            // 
            this.loadBaselineButton.Location = new System.Drawing.Point(101, 19);
            this.loadBaselineButton.Name = "loadBaselineButton";
            this.loadBaselineButton.Size = new System.Drawing.Size(88, 23);
            this.loadBaselineButton.TabIndex = 25;
            this.loadBaselineButton.Text = "Load Baseline";
            this.loadBaselineButton.UseVisualStyleBackColor = true;
            this.loadBaselineButton.Click += new System.EventHandler(this.loadBaselineButton_Click);
            // 
            // loadOverlayButton
            // 
            this.loadOverlayButton.Location = new System.Drawing.Point(194, 19);
            this.loadOverlayButton.Name = "loadOverlayButton";
            this.loadOverlayButton.Size = new System.Drawing.Size(88, 23);
            this.loadOverlayButton.TabIndex = 26;
            this.loadOverlayButton.Text = "Load Overlay";
            this.loadOverlayButton.UseVisualStyleBackColor = true;
            this.loadOverlayButton.Click += new System.EventHandler(this.loadOverlayButton_Click);
            // 
            // checkBoxBaseCor
            // 
            this.checkBoxBaseCor.AutoSize = true;
            this.checkBoxBaseCor.Location = new System.Drawing.Point(8, 48);
            this.checkBoxBaseCor.Name = "checkBoxBaseCor";
            this.checkBoxBaseCor.Size = new System.Drawing.Size(120, 17);
            this.checkBoxBaseCor.TabIndex = 27;
            this.checkBoxBaseCor.Text = "Baseline correction";
            this.checkBoxBaseCor.UseVisualStyleBackColor = true;
            this.checkBoxBaseCor.Enabled = false;
            // 
            // checkBoxBaseCorView
            // 
            this.checkBoxBaseCorView.AutoSize = true;
            this.checkBoxBaseCorView.Location = new System.Drawing.Point(150, 48);
            this.checkBoxBaseCorView.Name = "checkBoxBaseCorView";
            this.checkBoxBaseCorView.Size = new System.Drawing.Size(120, 17);
            this.checkBoxBaseCorView.TabIndex = 28;
            this.checkBoxBaseCorView.Text = "Show baseline";
            this.checkBoxBaseCorView.UseVisualStyleBackColor = true;
            this.checkBoxBaseCorView.Enabled = false;
            this.checkBoxBaseCorView.CheckedChanged += new System.EventHandler(this.checkBoxBaseCorView_CheckedChanged);
            // 
            // overplotCheckBox
            // 
            this.overplotCheckBox.AutoSize = true;
            this.overplotCheckBox.Location = new System.Drawing.Point(8, 71);
            this.overplotCheckBox.Name = "overplotCheckBox";
            this.overplotCheckBox.Size = new System.Drawing.Size(120, 17);
            this.overplotCheckBox.TabIndex = 29;
            this.overplotCheckBox.Text = "Show overlay";
            this.overplotCheckBox.UseVisualStyleBackColor = true;
            this.overplotCheckBox.Enabled = false;
            this.overplotCheckBox.CheckedChanged += new System.EventHandler(this.overplotCheckBox_CheckedChanged);
            // 
            // checkBoxAxesChange
            // 
            this.checkBoxAxesChange.AutoSize = true;
            this.checkBoxAxesChange.Location = new System.Drawing.Point(150, 71);
            this.checkBoxAxesChange.Name = "checkBoxAxesChange";
            this.checkBoxAxesChange.Size = new System.Drawing.Size(120, 17);
            this.checkBoxAxesChange.TabIndex = 30;
            this.checkBoxAxesChange.Text = "Reverse spectrum";
            this.checkBoxAxesChange.UseVisualStyleBackColor = true;
            this.checkBoxAxesChange.CheckedChanged += new System.EventHandler(this.checkBoxAxesChange_CheckedChanged);
            // 
            // buttonCalibrate
            // 
            this.buttonCalibrate.Location = new System.Drawing.Point(8, 96);
            this.buttonCalibrate.Name = "buttonCalibrate";
            this.buttonCalibrate.Size = new System.Drawing.Size(135, 23);
            this.buttonCalibrate.TabIndex = 31;
            this.buttonCalibrate.Text = "X Calibration...";
            this.buttonCalibrate.UseVisualStyleBackColor = true;
            this.buttonCalibrate.Click += new System.EventHandler(this.buttonCalibrate_Click);
            // 
            // checkBoxWaveNumber
            // 
            this.checkBoxWaveNumber.AutoSize = true;
            this.checkBoxWaveNumber.Location = new System.Drawing.Point(150, 99);
            this.checkBoxWaveNumber.Name = "checkBoxWaveNumber";
            this.checkBoxWaveNumber.Size = new System.Drawing.Size(120, 17);
            this.checkBoxWaveNumber.TabIndex = 32;
            this.checkBoxWaveNumber.Text = "Wavenumber (cm^-1)";
            this.checkBoxWaveNumber.UseVisualStyleBackColor = true;
            this.checkBoxWaveNumber.Enabled = false;
            this.checkBoxWaveNumber.CheckedChanged += new System.EventHandler(this.checkBoxWaveNumber_CheckedChanged);
            // 
            // peakFindingButton
            // 
            this.peakFindingButton.Location = new System.Drawing.Point(8, 127);
            this.peakFindingButton.Name = "peakFindingButton";
            this.peakFindingButton.Size = new System.Drawing.Size(135, 23);
            this.peakFindingButton.TabIndex = 33;
            this.peakFindingButton.Text = "Peak Finding...";
            this.peakFindingButton.UseVisualStyleBackColor = true;
            this.peakFindingButton.Click += new System.EventHandler(this.peakFindingButton_Click);
            // 
            // peakStatisticsButton
            // 
            this.peakStatisticsButton.Location = new System.Drawing.Point(147, 127);
            this.peakStatisticsButton.Name = "peakStatisticsButton";
            this.peakStatisticsButton.Size = new System.Drawing.Size(135, 23);
            this.peakStatisticsButton.TabIndex = 34;
            this.peakStatisticsButton.Text = "Peak Statistics";
            this.peakStatisticsButton.UseVisualStyleBackColor = true;
            this.peakStatisticsButton.Enabled = false;
            this.peakStatisticsButton.Click += new System.EventHandler(this.peakStatisticsButton_Click);
            // 
            // calibrateButton
            // 
            this.calibrateButton.Location = new System.Drawing.Point(8, 156);
            this.calibrateButton.Name = "calibrateButton";
            this.calibrateButton.Size = new System.Drawing.Size(274, 23);
            this.calibrateButton.TabIndex = 35;
            this.calibrateButton.Text = "Calibrate from Peaks";
            this.calibrateButton.UseVisualStyleBackColor = true;
            this.calibrateButton.Enabled = false;
            this.calibrateButton.Click += new System.EventHandler(this.calibrateButton_Click);
            // 
            // groupBoxSave
            // 
            this.groupBoxSave.Location = new System.Drawing.Point(6, 508);
            this.groupBoxSave.Name = "groupBoxSave";
            this.groupBoxSave.Size = new System.Drawing.Size(290, 160);
            this.groupBoxSave.TabIndex = 36;
            this.groupBoxSave.Text = "Save";
            // 
            // buttonSaveData
            // 
            this.buttonSaveData.Location = new System.Drawing.Point(8, 19);
            this.buttonSaveData.Name = "buttonSaveData";
            this.buttonSaveData.Size = new System.Drawing.Size(135, 23);
            this.buttonSaveData.TabIndex = 37;
            this.buttonSaveData.Text = "Save Data";
            this.buttonSaveData.UseVisualStyleBackColor = true;
            this.buttonSaveData.Click += new System.EventHandler(this.buttonSaveData_Click);
            // 
            // buttonSaveRaw
            // 
            this.buttonSaveRaw.Location = new System.Drawing.Point(147, 19);
            this.buttonSaveRaw.Name = "buttonSaveRaw";
            this.buttonSaveRaw.Size = new System.Drawing.Size(135, 23);
            this.buttonSaveRaw.TabIndex = 38;
            this.buttonSaveRaw.Text = "Save Raw Data";
            this.buttonSaveRaw.UseVisualStyleBackColor = true;
            this.buttonSaveRaw.Click += new System.EventHandler(this.buttonSaveRaw_Click);
            // 
            // labelDelta
            // 
            this.labelDelta.AutoSize = true;
            this.labelDelta.Location = new System.Drawing.Point(8, 51);
            this.labelDelta.Name = "labelDelta";
            this.labelDelta.Size = new System.Drawing.Size(80, 13);
            this.labelDelta.TabIndex = 39;
            this.labelDelta.Text = "Series count";
            // 
            // numericUpDownDelta
            // 
            this.numericUpDownDelta.Location = new System.Drawing.Point(150, 49);
            this.numericUpDownDelta.Name = "numericUpDownDelta";
            this.numericUpDownDelta.Size = new System.Drawing.Size(132, 20);
            this.numericUpDownDelta.TabIndex = 40;
            this.numericUpDownDelta.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numericUpDownDelta.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownDelta.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // buttonMultiSave
            // 
            this.buttonMultiSave.Location = new System.Drawing.Point(8, 75);
            this.buttonMultiSave.Name = "buttonMultiSave";
            this.buttonMultiSave.Size = new System.Drawing.Size(135, 23);
            this.buttonMultiSave.TabIndex = 41;
            this.buttonMultiSave.Text = "Series, One File";
            this.buttonMultiSave.UseVisualStyleBackColor = true;
            this.buttonMultiSave.Click += new System.EventHandler(this.buttonMultiSave_Click);
            // 
            // buttonMultiFileSave
            // 
            this.buttonMultiFileSave.Location = new System.Drawing.Point(147, 75);
            this.buttonMultiFileSave.Name = "buttonMultiFileSave";
            this.buttonMultiFileSave.Size = new System.Drawing.Size(135, 23);
            this.buttonMultiFileSave.TabIndex = 42;
            this.buttonMultiFileSave.Text = "Series, Separate Files";
            this.buttonMultiFileSave.UseVisualStyleBackColor = true;
            this.buttonMultiFileSave.Click += new System.EventHandler(this.buttonMultiFileSave_Click);
            // 
            // buttonPlotImage
            // 
            this.buttonPlotImage.Location = new System.Drawing.Point(8, 104);
            this.buttonPlotImage.Name = "buttonPlotImage";
            this.buttonPlotImage.Size = new System.Drawing.Size(135, 23);
            this.buttonPlotImage.TabIndex = 43;
            this.buttonPlotImage.Text = "Save Plot as Image";
            this.buttonPlotImage.UseVisualStyleBackColor = true;
            this.buttonPlotImage.Click += new System.EventHandler(this.buttonPlotImage_Click);
            // 
            // buttonSaveSettings
            // 
            this.buttonSaveSettings.Location = new System.Drawing.Point(147, 104);
            this.buttonSaveSettings.Name = "buttonSaveSettings";
            this.buttonSaveSettings.Size = new System.Drawing.Size(135, 23);
            this.buttonSaveSettings.TabIndex = 44;
            this.buttonSaveSettings.Text = "Save Settings";
            this.buttonSaveSettings.UseVisualStyleBackColor = true;
            this.buttonSaveSettings.Click += new System.EventHandler(this.buttonSaveSettings_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(8, 133);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(210, 18);
            this.progressBar1.TabIndex = 45;
            this.progressBar1.Visible = false;
            // 
            // labelProgBar
            // 
            this.labelProgBar.AutoSize = true;
            this.labelProgBar.Location = new System.Drawing.Point(222, 135);
            this.labelProgBar.Name = "labelProgBar";
            this.labelProgBar.Size = new System.Drawing.Size(60, 13);
            this.labelProgBar.TabIndex = 46;
            this.labelProgBar.Text = "Saving...";
            this.labelProgBar.Visible = false;
            // 
            // groupBoxView
            // 
            this.groupBoxView.Location = new System.Drawing.Point(6, 672);
            this.groupBoxView.Name = "groupBoxView";
            this.groupBoxView.Size = new System.Drawing.Size(290, 50);
            this.groupBoxView.TabIndex = 47;
            this.groupBoxView.Text = "View";
            // 
            // buttonZoomReset
            // 
            this.buttonZoomReset.Location = new System.Drawing.Point(8, 19);
            this.buttonZoomReset.Name = "buttonZoomReset";
            this.buttonZoomReset.Size = new System.Drawing.Size(88, 23);
            this.buttonZoomReset.TabIndex = 48;
            this.buttonZoomReset.Text = "Zoom Reset";
            this.buttonZoomReset.UseVisualStyleBackColor = true;
            this.buttonZoomReset.Click += new System.EventHandler(this.buttonZoomReset_Click);
            // 
            // buttonColors
            // 
            this.buttonColors.Location = new System.Drawing.Point(101, 19);
            this.buttonColors.Name = "buttonColors";
            this.buttonColors.Size = new System.Drawing.Size(88, 23);
            this.buttonColors.TabIndex = 49;
            this.buttonColors.Text = "Invert Colours";
            this.buttonColors.UseVisualStyleBackColor = true;
            this.buttonColors.Click += new System.EventHandler(this.buttonColors_Click);
            // 
            // buttonGrid
            // 
            this.buttonGrid.Location = new System.Drawing.Point(194, 19);
            this.buttonGrid.Name = "buttonGrid";
            this.buttonGrid.Size = new System.Drawing.Size(88, 23);
            this.buttonGrid.TabIndex = 50;
            this.buttonGrid.Text = "Grid";
            this.buttonGrid.UseVisualStyleBackColor = true;
            this.buttonGrid.Click += new System.EventHandler(this.buttonGrid_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusCamera,
            this.toolStripStatusFrameCount,
            this.toolStripStatusExposureTime,
            this.toolStripStatusPixelAverage,
            this.toolStripStatusCooling,
            this.toolStripStatusDate,
            this.toolStripStatusLabelVersion});
            this.statusStrip1.Location = new System.Drawing.Point(0, 728);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1264, 22);
            this.statusStrip1.TabIndex = 1;
            // 
            // toolStripStatusCamera
            // 
            this.toolStripStatusCamera.Name = "toolStripStatusCamera";
            this.toolStripStatusCamera.Text = "No camera selected";
            // 
            // toolStripStatusFrameCount
            // 
            this.toolStripStatusFrameCount.Name = "toolStripStatusFrameCount";
            this.toolStripStatusFrameCount.Text = "Frame Count: 0";
            // 
            // toolStripStatusExposureTime
            // 
            this.toolStripStatusExposureTime.Name = "toolStripStatusExposureTime";
            this.toolStripStatusExposureTime.Text = "Exposure Time (ms):";
            // 
            // toolStripStatusPixelAverage
            // 
            this.toolStripStatusPixelAverage.Name = "toolStripStatusPixelAverage";
            this.toolStripStatusPixelAverage.Text = "Pixel Average:";
            // 
            // toolStripStatusCooling
            // 
            this.toolStripStatusCooling.Name = "toolStripStatusCooling";
            this.toolStripStatusCooling.Text = "Cooling: NA";
            // 
            // toolStripStatusDate
            // 
            this.toolStripStatusDate.Name = "toolStripStatusDate";
            this.toolStripStatusDate.Text = "";
            // 
            // toolStripStatusLabelVersion
            // 
            this.toolStripStatusLabelVersion.Name = "toolStripStatusLabelVersion";
            this.toolStripStatusLabelVersion.Text = "Version";
            // 
            // ZoomReset
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 770);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "ZoomReset";
            this.Text = "USBCam";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FUSBCam_FormClosed);
            this.GBCameraSelect.ResumeLayout(false);
            this.GBCameraSelect.PerformLayout();
            this.groupBoxAcquisition.ResumeLayout(false);
            this.groupBoxAcquisition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NUpDownExposureTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNumExp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NUpDownInterexposureTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCooling)).EndInit();
            this.groupBoxProcessing.ResumeLayout(false);
            this.groupBoxProcessing.PerformLayout();
            this.groupBoxSave.ResumeLayout(false);
            this.groupBoxSave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDelta)).EndInit();
            this.groupBoxView.ResumeLayout(false);
            this.groupBoxView.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusCamera;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusFrameCount;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusExposureTime;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusPixelAverage;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusCooling;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusDate;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelVersion;
        private System.Windows.Forms.GroupBox GBCameraSelect;
        public System.Windows.Forms.ComboBox CBCameraSelect;
        private System.Windows.Forms.Button buttonTestCamera;
        private System.Windows.Forms.Button buttonGalactica;
        private System.Windows.Forms.Button buttonFX3;
        private System.Windows.Forms.Button buttonStartTSS;
        private System.Windows.Forms.Button buttonAddMity;
        private System.Windows.Forms.Button buttonMityStart;
        private System.Windows.Forms.GroupBox groupBoxAcquisition;
        private System.Windows.Forms.Label labelExposure;
        private System.Windows.Forms.NumericUpDown NUpDownExposureTime;
        private System.Windows.Forms.Label labelAveraging;
        private System.Windows.Forms.NumericUpDown numericUpDownNumExp;
        private System.Windows.Forms.Label labelInterexposure;
        private System.Windows.Forms.NumericUpDown NUpDownInterexposureTime;
        private System.Windows.Forms.CheckBox filterCosmicRaysCheckBox;
        public System.Windows.Forms.Button BSingleFG;
        public System.Windows.Forms.Button BContFG;
        public System.Windows.Forms.Button buttonStop;
        public System.Windows.Forms.Button buttonCooling;
        private System.Windows.Forms.CheckBox checkBoxCooling;
        private System.Windows.Forms.NumericUpDown numericUpDownCooling;
        private System.Windows.Forms.GroupBox groupBoxProcessing;
        private System.Windows.Forms.Button buttonBaseCor;
        private System.Windows.Forms.Button loadBaselineButton;
        private System.Windows.Forms.Button loadOverlayButton;
        private System.Windows.Forms.CheckBox checkBoxBaseCor;
        private System.Windows.Forms.CheckBox checkBoxBaseCorView;
        private System.Windows.Forms.CheckBox overplotCheckBox;
        private System.Windows.Forms.CheckBox checkBoxAxesChange;
        public System.Windows.Forms.Button buttonCalibrate;
        private System.Windows.Forms.CheckBox checkBoxWaveNumber;
        private System.Windows.Forms.Button peakFindingButton;
        private System.Windows.Forms.Button peakStatisticsButton;
        private System.Windows.Forms.Button calibrateButton;
        private System.Windows.Forms.GroupBox groupBoxSave;
        private System.Windows.Forms.Button buttonSaveData;
        private System.Windows.Forms.Button buttonSaveRaw;
        private System.Windows.Forms.Label labelDelta;
        private System.Windows.Forms.NumericUpDown numericUpDownDelta;
        private System.Windows.Forms.Button buttonMultiSave;
        private System.Windows.Forms.Button buttonMultiFileSave;
        private System.Windows.Forms.Button buttonPlotImage;
        private System.Windows.Forms.Button buttonSaveSettings;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelProgBar;
        private System.Windows.Forms.GroupBox groupBoxView;
        private System.Windows.Forms.Button buttonZoomReset;
        private System.Windows.Forms.Button buttonColors;
        private System.Windows.Forms.Button buttonGrid;
        private System.Windows.Forms.SaveFileDialog saveFileDialogGen;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    }
}
