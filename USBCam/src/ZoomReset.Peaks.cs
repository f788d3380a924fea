/*
 * Fits peaks in the current spectrum and handles several other events of the ZoomReset form.
 * findCurrentPeaks reads the settings from PeakFindingPopup and stores the peak pixel positions,
 * x-axis positions and intensities in form fields. The statistics and calibration buttons call it,
 * then fit a model around each peak with the Levenberg-Marquardt routine LMEst, which gets model
 * values and derivatives from mathForPeakStatistics.fitGaussian. The statistics button shows the
 * fitted values in a table. The calibration button lets the user pair fitted pixel centres with
 * wavelengths, then refits the quadratic coefficients A, B and C that map pixels to wavelengths.
 * The remaining handlers keep the inter-exposure time a whole number, start a multi-file save
 * series and dispose components.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using System.Linq;

namespace USBCam {
    public partial class ZoomReset : System.Windows.Forms.Form {
        // Levenberg-Marquardt optimization
        public double[] LMEst(double[] x, double[] y, Func<double[], double[], double[][]> f, double[] parms,
            int maxiter, double thresh, bool[] fixparm, double[] minparm, double[] maxparm) {
            // Works on a copy, so the caller's parms array is left unchanged. f must return rows
            // where row 0 holds the model value at each x and row k+1 holds the derivative with
            // respect to parameter k. The result is the fitted parameter array, or null when there
            // are no spare data points.
            double[] curparm = (double[])parms.Clone();

            // count fixed parameters
            double[][] yh;
            // Fixed parameters keep their starting values and get no Jacobian column, so only the
            // free ones count toward fpc.
            int nfix = 0;
            for (int i = 0; i < fixparm.Length; i++) {
                if (fixparm[i]) {
                    nfix++;
                }
            }

            // number of non-fixed parameters
            int fpc = parms.Length - nfix;

            // degrees of freedom
            int dof = y.Length - fpc; // invalid if dof <= 0

            // Example: 20 samples and 4 free parameters give dof 16, while 4 samples and 4 free
            // parameters give dof 0 and the fit is refused.
            if (dof <= 0)
                return null;

            // initial lambda
            double lambda = 1e-3;

            // make memory
            double[][] yd = new double[1][];
            // yd is kept as a one-row matrix of residuals (y minus model) so it can be multiplied
            // with the Jacobian to give the gradient.
            yd[0] = new double[y.Length];
            // The Jacobian has one row per sample and one column per free parameter, and it is
            // refilled in place on every outer iteration.
            double[][] jacobian = new double[y.Length][];

            // allocate jacobian rows
            for (int i = 0; i < jacobian.Length; i++) {
                jacobian[i] = new double[fpc];
            }

            double[] h = new double[fpc];
            double[] oldh = new double[fpc];

            // optimization loop
            for (int it = 0; it < maxiter; it++) {
                // Model values and derivatives at the current accepted parameters; residuals are
                // taken against row 0.
                yh = f.Invoke(x, curparm);
                // gradient and hessian

                for (int i = 0; i < yd[0].Length; i++)
                    yd[0][i] = y[i] - yh[0][i];

                // j counts only free parameters, so the derivative row of each free parameter
                // fills the next Jacobian column in order.
                int j = 0;
                for (int k = 0; k < fixparm.Length; k++) {
                    if (!fixparm[k]) {
                        for (int i = 0; i < jacobian.Length; i++) {
                            jacobian[i][j] = yh[k + 1][i];
                        }
                        j++;
                    }
                }

                // hessian is the fpc by fpc curvature approximation built from the Jacobian with
                // itself, and gradient is the residual row times the Jacobian, a 1 by fpc row.
                double[][] hessian = mathForPeakStatistics.MatrixMultiplyTransposeA(jacobian, jacobian);
                double[][] gradient = mathForPeakStatistics.MatrixMultiply(yd, jacobian);

                for (int i = 0; i < fpc; i++) {
                    h[i] = 1 / Math.Sqrt(hessian[i][i]);
                    oldh[i] = h[i];
                }

                // Reduced chi-square: the sum of squared residuals divided by dof. A trial step
                // must not raise it.
                double chisq = 0;
                for (int i = 0; i < yd[0].Length; i++) {
                    chisq += yd[0][i] * yd[0][i];
                }
                chisq /= dof;
                double oldchisq = chisq;

                // The current model and chi-square are saved so that a failed step can restore
                // them.
                double[][] oldyh = yh;
                // hessdiag[i][k] is sqrt(H_ii)*sqrt(H_kk). Dividing by it scales the matrix to a
                // unit diagonal, so one lambda damps every parameter alike; e.g. H_00=4, H_11=9,
                // H_01=3 gives a scaled off-diagonal of 3/6=0.5.
                double[][] hessdiag = new double[fpc][];
                for (int i = 0; i < fpc; i++) {
                    hessdiag[i] = new double[fpc];
                    for (int k = 0; k < fpc; k++) {
                        hessdiag[i][k] = Math.Sqrt(hessian[i][i]) * Math.Sqrt(hessian[k][k]);
                    }
                }

                // Fixed entries of newparm keep their values because it starts as a copy of
                // curparm.
                double[] newparm = (double[])curparm.Clone();
                int initer = 0;

                // Trial loop: each pass solves the damped system, and it repeats with a larger
                // lambda while the step raises chi-square.
                do {
                    ++initer;
                    double[][] normhess = new double[hessian.Length][];
                    for (int i = 0; i < hessian.Length; i++) {
                        normhess[i] = new double[hessian[i].Length];
                        for (int k = 0; k < hessian[i].Length; k++) {
                            normhess[i][k] = hessian[i][k] / hessdiag[i][k];
                        }
                    }

                    for (int i = 0; i < normhess.Length; i++) {
                        // Damping on the unit diagonal: with lambda 1e-3 each diagonal becomes
                        // 1.001, and a large lambda shrinks the step toward a scaled gradient
                        // step.
                        normhess[i][i] *= 1 + lambda;
                    }

                    // A null result from Invert is treated as failure, and the fit stops with the
                    // parameters from before this step.
                    double[][] invhess = Invert(normhess);

                    if (invhess == null) {
                        // can't perform optimization!
                        newparm = curparm;
                        yh = oldyh;
                        h = oldh;
                        chisq = oldchisq;
                        it = maxiter; // ends top level loop
                        break;
                    }
                    double[][] stephess = new double[invhess.Length][];

                    for (int i = 0; i < invhess.Length; i++) {
                        stephess[i] = new double[invhess[i].Length];
                        for (int k = 0; k < invhess[i].Length; k++) {
                            // Dividing by hessdiag again undoes the scaling, which gives the
                            // inverse of the damped matrix in the original parameter units.
                            stephess[i][k] = invhess[i][k] / hessdiag[i][k];
                        }
                    }

                    // dparm is an fpc by 1 column holding the step for the free parameters: the
                    // rescaled inverse times the transposed gradient row.
                    double[][] dparm = MatrixMultiplyTransposeB(stephess, gradient);

                    j = 0;
                    // adjust parameters
                    for (int i = 0; i < fixparm.Length; i++) {
                        // Only free slots advance j, so the rows of dparm are used in order, one
                        // per free parameter.
                        if (!fixparm[i]) {
                            newparm[j] = curparm[j] + dparm[j][0];
                            j++;
                        }
                    }

                    // Evaluates the trial parameters and recomputes the residuals and reduced
                    // chi-square for the loop condition.
                    yh = f.Invoke(x, newparm);
                    chisq = 0;

                    // chisq
                    for (int i = 0; i < yd[0].Length; i++) {
                        yd[0][i] = y[i] - yh[0][i];
                        chisq += yd[0][i] * yd[0][i];
                    }
                    chisq /= dof;

                    for (int i = 0; i < fpc; i++) {
                        h[i] = Math.Sqrt(invhess[i][i] / hessian[i][i]);
                    }
                    // Stops the whole fit and keeps the last accepted parameters if the trial
                    // gives a non-finite chi-square, or if more than 30 trials have not improved
                    // it. Setting it to maxiter ends the outer loop as well.
                    if (double.IsInfinity(chisq) || double.IsNaN(chisq) || (initer > 30 && chisq >= oldchisq)) {
                        // can't perform optimization!
                        newparm = curparm;
                        yh = oldyh;
                        h = oldh;
                        chisq = oldchisq;
                        it = maxiter; // ends top level loop
                        break;
                    }

                    // lambda grows tenfold before every check, including the trial that succeeds.
                    lambda *= 1e1;
                } while (oldchisq < chisq);

                // Net effect after an accepted step: one trial takes lambda from 1e-3 to 1e-2 and
                // then to 1e-4, while two trials bring it back to 1e-3.
                lambda /= 1e2;
                curparm = newparm;
                // Each parameter is clamped into [minparm, maxparm] after the step, so both arrays
                // must be at least as long as parms.
                for (int i = 0; i < curparm.Length; i++) {
                    if (curparm[i] < minparm[i])
                        curparm[i] = minparm[i];
                    if (curparm[i] > maxparm[i])
                        curparm[i] = maxparm[i];
                }

                // Converged when the relative drop in reduced chi-square is at most thresh; e.g. a
                // drop from 10.0 to 9.99999 gives 1e-6. After an aborted step chisq equals
                // oldchisq, so the drop is 0 and the loop ends here.
                if ((oldchisq - chisq) / oldchisq <= thresh) break;
            }
            // Returns the last accepted, clamped parameters, also when maxiter passes finish
            // without meeting thresh.
            return curparm;
        }

        /// <summary>
        /// On the early return below, the three peak fields keep their earlier contents, which the
        /// callers then check.
        /// </summary>
        public void findCurrentPeaks() {
            // cancel out if there are no peaks in the data to find
            if (currentPlotGlobal == null || currentPlotGlobal.Length < PeakFindingPopup.nSmooth.Value) return;

            // convert all the values in the form into something easier for the peak finding function to use
            int nSmooth = (int)PeakFindingPopup.nSmooth.Value;
            double thresh = (double)PeakFindingPopup.thresh.Value;

            // type is a bit mask: peaks add 1, troughs add 2 and saddle points add 4, so peaks and
            // saddles checked together give 5.
            int type = 0;
            if (PeakFindingPopup.peaks.Checked) type++;
            if (PeakFindingPopup.troughs.Checked) type += 2;
            if (PeakFindingPopup.saddle.Checked) type += 4;

            double typeThresh = (double)PeakFindingPopup.typeThresh.Value;
            int minSpacing = (int)PeakFindingPopup.minSpacing.Value;

            // call the peak finding function to find the peaks and also find the running statistics
            peakPixelLocations = PeakFinding.findPeaks(currentPlotGlobal, nSmooth, thresh, type, typeThresh, minSpacing);
            // Positions and intensities are looked up at the found pixel locations through
            // PeakFinding.getVals, from the x-axis and the plot data.
            peakXAxisLocations = PeakFinding.getVals(xaxisGlobal, peakPixelLocations);
            peakIntensities = PeakFinding.getVals(currentPlotGlobal, peakPixelLocations);
        }

        /// <summary>
        /// Fits each found peak and lists its position, amplitude, FWHM and baseline in a new
        /// window that replaces any earlier one.
        /// </summary>
        private void peakStatisticsButton_Click(object sender, EventArgs e) {
            findCurrentPeaks();

            // findCurrentPeaks can leave the fields null or empty, or unchanged after its early
            // return, so all three fields are checked.
            if (this.peakPixelLocations == null || this.peakXAxisLocations == null || this.peakIntensities == null
                || this.peakPixelLocations.Length < 1 || this.peakXAxisLocations.Length < 1 || this.peakIntensities.Length < 1) {
                MessageBox.Show(this, "Unable to find peaks in current data.");
                return;
            }

            // local variable copies for easy copy-paste compatibility
            double[] peakPixelLocations = this.peakPixelLocations;
            double[] peakXAxisLocations = this.peakXAxisLocations;
            double[] peakIntensities = this.peakIntensities;
            int minSpacing = (int)PeakFindingPopup.minSpacing.Value;

            // Only one statistics window is kept, so the old one is closed before its reference is
            // replaced.
            if (peakStatisticsForm != null) peakStatisticsForm.Close();
            peakStatisticsForm = new Form { AutoScroll = true };

            DataGridView table = new DataGridView();
            table.ColumnCount = 5;
            table.AllowUserToAddRows = false;
            table.RowCount = peakXAxisLocations.Length;
            table.ReadOnly = true;
            table.AutoSize = true;
            table.BackgroundColor = peakStatisticsForm.BackColor;

            table.Columns[0].Name = "ID";
            table.Columns[1].Name = "Position";
            table.Columns[2].Name = "Amplitude";
            table.Columns[3].Name = "FWHM";
            table.Columns[4].Name = "Baseline";

            for (int i = 0; i < peakXAxisLocations.Length; i++) {
                table[0, i].Value = i; // ID

                double[] xaxis = xaxisGlobal;
                double[] yOrig = currentPlotGlobal;
                // Each fit window holds 2*minSpacing samples, from nearestPixel-minSpacing up to
                // nearestPixel+minSpacing-1.
                double[] x = new double[minSpacing * 2];
                double[] y = new double[minSpacing * 2];

                int nearestPixel = (int)Math.Round(peakPixelLocations[i]);
                for (int j = -minSpacing; j < minSpacing; j++) {
                    // Samples past either end of the data are set to x=0, y=0 and still count as
                    // points. Example: minSpacing 5 and nearestPixel 2 cover pixels -3..6, so the
                    // first three slots are zero.
                    if (nearestPixel + j < xaxis.Length && nearestPixel + j >= 0) {
                        x[j + minSpacing] = xaxis[nearestPixel + j];
                        y[j + minSpacing] = yOrig[nearestPixel + j];
                    } else {
                        x[j + minSpacing] = 0;
                        y[j + minSpacing] = 0;
                    }
                }

                // Start values: amplitude from the peak height, centre at the peak's x-axis
                // position, width 2 and term 3 at 0. Terms 4 and 5 stay fixed at 0, so four
                // parameters are fitted.
                double[] parms = new double[6];

                parms[0] = peakIntensities[i];
                parms[1] = peakXAxisLocations[i];
                parms[2] = 2;
                parms[3] = 0;
                parms[4] = 0;
                parms[5] = 0;

                bool[] fixedParms = new bool[6];
                fixedParms[0] = false;
                fixedParms[1] = false;
                fixedParms[2] = false;
                fixedParms[3] = false;
                fixedParms[4] = true;
                fixedParms[5] = true;

                double[] minParms = new double[6];
                double[] maxParms = new double[6];

                // Unbounded limits make the clamping step in LMEst leave every value as it is.
                for (int l = 0; l < 6; l++) {
                    minParms[l] = Double.NegativeInfinity;
                    maxParms[l] = Double.PositiveInfinity;
                }

                // LMEst returns null when the window has no more points than there are free
                // parameters (minSpacing of 2 or less here); that peak's row then keeps its ID only.
                double[] finalParms = LMEst(x, y, mathForPeakStatistics.fitGaussian, parms, 10000, 0.000001, fixedParms, minParms, maxParms);
                if (finalParms == null) continue;

                // assign values to output tables
                table[1, i].Value = finalParms[1];
                table[2, i].Value = finalParms[0];
                // 2.355 is the Gaussian factor from standard deviation to full width at half
                // maximum. It is applied to the absolute width term because the fit can return
                // that term negative; e.g. a width of 2 gives 4.71.
                table[3, i].Value = Math.Abs(2.355 * finalParms[2]);
                table[4, i].Value = finalParms[3];
            }


            peakStatisticsForm.Controls.Add(table);

            peakStatisticsForm.Width = 620;
            // The height grows by 30 per row and stops at 490: 5 peaks give 250, and 14 peaks
            // would give 520, so they are capped.
            peakStatisticsForm.Height = 100 + peakXAxisLocations.Length * 30; // 30 is verticle spacing
            if (peakStatisticsForm.Height > 490) peakStatisticsForm.Height = 490;

            peakStatisticsForm.Show();
        }

        /// <summary>
        /// Fits each peak in pixel units and opens a prompt where the user pairs fitted centres
        /// with wavelengths. Pressing OK refits the quadratic A, B and C from the checked pairs.
        /// </summary>
        private void calibrateButton_Click(object sender, EventArgs e) {
            if (spectralCalibrationPrompt != null) {
                // Any exception from closing the previous prompt is ignored so that a new prompt
                // can still be built.
                try {
                    spectralCalibrationPrompt.Close();
                } catch {
                }
            }

            findCurrentPeaks();

            if (this.peakPixelLocations == null || this.peakXAxisLocations == null || this.peakIntensities == null
                || this.peakPixelLocations.Length < 1 || this.peakXAxisLocations.Length < 1 || this.peakIntensities.Length < 1) {
                MessageBox.Show(this, "Unable to find peaks in current data.");
                return;
            }

            // At least four peaks are required, one more than the three quadratic coefficients.
            if (this.peakPixelLocations.Length < 4) {
                MessageBox.Show(this, "Fitting requires at least four peaks.");
                return;
            }

            // local variable copies for easy copy-paste compatibility
            double[] peakPixelLocations = this.peakPixelLocations;
            double[] peakXAxisLocations = this.peakXAxisLocations;
            double[] peakIntensities = this.peakIntensities;
            int minSpacing = (int)PeakFindingPopup.minSpacing.Value;

            double[] peakCenter = new double[peakXAxisLocations.Length];

            // x-axis, strictly pixel number
            double[] xaxis = new double[xaxisGlobal.Length];
            for (int i = 0; i < xaxisGlobal.Length; i++) {
                xaxis[i] = i;
            }
            double[] yOrig = currentPlotGlobal;

            for (int i = 0; i < peakXAxisLocations.Length; i++) {
                double[] x = new double[minSpacing * 2];
                double[] y = new double[minSpacing * 2];

                int nearestPixel = (int)Math.Round(peakPixelLocations[i]);
                for (int j = -minSpacing; j < minSpacing; j++) {
                    if (nearestPixel + j < xaxis.Length && nearestPixel + j >= 0) {
                        x[j + minSpacing] = xaxis[nearestPixel + j];
                        y[j + minSpacing] = yOrig[nearestPixel + j];
                    } else {
                        x[j + minSpacing] = 0;
                        y[j + minSpacing] = 0;
                    }
                }

                double[] parms = new double[6];

                parms[0] = peakIntensities[i];
                // The centre starts at the pixel location rather than the x-axis value, to match
                // the pixel x-axis above.
                parms[1] = peakPixelLocations[i];
                parms[2] = 2;
                parms[3] = 0;
                parms[4] = 0;
                parms[5] = 0;

                bool[] fixedParms = new bool[6];
                fixedParms[0] = false;
                fixedParms[1] = false;
                fixedParms[2] = false;
                fixedParms[3] = false;
                fixedParms[4] = true;
                fixedParms[5] = true;

                double[] minParms = new double[6];
                double[] maxParms = new double[6];

                for (int l = 0; l < 6; l++) {
                    minParms[l] = Double.NegativeInfinity;
                    maxParms[l] = Double.PositiveInfinity;
                }

                // Uses the same model, limits and stopping settings as the statistics fit.
                double[] finalParms = LMEst(x, y, mathForPeakStatistics.fitGaussian, parms, 10000, 0.000001, fixedParms, minParms, maxParms);

                // assign back peak center position, which is in pixels
                peakCenter[i] = finalParms[1];
            }

            // create the spectralCalibrationPrompt form
            spectralCalibrationPrompt = new Form { AutoScroll = true };

            spectralCalibrationPrompt.Width = 400;
            spectralCalibrationPrompt.Height = 100 + peakCenter.Length * 30; // 30 is vertical spacing
            if (spectralCalibrationPrompt.Height > 600) spectralCalibrationPrompt.Height = 600;

            spectralCalibrationPrompt.Text = "Calibrate Spectrometer";
            spectralCalibrationPrompt.MaximizeBox = false;
            spectralCalibrationPrompt.MinimizeBox = false;
            spectralCalibrationPrompt.FormBorderStyle = FormBorderStyle.FixedSingle;

            // The OK button sits below the last row, at 30 pixels per peak.
            Button tryButton = new Button { Text = "OK", Top = 40 + peakCenter.Length * 30, Left = 25 };

            spectralCalibrationPrompt.Controls.Add(new Label { Text = "Pixel Number", Top = 0, Left = 75, TextAlign = ContentAlignment.BottomRight });
            spectralCalibrationPrompt.Controls.Add(new Label { Text = "Wavelength", Top = 0, Left = 225, TextAlign = ContentAlignment.BottomRight });

            CheckBox[] usePeak = new CheckBox[peakCenter.Length];
            Label[] peakLocation = new Label[peakCenter.Length];
            NumericUpDown[] peakWavelength = new NumericUpDown[peakCenter.Length];
            for (int i = 0; i < peakCenter.Length; i++) {
                // use the peak?
                usePeak[i] = new CheckBox { Text = "" + i, Top = 30 + i * 30, Left = 15, Checked = true, Width = 60 };

                // peak location (so user knows which peak is which)
                peakLocation[i] = new Label { Text = "" + peakCenter[i].ToString("F3"), Top = 30 + i * 30, Left = 75, TextAlign = ContentAlignment.MiddleRight };

                // peak wavelength
                double lower = 0; // parabola can be out of bounds if it gets small enough
                double upper = 2000; // pixel # can be out of bounds if it can fit more than 2000 pixels across the sensor
                // The starting wavelength comes from the current calibration fields, A*p^2 + B*p +
                // C; e.g. A=0, B=0.5, C=400 and a centre of 100 give 450.
                double initial = A * peakCenter[i] * peakCenter[i] + B * peakCenter[i] + C;

                // check for special cases
                if (Double.IsNaN(initial) || Double.IsInfinity(initial)) {
                    usePeak[i].Checked = false;
                    usePeak[i].Enabled = false;
                    initial = upper;
                }
                // Values outside 0..2000 are clamped into the NumericUpDown range and the peak is
                // unchecked, but the user can still check it again.
                if (initial < lower) {
                    usePeak[i].Checked = false;
                    initial = lower;
                }
                if (initial > upper) {
                    usePeak[i].Checked = false;
                    initial = upper;
                }

                // Value must already lie between Minimum and Maximum, and the clamping above
                // ensures this.
                peakWavelength[i] = new NumericUpDown { Minimum = (decimal)lower, Maximum = (decimal)upper, DecimalPlaces = 4, Value = (decimal)initial, Top = 30 + i * 30, Left = 225, TextAlign = HorizontalAlignment.Right };

                peakWavelength[i].Enabled = usePeak[i].Checked;

                // Per-iteration copies let each handler toggle its own row. Capturing the shared
                // loop variable i would read its final value when the box is clicked.
                CheckBox tmpCheck = usePeak[i];
                NumericUpDown tmpWavelength = peakWavelength[i];
                usePeak[i].Click += (EventHandler)((o2, e2) => {
                    tmpWavelength.Enabled = tmpCheck.Checked;
                });

                spectralCalibrationPrompt.Controls.Add(usePeak[i]);
                spectralCalibrationPrompt.Controls.Add(peakLocation[i]);
                spectralCalibrationPrompt.Controls.Add(peakWavelength[i]);
            }

            // calibrate click event
            tryButton.Click += (EventHandler)((o, e2) => {
                // arrays to run linear regression on
                double[] A = new double[usePeak.Length]; // x^2
                double[] B = new double[usePeak.Length]; // x
                double[] C = new double[usePeak.Length]; // 1
                // Inside this handler A, B and C are local arrays that hide the fields of the same
                // names, so the fields are reached through this.
                double[] b = new double[usePeak.Length]; // right-hand side

                // solve equations for least-squares minimization
                for (int i = 0; i < usePeak.Length; i++) {
                    // An unchecked peak leaves an all-zero row with a zero right-hand side, which
                    // adds no residual in a least-squares fit.
                    if (!usePeak[i].Checked) continue; // not usingg this peak

                    // A
                    A[i] = Math.Pow(peakCenter[i], 2.0);

                    // B
                    B[i] = peakCenter[i];

                    // C
                    C[i] = 1;

                    // b
                    b[i] = (double)peakWavelength[i].Value;
                }

                // find linear best fit
                double[][] linFit = mathForPeakStatistics.linearLeastSquaresFit(A, B, C, b);

                // assign back to this object for use by other functions
                this.A = linFit[0][0];
                // Rows 0, 1 and 2 of the column result hold the x^2, x and constant coefficients,
                // in the order A, B, C were passed. The new values are used the next time starting
                // wavelengths are computed.
                this.B = linFit[1][0];
                this.C = linFit[2][0];

                // close this form
                spectralCalibrationPrompt.Close();
            });

            spectralCalibrationPrompt.Controls.Add(tryButton);
            // Gives focus to OK so that pressing Enter accepts the suggested wavelengths.
            tryButton.Select();
            spectralCalibrationPrompt.Show();
        }

        /// <summary>
        /// Forces the value to a whole number. Assigning Value here raises ValueChanged again, but
        /// the rounded value then matches, so the second pass changes nothing.
        /// </summary>
        private void NUpDownInterexposureTime_ValueChanged(object sender, EventArgs e) {
            NUpDownInterexposureTime.Value = Math.Round(NUpDownInterexposureTime.Value);

            interexposureGlobal = (int)Math.Round(NUpDownInterexposureTime.Value);

            // White marks the value as applied, while KeyDown greys the box during typing.
            NUpDownInterexposureTime.BackColor = Color.White;
        }

        /// <summary>
        /// Any key except Return greys the box to show an edit that is not yet applied. Return, or
        /// validation on leaving the box, turns it white again.
        /// </summary>
        private void NUpDownInterexposureTime_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return)
                NUpDownInterexposureTime.BackColor = Color.White;
            else
                NUpDownInterexposureTime.BackColor = Color.LightGray;
        }

        private void NUpDownInterexposureTime_Validated(object sender, EventArgs e) {
            NUpDownInterexposureTime.BackColor = Color.White;
        }

        private void buttonMultiFileSave_Click(object sender, EventArgs e) {
            // FilterIndex counts from 1: index 1 is CSV and index 2 is SPC, chosen from the format
            // used last.
            saveFileDialogGen.Filter = "TSS Comma Separated Variable|*.csv|Galactic SPC|*.spc";
            if (useSPC) {
                saveFileDialogGen.FilterIndex = 2;
            } else {
                saveFileDialogGen.FilterIndex = 1;
            }
            saveFileDialogGen.Title = "Save Data";
            // The name must contain the [date] token, which the dialog loop below enforces. When a
            // previous save path exists, its file name is offered instead.
            if (filePathSave == null) saveFileDialogGen.FileName = "[date]";
            else saveFileDialogGen.FileName = Path.GetFileName(filePathSave);

            saveFileDialogGen.OverwritePrompt = false; // file will be overwritten if set to true because of deletion and creation thing below

            DialogResult result = saveFileDialogGen.ShowDialog();

            saveFileDialogGen.OverwritePrompt = true; // restore default setting

            // Reopens the dialog until the name contains [date] or the user cancels.
            while (result == DialogResult.OK && !saveFileDialogGen.FileName.Contains("[date]")) {
                MessageBox.Show("Multiple file export requires [date] identifier in file name.");
                saveFileDialogGen.OverwritePrompt = false; // file will be overwritten if set to true because of deletion and creation thing below
                result = saveFileDialogGen.ShowDialog();
                saveFileDialogGen.OverwritePrompt = true;
            }

            if (result == DialogResult.OK) {
                // The chosen filter decides the format for this series and is stored in useSPC.
                if (saveFileDialogGen.FilterIndex == 1) {
                    useSPC = false;
                } else if (saveFileDialogGen.FilterIndex == 2) {
                    useSPC = true;
                }

                // The save controls stay disabled while the series runs, and the progress bar is
                // shown.
                buttonMultiSave.Enabled = false;
                buttonMultiFileSave.Enabled = false;
                buttonSaveData.Enabled = false;
                numericUpDownDelta.Enabled = false;
                progressBar1.Visible = true;
                labelProgBar.Visible = true;

                // Starts a new series: the counter is reset, the series flag is set and the chosen
                // path is stored for the saving code.
                saveNumber = 0;
                seriesSaveActive = true; // enables the saving of spectra
                string title = saveFileDialogGen.FileName;
                filePathSave = title;
                singleFileSave = false;
                // A fresh dialog replaces the shared one, so the filter and name set above are not
                // carried over.
                saveFileDialogGen = new SaveFileDialog();
            }

            // Settings are saved whether or not the dialog was cancelled.
            saveSettings();
        }

        /// <summary>
        /// Disposes the components container before the base form when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
