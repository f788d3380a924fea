/*
 * Builds and writes spectrum files and handles the form's file-based actions: an SPC main header,
 * per-subfile headers and a log block, plus the start of a series save that writes either a
 * temporary SPC file (header and x values) or a hidden temporary CSV file (metadata, x row,
 * optional baseline row). It also saves the form's settings to an XML configuration, loads
 * baseline and overlay spectra, and provides LU-based matrix inversion. createSPCHeader stores the
 * start time in spcStart, and createSPCSubfileHeader measures subfile times from it, so the main
 * header must be built first. Loaded data arrays put x values in row 0 and one measurement per
 * later row, and each loader averages or picks from rows 1 and up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using System.IO;

namespace USBCam {

    public partial class ZoomReset : Form {

        /// <summary>
        /// Returns a multi-subfile header only when multi is true and the export count is above 1,
        /// otherwise a single-subfile header. xaxisGlobal must hold at least one value, because its
        /// first and last entries become ffirst and flast and its length becomes fnpts.
        /// </summary>
        public SPCHDR createSPCHeader(Boolean multi) {
            SPCHDR spcheader = new SPCHDR();
            // Example: multi true and delta 5 gives TMULTI|TORDRD|TXVALS with fnsub 5, while delta
            // 1 falls to the else branch with fnsub 1, so a one-subfile file never carries the
            // multi flag.
            if (multi && ((uint)this.numericUpDownDelta.Value > 1)) {
                spcheader.ftflgs = SPC_Constants.TMULTI | SPC_Constants.TORDRD | SPC_Constants.TXVALS;
                spcheader.fnsub = (uint)this.numericUpDownDelta.Value;
            } else {
                spcheader.ftflgs = SPC_Constants.TXVALS;
                spcheader.fnsub = 1;
            }
            spcheader.fversn = 75;
            spcheader.fexper = 0;
            spcheader.fexp = 128;
            spcheader.fnpts = (uint)xaxisGlobal.Length;
            spcheader.ffirst = xaxisGlobal[0];
            spcheader.flast = xaxisGlobal[xaxisGlobal.Length - 1];
            // The x-axis type follows the current display: pixel index when showPixels is set,
            // Raman shift when the wavenumber box is checked, and nanometres otherwise.
            if (showPixels) {
                spcheader.fxtype = SPC_Constants.XCHANL;   // x-axis type
            } else {
                if (this.checkBoxWaveNumber.Checked) {
                    spcheader.fxtype = SPC_Constants.XRAMANS;
                } else {
                    spcheader.fxtype = SPC_Constants.XNMETR;
                }
            }
            spcheader.fytype = SPC_Constants.YCOUNT; // y-axis unit
            spcheader.fztype = SPC_Constants.XMSEC; // z-axis unit
            spcheader.fpost = 0;

            // spcStart is a shared field that createSPCSubfileHeader subtracts from the current
            // time, so every subfile time is relative to this moment.
            spcStart = System.DateTime.Now;
            // Packs the time into one integer: minute in the low 6 bits, hour from bit 6, day from
            // bit 11, month from bit 16 and year from bit 20. For hour 13 and minute 5 the low
            // bits hold 13<<6 + 5 = 837.
            spcheader.fdate = (uint)((spcStart.Year << 20) | (spcStart.Month << 16) | (spcStart.Day << 11) | (spcStart.Hour << 6) | spcStart.Minute);
            spcheader.fres = null;
            // Nine source bytes, and every case fills all nine, writing a short ASCII label for
            // the selected camera and padding the rest with zero bytes.
            spcheader.fsource = new byte[9];
            switch (cameraSelection) {
                case camera.ANDOR:
                    spcheader.fsource[0] = (byte)'U';
                    spcheader.fsource[1] = (byte)'1';
                    spcheader.fsource[2] = (byte)' ';
                    spcheader.fsource[3] = (byte)'A';
                    spcheader.fsource[4] = (byte)'n';
                    spcheader.fsource[5] = (byte)'d';
                    spcheader.fsource[6] = (byte)'o';
                    spcheader.fsource[7] = (byte)'r';
                    spcheader.fsource[8] = 0;
                    break;
                case camera.MITY:
                    spcheader.fsource[0] = (byte)'U';
                    spcheader.fsource[1] = (byte)'1';
                    spcheader.fsource[2] = (byte)' ';
                    spcheader.fsource[3] = (byte)'M';
                    spcheader.fsource[4] = (byte)'i';
                    spcheader.fsource[5] = (byte)'t';
                    spcheader.fsource[6] = (byte)'y';
                    spcheader.fsource[7] = 0;
                    spcheader.fsource[8] = 0;
                    break;
                case camera.TSS:
                    spcheader.fsource[0] = (byte)'U';
                    spcheader.fsource[1] = (byte)'1';
                    spcheader.fsource[2] = (byte)' ';
                    spcheader.fsource[3] = (byte)'T';
                    spcheader.fsource[4] = (byte)'S';
                    spcheader.fsource[5] = (byte)'S';
                    spcheader.fsource[6] = 0;
                    spcheader.fsource[7] = 0;
                    spcheader.fsource[8] = 0;
                    break;
                case camera.MIGHTEX:
                    spcheader.fsource[0] = (byte)'H';
                    spcheader.fsource[1] = (byte)'F';
                    spcheader.fsource[2] = (byte)'5';
                    spcheader.fsource[3] = (byte)'3';
                    spcheader.fsource[4] = (byte)'2';
                    spcheader.fsource[5] = 0;
                    spcheader.fsource[6] = 0;
                    spcheader.fsource[7] = 0;
                    spcheader.fsource[8] = 0;
                    break;
                case camera.AVANTES:
                    spcheader.fsource[0] = (byte)'H';
                    spcheader.fsource[1] = (byte)'F';
                    spcheader.fsource[2] = (byte)'7';
                    spcheader.fsource[3] = (byte)'8';
                    spcheader.fsource[4] = (byte)'5';
                    spcheader.fsource[5] = 0;
                    spcheader.fsource[6] = 0;
                    spcheader.fsource[7] = 0;
                    spcheader.fsource[8] = 0;
                    break;
                // Any camera value not listed above gets this label.
                default:
                    spcheader.fsource[0] = (byte)'T';
                    spcheader.fsource[1] = (byte)'S';
                    spcheader.fsource[2] = (byte)'S';
                    spcheader.fsource[3] = (byte)' ';
                    spcheader.fsource[4] = (byte)'S';
                    spcheader.fsource[5] = (byte)'p';
                    spcheader.fsource[6] = (byte)'e';
                    spcheader.fsource[7] = (byte)'c';
                    spcheader.fsource[8] = 0;
                    break;
            }

            spcheader.fpeakpt = 0;
            spcheader.fspare = null;
            spcheader.fcmnt = null;
            spcheader.fcatxt = null;
            // Each point takes 4 bytes as a float. The log offset skips the main header, one x
            // array and fnsub pairs of subfile header plus y array; for example, 1024 points and 3
            // subfiles give SPCHSZ + 4096 + 3*(SUBHSZ + 4096), so the log block sits right after
            // the last subfile.
            uint dataSize = 4 * spcheader.fnpts;
            spcheader.flogoff = (uint)(SPC_Constants.SPCHSZ + (long)dataSize + spcheader.fnsub * (SPC_Constants.SUBHSZ + dataSize));
            spcheader.fmods = 0;
            spcheader.fprocs = 0;
            spcheader.flevel = 0;
            spcheader.fsampin = 0;
            spcheader.ffactor = 0;
            spcheader.fmethod = null;
            spcheader.fzinc = 0;
            spcheader.fwplanes = 0;
            spcheader.fwinc = 0;
            spcheader.fwtype = 0;
            // The reserved area is a fixed 187 bytes, all zero.
            spcheader.freserv = new byte[187];
            for (int i = 0; i < 187; i++)
                spcheader.freserv[i] = 0;

            return spcheader;
        }

        /// <summary>
        /// Builds the header written before each subfile's y values. It relies on spcStart having
        /// been set by createSPCHeader, and index is stored as the subfile's position in the
        /// series.
        /// </summary>
        public SUBHDR createSPCSubfileHeader(ushort index) {
            SUBHDR subheader = new SUBHDR();
            subheader.subflgs = 0;
            subheader.subexp = 128;
            subheader.subindx = index;
            // subtime is the time since spcStart in milliseconds, the z unit (fztype 23). subnext
            // adds the exposure in milliseconds to subtime.
            subheader.subtime = (float)(DateTime.Now - spcStart).TotalMilliseconds;
            subheader.subnext = subheader.subtime + exposureGlobal;
            subheader.subnois = 0;
            subheader.subnpts = 0;
            // subscan holds the number of exposures behind each subfile, taken from
            // numExposureGlobal.
            subheader.subscan = (uint)numExposureGlobal;
            subheader.subwlevel = 0;
            subheader.subresv = new byte[4];
            for (int i = 0; i < 4; i++)
                subheader.subresv[i] = 0;
            return subheader;
        }

        /// <summary>
        /// Returns one byte array: the LOGSTC header bytes followed at once by the log text. The
        /// text is built from nine key/value pairs describing the camera, exposure, averaging,
        /// subfile count, calibration coefficients, offset and frame count.
        /// </summary>
        public byte[] createLogTextBlock(Boolean isMulti) {
            LOGSTC logstc = new LOGSTC();
            int numTextEntries = 9;
            String[] logEntries = new String[numTextEntries];
            String[] logValues = new String[numTextEntries];
            logEntries[0] = "MODEL"; logValues[0] = toolStripStatusCamera.Text == null ? "" : toolStripStatusCamera.Text;
            logEntries[1] = "EXPOSURE_MS"; logValues[1] = exposureGlobal + "";
            logEntries[2] = "AVERAGES"; logValues[2] = numericUpDownNumExp.Value + "";
            // NSUBS uses the export count in multi mode and 1 otherwise, matching fnsub from
            // createSPCHeader whenever the export count is above 1.
            logEntries[3] = "NSUBS"; if (isMulti) { logValues[3] = numericUpDownDelta.Value + ""; } else { logValues[3] = "1"; }
            logEntries[4] = "COEF_A"; logValues[4] = A + "";
            logEntries[5] = "COEF_B"; logValues[5] = B + "";
            logEntries[6] = "COEF_C"; logValues[6] = C + "";
            logEntries[7] = "RAMANWL"; logValues[7] = globalOffset + "";
            // In multi mode the written frame count is the current counter minus the export count;
            // for example, a counter of 120 with delta 10 records 110.
            if (isMulti) { logEntries[8] = "FRAMECOUNT"; logValues[8] = (framecountGlobal - numericUpDownDelta.Value) + ""; } else { logEntries[8] = "FRAMECOUNT"; logValues[8] = framecountGlobal + ""; }

            byte[] logTextBytes = SPC_Constants.getLogTextBytes(logEntries, logValues);
            logstc.logsizd = (uint)(SPC_Constants.LOGHSZ + logTextBytes.Length);
            // logsizm rounds logsizd up to the next multiple of 4096. For 5000 bytes, 5000 & 4095
            // = 904, so it becomes 4096 + 4096 = 8192; exactly 8192 stays 8192.
            if ((logstc.logsizd & 4095) != 0) {
                logstc.logsizm = (logstc.logsizd & ~(uint)4095) + 4096;
            } else {
                logstc.logsizm = logstc.logsizd;
            }
            // The text offset equals the header size, because the text bytes follow the header
            // directly in the returned segment.
            logstc.logtxto = (uint)(SPC_Constants.LOGHSZ);
            logstc.logbins = 0;
            logstc.logdsks = 0;
            logstc.logspar = new byte[44];
            for (int i = 0; i < logstc.logspar.Length; i++) {
                logstc.logspar[i] = 0;
            }
            byte[] logstc_bytes = SPC_Constants.getLOGSTCBytes(logstc);
            byte[] logSegment = new byte[logstc_bytes.Length + logTextBytes.Length];
            int ind = 0;

            for (int i = 0; i < logstc_bytes.Length; i++) {
                logSegment[ind++] = logstc_bytes[i];
            }

            for (int i = 0; i < logTextBytes.Length; i++) {
                logSegment[ind++] = logTextBytes[i];
            }
            return logSegment;
        }

        /// <summary>
        /// Starts a series save. After the user confirms, it disables the save buttons and the
        /// export count, shows the progress bar, resets saveNumber and sets seriesSaveActive. It
        /// then creates a temporary file next to the chosen path and writes only the leading part
        /// (header and x axis); the writers stay open in fields and are not closed here.
        /// </summary>
        private void buttonMultiSave_Click(object sender, EventArgs e) {
            // The filter order fixes the indices: 1 is CSV and 2 is SPC, and both the preselection
            // and the choice read after the dialog rely on this order.
            saveFileDialogGen.Filter = "TSS Comma Separated Variable|*.csv|Galactic SPC|*.spc";
            if (useSPC) {
                saveFileDialogGen.FilterIndex = 2;
            } else {
                saveFileDialogGen.FilterIndex = 1;
            }
            saveFileDialogGen.Title = "Save Data";


            // With no earlier save, the name defaults to a year-month-day string; otherwise the
            // previous file name is offered without its folder.
            if (filePathSave == null)
                saveFileDialogGen.FileName = DateTime.Now.ToString("yyyy-MM-dd");
            else
                saveFileDialogGen.FileName = Path.GetFileName(filePathSave);
            // On cancel nothing below runs except saveSettings at the end, which runs either way.
            if (saveFileDialogGen.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                if (saveFileDialogGen.FilterIndex == 1) {
                    useSPC = false;
                } else if (saveFileDialogGen.FilterIndex == 2) {
                    useSPC = true;
                }
                this.buttonMultiSave.Enabled = false;
                this.buttonMultiFileSave.Enabled = false;
                this.buttonSaveData.Enabled = false;
                this.numericUpDownDelta.Enabled = false;
                this.progressBar1.Visible = true;
                this.labelProgBar.Visible = true;
                this.saveNumber = 0;
                this.seriesSaveActive = true;

                filePathSave = saveFileDialogGen.FileName;
                // The temporary file is named temp in the chosen file's folder, and any existing
                // one is deleted so the new data does not mix with old content.
                filePathSaveTemp = Path.GetDirectoryName(filePathSave) + "\\temp";

                if (filePathSaveTemp != null)
                    File.Delete(filePathSaveTemp);
                this.singleFileSave = true;

                // SPC path: File.Create opens the temp file, then the SPCHSZ-byte header is
                // written followed by every x value as a 4-byte float. This matches the TXVALS
                // flag and the 4*fnpts x block counted in flogoff.
                if (useSPC) {
                    fileSPCSaveWriter = File.Create(filePathSaveTemp);

                    SPCHDR spcheader = createSPCHeader(true);
                    fileSPCSaveWriter.Write(SPC_Constants.getSPCHDRBytes(spcheader), 0, SPC_Constants.SPCHSZ);
                    fileSPCSaveWriter.Flush();
                    foreach (double pixel in xaxisGlobal) {
                        fileSPCSaveWriter.Write(BitConverter.GetBytes((float)pixel), 0, 4);
                    }
                    fileSPCSaveWriter.Flush();
                    saveFileDialogGen = new System.Windows.Forms.SaveFileDialog(); //fix: crash on reselect from file dialog box here
                } else {
                    // CSV path: metadata lines of "name, value", then the file is marked hidden,
                    // then the x row and, if baseline correction is on, a baseline row, ending
                    // with a blank line.
                    fileSaveWriter = File.CreateText(filePathSaveTemp);
                    fileSaveWriter.WriteLine("Camera, " + toolStripStatusCamera.Text + "\n" +
                        "Exposure (ms), " + exposureGlobal + "\n" +
                        "Averaging, " + numericUpDownNumExp.Value + "\n" +
                        "Framecount, " + framecountGlobal + "\n" +
                        "A, " + A + "\n" +
                        "B, " + B + "\n" +
                        "C, " + C + "\n" +
                        "Offset, " + globalOffset);
                    File.SetAttributes(filePathSaveTemp, File.GetAttributes(filePathSaveTemp) | FileAttributes.Hidden);

                    StringBuilder sb = new StringBuilder();

                    // The x row has no trailing comma; for example, x values 500, 501 and 502 give
                    // "500,501,502".
                    sb.Append(xaxisGlobal[0]);
                    for (int i = 1; i < xaxisGlobal.Length; i++) {
                        sb.Append(",");
                        sb.Append(xaxisGlobal[i]);
                    }
                    sb.Append(Environment.NewLine);
                    // Every baseline value is followed by a comma, so three values 1, 2 and 3 give
                    // "1,2,3,". baselineCorrectionGlobal must hold at least as many entries as
                    // xaxisGlobal.
                    if (this.checkBoxBaseCor.Checked) {
                        for (int i = 0; i < xaxisGlobal.Length; i++) {
                            sb.Append(baselineCorrectionGlobal[i]);
                            sb.Append(",");
                        }
                        sb.Append(Environment.NewLine);
                    }
                    sb.Append(Environment.NewLine);
                    String output = sb.ToString();

                    fileSaveWriter.Write(output);
                    fileSaveWriter.Flush();
                    saveFileDialogGen = new System.Windows.Forms.SaveFileDialog(); //fix: crash on reselect from file dialog box here
                }
            }
            saveSettings();
        }

        /// <summary>
        /// Makes sure the configuration root and its settings_config child exist, then writes each
        /// setting. Element returns null for a missing child, so setting Value throws and the catch
        /// adds a new element instead; an existing element is updated in place. The whole document
        /// is then saved to configFileName.
        /// </summary>
        public void saveSettings() {
            if (config == null) {
                config = new XDocument();
            }
            XElement root = config.Element("configuration");
            if (root == null) {
                root = (new XElement("configuration"));
                config.Add(root);
            }
            XElement settings = root.Element("settings_config");
            if (settings == null) {
                settings = new XElement("settings_config");
                root.Add(settings);
            }
            try {
                settings.Element("version").Value = toolStripStatusLabelVersion.Text;
            } catch {
                settings.Add(new XElement("version", toolStripStatusLabelVersion.Text));
            }
            try {
                settings.Element("averaging").Value = numericUpDownNumExp.Value + "";
            } catch {
                settings.Add(new XElement("averaging", numericUpDownNumExp.Value + ""));
            }
            try {
                settings.Element("export_count").Value = numericUpDownDelta.Value + "";
            } catch {
                settings.Add(new XElement("export_count", numericUpDownDelta.Value));
            }
            try {
                settings.Element("exposure_time_ms").Value = NUpDownExposureTime.Value + "";
            } catch {
                settings.Add(new XElement("exposure_time_ms", NUpDownExposureTime.Value + ""));
            }
            try {
                settings.Element("interexposure_time_ms").Value = NUpDownInterexposureTime.Value + "";
            } catch {
                settings.Add(new XElement("interexposure_time_ms", NUpDownInterexposureTime.Value + ""));
            }
            try
            {
                settings.Element("color_invert").Value = invertScheme + "";
            }
            catch
            {
                settings.Add(new XElement("color_invert", invertScheme + ""));
            }
            try {
                settings.Element("show_grid").Value = gridstatus + "";
            } catch {
                settings.Add(new XElement("show_grid", gridstatus + ""));
            }
            try {
                settings.Element("reverse_plot").Value = checkBoxAxesChange.Checked + "";
            } catch {
                settings.Add(new XElement("reverse_plot", checkBoxAxesChange.Checked + ""));
            }
            try {
                settings.Element("show_wn").Value = checkBoxWaveNumber.Checked + "";
            } catch {
                settings.Add(new XElement("show_wn", checkBoxWaveNumber.Checked + ""));
            }
            config.Save(configFileName);
        }

        private void buttonSaveSettings_Click(object sender, EventArgs e) {
            saveSettings();
        }

        private void toolStripStatusFrameCount_Click(object sender, EventArgs e) {

        }

        private void button1_Click_3(object sender, EventArgs e) {

        }

        private void ZoomReset_Load(object sender, EventArgs e) {

        }

        private void GBCameraSelect_Enter(object sender, EventArgs e) {

        }

        /// <summary>
        /// Recomputes the x-axis scale each time the chart's view is about to change.
        /// </summary>
        private void chart1_AxisViewChanging(object sender, ViewEventArgs e) {
            setXAxisScale();
        }

        /// <summary>
        /// Any key other than Return greys the box to show an edit that has not been committed yet;
        /// Return or validation turns it white again.
        /// </summary>
        private void numericUpDownNumExp_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                this.numericUpDownNumExp.BackColor = Color.White;

            } else
                this.numericUpDownNumExp.BackColor = Color.LightGray;
        }

        private void NUpDownExposureTime_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                this.NUpDownExposureTime.BackColor = Color.White;
            } else
                this.NUpDownExposureTime.BackColor = Color.LightGray;
        }

        private void NUpDownExposureTime_Validated(object sender, EventArgs e) {
            this.NUpDownExposureTime.BackColor = Color.White;
        }

        private void numericUpDownNumExp_Validated(object sender, EventArgs e) {
            this.numericUpDownNumExp.BackColor = Color.White;
        }

        /// <summary>
        /// Loads a CSV or SPC file and uses it as a baseline. Each pixel's baseline is the mean of
        /// rows 1 and up for that column, with row 0 skipped as x values. The result is plotted in
        /// Series2, and the baseline checkboxes are enabled.
        /// </summary>
        private void loadBaselineButton_Click(object sender, EventArgs e) {
            OpenFileDialog baselineLoadDialog = new OpenFileDialog();
            baselineLoadDialog.Filter = "TSS Comma Separated Variable|*.csv|Galactic SPC|*.spc";
            if (useSPC) {
                baselineLoadDialog.FilterIndex = 2;
            } else {
                baselineLoadDialog.FilterIndex = 1;
            }
            baselineLoadDialog.Title = "Load Baseline";
            if (filePathSave != null)
                baselineLoadDialog.FileName = Path.GetExtension(filePathSave);
            if (baselineLoadDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                if (baselineLoadDialog.FilterIndex == 1) {
                    useSPC = false;
                } else if (baselineLoadDialog.FilterIndex == 2) {
                    useSPC = true;
                }
                String file = baselineLoadDialog.FileName; // get name of file
                float[,] data;
                if (useSPC) {
                    data = createSPCFile.loadSPC(file);
                } else {
                    data = createSPCFile.loadCSV(file);
                }
                // A null result from the loader stops here without changing any state.
                if (data == null) {
                    return;
                }
                // The column count must equal the detector frame size; on a mismatch only a
                // message is shown and the existing baseline is kept.
                if (data.GetLength(1) != frameSizeGlobal) {
                    MessageBox.Show("Loaded data file has the wrong detector length.");
                } else {
                    baselineCorrectionGlobal = new double[frameSizeGlobal];
                    this.checkBoxBaseCor.Enabled = true;
                    this.checkBoxBaseCorView.Enabled = true;
                    this.checkBoxBaseCorView.Checked = true;
                    this.chart1.Series["Series2"].Points.Clear();
                    // The loop runs over currentPlotGlobal.Length pixels, which must not exceed
                    // frameSizeGlobal or the length of xaxisGlobal. Example: a column with x then
                    // 3, 5 and 7 gives (3+5+7)/2... no: the sum 15 is divided by the 3 measurement
                    // rows, giving a baseline of 5.
                    for (int i = 0; i < currentPlotGlobal.Length; i++) {
                        double temp = 0;
                        for (int j = 1; j < data.GetLength(0); j++) {
                            temp += data[j, i];
                        }
                        temp /= (data.GetLength(0) - 1);
                        baselineCorrectionGlobal[i] = temp;
                        chart1.Series["Series2"].Points.AddXY(xaxisGlobal[i], baselineCorrectionGlobal[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a spectrum to overlay on the chart. The user picks how to read row 0 (pixels,
        /// wavelength or Raman shift), whether to average all measurement rows or take one, and an
        /// optional rescale. The results go into overplotCounts, overplotWL and overplotWN, and are
        /// then drawn through overplotCheckBox_CheckedChanged.
        /// </summary>
        private void loadOverlayButton_Click(object sender, EventArgs e) {
            OpenFileDialog overlayLoadDialog = new OpenFileDialog();
            overlayLoadDialog.Filter = "TSS Comma Separated Variable|*.csv|Galactic SPC|*.spc";
            if (useSPC) {
                overlayLoadDialog.FilterIndex = 2;
            } else {
                overlayLoadDialog.FilterIndex = 1;
            }
            overlayLoadDialog.Title = "Load Overplot Spectrum";
            if (filePathSave != null)
                overlayLoadDialog.FileName = Path.GetExtension(filePathSave);
            if (overlayLoadDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                if (overlayLoadDialog.FilterIndex == 1) {
                    useSPC = false;
                } else if (overlayLoadDialog.FilterIndex == 2) {
                    useSPC = true;
                }
                String file = overlayLoadDialog.FileName; // get name of file
                float[,] data;
                if (useSPC) {
                    data = createSPCFile.loadSPC(file);
                } else {
                    data = createSPCFile.loadCSV(file);
                }
                if (data == null) {
                    return;
                }

                // determine the minimum absolute wavelength and maximum absolute wavelength
                double maxWN = double.NegativeInfinity;
                double minWN = double.PositiveInfinity;
                for (int i = 0; i < data.GetLength(1); i++) {
                    if (data[0, i] < minWN)
                        minWN = data[0, i];
                    if (data[0, i] > maxWN)
                        maxWN = data[0, i];
                }

                //fire up popup
                if (!OverlayLoadOptions.ShowDialog("Overlay Details", minWN, maxWN, data.GetLength(1), data.GetLength(0) - 1, globalOffset)) {
                    return;
                }

                // The branch is chosen by the text of the selected axis item: "Pixel Number",
                // "Wavelength", or anything else, which is treated as Raman shift.
                if ((string)OverlayLoadOptions.xAxisType.Items[OverlayLoadOptions.xAxisType.SelectedIndex] == "Pixel Number") {
                    // Pixel data is plotted against the current x axis one point per pixel, so the
                    // counts must match exactly.
                    if (data.GetLength(1) != xaxisGlobal.Length) {
                        MessageBox.Show("Pixel counts must match when overlaying Pixel Number data.");
                        return;
                    }
                    overplotSameX = true;
                    overplotCounts = new double[data.GetLength(1)];
                    for (int i = 0; i < overplotCounts.Length; i++) {
                        double temp = 0;
                        if (OverlayLoadOptions.averageExposures.Checked) {
                            for (int j = 1; j < data.GetLength(0); j++) {
                                temp += data[j, i];
                            }
                            temp /= (data.GetLength(0) - 1);
                        } else {
                            // exposureNumber is used directly as a row index, and row 0 holds x
                            // values, so 1 selects the first measurement.
                            temp = data[(int)OverlayLoadOptions.exposureNumber.Value, i];
                        }
                        overplotCounts[i] = temp;
                    }
                } else if ((string)OverlayLoadOptions.xAxisType.Items[OverlayLoadOptions.xAxisType.SelectedIndex] == "Wavelength") {
                    overplotSameX = false;
                    overplotWL = new double[data.GetLength(1)];
                    overplotWN = new double[data.GetLength(1)];
                    overplotCounts = new double[data.GetLength(1)];
                    int exposureNumberRun = (int)OverlayLoadOptions.exposureNumber.Value;
                    double wlOffsetRun = (double)OverlayLoadOptions.wlOffset.Value;
                    for (int i = 0; i < overplotCounts.Length; i++) {
                        double temp = 0;
                        if (OverlayLoadOptions.averageExposures.Checked) {
                            for (int j = 1; j < data.GetLength(0); j++) {
                                temp += data[j, i];
                            }
                            temp /= (data.GetLength(0) - 1);
                        } else {
                            temp = data[exposureNumberRun, i];
                        }
                        overplotCounts[i] = temp;
                        overplotWL[i] = data[0, i];
                        // Raman shift in cm^-1 from wavelengths in nm: 1e7/excitation −
                        // 1e7/wavelength. With an offset of 785 and a value of 850, this gives
                        // 12738.85 − 11764.71 ≈ 974.1.
                        overplotWN[i] = 10000000.0 / (wlOffsetRun) - 10000000.0 / data[0, i];
                    }
                } else {
                    overplotSameX = false;
                    overplotWL = new double[data.GetLength(1)];
                    overplotWN = new double[data.GetLength(1)];
                    overplotCounts = new double[data.GetLength(1)];
                    int exposureNumberRun = (int)OverlayLoadOptions.exposureNumber.Value;
                    double wlOffsetRun = (double)OverlayLoadOptions.wlOffset.Value;
                    for (int i = 0; i < overplotCounts.Length; i++) {
                        double temp = 0;
                        if (OverlayLoadOptions.averageExposures.Checked) {
                            for (int j = 1; j < data.GetLength(0); j++) {
                                temp += data[j, i];
                            }
                            temp /= (data.GetLength(0) - 1);
                        } else {
                            temp = data[exposureNumberRun, i];
                        }
                        overplotCounts[i] = temp;
                        overplotWN[i] = data[0, i];
                        // Inverse of the shift formula, because 10e-8 equals 1e-7. With an offset
                        // of 785 and a shift of 974.1: 1/785 − 0.00009741 = 0.00117648, and its
                        // reciprocal is ≈ 850 nm.
                        overplotWL[i] = 1.0 / ((1.0 / wlOffsetRun) - data[0, i] * 10e-8);
                    }
                }
                // Linearly maps the finite range of counts onto the chosen range; skipping
                // infinite and NaN values keeps them from setting the extremes. Example: a range
                // of 100..600 onto 0..1 sends 350 to 250/500 = 0.5. If all finite values are
                // equal, the division yields NaN, which the next loop replaces with 0.
                if (OverlayLoadOptions.rescale.Checked) {
                    double maxValue = double.NegativeInfinity;
                    double minValue = double.PositiveInfinity;
                    for (int i = 0; i < overplotCounts.Length; i++) {
                        if (overplotCounts[i] > maxValue && !double.IsInfinity(overplotCounts[i]) && !double.IsNaN(overplotCounts[i]))
                            maxValue = overplotCounts[i];
                        if (overplotCounts[i] < minValue && !double.IsInfinity(overplotCounts[i]) && !double.IsNaN(overplotCounts[i]))
                            minValue = overplotCounts[i];
                    }
                    if (!double.IsInfinity(maxValue) && !double.IsNaN(maxValue) && !double.IsInfinity(minValue) && !double.IsNaN(minValue)) {
                        double newMaxValue = (double)OverlayLoadOptions.rescaleMaxValue.Value;
                        double newMinValue = (double)OverlayLoadOptions.rescaleMinValue.Value;
                        for (int i = 0; i < overplotCounts.Length; i++) {
                            overplotCounts[i] = (overplotCounts[i] - minValue) / (maxValue - minValue) * (newMaxValue - newMinValue) + newMinValue;
                        }
                    }
                }
                // Any infinite or NaN count is set to 0, so only finite values reach the chart.
                for (int i = 0; i < overplotCounts.Length; i++) {
                    if (double.IsInfinity(overplotCounts[i]) || double.IsNaN(overplotCounts[i])) {
                        overplotCounts[i] = 0;
                    }
                }
                // Setting Checked to true when it is already true raises no CheckedChanged event,
                // so the handler is called directly to redraw with the new data.
                this.overplotCheckBox.Enabled = true;
                if (this.overplotCheckBox.Checked) {
                    overplotCheckBox_CheckedChanged(null, null);
                } else {
                    this.overplotCheckBox.Checked = true;
                }
            }
        }

        /// <summary>
        /// Draws the overlay in Series3 in purple, or clears it when the box is unchecked. When the
        /// overlay was not loaded as pixels, the x values follow the current display mode: pixel
        /// index, wavenumber or wavelength arrays.
        /// </summary>
        private void overplotCheckBox_CheckedChanged(object sender, EventArgs e) {
            if (overplotCheckBox.Checked) {
                this.chart1.Series["Series3"].Points.Clear();
                this.chart1.Series["Series3"].Color = Color.Purple;
                if (overplotSameX) {
                    // Every pixel of the frame is plotted against the current x axis.
                    for (int i = 0; i < frameSizeGlobal; i++) {
                        chart1.Series["Series3"].Points.AddXY(xaxisGlobal[i], overplotCounts[i]);
                    }
                } else {
                    if (showPixels) {
                        for (int i = 0; i < overplotCounts.Length; i++) {
                            chart1.Series["Series3"].Points.AddXY(i, overplotCounts[i]);
                        }
                    } else {
                        if (checkBoxWaveNumber.Checked) {
                            for (int i = 0; i < overplotCounts.Length; i++) {
                                chart1.Series["Series3"].Points.AddXY(overplotWN[i], overplotCounts[i]);
                            }
                        } else {
                            for (int i = 0; i < overplotCounts.Length; i++) {
                                chart1.Series["Series3"].Points.AddXY(overplotWL[i], overplotCounts[i]);
                            }
                        }
                    }
                }
            } else
                this.chart1.Series["Series3"].Points.Clear();
        }

        /// <summary>
        /// With cosmic-ray filtering on, the averaging count cannot go below numberAveragesCosmic;
        /// with it off, the minimum goes back to 1. Raising a NumericUpDown's Minimum above its
        /// Value also raises the Value.
        /// </summary>
        public void cosmicRayFilterCheck()
        {
            if (cosmicRayFiltering) {
                if (numericUpDownNumExp.Minimum < numberAveragesCosmic) {
                    numericUpDownNumExp.Minimum = numberAveragesCosmic;
                }
            } else {
                if (numericUpDownNumExp.Minimum > 1) {
                    numericUpDownNumExp.Minimum = 1;
                }
            }
        }

        private void filterCosmicRaysCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            cosmicRayFiltering = filterCosmicRaysCheckBox.Checked;
            cosmicRayFilterCheck();
        }

        /// <summary>
        /// Updates peakFindingEnabled only when the dialog returns true, and the statistics and
        /// calibration buttons follow that flag.
        /// </summary>
        private void peakFindingButton_Click(object sender, EventArgs e)
        {
            if (PeakFindingPopup.ShowDialog("Peak Finding Controls", peakFindingEnabled, this)) {
                peakFindingEnabled = PeakFindingPopup.peakFindingEnabledCheckBox.Checked;
                if (peakFindingEnabled) {
                    peakStatisticsButton.Enabled = true;
                    calibrateButton.Enabled = true;
                } else {
                    peakStatisticsButton.Enabled = false;
                    calibrateButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Computes a × bᵀ: result[i][j] is the dot product of row i of a and row j of b, so a 2×3
        /// and a 4×3 give a 2×4 result. It returns null when either input is empty or their first
        /// rows differ in length. The new rows start at zero, which lets += accumulate.
        /// </summary>
        private static double[][] MatrixMultiplyTransposeB(double[][] a, double[][] b) {
            if (b.Length < 1 || a.Length < 1 || a[0].Length != b[0].Length)
                return null;
            double[][] result = new double[a.Length][];
            for (int i = 0; i < a.Length; i++) {
                result[i] = new double[b.Length];
                for (int j = 0; j < b.Length; j++) {
                    for (int k = 0; k < a[0].Length; k++)
                        result[i][j] += a[i][k] * b[j][k];
                }
            }
            return result;
        }

        /// <summary>
        /// Doolittle LU decomposition with partial pivoting on a copy of a. L's multipliers are
        /// stored below the diagonal (its unit diagonal is implied), and U is stored on and above
        /// it. perm[k] is the original row now at position k. The result is null for an empty or
        /// non-square input, or for any pivot below 1E-20.
        /// </summary>
        private static double[][] LUPDecompose(double[][] a, out int[] perm) {
            if (a.Length < 1 || a.Length != a[0].Length) {
                perm = null;
                return null;
            }
            double[][] luMatrix = new double[a.Length][];
            for (int i = 0; i < a.Length; i++) {
                luMatrix[i] = new double[a[i].Length];
                for (int j = 0; j < a[i].Length; j++) {
                    luMatrix[i][j] = a[i][j];
                }
            }
            perm = new int[a.Length];
            for (int i = 0; i < a.Length; i++) {
                perm[i] = i;
            }

            // Example: [[1,2],[3,4]] swaps rows because |3| > |1|, giving perm [1,0]. The
            // multiplier is 1/3, and 2 − 4/3 = 0.6667, so the stored matrix is
            // [[3,4],[0.3333,0.6667]].
            for (int i = 0; i < a.Length - 1; i++) {
                double maxValue = Math.Abs(luMatrix[i][i]);
                int maxIndex = i;
                for (int j = i + 1; j < a.Length; j++) {
                    if (Math.Abs(luMatrix[j][i]) > maxValue) {
                        maxValue = Math.Abs(luMatrix[j][i]);
                        maxIndex = j;
                    }
                }
                if (maxIndex != i) {
                    //Swap
                    double[] temp = luMatrix[maxIndex];
                    luMatrix[maxIndex] = luMatrix[i];
                    luMatrix[i] = temp;

                    int tempVal = perm[maxIndex];
                    perm[maxIndex] = perm[i];
                    perm[i] = tempVal;
                }
                if (Math.Abs(luMatrix[i][i]) < 1E-20)
                    return null; //matrix is degenrate
                for (int j = i + 1; j < a.Length; j++) {
                    luMatrix[j][i] /= luMatrix[i][i];
                    for (int k = i + 1; k < a.Length; k++) {
                        luMatrix[j][k] = luMatrix[j][k] - luMatrix[j][i] * luMatrix[i][k];
                    }
                }
            }
            // The last pivot is checked too, so a matrix singular only there is refused.
            if (Math.Abs(luMatrix[a.Length - 1][a.Length - 1]) < 1E-20)
                return null;

            return luMatrix;
        }

        /// <summary>
        /// Solves LU·x = b for b already in pivoted row order. Forward substitution uses the
        /// implied unit diagonal of L, then back substitution divides by U's diagonal. b is copied
        /// first, so the caller's array is left unchanged.
        /// </summary>
        private static double[] HelperSolve(double[][] luMatrix, double[] b) {
            int n = luMatrix.Length;
            double[] x = new double[n];
            b.CopyTo(x, 0);

            for (int i = 1; i < n; i++) {
                double sum = x[i];
                for (int j = 0; j < i; j++)
                    sum -= luMatrix[i][j] * x[j];
                x[i] = sum;
            }
            x[n - 1] /= luMatrix[n - 1][n - 1];
            for (int i = n - 2; i >= 0; i--) {
                double sum = x[i];
                for (int j = i + 1; j < n; j++)
                    sum -= luMatrix[i][j] * x[j];
                x[i] = sum / luMatrix[i][i];
            }
            return x;
        }

        /// <summary>
        /// Inverts a square matrix one column at a time by solving against permuted unit vectors.
        /// It returns null when decomposition fails. result starts as a same-shaped copy of matrix,
        /// and every entry is then overwritten.
        /// </summary>
        internal static double[][] Invert(double[][] matrix) {
            int n = matrix.Length;
            double[][] result = new double[matrix.Length][];
            for (int i = 0; i < n; i++) {
                result[i] = new double[matrix[i].Length];
                for (int j = 0; j < matrix[i].Length; j++) {
                    result[i][j] = matrix[i][j];
                }
            }

            int[] perm;
            double[][] luMatrix = LUPDecompose(matrix, out perm);

            if (luMatrix == null)
                return null;

            // Column i of the identity, reordered by perm: b[j] is 1 where perm[j] equals i. For
            // [[1,2],[3,4]] with perm [1,0], column 1 uses b = [1,0], which solves to [1,−0.5],
            // the second column of the inverse [[−2,1],[1.5,−0.5]].
            double[] b = new double[n];
            for (int i = 0; i < n; i++) {
                for (int j = 0; j < n; j++) {
                    if (i == perm[j])
                        b[j] = 1.0;
                    else
                        b[j] = 0.0;
                }

                double[] x = HelperSolve(luMatrix, b);
                for (int j = 0; j < n; j++)
                    result[j][i] = x[j];
            }
            return result;
        }
    }
}
