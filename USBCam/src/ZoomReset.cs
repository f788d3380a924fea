/*
 * Draws each camera frame on the chart, converts the x axis between pixel, wavelength, wavenumber
 * and Raman shift scales, and writes frames to CSV or SPC files. All methods share form-level
 * fields: frame data (currentPlotGlobal, frameSizeGlobal, xaxisGlobal), the calibration A, B, C
 * and globalOffset, the baseline, and save state such as fileSaveWriter and seriesSaveActive.
 * Mightex frames enter through callbackMIGHTEX, which stores the frame and calls plotRefresh on
 * only some frames; plotRefresh also finishes pending Mightex stops and updates status, progress
 * and peak markers. Calibration changes are saved to the XML config and then go through
 * zoomResetScales before the chart is redrawn. Closing the form shuts down each kind of camera
 * whose count is above zero.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

using ATMCD32CS;

namespace USBCam
{
    public partial class ZoomReset : Form
    {
        #region Plotting
        public void plotRefresh()
        {
            // This guard returns before any control is touched. Every loop below reads indexes up
            // to frameSizeGlobal, so a missing or shorter buffer would otherwise throw.
            if (currentPlotGlobal == null || currentPlotGlobal.Length < frameSizeGlobal)
            {
                return;
            }
            // The buttons are enabled again on every refresh while collectBreak stays set. This
            // includes Mightex refreshes that are still waiting for averageCount to reach zero.
            if (this.collectBreak)
            {
                this.enableButtons();
            }
            // For Mightex, a pending break stops frame grabbing at once when averaging is off.
            // When averaging is on, it waits until averageCount is back to zero so a partial
            // average is not left behind.
            if (this.cameraSelection == camera.MIGHTEX)
            {
                if (this.collectBreak)
                {
                    if (this.numExposureGlobal == 1)
                    {
                        // collectBreak is cleared before the camera is stopped, so the next
                        // refresh does not repeat the stop. The grab flag and the camera's enabled
                        // entry are cleared with it.
                        this.collectBreak = false;
                        this.myUSBCam.StopFrameGrab();
                        _startedContFG = false;
                        this.cameraEnabled[selectedCameraIndex] = false;
                    }
                    else
                    {
                        if (this.averageCount == 0)
                        {
                            this.collectBreak = false;
                            this.myUSBCam.StopFrameGrab();
                            _startedContFG = false;
                            this.cameraEnabled[selectedCameraIndex] = false;
                        }
                    }
                }
            }
            // The check runs only after at least one frame has been counted. Any pixel at or below
            // 0, or at or above 65500, flags the frame, which sits just under the 16-bit ceiling
            // of 65535. The first hit breaks out, so one bad pixel is enough. Only the plotted
            // frameSizeGlobal pixels are judged, not the unused tail of a longer frame.
            bool saturated = false;
            if (framecountGlobal > 0)
            {
                for (int i = 0; i < frameSizeGlobal; i++)
                {
                    if (checkBoxBaseCor.Checked)
                    {
                        // With baseline correction on, the baseline is added back to the plotted
                        // value and the sum is judged. For example, a plotted 100 with a baseline
                        // of 65450 sums to 65550, so the frame is flagged.
                        // baselineCorrectionGlobal must then hold at least frameSizeGlobal values.
                        if ((currentPlotGlobal[i] + baselineCorrectionGlobal[i]) <= 0 || (currentPlotGlobal[i] + baselineCorrectionGlobal[i]) >= 65500)
                        {
                            saturated = true;
                            break;
                        }
                    }
                    else
                    {
                        if (currentPlotGlobal[i] <= 0 || currentPlotGlobal[i] >= 65500)
                        {
                            saturated = true;
                            break;
                        }
                    }
                }
            }

            toolStripStatusFrameCount.Text = "Frame Count: " + framecountGlobal;
            toolStripStatusExposureTime.Text = "Exposure Time (ms): " + exposureGlobal;

            if (saturated)
            {
                toolStripStatusPixelAverage.Text = "Saturation/Underflow Detected";
                toolStripStatusPixelAverage.BackColor = System.Drawing.Color.Red;
            }
            else
            {
                // N2 shows two decimals with group separators.
                toolStripStatusPixelAverage.Text = "Pixel Average: " + averageGlobal.ToString("N2");
                // The background is reset by copying the exposure label's color, so no fixed
                // default color is needed.
                toolStripStatusPixelAverage.BackColor = toolStripStatusExposureTime.BackColor;
            }
            // Series1 is rebuilt with exactly frameSizeGlobal points, so xaxisGlobal must be at
            // least that long.
            chart1.Series["Series1"].Points.Clear();
            for (int i = 0; i < frameSizeGlobal; i++)
            {
                chart1.Series["Series1"].Points.AddXY(xaxisGlobal[i], currentPlotGlobal[i]);
            }
            // Month and day are not zero-padded, while the time uses 24-hour HH:mm:ss.
            toolStripStatusDate.Text = DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + DateTime.Now.Day + " " + DateTime.Now.ToString("HH:mm:ss");
            // While a multi-save is running, the save controls are locked and the bar shows
            // seriesSaveCount out of numericUpDownDelta. Changing the count mid-run would move the
            // bar's maximum.
            if (seriesSaveActive)
            {
                progressBar1.Visible = true;
                labelProgBar.Visible = false;

                numericUpDownDelta.Enabled = false;
                buttonMultiSave.Enabled = false;
                buttonMultiFileSave.Enabled = false;
                buttonSaveData.Enabled = false;

                progressBar1.Minimum = 0;
                // ProgressBar throws if Value falls outside Minimum to Maximum, so seriesSaveCount
                // must stay between 0 and the numericUpDownDelta value.
                progressBar1.Maximum = (int)numericUpDownDelta.Value;
                progressBar1.Value = seriesSaveCount;
            }
            else
            {
                // When no series save is running, every save control is enabled again on each
                // refresh and the progress bar is hidden.
                buttonMultiSave.Enabled = true;
                buttonMultiFileSave.Enabled = true;
                buttonSaveData.Enabled = true;
                numericUpDownDelta.Enabled = true;
                progressBar1.Value = 0;
                progressBar1.Visible = false;
                labelProgBar.Visible = false;
            }

            try
            {
                // Adding a series whose name already exists throws, and the empty catch swallows
                // it. The Peaks series is therefore created on the first refresh and reused after
                // that.
                chart1.Series.Add("Peaks");
            }
            catch { }

            try
            {
                // Peaks is cleared on every refresh, even with peak finding off, so old markers
                // disappear once it is disabled.
                chart1.Series["Peaks"].Points.Clear();
            }
            catch { }

            if (peakFindingEnabled)
            {
                // The non-short-circuit & still evaluates all three null tests. The loop runs over
                // peakXAxisLocations and reads peakIntensities at the same index, so both arrays
                // need at least that length.
                if (!(peakPixelLocations == null) & !(peakIntensities == null) & !(peakXAxisLocations == null))
                {
                    for (int i = 0; i < peakXAxisLocations.Length; i++)
                    {
                        chart1.Series["Peaks"].Points.AddXY(peakXAxisLocations[i], peakIntensities[i]);
                        // Each peak is labeled with its index in the peak arrays, starting at 0.
                        chart1.Series["Peaks"].Points[i].Label = "" + i;
                        chart1.Series["Peaks"].SetCustomProperty("PixelPointWidth", "" + 5);
                    }
                }
                // Peak markers take the color of Series1, and their labels take the color of the
                // x-axis labels.
                chart1.Series["Peaks"].Color = chart1.Series["Series1"].Color;
                chart1.Series["Peaks"].LabelForeColor = chart1.ChartAreas["ChartArea1"].AxisX.LabelStyle.ForeColor;
            }
            chart1.Update();
            if (this.cameraSelection == camera.ANDOR)
            {
                // andorReady is set only after the chart has been updated for this frame.
                this.andorReady = true;
            }
        }
        #endregion


        /// <summary>
        /// Stop the Avantes device
        /// </summary>
        private void stopAvantes()
        {
            // The device is activated again to get a handle before stopping, and AVS_Done is
            // called whether or not the stop succeeded. An invalid handle (1000) is not stopped, as
            // in avantesRealtimeGrab.stopAvantes; a non-zero return is only reported.
            AVS5216.AvsIdentityType deviceIdentity = new AVS5216.AvsIdentityType();
            // The handle returned here replaces whatever m_DeviceHandle held before.
            m_DeviceHandle = (long)AVS5216.AVS_Activate(ref deviceIdentity);
            int ret = m_DeviceHandle != 1000 ? AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandle) : 0;
            if (0 != ret)
            {
                MessageBox.Show("Error " + ret, "Avantes", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            AVS5216.AVS_Done();
        }

        private void NUpDownExposureTime_ValueChanged(object sender, EventArgs e)
        {
            // Assigning a rounded value raises ValueChanged again. For example, 12.6 becomes 13,
            // and the second pass finds 13 already whole, so there is no further change and the
            // recursion stops after one level.
            NUpDownExposureTime.Value = Math.Round(NUpDownExposureTime.Value);
            exposureGlobal = (int)Math.Round(NUpDownExposureTime.Value);
            if (this.cameraSelection == camera.MIGHTEX)
            {
                Int32 exposureMs = Convert.ToInt32(this.NUpDownExposureTime.Value);
                // The Mightex camera gets the new time only once its engine has started. Before
                // that, only exposureGlobal is updated.
                if (_camEngineStarted)
                {
                    myUSBCam.SetExposureTime(exposureMs);
                }
            }
            if (this.cameraSelection == camera.TSS)
            {
                // For TSS the time is not sent here; only TSSChangeIntegration is set.
                TSSChangeIntegration = true;
            }
            NUpDownExposureTime.BackColor = System.Drawing.Color.White;
        }

        private void FUSBCam_FormClosed(object sender, FormClosedEventArgs e)
        {
            // pauseRequested is set first, before any camera is shut down.
            pauseRequested = true;
            if (_numCamsAvantes > 0)
            {
                stopAvantes();
            }
            if (_numCamsMightex > 0)
                CleanUpResources();
            if (_numCamsAndor > 0)
            {
                // Andor is shut down in this order: the cooler is turned off, the temperature is
                // read, then ShutDown is called.
                andor.CoolerOFF();
                int temp = 0;
                andor.GetTemperature(ref temp);
                andor.ShutDown();
            }
            // PowerClearRequest belongs to the Windows power-request API, which needs Windows 7
            // (version 6.1) or later, so older systems skip it.
            if (System.Environment.OSVersion.Version >= new Version(6, 1))
            {
                PowerManagement.PowerClearRequest(JalvaLiaPowerRequest, PowerManagement.PowerRequestType.PowerRequestSystemRequired);
            }
        }

        public void callbackMIGHTEX(ref ImageProperty imageProp, uint pixelAvg, uint[] pixelArray, uint frameSize)
        {
            CurrentImageProperty = imageProp;
            pixelAverage = pixelAvg;
            // The raw frame is converted to doubles twice. One copy is kept in pixelArrayGlobal,
            // and a separate copy goes to mainThreadCallback.
            pixelArrayGlobal = Array.ConvertAll(pixelArray, element => Convert.ToDouble(element));
            frameSizeGlobal = frameSize;
            toolStripStatusDate.Text = DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + DateTime.Now.Day + " " + DateTime.Now.ToString("HH:mm:ss");
            int saveVal;
            // Short exposures redraw only every saveVal-th frame, using integer division. At 20
            // ms, (100-20)/10+1 = 9, so plotRefresh runs when framecountGlobal is a multiple of 9.
            // At 5 ms, 95/10+1 = 10. At 100 ms or more, every frame is drawn.
            if (exposureGlobal < 100)
                saveVal = (100 - exposureGlobal) / 10 + 1;
            else
                saveVal = 1;
            _callbackCount++;
            averageGlobal = pixelAverage;

            mainThreadCallback(Array.ConvertAll(pixelArray, element => Convert.ToDouble(element)));

            // Single collection or a pending break always redraws, so the stop logic in
            // plotRefresh runs without waiting for the next multiple of saveVal.
            if (framecountGlobal % saveVal == 0 || collectSingle || collectBreak)
            {
                plotRefresh();

            }
        }
        private void buttonPlotImage_Click(object sender, EventArgs e)
        {
            var plotImageDialog = new SaveFileDialog();
            plotImageDialog.Filter = "Png|*.Png|Jpeg|*.Jpeg|Tiff|*.Tiff|Bmp|*.Bmp";
            plotImageDialog.Title = "Save Plot as Image";
            plotImageDialog.ShowDialog();
            string exportpath = plotImageDialog.FileName;
            // The dialog result is not checked. A cancel leaves FileName empty, and the method
            // returns here.
            if (plotImageDialog.FileName == "" || plotImageDialog.FileName == null)
            {
                return;
            }
            else if (exportpath == "")
                return;

            // FilterIndex is 1-based and follows the order of the filter string. Any other index
            // saves nothing.
            switch (plotImageDialog.FilterIndex)
            {
                case 1:
                    this.chart1.SaveImage(exportpath, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
                    break;
                case 2:
                    this.chart1.SaveImage(exportpath, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Jpeg);
                    break;
                case 3:
                    this.chart1.SaveImage(exportpath, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Tiff);
                    break;
                case 4:
                    this.chart1.SaveImage(exportpath, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Bmp);
                    break;
            }
        }
        private void buttonSaveData_Click(object sender, EventArgs e)
        {
            // Nothing is saved until at least one frame has been counted.
            if (framecountGlobal < 1)
                return;
            saveFileDialogGen.Filter = "TSS Comma Separated Variable|*.csv|Galactic SPC|*.spc";
            // The dialog opens on the format used last. The user's choice is written back to
            // useSPC, so the next save remembers it.
            if (useSPC)
            {
                saveFileDialogGen.FilterIndex = 2;
            }
            else
            {
                saveFileDialogGen.FilterIndex = 1;
            }
            saveFileDialogGen.Title = "Save Data";
            // The default name is the last saved file's name without its directory. With no
            // earlier save, it is today's date as yyyy-MM-dd.
            if ((filePathSave != null))
                saveFileDialogGen.FileName = System.IO.Path.GetFileName(filePathSave);
            else
                saveFileDialogGen.FileName = DateTime.Now.ToString("yyyy-MM-dd");

            if (saveFileDialogGen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (saveFileDialogGen.FilterIndex == 1)
                {
                    useSPC = false;
                }
                else if (saveFileDialogGen.FilterIndex == 2)
                {
                    useSPC = true;
                }

                string filename = saveFileDialogGen.FileName;
                filePathSave = filename;

                if (useSPC)
                {
                    // SPC layout in order: the main header of SPCHSZ bytes, every x value as a
                    // 32-bit float, one subfile header for subfile 0, every y value as a float,
                    // then the log text block. Doubles are narrowed to float.
                    fileSPCSaveWriter = File.Create(filename);
                    SPCHDR filehdr = createSPCHeader(false);
                    fileSPCSaveWriter.Write(SPC_Constants.getSPCHDRBytes(filehdr), 0, SPC_Constants.SPCHSZ);
                    fileSPCSaveWriter.Flush();

                    // write the x-axis information
                    foreach (var xval in xaxisGlobal)
                    {
                        fileSPCSaveWriter.Write(BitConverter.GetBytes((float)xval), 0, sizeof(float));
                    }
                    fileSPCSaveWriter.Flush();

                    SUBHDR subfileHeader = createSPCSubfileHeader(0);
                    fileSPCSaveWriter.Write(SPC_Constants.getSUBHDRBytes(subfileHeader), 0, SPC_Constants.SUBHSZ);
                    fileSPCSaveWriter.Flush();

                    // write out the vals:
                    foreach (var yval in currentPlotGlobal)
                    {
                        fileSPCSaveWriter.Write(BitConverter.GetBytes((float)yval), 0, sizeof(float));
                    }
                    fileSPCSaveWriter.Flush();
                    // last write the log info
                    Byte[] logtextblock = createLogTextBlock(false);
                    fileSPCSaveWriter.Write(logtextblock, 0, logtextblock.Length);
                    fileSPCSaveWriter.Flush();
                    fileSPCSaveWriter.Close();
                    fileSPCSaveWriter.Dispose();
                    //end of SPC saving here:
                    saveFileDialogGen = new SaveFileDialog();
                }
                else
                {

                    fileSaveWriter = System.IO.File.CreateText(filename);
                    // A single WriteLine writes the whole header, using embedded newlines: camera,
                    // exposure, averaging, frame count, A, B, C and offset, one "name, value" pair
                    // per line.
                    fileSaveWriter.WriteLine("Camera, " + toolStripStatusCamera.Text + "\n" + "Exposure (ms), " + exposureGlobal + "\n" + "Averaging, " + numericUpDownNumExp.Value + "\n" + "Framecount, " + framecountGlobal + "\n" + "A, " + A + "\n" + "B, " + B + "\n" + "C, " + C + "\n" + "Offset, " + globalOffset);

                    StringBuilder builder = new StringBuilder();
                    // The x row has commas only between values.
                    builder.Append(xaxisGlobal[0]);
                    for (int i = 1; i < xaxisGlobal.Length; i++)
                    {
                        builder.Append(",");
                        builder.Append(xaxisGlobal[i]);
                    }
                    builder.Append(Environment.NewLine);
                    // The baseline row loops over xaxisGlobal.Length, so baselineCorrectionGlobal
                    // needs at least that many entries. Each value is followed by a comma.
                    if (checkBoxBaseCor.Checked)
                    {
                        for (int i = 0; i < xaxisGlobal.Length; i++)
                        {
                            builder.Append(baselineCorrectionGlobal[i]);
                            builder.Append(",");
                        }
                        builder.Append(Environment.NewLine);
                    }
                    // A blank line separates the axis rows from the data row. In the data row,
                    // each value is followed by a comma.
                    builder.Append(Environment.NewLine);
                    for (int i = 0; i < currentPlotGlobal.Length; i++)
                    {
                        builder.Append(currentPlotGlobal[i]);
                        builder.Append(",");
                    }
                    string dataLine = builder.ToString();

                    fileSaveWriter.Write(dataLine);
                    fileSaveWriter.Close();
                    fileSaveWriter.Dispose();
                    saveFileDialogGen = new SaveFileDialog();
                }
            }
            // saveSettings runs even when the dialog was cancelled.
            saveSettings();
        }
        /// <summary>
        /// Takes the current frame as the baseline. It is copied, so later frames do not change it.
        /// For GALACTICA the latest raw frame becomes Gal_baseline instead. Enabling the view
        /// checkbox may raise its handler, which redraws Series2 as well.
        /// </summary>
        private void buttonBaseCor_Click(object sender, EventArgs e)
        {
            if (!(cameraSelection == camera.GALACTICA))
            {
                baselineCorrectionGlobal = new double[frameSizeGlobal];
                checkBoxBaseCor.Enabled = true;
                checkBoxBaseCorView.Enabled = true;
                checkBoxBaseCorView.Checked = true;
                Array.Copy(currentPlotGlobal, baselineCorrectionGlobal, currentPlotGlobal.Length);
                chart1.Series["Series2"].Points.Clear();
                for (int i = 0; i < currentPlotGlobal.Length; i++)
                {
                    chart1.Series["Series2"].Points.AddXY(xaxisGlobal[i], baselineCorrectionGlobal[i]);
                }
            }
            else
            {
                // In GALACTICA mode the latest raw frame becomes the baseline.
                Gal_baseline = Gal_baselineTemp;
                checkBoxBaseCor.Enabled = true;
            }
        }
        private void checkBoxBaseCorView_CheckedChanged(object sender, EventArgs e)
        {
            // When checked, Series2 is redrawn from baselineCorrectionGlobal for frameSizeGlobal
            // points. When unchecked, Series2 is only cleared and the baseline data is kept.
            if (checkBoxBaseCorView.Checked)
            {
                chart1.Series["Series2"].Points.Clear();
                for (int i = 0; i < frameSizeGlobal; i++)
                {
                    chart1.Series["Series2"].Points.AddXY(xaxisGlobal[i], baselineCorrectionGlobal[i]);
                }
            }
            else
                chart1.Series["Series2"].Points.Clear();
        }
        private void checkBoxWaveNumber_CheckedChanged(object sender, EventArgs e)
        {
            zoomResetScales();
        }
        private void zoomResetScales()
        {
            // The checkbox is enabled at the start, so it is usable in calibrated modes; pixel
            // mode disables it again below.
            checkBoxWaveNumber.Enabled = true;
            if (currentPlotGlobal == null || currentPlotGlobal.Length < frameSizeGlobal)
                return;
            // Without pixel mode, wavelength in nm is A*i*i + B*i + C for pixel i. Checking the
            // box picks wavenumber when globalOffset is 0, and Raman shift otherwise.
            if (!showPixels)
            {
                if (checkBoxWaveNumber.Checked)
                {
                    double wavelengthFloor = 100; // the 0x value is bad in this context...
                    if (globalOffset == 0)
                    {
                        // Wavenumber falls as wavelength rises, so the x axis is reversed and
                        // values are read on the secondary y axis.
                        chart1.ChartAreas["ChartArea1"].AxisX.IsReversed = true;
                        chart1.ChartAreas["ChartArea1"].AxisY.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
                        chart1.ChartAreas["ChartArea1"].AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
                        chart1.ChartAreas["ChartArea1"].AxisX.Title = "Wavenumber (cm^(-1))";
                        for (int i = 0; i < frameSizeGlobal; i++)
                        {
                            // With A=0, B=0.1 and C=500, pixel 1000 gives 600 nm, which becomes
                            // 1e7/600 ≈ 16666.7 cm^-1.
                            double wavelengthNm = A * (i * i) + B * (i) + C;
                            // Wavelengths with magnitude 100 or less are clamped to 1e7/100 =
                            // 100000. This keeps the division away from zero.
                            if (Math.Abs(wavelengthNm) > wavelengthFloor)
                            {
                                xaxisGlobal[i] = 1e7 * (1.0 / (wavelengthNm));
                            }
                            else
                            {
                                xaxisGlobal[i] = 1e7 / wavelengthFloor;
                            }
                        }
                        setupXAxis();
                    }
                    else
                    {

                        chart1.ChartAreas["ChartArea1"].AxisY.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
                        chart1.ChartAreas["ChartArea1"].AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
                        chart1.ChartAreas["ChartArea1"].AxisX.IsReversed = false;
                        chart1.ChartAreas["ChartArea1"].AxisX.Title = "Raman Shift (cm^(-1))";
                        for (int i = 0; i < frameSizeGlobal; i++)
                        {
                            if (showPixels)
                                xaxisGlobal[i] = i;
                            else
                                xaxisGlobal[i] = A * (i * i) + B * (i) + C;
                        }
                        setupXAxis();
                        for (int i = 0; i < frameSizeGlobal; i++)
                        {
                            if (Math.Abs(xaxisGlobal[i]) > wavelengthFloor)
                            {
                                // Raman shift is 1e7/globalOffset - 1e7/wavelength. With a 532
                                // offset and 600 nm, that is 18797.0 - 16666.7 ≈ 2130.3 cm^-1.
                                // This branch runs only when globalOffset is non-zero, so the
                                // offset division is defined.
                                xaxisGlobal[i] = -1.0 * (1e7 * (1.0 / (xaxisGlobal[i])) - 1e7 * (1.0 / (globalOffset)));
                            }
                            else
                            {
                                xaxisGlobal[i] = -1.0 * (1e7 / wavelengthFloor - 1e7 * (1.0 / (globalOffset)));
                            }
                        }
                        // setupXAxis runs once on the wavelengths and again on the shifted values,
                        // so the final axis setup matches the Raman values.
                        setupXAxis();
                    }
                }
                else
                {
                    chart1.ChartAreas["ChartArea1"].AxisY.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
                    chart1.ChartAreas["ChartArea1"].AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
                    chart1.ChartAreas["ChartArea1"].AxisX.IsReversed = false;
                    for (int i = 0; i < frameSizeGlobal; i++)
                    {
                        if (showPixels)
                            xaxisGlobal[i] = i;
                        else
                            xaxisGlobal[i] = A * (i * i) + B * (i) + C;
                    }
                    setupXAxis();
                    if (showPixels)
                    {
                        chart1.ChartAreas["ChartArea1"].AxisX.Title = "Pixel Number";
                        chart1.ChartAreas["ChartArea1"].AxisX.IntervalOffset = 0;
                    }
                    else
                        chart1.ChartAreas["ChartArea1"].AxisX.Title = "Wavelength (nm)";
                }
                if (currentPlotGlobal != null && currentPlotGlobal.Length >= frameSizeGlobal)
                {
                    chart1.Series["Series1"].Points.Clear();
                    for (int i = 0; i < frameSizeGlobal; i++)
                    {
                        chart1.Series["Series1"].Points.AddXY(xaxisGlobal[i], currentPlotGlobal[i]);
                    }
                    // Resetting the zoom makes setXAxisScale fit the new x range.
                    buttonZoomReset.PerformClick();
                }
                else
                {
                    currentPlotGlobal = new double[frameSizeGlobal];
                    for (int i = 0; i < frameSizeGlobal; i++)
                        currentPlotGlobal[i] = 0;
                    for (int i = 0; i < frameSizeGlobal; i++)
                    {
                        chart1.Series["Series1"].Points.AddXY(xaxisGlobal[i], currentPlotGlobal[i]);
                    }
                }
            }
            else
            {
                chart1.ChartAreas["ChartArea1"].AxisX.Title = "Pixel Number";
                // Unchecking can re-enter this method through checkBoxWaveNumber_CheckedChanged.
                // The nested pass takes this same branch and finds the box already unchecked, so
                // the method re-enters at most once.
                checkBoxWaveNumber.Checked = false;
                checkBoxWaveNumber.Enabled = false;
                for (int i = 0; i < frameSizeGlobal; i++)
                {
                    if (showPixels)
                        xaxisGlobal[i] = i;
                    else
                        xaxisGlobal[i] = A * (i * i) + B * (i) + C;
                }
                setupXAxis();
            }
            // The overplot handler is called directly with null sender and args, so it must not
            // depend on them. It redraws against the new axis.
            overplotCheckBox_CheckedChanged(null, null);
        }
        private void numericUpDownNumExp_ValueChanged(object sender, EventArgs e)
        {
            // Averaging of 1 resets averageCount, which lets a Mightex break stop right away in
            // plotRefresh.
            numExposureGlobal = (int)Math.Round(numericUpDownNumExp.Value);
            if (numExposureGlobal == 1)
                averageCount = 0;
            numericUpDownNumExp.BackColor = System.Drawing.Color.White;
        }
        private void buttonStartTSS_Click(object sender, EventArgs e)
        {
            // The camera type is set before startCams so that startCams sees TSS.
            this.cameraSelection = camera.TSS;
            startCams();
            string cameraName = string.Format("Camera #{0}: TSS U1 Camera", 1);
            CBCameraSelect.Items.Add(cameraName);
            // An empty serial number is added alongside the list entry, so serialNumbers stays
            // index-aligned with CBCameraSelect items.
            serialNumbers.Add("");
            CBCameraSelect.SelectedIndex = 0;
        }
        private void buttonCalibrate_Click(object sender, EventArgs e)
        {
            // The dialog returns A, B, C and the offset in that order, and it may change
            // showPixels through the ref argument.
            double[] result = Prompt.ShowDialog("Test", "HyperFlux Calibration", A, B, C, ref showPixels, globalOffset);
            A = result[0];
            B = result[1];
            C = result[2];
            globalOffset = result[3];
            // The configuration and calibration_config elements are created when missing, so
            // saving works on a new or empty config.
            if (config == null)
            {
                config = new XDocument();
            }
            XElement rootConfig = config.Element("configuration");
            if (rootConfig == null)
            {
                rootConfig = new XElement("configuration");
                config.Add(rootConfig);
            }
            XElement calibrationConfig = rootConfig.Element("calibration_config");
            if (calibrationConfig == null)
            {
                calibrationConfig = new XElement("calibration_config");
                rootConfig.Add(calibrationConfig);
            }

            try
            {
                // Element returns null when a child is missing, so setting Value throws and the
                // catch adds the element. Each setting below is handled the same way. Values are
                // written with the current culture's default formatting.
                calibrationConfig.Element("version").Value = toolStripStatusLabelVersion.Text;
            }
            catch
            {
                calibrationConfig.Add(new XElement("version", toolStripStatusLabelVersion.Text));
            }

            try
            {
                calibrationConfig.Element("A").Value = ""+ A;
            }
            catch
            {
                calibrationConfig.Add(new XElement("A", "" + A));
            }
            try
            {
                calibrationConfig.Element("B").Value = "" + B;
            }
            catch
            {
                calibrationConfig.Add(new XElement("B", "" + B));
            }

            try
            {
                calibrationConfig.Element("C").Value = "" + C;
            }
            catch
            {
                calibrationConfig.Add(new XElement("C", "" + C));
            }

            try
            {
                calibrationConfig.Element("wavelength_offset").Value = "" + globalOffset;
            }
            catch
            {
                calibrationConfig.Add(new XElement("wavelength_offset", "" + globalOffset));
            }

            try
            {
                calibrationConfig.Element("show_pixels").Value = "" + showPixels;
            }
            catch
            {
                calibrationConfig.Add(new XElement("show_pixels", "" + showPixels));
            }

            // The config is saved before the chart is rebuilt. The axis is recomputed, the zoom is
            // reset, peaks are found again on the new axis, and plotRefresh then draws them.
            config.Save(configFileName);
            zoomResetScales();
            buttonZoomReset.PerformClick();
            if (peakFindingEnabled)
            {
                findCurrentPeaks();
            }
            plotRefresh();
        }
        private void buttonZoomReset_Click(object sender, EventArgs e)
        {
            // Both axes are unzoomed, then setXAxisScale applies the x range.
            this.chart1.ChartAreas["ChartArea1"].AxisX.ScaleView.ZoomReset();
            this.chart1.ChartAreas["ChartArea1"].AxisY.ScaleView.ZoomReset();
            setXAxisScale();
        }
        private void buttonMultiFileExport_Click(object sender, EventArgs e)
        {
            saveFileDialogGen.Filter = "Comma Separated Variable|*.csv";

            saveFileDialogGen.Title = "Save Data";
            if ((filePathSave != null))
                saveFileDialogGen.FileName = System.IO.Path.GetFileName(filePathSave);
            else
                saveFileDialogGen.FileName = DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day;

            if (saveFileDialogGen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Starts a multi-frame export. The header and axis rows are written here, and the
                // writer is left open and flushed so later frames can append. seriesSaveActive drives
                // the progress display in plotRefresh.
                saveNumber = 0;
                // If the dialog is cancelled, seriesSaveActive stays as it was. While it is true,
                // plotRefresh disables buttonSaveData, which would otherwise replace the shared
                // fileSaveWriter that is held open here.
                seriesSaveActive = true;
                string filename = saveFileDialogGen.FileName;
                filePathSave = filename;
                fileSaveWriter = System.IO.File.CreateText(filename);
                fileSaveWriter.WriteLine("Camera, " + toolStripStatusCamera.Text + "\n" + "Exposure (ms), " + exposureGlobal + "\n" + "Averaging, " + numericUpDownNumExp.Value + "\n" + "Framecount, " + framecountGlobal + "\n" + "A, " + A + "\n" + "B, " + B + "\n" + "C, " + C + "\n" + "Offset, " + globalOffset);

                StringBuilder builder = new StringBuilder();
                builder.Append(xaxisGlobal[0]);
                for (int i = 1; i < xaxisGlobal.Length; i++)
                {
                    builder.Append(",");
                    builder.Append(xaxisGlobal[i]);
                }
                builder.Append(Environment.NewLine);
                if (checkBoxBaseCor.Checked)
                {
                    // The baseline row is written like the x row above it.
                    builder.Append(baselineCorrectionGlobal[0]);
                    for (int i = 1; i < xaxisGlobal.Length; i++)
                    {
                        builder.Append(",");
                        builder.Append(baselineCorrectionGlobal[i]);
                    }
                    builder.Append(Environment.NewLine);
                }
                builder.Append(Environment.NewLine);
                string dataLine = builder.ToString();

                fileSaveWriter.Write(dataLine);
                // The writer is flushed but not closed, so the header and axis rows reach the file
                // before any frame is appended.
                fileSaveWriter.Flush();
                saveFileDialogGen = new SaveFileDialog();
            }
        }
    }
}
