/*
 * Processes each frame handed to the form and drives the acquisition buttons. mainThreadCallback
 * reverses the frame if asked, keeps a raw copy and subtracts the baseline. It then either
 * averages numExposureGlobal exposures, with optional cosmic-ray filtering, or uses the frame
 * directly, publishes the result in currentPlotGlobal and, during a series save, writes it as CSV
 * or SPC to one growing file or one file per spectrum. mainThreadCallbackGALACTICA does the same
 * averaging and CSV save for a three-channel source after stitching a baseline-corrected copy. The
 * averaging counters, frame count and save state are form fields shared by both callbacks and
 * reset by the start and stop handlers, which launch and end worker threads through the
 * pauseRequested and collectBreak flags.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using mightex.SDK.CameraDriver;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ATMCD32CS;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace USBCam
{
    public partial class ZoomReset : Form
    { 
        /// <summary>
        /// Works on frameData in place and returns nothing. Its results are left in rawGlobal,
        /// averageGlobal, framecountGlobal and, once a frame or a full averaging group is done,
        /// currentPlotGlobal. A null or empty frame is ignored before any of these fields change.
        /// </summary>
        public void mainThreadCallback(double[] frameData)
        {
            if ((frameData == null) || (frameData.Length <= 0))
                return;

            // The sum is taken before baseline subtraction, so averageGlobal is the mean of the
            // uncorrected counts. The reversal before it does not change the sum.
            double frameSum = 0;

            // Reversing first means the raw copy, the baseline subtraction and the plot all share
            // one pixel order. checkBoxAxesChange_CheckedChanged reverses baselineCorrectionGlobal
            // when the box is toggled so that it keeps matching.
            if (checkBoxAxesChange.Checked) // Inverts array to match CCD data convention, only some Czerny-Turner type spectrometers
                Array.Reverse(frameData);

            // rawGlobal is a separate copy of the frame taken after any reversal but before
            // baseline subtraction, so the raw save keeps the uncorrected counts even though
            // frameData is changed in place below.
            rawGlobal = new double[frameData.Length]; // Puts newly acquired data into global array on non-local copy of the data for saving raw reads
            Array.Copy(frameData, rawGlobal, frameData.Length);

            for (int i = 0; i < frameData.Length; i++)
                frameSum += frameData[i];

            if (checkBoxBaseCor.Checked == true) // Baseline correction when enabled
            {
                // baselineCorrectionGlobal is indexed pixel by pixel and must be at least as long
                // as the frame, or the loop throws IndexOutOfRangeException.
                for(int i = 0; i < frameData.Length; i++)
                {
                    frameData[i] = frameData[i] - baselineCorrectionGlobal[i];
                }
            }

            // The counter is set back to 0 on the call after it reaches 99999, before any
            // increment below. A completed frame then shows as 1, so displayed counts run from 1
            // to 99999 and start over.
            if (framecountGlobal >= 99999) // Reset framecount
                framecountGlobal = 0;

            // Example: a frame of {10, 20, 30} gives a sum of 60 and averageGlobal 20, whether or
            // not baseline correction is on.
            averageGlobal = frameSum / frameData.Length;

            // In single-file mode this stays filePathSave and is the destination of the final
            // move. In per-spectrum mode it is replaced by a dated name below.
            string saveFileLocal = filePathSave;

            // averageCount is the row that the next exposure fills. It is shared with
            // mainThreadCallbackGALACTICA and set to 0 by BSingleFG_Click. A save happens only
            // when it is back at 0.
            if(numExposureGlobal > 1) // If collecting more than one exposure, averaging them here
            {
                // The buffer is allocated only at the start of a group, so its row count is fixed
                // by numExposureGlobal at that moment. A later change takes effect with the next
                // group.
                if (averageCount == 0)
                {
                    averageFrames = new double[numExposureGlobal, frameData.Length];
                }

                for (int i = 0; i < frameData.Length; i++)
                    averageFrames[averageCount, i] = frameData[i];

                averageCount = averageCount+1;

                // The row-count test closes the group when the buffer is full even if
                // numExposureGlobal changed during the group. This keeps averageCount from
                // indexing past the last row.
                if ( (numExposureGlobal == averageCount) || (averageCount >= averageFrames.GetLength(0)))
                {
                    framecountGlobal++;

                    // Sets collectBreak, the same flag buttonStop_Click sets, after the first
                    // completed group of a single collect. The frame count has already been raised
                    // by then.
                    if (collectSingle) // Make sure the framc-counter is accurate for single collects
                    {
                        collectSingle = false;
                        collectBreak = true;
                    }

                    // A fresh array is created for each group, so the array the plot held before
                    // is not overwritten. Example: three exposures of 10, 12 and 14 at one pixel
                    // give (10+12+14)/3 = 12. averageCount equals the row count at this point.
                    currentPlotGlobal = new double[frameData.Length];
                    for (int i = 0; i < frameData.Length; i++)
                    {
                        double pixelSum = 0;

                        for (int j = 0; j < averageFrames.GetLength(0); j++)
                        {
                            pixelSum = pixelSum + averageFrames[j, i];
                        }
                        currentPlotGlobal[i] = (pixelSum / (averageCount));
                    }

                    // Cosmic Ray Removal Algorithm
                    if(cosmicRayFiltering)
                    {
                        // The filter works per pixel: it takes the sample standard deviation over
                        // the exposures, then re-averages only the reads below mean plus 4 sigma.
                        // With the sample deviation, one spike among n reads can lie at most
                        // (n-1)/√n deviations above the mean. That is below 4 until n reaches 18,
                        // so with fewer exposures no single read reaches the cutoff.
                        double[] stdDev = new double[frameData.Length];
                        for (int i = 0; i < frameData.Length; i++)
                        {
                            double avgHold = 0;
                            for(int j = 0; j<averageFrames.GetLength(0); j++)
                            {
                                avgHold = avgHold + Math.Pow(averageFrames[j, i] - currentPlotGlobal[i], 2);
                            }
                            // The divisor averageCount-1 is at least 1, because the buffer has two
                            // or more rows whenever this branch is taken.
                            stdDev[i] = Math.Sqrt(avgHold / (averageCount-1));
                            // avgHold is reused from here on as the running sum of the reads kept
                            // under the cutoff.
                            avgHold = 0;

                            int keptReads = 0;
                            double sigmaCray = 4.0;
                            double cutoffCray = currentPlotGlobal[i] + (sigmaCray * stdDev[i]);

                            for (int j = 0; j < averageFrames.GetLength(0); j++)
                            {
                                if (averageFrames[j, i] < cutoffCray)
                                {
                                    avgHold = avgHold + averageFrames[j, i];
                                    keptReads++;
                                }
                                // The cutoff stays fixed while the pixel takes the mean of the
                                // exposures kept so far, so the final value is the mean of every
                                // exposure below it. When the running sum is not positive, the
                                // unfiltered mean is left as it was.
                                if (avgHold > 0)
                                {
                                    currentPlotGlobal[i] = avgHold / keptReads;
                                }
                            }
                        }
                    }

                    // The reset comes only after filtering because the standard deviation divides
                    // by averageCount. A 0 here is also what lets the series save below run for
                    // this group.
                    averageCount = 0;

                    //Update peaks
                    if (peakFindingEnabled)
                    {
                        // Peaks are found only after currentPlotGlobal holds its final, possibly
                        // filtered, values.
                        findCurrentPeaks();
                    }
                }
            }
            else
            {
                if(collectSingle) // Make sure the framc-counter is accurate for single collects
                {
                    collectSingle = false;
                    collectBreak = true;
                } 

                // Without averaging, every call is one completed frame.
                framecountGlobal++;
                // Without averaging, the plot uses the same array as frameData, with no copy made,
                // so later in-place changes to that array also show in the plot.
                currentPlotGlobal = frameData;

                //Update peaks
                if (peakFindingEnabled)
                {
                    findCurrentPeaks();
                }
            }

            // TSS Save full spectrum
            if (seriesSaveActive)
            {
                // averageCount is 0 only after a completed group or on every call without
                // averaging, so frames in the middle of a group are never saved.
                if(averageCount == 0)
                {
                    // The single-file branch writes from this snapshot. The per-spectrum branch
                    // writes currentPlotGlobal directly.
                    double[] savedFrame = (double[]) currentPlotGlobal.Clone();

                    // Counts the saved spectra of this series. It is compared with
                    // numericUpDownDelta below to end the series.
                    seriesSaveCount++;
                    if (singleFileSave == true)
                    {
                        StringBuilder outputDataLine = new StringBuilder();

                        // Appends one subfile to fileSPCSaveWriter, which must already be open: a
                        // subheader, then each value as a 4-byte float. The subfile number is
                        // zero-based, so the third saved spectrum is numbered 2.
                        if (useSPC)
                        {
                            try
                            {
                                SUBHDR subfileHeader = createSPCSubfileHeader((ushort)(seriesSaveCount - 1));
                                fileSPCSaveWriter.Write(SPC_Constants.getSUBHDRBytes(subfileHeader), 0, SPC_Constants.SUBHSZ);
                                fileSPCSaveWriter.Flush();
                                foreach (double currentY in savedFrame)
                                {
                                    fileSPCSaveWriter.Write(BitConverter.GetBytes((float)currentY), 0, 4);
                                }
                                fileSPCSaveWriter.Flush();
                            }
                            catch (Exception ex)
                            {
                                // On a write failure the writer is closed and the series ends. The
                                // return skips the final move, so the temp file is left where it
                                // is.
                                MessageBox.Show("Error writing to file: " + ex.Message);
                                try
                                {
                                    fileSPCSaveWriter.Close();
                                    fileSPCSaveWriter.Dispose();
                                }
                                catch { }
                                seriesSaveActive = false;
                                seriesSaveCount = 0;
                                return;
                            }
                        }
                        else
                        {
                            // One CSV line per spectrum. Every value, including the last, is
                            // followed by a comma.
                            for (int i = 0; i < savedFrame.Length; i++)
                            {
                                outputDataLine.Append(savedFrame[i]);
                                outputDataLine.Append(",");
                            }

                            outputDataLine.Append(Environment.NewLine);

                            string outputData = outputDataLine.ToString();

                            try
                            {
                                fileSaveWriter.Write(outputData);
                                fileSaveWriter.Flush();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Error writing to file: " + ex.Message);
                                try
                                {
                                    fileSaveWriter.Close();
                                    fileSaveWriter.Dispose();
                                }
                                catch { }
                                seriesSaveActive = false;
                                seriesSaveCount = 0;
                                return;
                            }
                        }

                    }
                    else
                    {
                        // Only in this mode is the [date] placeholder replaced, with a UTC
                        // timestamp to the millisecond. Two saves within the same millisecond get
                        // the same name.
                        saveFileLocal = filePathSave.Replace("[date]", DateTime.UtcNow.ToString("yyyy-MM-dd.HH.mm.ss.fff")); // Include date when NOT using single file save mode

                        if (useSPC)
                        {
                            // Writes a complete SPC file and closes it: main header, x values as
                            // floats, subfile 0 with the y values, then the log text block built
                            // with false.
                            fileSPCSaveWriter = File.Create(saveFileLocal);
                            SPCHDR spchdr = createSPCHeader(false);
                            fileSPCSaveWriter.Write(SPC_Constants.getSPCHDRBytes(spchdr), 0, SPC_Constants.SPCHSZ);
                            fileSPCSaveWriter.Flush();
                            foreach (double currentX in xaxisGlobal)
                            {
                                fileSPCSaveWriter.Write(BitConverter.GetBytes((float)currentX), 0, 4);
                            }
                            fileSPCSaveWriter.Flush();
                            SUBHDR subfileHeader = createSPCSubfileHeader(0);
                            fileSPCSaveWriter.Write(SPC_Constants.getSUBHDRBytes(subfileHeader), 0, SPC_Constants.SUBHSZ);
                            fileSPCSaveWriter.Flush();
                            foreach (double currentY in currentPlotGlobal)
                            {
                                fileSPCSaveWriter.Write(BitConverter.GetBytes((float)currentY), 0, 4);
                            }
                            fileSPCSaveWriter.Flush();
                            byte[] txtBlock = createLogTextBlock(false);
                            fileSPCSaveWriter.Write(txtBlock, 0, txtBlock.Length);
                            fileSPCSaveWriter.Flush();
                            fileSPCSaveWriter.Close();
                            fileSPCSaveWriter.Dispose();
                        }
                        else
                        {
                            // CSV layout: metadata lines, one x-axis row, a baseline row if
                            // correction is on, a blank line, then the spectrum row with trailing
                            // commas. The metadata lines are joined with "\n", while the other
                            // rows use Environment.NewLine.
                            fileSaveWriter = File.CreateText(saveFileLocal);

                            fileSaveWriter.WriteLine("Camera, " + toolStripStatusCamera.Text +
                                                   "\nExposure (ms), " + exposureGlobal +
                                                   "\nAveraging, " + numericUpDownNumExp.Value +
                                                   "\nFramecount, " + framecountGlobal +
                                                   "\nA, " + A +
                                                   "\nB, " + B +
                                                   "\nC, " + C +
                                                   "\nOffset, " + globalOffset);

                            StringBuilder outputDataLine = new StringBuilder();
                            // The first x value is written without a leading comma, so xaxisGlobal
                            // must hold at least one element.
                            outputDataLine.Append(xaxisGlobal[0]);
                            for (int i = 1; i < xaxisGlobal.Length; i++)
                            {
                                outputDataLine.Append(",");
                                outputDataLine.Append(xaxisGlobal[i]);
                            }
                            outputDataLine.Append(Environment.NewLine);

                            // The baseline row is written only when correction is on, which tells
                            // a reader of the file that the spectrum row had it subtracted.
                            if (checkBoxBaseCor.Checked == true)
                            {
                                for (int i = 0; i < xaxisGlobal.Length; i++)
                                {
                                    outputDataLine.Append(baselineCorrectionGlobal[i]);
                                    outputDataLine.Append(",");
                                }
                                outputDataLine.Append(Environment.NewLine);
                            }

                            outputDataLine.Append(Environment.NewLine);

                            for (int i = 0; i < currentPlotGlobal.Length; i++)
                            {
                                outputDataLine.Append(currentPlotGlobal[i]);
                                outputDataLine.Append(",");
                            }

                            string outputData = outputDataLine.ToString();
                            fileSaveWriter.Write(outputData);
                            fileSaveWriter.Close();
                            fileSaveWriter.Dispose();
                        }
                    }

                    // numericUpDownDelta.Value is a decimal compared with the int count. When they
                    // match in single-file mode, an SPC file first gets its closing log block,
                    // built with true, and the writer is closed. Any exception while closing is
                    // ignored so that the flags below are still reset.
                    if (seriesSaveCount == numericUpDownDelta.Value) // Stop saving collects
                    {
                        try
                        {
                            if (singleFileSave == true)
                            {
                                if(useSPC)
                                {
                                    byte[] txtBlock = createLogTextBlock(true);
                                    fileSPCSaveWriter.Write(txtBlock, 0, txtBlock.Length);
                                    fileSPCSaveWriter.Flush();
                                    fileSPCSaveWriter.Close();
                                    fileSPCSaveWriter.Dispose();
                                }
                                else
                                {
                                    fileSaveWriter.Close();
                                    fileSaveWriter.Dispose();
                                }
                            }
                        }
                        catch { }
                        // The save state is cleared before the file move, so later frames are not
                        // written to a writer that is now closed.
                        seriesSaveActive = false;
                        seriesSaveCount = 0;

                        // Remove temp files and make file permanent
                        try
                        {
                            // In single-file mode the data went to filePathSaveTemp and moves here
                            // to filePathSave. Any file already at that name is deleted first,
                            // because File.Move does not overwrite. The read-only and hidden
                            // attributes are then cleared so the final file is visible and
                            // writable whatever attributes the temp file had.
                            if (singleFileSave == true)
                            {
                                // Delete and file already existing with that name if it exists, append name with time for redundancy
                                File.Delete(saveFileLocal);
                                File.Move(filePathSaveTemp, saveFileLocal);

                                FileAttributes attributes = File.GetAttributes(saveFileLocal);
                                attributes &= ~FileAttributes.ReadOnly;
                                attributes &= ~FileAttributes.Hidden;
                                File.SetAttributes(saveFileLocal, attributes);

                                // After a successful move the temp path no longer exists.
                                // File.Delete does not throw for a missing file.
                                File.Delete(filePathSaveTemp);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed move only shows a message. The series has already ended, so
                            // the data stays under the temp path.
                            MessageBox.Show("Error moving completed file: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Redraws Series1 from the stitched x axis Gal_plotGlobal and the first Gal_Size values of
        /// currentPlotGlobal. Series4 and Series5 are cleared and not refilled. The axis limits are
        /// assigned three times and only the last assignment stays: minimum 339-(1+corrx) =
        /// 338.97127458264, maximum 930.58609, Y maximum 30000. The first assignment reads
        /// Gal_plotGlobal[Gal_Size], so that array needs more than Gal_Size elements.
        /// </summary>
        public void plotRefreshGALACTICA()
        {
            double corrx = -0.97127458264;

            chart1.Series["Series1"].Points.Clear();
            chart1.Series["Series4"].Points.Clear();
            chart1.Series["Series5"].Points.Clear();

            chart1.ChartAreas["ChartArea1"].AxisX.Minimum = Gal_plotGlobal[0];
            chart1.ChartAreas["ChartArea1"].AxisX.Maximum = Gal_plotGlobal[Gal_Size];

            chart1.ChartAreas["ChartArea1"].AxisX.Minimum = 338;
            chart1.ChartAreas["ChartArea1"].AxisX.Maximum = 932;
            chart1.ChartAreas["ChartArea1"].AxisY.Maximum = 30000;


            chart1.ChartAreas["ChartArea1"].AxisX.Minimum = 339-(1+corrx);
            chart1.ChartAreas["ChartArea1"].AxisX.Maximum = 930.58609;
            chart1.ChartAreas["ChartArea1"].AxisX.IntervalOffset = corrx;

            for (int i = 0; i < Gal_Size; i++)
            {
                chart1.Series["Series1"].Points.AddXY(Gal_plotGlobal[i], currentPlotGlobal[i]);
            }
        }

        /// <summary>
        /// Frame handler for the GALACTICA source. It subtracts the baseline on a copy, stitches
        /// that copy, and then averages and saves the uncorrected frameData.
        /// </summary>
        public void mainThreadCallbackGALACTICA(double[] frameData, int frameCount, int exposure, AVS5216.AvsIdentityType[] l_Id)
        {
            // A new stitcher is created for each frame and tied to this form.
            GalacticaRealTimeGrab stitcher = new GalacticaRealTimeGrab(this);

            // corrected is the only array that is baseline-subtracted and stitched.
            // Gal_baselineTemp keeps the uncorrected frame as it arrived, and frameData is
            // reversed and averaged below.
            double[] corrected = new double[frameData.Length];
            Gal_baselineTemp = new double[frameData.Length];
            Array.Copy(frameData, corrected, frameData.Length);
            Array.Copy(frameData, Gal_baselineTemp, frameData.Length);

            if (checkBoxBaseCor.Checked == true)
            {
                // Every point of the three channels is corrected, before they are stitched.
                for (int i = 0; i < corrected.Length; i++)
                {
                    // Gal_baseline must be at least as long as the frame, or this loop throws
                    // IndexOutOfRangeException.
                    corrected[i] = corrected[i] - Gal_baseline[i];
                }
            }

            stitcher.stitch(corrected);

            // This path updates the frame-count and exposure labels itself, from the values passed
            // in with the frame.
            toolStripStatusFrameCount.Text = "Frame Count: " + frameCount;
            toolStripStatusExposureTime.Text = "Exposure Time (ms): " + exposure;


            double frameSum = 0;

            // The reversal comes after both copies, so the stitched data stays in the order it
            // arrived, while the averaged data is reversed.
            if (checkBoxAxesChange.Checked) // Inverts array to match CCD data convention, only some Czerny-Turner type spectrometers
                Array.Reverse(frameData);

            for (int i = 0; i < frameData.Length; i++)
                frameSum += frameData[i];

            // The averaging matches mainThreadCallback, but there is no cosmic-ray filter and no
            // peak update. Here averageCount is reset before the mean, which divides by the buffer
            // row count instead. In the non-averaging branch currentPlotGlobal is not assigned, so
            // the save below writes whatever that array currently holds.
            if (numExposureGlobal > 1)
            {
                if (averageCount == 0)
                {
                    averageFrames = new double[numExposureGlobal, frameData.Length];
                }

                for (int i = 0; i < frameData.Length; i++)
                    averageFrames[averageCount, i] = frameData[i];

                averageCount = averageCount + 1;

                if ((numExposureGlobal == averageCount) || (averageCount >= averageFrames.GetLength(0)))
                {
                    framecountGlobal++;

                    if (collectSingle) // Make sure the framc-counter is accurate for single collects
                    {
                        collectSingle = false;
                        collectBreak = true;
                    }

                    averageCount = 0;

                    currentPlotGlobal = new double[frameData.Length];
                    for (int i = 0; i < frameData.Length; i++)
                    {
                        double pixelSum = 0;

                        for (int j = 0; j < averageFrames.GetLength(0); j++)
                        {
                            pixelSum = pixelSum + averageFrames[j, i];
                        }
                        currentPlotGlobal[i] = (pixelSum / (averageFrames.GetLength(0)));
                    }
                }
            } 
            else
            {
                // Without averaging, each stitched frame counts as one.
                framecountGlobal++;
            }

            // TSS Save full spectrum
            if (seriesSaveActive)
            {
                // Writes CSV only, one comma-joined line per spectrum with no trailing comma, to
                // fileSaveWriter, which must already be open. Write errors are not caught here.
                if (averageCount == 0)
                {

                    seriesSaveCount++;
                    StringBuilder outputDataLine = new StringBuilder();
                    outputDataLine.Append(currentPlotGlobal[0]);
                    for (int i = 1; i < currentPlotGlobal.Length; i++)
                    {
                        outputDataLine.Append(",");
                        outputDataLine.Append(currentPlotGlobal[i]);
                    }

                    outputDataLine.Append(Environment.NewLine);

                    string outputData = outputDataLine.ToString();

                    fileSaveWriter.Write(outputData);
                    fileSaveWriter.Flush();

                    // When the count is reached the writer is closed and the series ends. No temp
                    // file is moved on this path.
                    if (seriesSaveCount == numericUpDownDelta.Value) // Stop saving collects
                    {
                        try
                        {
                            fileSaveWriter.Close();
                            fileSaveWriter.Dispose();
                        }
                        catch { }
                        seriesSaveActive = false;
                        seriesSaveCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Rounds to one decimal: 23.46 becomes 234.6, Math.Round gives 235, and dividing by 10
        /// shows 23.5. The target temperature is shown only when cooling is enabled.
        /// </summary>
        public void setTemp(double temp)
        {
            if(toolStripStatusCooling == null || toolStripStatusCooling.Text == null)
            {
                MessageBox.Show("ERROR!");
            }
            else if (_coolingEnabled) toolStripStatusCooling.Text = "Cooling: ENABLED Temp: " + Math.Round(temp * 10) / 10 + "C" + " Target Temp: " + _globaltemp + "C";
            else toolStripStatusCooling.Text = "Cooling: DISABLED Temp: " + Math.Round(temp * 10) / 10 + "C" + " Target Temp: NA";
        }

        public int exposureGrab()
        {
            return exposureGlobal;
        }

        public int numExposureGrab()
        {
            return numExposureGlobal;
        }

        public Boolean IntegrationChangeGrab()
        {
            return TSSChangeIntegration;
        }

        /// <summary>
        /// Returns numExposureGlobal, the same value numExposureGrab returns.
        /// </summary>
        public int averageGrab()
        {
            return numExposureGlobal;
        }

        /// <summary>
        /// Returns AvantesCameraSelect, whatever camera type is selected.
        /// </summary>
        public int cameraSelectedGrab()
        {
            return AvantesCameraSelect;
        }

        public System.IntPtr getTheWindowHandle()
        {
            // Reading Handle creates the window handle if it does not exist yet.
            return this.Handle; // Handle property inherited form System.Windows.Form
        }

        /// <summary>
        /// Saves rawGlobal, the frame before baseline correction, as "index, value" lines. The
        /// first column is the pixel index, not the x axis. The first line truncates the file, and
        /// each later line reopens it in append mode. rawGlobal must be non-empty, so a frame must
        /// have arrived first.
        /// </summary>
        public void buttonSaveRaw_Click(object sender, EventArgs e)
        {
            saveFileDialog1.Filter = "Comma Separated Variable|*.csv";
            saveFileDialog1.Title = "Save Raw Data";
            saveFileDialog1.FileName = DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "__Raw";
            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
                return;

            string fileToWrite = saveFileDialog1.FileName;

            // FilterIndex is 1-based, and with the single CSV filter it is 1 unless the dialog
            // reports otherwise.
            if ( saveFileDialog1.FilterIndex == 1)
            {
                using (StreamWriter outputFile = File.CreateText(fileToWrite))
                    outputFile.WriteLine(0 + ", " + rawGlobal[0]);

                for (int i = 1; i < rawGlobal.Length; i++)
                {
                    using (StreamWriter outputFile = File.AppendText(fileToWrite))
                        outputFile.WriteLine(i + ", " + rawGlobal[i]);
                }
            }
        }

        private void buttonFX3_Click(object sender, EventArgs e)
        {
            // Enables the acquisition controls and marks the source as camera.TSS before querying
            // the device.
            groupBoxAcquisition.Enabled = true;
            NUpDownExposureTime.Enabled = true;

            cameraSelection = camera.TSS;

            int fx3Device = TSS_Readout.GetFx3Device();
        }

        private void buttonColors_Click(object sender, EventArgs e)
        {
            // invertScheme records which scheme is shown: false means the light scheme is on and
            // this click switches to dark, true means the reverse. Only the chart and the
            // right-hand panel colors change.
            if (!invertScheme)
            {
                chart1.ChartAreas["ChartArea1"].AxisX.TitleForeColor = Color.LightGray;
                chart1.ChartAreas["ChartArea1"].AxisY.TitleForeColor = Color.LightGray;

                chart1.ChartAreas["ChartArea1"].AxisX.LabelStyle.ForeColor = Color.LightGray;
                chart1.ChartAreas["ChartArea1"].AxisY.LabelStyle.ForeColor = Color.LightGray;

                chart1.ChartAreas["ChartArea1"].AxisX.MajorTickMark.LineColor = Color.LightGray;
                chart1.ChartAreas["ChartArea1"].AxisY.MajorTickMark.LineColor = Color.LightGray;

                chart1.ChartAreas["ChartArea1"].AxisX.MinorGrid.LineColor = Color.LightGray;
                chart1.ChartAreas["ChartArea1"].AxisX.MajorGrid.LineColor = Color.LightGray;

                chart1.ChartAreas["ChartArea1"].AxisY.MinorGrid.LineColor = Color.LightGray;
                chart1.ChartAreas["ChartArea1"].AxisY.MajorGrid.LineColor = Color.LightGray;

                chart1.ChartAreas["ChartArea1"].BackGradientStyle = GradientStyle.TopBottom;
                chart1.ChartAreas["ChartArea1"].BackColor = Color.FromArgb(70, 70, 70);
                chart1.ChartAreas["ChartArea1"].BackSecondaryColor = Color.Black;

                chart1.ChartAreas["ChartArea1"].BorderColor = Color.LightGray;
                chart1.ChartAreas["ChartArea1"].BorderDashStyle = ChartDashStyle.Solid;

                chart1.BackColor = Color.Black;

                splitContainer1.Panel2.BackColor = Color.Black;

                chart1.Series["Series1"].Color = System.Drawing.Color.Aqua;

                invertScheme = true;
            }
            else
            {
                chart1.ChartAreas["ChartArea1"].AxisX.TitleForeColor = Color.Black;
                chart1.ChartAreas["ChartArea1"].AxisY.TitleForeColor = Color.Black;

                chart1.ChartAreas["ChartArea1"].AxisX.LabelStyle.ForeColor = Color.Black;
                chart1.ChartAreas["ChartArea1"].AxisY.LabelStyle.ForeColor = Color.Black;

                chart1.ChartAreas["ChartArea1"].AxisX.MajorTickMark.LineColor = Color.Black;
                chart1.ChartAreas["ChartArea1"].AxisY.MajorTickMark.LineColor = Color.Black;

                chart1.ChartAreas["ChartArea1"].AxisX.MinorGrid.LineColor = Color.Black;
                chart1.ChartAreas["ChartArea1"].AxisX.MajorGrid.LineColor = Color.Black;

                chart1.ChartAreas["ChartArea1"].AxisY.MinorGrid.LineColor = Color.Black;
                chart1.ChartAreas["ChartArea1"].AxisY.MajorGrid.LineColor = Color.Black;

                chart1.ChartAreas["ChartArea1"].BorderColor = Color.Black;

                chart1.ChartAreas["ChartArea1"].BackGradientStyle = GradientStyle.TopBottom;
                chart1.ChartAreas["ChartArea1"].BackColor = Color.WhiteSmoke;
                chart1.ChartAreas["ChartArea1"].BackSecondaryColor = Color.White;

                chart1.ChartAreas["ChartArea1"].BorderDashStyle = ChartDashStyle.Solid;

                chart1.BackColor = Color.White;

                splitContainer1.Panel2.BackColor = Color.White;

                chart1.Series["Series1"].Color = System.Drawing.Color.FromArgb(244, 122, 17);

                invertScheme = false;
            }

            try // This seemed to stop a crash on reload
            {
                // The Peaks markers and labels take the new Series1 and axis-label colors. Any
                // exception from this step is ignored.
                chart1.Series["Peaks"].Color = chart1.Series["Series1"].Color;
                chart1.Series["Peaks"].LabelForeColor = chart1.ChartAreas["ChartArea1"].AxisX.LabelStyle.ForeColor;
            }
            catch { }
        }

        /// <summary>
        /// Starts GALACTICA acquisition on a background thread, with a plot buffer for the three
        /// stitched 2048-point channels.
        /// </summary>
        public void buttonGalactica_Click(object sender, EventArgs e)
        {
            cameraSelection = camera.GALACTICA;

            // The chart is set up and a 3 × 2048 = 6144-point zero buffer is plotted, so the
            // display has data before the worker thread delivers frames.
            initiateChartArea();

            currentPlotGlobal = new double[3 * 2048];

            plotRefresh();

            GalacticaRealTimeGrab galacticaWorker = new GalacticaRealTimeGrab(this);
            workThread = new Thread(galacticaWorker.workLoopGALACTICA);
            workThread.Start();

            // Exposure, averaging, Stop and Take Baseline stay reachable while the devices run.
            groupBoxAcquisition.Enabled = true;
            // Turns on the stop, processing and baseline controls together with the acquisition
            // group.
            buttonStop.Enabled = true;
            groupBoxProcessing.Enabled = true;
            buttonBaseCor.Enabled = true;
        }

        private void buttonGrid_Click(object sender, EventArgs e)
        {
            // gridstatus mirrors whether the major grids on both axes are shown. Each click flips
            // it.
            if (gridstatus)
            {
                chart1.ChartAreas["ChartArea1"].AxisX.MajorGrid.Enabled = false;
                chart1.ChartAreas["ChartArea1"].AxisY.MajorGrid.Enabled = false;
                gridstatus = false;
            }
            else
            {
                chart1.ChartAreas["ChartArea1"].AxisX.MajorGrid.Enabled = true;
                chart1.ChartAreas["ChartArea1"].AxisY.MajorGrid.Enabled = true;
                gridstatus = true;
            }
        }

        private void buttonMityStart_Click(object sender, EventArgs e)
        {
            // Resets A, B and C, the values written into the CSV header, to 0, 1 and 0 for this
            // source.
            A = 0;
            B = 1;
            C = 0;

            // The frame size and the zeroed 2048-point plot buffer are set before plotRefresh, so
            // the first redraw has data of the right length.
            frameSizeGlobal = 2048;

            groupBoxAcquisition.Enabled = true;
            groupBoxProcessing.Enabled = true;
            NUpDownExposureTime.Enabled = true;

            cameraSelection = camera.TSS;

            initiateChartArea();

            currentPlotGlobal = new double[frameSizeGlobal];

            plotRefresh();

            // A collect or Stop before leaves these set; the worker would end at once.
            collectBreak = false;
            // A fresh worker object is created for each start, and buttonStop_Click uses it to
            // abort the read.
            pauseRequested = false;
            workerObjectMity = new mityRealtimeGrab(this);
            workThread = new Thread(workerObjectMity.mityWorkLoop);
            workThread.Start();
            // Stop is enabled through delayedStopEnable, not directly.
            delayedStopEnable();
        }

        private void button9_Click(object sender, EventArgs e)
        {

        }

        private void buttonStop_Click(object sender, EventArgs e) // Stop Real-time scanning
        {
            // The flags are set first so that worker loops polling them see the stop, even when
            // the early return below is taken.
            pauseRequested = true;
            collectBreak = true;

            cameraEnabled[selectedCameraIndex] = false;

            if (!cameraStarted[selectedCameraIndex]) // If camera selection hasn't been pushed, the program stalls if the the camera isn't initialized
                return;

            // Disconnect cameras
            if (cameraSelection == camera.MIGHTEX)
            {
                // Each camera type gets its own stop call before the worker thread is ended.
                myUSBCam.StopFrameGrab();
                _startedContFG = false;
            }

            if (cameraSelection == camera.ANDOR)
            {
                andor.AbortAcquisition();
            }

            if (cameraSelection == camera.MITY)
            {
                workerObjectMity.mityAbortRead();
                Thread.Sleep(100);
            }

            if (cameraSelection == camera.AVANTES)
            {
                AVS5216.AVS_StopMeasure((IntPtr)m_DeviceHandle);

            }

            // The thread gets up to 500 ms to finish, is then interrupted and given another 500
            // ms, and is aborted last. This can block the UI thread for about a second.
            if (workThread != null && workThread.IsAlive)
            {
                workThread.Join(500);
                workThread.Interrupt();
                workThread.Join(500);
                workThread.Abort();
            }

            if (cameraSelection == camera.Fli)
            {
                workerObjectFli.FliAbort();
            }


            // Re-enables the controls only when the selected camera was started. The early return
            // above leaves them as they are.
            enableButtons();
        }

        private void buttonAddMity_Click(object sender, EventArgs e)
        {
            // Selects camera.TSS, although the entry added to the camera list is named as a MITY
            // camera.
            cameraSelection = camera.TSS; // MITY

            string cameraName = string.Format("Camera #" + 1 + ": MITY U1 Camera");
            // One combo entry and one empty serial-number entry are added together, so both lists
            // grow by the same count.
            CBCameraSelect.Items.Add(cameraName);
            serialNumbers.Add("");
            CBCameraSelect.SelectedIndex = 0;

        }

        private void checkBoxAxesChange_CheckedChanged(object sender, EventArgs e)
        {
            if (baselineCorrectionGlobal != null)
            {
                // The stored baseline is reversed so it follows the new pixel order of incoming
                // frames, then it is redrawn as Series2. xaxisGlobal and the baseline must be at
                // least as long as currentPlotGlobal.
                Array.Reverse(baselineCorrectionGlobal);

                chart1.Series["Series2"].Points.Clear();
                for (int i = 0; i < currentPlotGlobal.Length; i++)
                {
                    chart1.Series["Series2"].Points.AddXY(xaxisGlobal[i], baselineCorrectionGlobal[i]);
                }
            }
        }

        private void buttonCooling_Click(object sender, EventArgs e)
        {
            double[] coolingSettings;
            if (cameraSelection == camera.MITY)
            {
                // The dialog returns temperature, an enable flag and gain, in that order. Any
                // nonzero flag counts as enabled, and the temperature and gain are truncated to
                // int.
                coolingSettings = PromptCoolingMity.ShowDialog(_globaltemp, _coolingEnabled, _globalGain);
                _globaltemp = (int)coolingSettings[0];

                if (coolingSettings[1] == 0)
                {
                    checkBoxCooling.Checked = false;
                    _coolingEnabled = false;
                }
                else
                {
                    checkBoxCooling.Checked = true;
                    _coolingEnabled = true;
                }

                _globalGain = (int)coolingSettings[2];
            }

            if (cameraSelection == camera.ANDOR)
            {
                // The Andor dialog returns the same three values in the same order, and they are
                // handled the same way.
                coolingSettings = PromptCoolingAndor.ShowDialog(_globaltemp, _coolingEnabled, _globalGain, this);
                _globaltemp = (int)coolingSettings[0];

                if (coolingSettings[1] == 0)
                {
                    checkBoxCooling.Checked = false;
                    _coolingEnabled = false;
                }
                else
                {
                    checkBoxCooling.Checked = true;
                    _coolingEnabled = true;
                }

                _globalGain = (int)coolingSettings[2];
            }

            if (cameraSelection == camera.ANDOR || cameraSelection == camera.MITY)
            {
                if (config == null)
                {
                    // The configuration and camera_config nodes are created when missing, so the
                    // settings below always have a parent node.
                    config = new XDocument();
                }

                //Find settings node
                //If the node does not exist. Create one
                XElement settings = config.Element("configuration");
                // Creating the root node when absent lets a new XDocument be saved as valid XML.
                if (settings == null)
                {
                    settings = new XElement("configuration");
                    config.Add(settings);
                }

                XElement configNode = settings.Element("camera_config");
                if (configNode == null)
                {
                    configNode = new XElement("camera_config");
                    settings.Add(configNode);
                }

                //Add configs, check if that setting already exists, if not, create one
                //NOTE! To read values from the config, uses a string value and returns a string value. Use .ToString() then run Double.Parse() or Int.Parse()

                //Version
                try
                {
                    // Element returns null when the child is absent, so setting Value throws and
                    // the catch adds the child instead. Each setting is stored as text, with
                    // booleans written as "True" or "False". All four settings are written to
                    // configFileName at the end.
                    configNode.Element("version").Value = toolStripStatusLabelVersion.Text;
                }
                catch
                {
                    configNode.Add(new XElement("version", toolStripStatusLabelVersion.Text));
                }

                //Last set temp
                try
                {
                    configNode.Element("temperature").Value = _globaltemp + "";
                }
                catch
                {
                    configNode.Add(new XElement("temperature", _globaltemp + ""));
                }

                //Is cooling enabled
                try
                {
                    configNode.Element("cooling_enabled").Value = _coolingEnabled + "";
                }
                catch
                {
                    configNode.Add(new XElement("cooling_enabled", _coolingEnabled + ""));
                }

                //Last known Gain
                try
                {
                    configNode.Element("gain").Value = _globalGain + "";
                }
                catch
                {
                    configNode.Add(new XElement("gain", _globalGain + ""));
                }

                //Save to file
                config.Save(configFileName);
            }
        }

        private void checkBoxCooling_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps _coolingEnabled in step with the checkbox, which the cooling dialog handler
            // also sets.
            if (checkBoxCooling.Checked)
                _coolingEnabled = true;
            else
                _coolingEnabled = false;
        }

        private void numericUpDownCooling_ValueChanged(object sender, EventArgs e)
        {
            // The decimal-to-int cast drops the fraction, so 12.7 becomes 12.
            _globaltemp = (int)numericUpDownCooling.Value;
        }

        private void checkBoxBaseCor_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void labelCooling_Click(object sender, EventArgs e)
        {

        }

        private void groupBoxAcquisition_Enter(object sender, EventArgs e)
        {

        }

        private void BSingleFG_Click(object sender, EventArgs e)
        {
            // Handles both single and continuous collects. collectSingle is true unless the
            // continuous button raised the event, and the flag, averageCount and collectBreak are
            // reset so a stop or half-filled average from before does not carry over.
            pauseRequested = false;

            BContFG.Enabled = false;
            BSingleFG.Enabled = false;
            buttonCooling.Enabled = false;
            buttonCalibrate.Enabled = false;
            buttonSaveData.Enabled = true;
            CBCameraSelect.Enabled = false;

            collectBreak = false;
            collectSingle = (sender != BContFG);
            averageCount = 0;

            // Calling the value-changed handlers with null arguments pushes the current control
            // values into the exposure and averaging fields before any worker reads them.
            numericUpDownNumExp_ValueChanged(null, null); // Ping the number of collects parameter and make sure the value is set
            NUpDownExposureTime_ValueChanged(null, null);

            // Mightex cameras start through startCams. Fli and MITY each get a new worker object
            // on a new thread, stored in workThread for buttonStop_Click.
            if (cameraSelection == camera.MIGHTEX)
            {
                startCams();
            }

            if (cameraSelection == camera.Fli)        // Fli read out
            {
                workerObjectFli = new FliRealTimeGrab(this);
                workThread = new Thread(workerObjectFli.FliWorkLoop);
                workThread.Start();
            }

            if (cameraSelection == camera.MITY)        // MITY read out
            {
                workerObjectMity = new mityRealtimeGrab(this);
                workThread = new Thread(workerObjectMity.mityWorkLoop);
                workThread.Start();
            }
            else
            {
                // Only non-MITY selections reach this branch. Avantes and Andor each start their
                // own worker thread here.
                if (cameraSelection == camera.AVANTES) // Avantes 
                {
                    avantesRealtimeGrab avantesWorker = new avantesRealtimeGrab(this);
                    workThread = new Thread(avantesWorker.workLoopAvantes);
                    workThread.Start();
                }

                if (cameraSelection == camera.ANDOR)        // Andor read out
                {
                    // Andor gets the exposure rounded to whole units from the control just before
                    // its worker is created.
                    exposureGlobal = (int)Math.Round(NUpDownExposureTime.Value);
                    Andor416.AndorGrab andorWorker = new Andor416.AndorGrab(this);
                    workThread = new Thread(andorWorker.andorWorkLoop);
                    workThread.Start();
                }
            }            

            // Settings are saved after the worker has been started.
            saveSettings();

            if (!buttonBaseCor.Enabled)
            {
                buttonBaseCor.Enabled = true;
            }

            // MITY gets its Stop button through delayedStopEnable, as in buttonMityStart_Click.
            // Other cameras get it at once.
            if (cameraSelection == camera.MITY)
            {
                delayedStopEnable();
            }
            else
            {
                buttonStop.Enabled = true;
            }
        }

        private void radioButtonCont_CheckedChanged(object sender, EventArgs e)
        {
        }        
    }
}
