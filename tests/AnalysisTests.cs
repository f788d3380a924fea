using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using Xunit;

namespace USBCam.Tests
{
    /// <summary>
    /// Each test starts without a settings file and puts back the one it found.
    /// </summary>
    public abstract class WithoutSettings : IDisposable
    {
        private static readonly string Settings = Path.Combine(Window.ConfigHome, "USBCam.config.xml");
        private readonly string kept = File.Exists(Settings) ? File.ReadAllText(Settings) : null;

        protected WithoutSettings()
        {
            File.Delete(Settings);
        }

        public void Dispose()
        {
            // The settings written by the test are dropped first. Then the old file comes back, or
            // none if there was none.
            File.Delete(Settings);
            if (kept != null)
                File.WriteAllText(Settings, kept);
        }
    }

    /// <summary>
    /// Tests here build the Window directly and rely on the base class having removed the settings
    /// file.
    /// </summary>
    public class AnalysisTests : WithoutSettings
    {
        [Fact]
        public void BaselineIsShownSubtractedFromLaterFramesAndReversedWithThem()
        {
            using (Window window = new Window())
            {
                window.Select(ZoomReset.camera.AVANTES);
                window.Do(() => window.Get<NumericUpDown>("NUpDownExposureTime").Value = 10);
                Collect(window);
                window.Click("buttonBaseCor");
                // A copy is kept because Axes change reverses the form's baseline array in place.
                double[] baseline = (double[])window.Form.baselineCorrectionGlobal.Clone();
                Assert.Equal(window.Form.currentPlotGlobal, baseline);
                // The baseline must be its own array, not the plot array, or new frames would
                // change it.
                Assert.NotSame(window.Form.currentPlotGlobal, window.Form.baselineCorrectionGlobal);
                Assert.Equal(baseline, Trace(window, "Series2"));
                window.Do(() => window.Get<CheckBox>("checkBoxBaseCorView").Checked = false);
                Assert.Empty(Trace(window, "Series2"));
                window.Do(() => window.Get<CheckBox>("checkBoxBaseCorView").Checked = true);
                Assert.Equal(baseline, Trace(window, "Series2"));

                window.Do(() => window.Get<CheckBox>("checkBoxBaseCor").Checked = true);
                Collect(window);
                double[] raw = window.Form.rawGlobal, corrected = window.Form.currentPlotGlobal;
                Assert.Equal(raw.Select((v, i) => v - baseline[i]), corrected);
                Assert.True(corrected.Max(Math.Abs) < 400, "the baseline does not cancel the light");

                window.Do(() => window.Get<CheckBox>("checkBoxAxesChange").Checked = true);
                double[] reversed = baseline.Reverse().ToArray();
                // Ticking Axes change reverses the stored baseline and its trace straight away,
                // with no new frame.
                Assert.Equal(reversed, window.Form.baselineCorrectionGlobal);
                Assert.Equal(reversed, Trace(window, "Series2"));
                Collect(window);
                raw = window.Form.rawGlobal;
                // Frames collected after the change come reversed too, so they still cancel
                // against the reversed baseline.
                Assert.Equal(raw.Select((v, i) => v - reversed[i]), window.Form.currentPlotGlobal);
                Assert.True(window.Form.currentPlotGlobal.Max(Math.Abs) < 400, "the frame is not reversed with the baseline");
            }
        }

        [Fact]
        public void CalibrationDialogSetsWavelengthWavenumberAndRamanAxesAndSavesThem()
        {
            double a = 1e-5, b = 0.2, c = 400;
            // nm(p) = a·p² + b·p + c. For example nm(1000) = 10 + 200 + 400 = 610 nm.
            Func<int, double> nm = p => a * p * p + b * p + c;
            using (Window window = new Window())
            {
                window.Select(ZoomReset.camera.AVANTES);
                IAsyncResult click = ClickLater(window, "buttonCalibrate");
                Answer("HyperFlux Calibration", d => { Boxes(d)[0].Text = "one"; OK(d); });
                // Text that does not parse as a number brings up this box, which has an empty
                // caption, and the calibration dialog opens again.
                Answer("", box => { Assert.Equal("Invalid parameters.", MessageText(box)); box.Close(); });
                Answer("HyperFlux Calibration", d =>
                {
                    Boxes(d)[0].Text = "1E-05";
                    Boxes(d)[1].Text = "0.2";
                    Boxes(d)[2].Text = "400";
                    d.Controls.OfType<CheckBox>().Single().Checked = false;
                    OK(d);
                });
                Finish(window, click);
                AssertAxis(window, nm, "Wavelength (nm)", false);
                XElement saved = XDocument.Load(window.Form.configFileName).Root.Element("calibration_config");
                Assert.Equal(a, double.Parse(saved.Element("A").Value));
                Assert.Equal(b, double.Parse(saved.Element("B").Value));
                Assert.Equal(c, double.Parse(saved.Element("C").Value));
                Assert.Equal("0", saved.Element("wavelength_offset").Value);
                Assert.Equal("False", saved.Element("show_pixels").Value);

                window.Do(() => window.Get<CheckBox>("checkBoxWaveNumber").Checked = true);
                // The wavenumber is 1e7 / nm, so pixel 1000 gives 1e7 / 610 ≈ 16393.4 cm⁻¹. The
                // axis is reversed, since the wavenumber falls as the wavelength rises.
                AssertAxis(window, p => 1e7 / nm(p), "Wavenumber (cm^(-1))", true);

                click = ClickLater(window, "buttonCalibrate");
                Answer("HyperFlux Calibration", d => { d.Controls.OfType<NumericUpDown>().Single().Value = 785; OK(d); });
                Finish(window, click);
                // Once an offset is set, the Raman shift takes over from the wavenumber axis.
                // Pixel 1000 gives 1e7/785 − 1e7/610 ≈ 12738.9 − 16393.4 = −3654.5, and the axis
                // is no longer reversed.
                AssertAxis(window, p => 1e7 / 785 - 1e7 / nm(p), "Raman Shift (cm^(-1))", false);
                Assert.Equal("785", XDocument.Load(window.Form.configFileName).Root.Element("calibration_config").Element("wavelength_offset").Value);
            }
        }

        [Fact]
        public void PeakFindingMarksNumberedPeaksListsTheirStatisticsAndCalibratesFromFourOrMore()
        {
            using (Window window = new Window())
            {
                window.Select(ZoomReset.camera.AVANTES);
                window.Do(() => window.Form.mainThreadCallback(Peaks(300, 800, 1500)));
                IAsyncResult click = ClickLater(window, "peakFindingButton");
                Answer("Peak Finding Controls", d =>
                {
                    d.Controls.OfType<CheckBox>().Single(box => box.Text == "Enable Peak Finding").Checked = true;
                    OK(d);
                });
                Finish(window, click);
                Assert.True(window.Form.peakFindingEnabled);
                DataPoint[] marks = window.Do(() => window.Get<Chart>("chart1").Series["Peaks"].Points.ToArray());
                Assert.Equal(new[] { 300.0, 800, 1500 }, marks.Select(m => m.XValue));
                Assert.Equal(new[] { "0", "1", "2" }, marks.Select(m => m.Label));

                window.Click("peakStatisticsButton");
                double[] positions = window.Do(() => window.Form.peakStatisticsForm.Controls.OfType<DataGridView>().Single()
                    .Rows.Cast<DataGridViewRow>().Select(row => Math.Round((double)row.Cells[1].Value)).ToArray());
                Assert.Equal(new[] { 300.0, 800, 1500 }, positions);
                window.Do(() => window.Form.peakStatisticsForm.Close());
                // A spacing too small to fit leaves each peak's row without a fit.
                window.Do(() => PeakFindingPopup.minSpacing.Value = 2);
                window.Click("peakStatisticsButton");
                Assert.Equal(3, window.Do(() => window.Form.peakStatisticsForm.Controls.OfType<DataGridView>().Single().Rows.Count));
                // minSpacing is static and outlives this window, so it goes back to 5 before
                // anything else reads it.
                window.Do(() => { window.Form.peakStatisticsForm.Close(); PeakFindingPopup.minSpacing.Value = 5; });
                // A sign change lies nearer the smaller of its two samples.
                Assert.Equal(3 + 2.0 / 3, PeakFinding.getZeroCrossings(new double[] { 5, 4, 3, 2, -1 }).Single(), 9);

                click = ClickLater(window, "calibrateButton");
                Answer("", box => { Assert.Equal("Fitting requires at least four peaks.", MessageText(box)); box.Close(); });
                Finish(window, click);

                // Peaks between pixels: the Gaussian fit finds their centres, and the quadratic
                // through the wavelengths entered for them is the new calibration.
                double[] centres = { 200.3, 600.6, 1000.2, 1400.8, 1800.5 };
                window.Do(() => window.Form.mainThreadCallback(Peaks(centres)));
                // Here Finish comes before Answer: with five peaks the handler must return while
                // the calibration dialog is still open. A, B and C change only once OK is clicked.
                Finish(window, ClickLater(window, "calibrateButton"));
                Answer("Calibrate Spectrometer", d =>
                {
                    // The boxes are sorted by Top so that box i belongs to the i-th peak.
                    NumericUpDown[] wavelengths = d.Controls.OfType<NumericUpDown>().OrderBy(box => box.Top).ToArray();
                    for (int i = 0; i < centres.Length; i++)
                        wavelengths[i].Value = (decimal)(2e-5 * centres[i] * centres[i] + 0.15 * centres[i] + 350);
                    OK(d);
                });
                Assert.Equal(2e-5, window.Form.A, 9);
                Assert.Equal(0.15, window.Form.B, 5);
                Assert.Equal(350, window.Form.C, 2);
            }
        }

        [Fact]
        public void GaussianFitReturnsCentreAndWidthAndNeedsMorePointsThanParameters()
        {
            using (Window window = new Window())
            {
                object math = window.Get<object>("mathForPeakStatistics");
                Func<double[], double[], double[][]> gaussian = (Func<double[], double[], double[][]>)Delegate.CreateDelegate(typeof(Func<double[], double[], double[][]>), math, "fitGaussian");
                double[] x = Enumerable.Range(90, 20).Select(p => (double)p).ToArray();
                double[] y = x.Select(p => 5000 * Math.Exp(-0.5 * Math.Pow((p - 99.3) / 2.5, 2)) + 200).ToArray();
                // Six parameters, of which the last two are fixed. That leaves four free ones:
                // amplitude, centre, width and offset, as checked below.
                bool[] fixedParms = { false, false, false, false, true, true };
                double[] low = Enumerable.Repeat(double.NegativeInfinity, 6).ToArray();
                double[] high = Enumerable.Repeat(double.PositiveInfinity, 6).ToArray();
                double[] start = { 4000, 99, 2, 0, 0, 0 };

                double[] fit = window.Form.LMEst(x, y, gaussian, start, 10000, 1e-6, fixedParms, low, high);
                Assert.Equal(5000, fit[0], 3);
                Assert.Equal(99.3, fit[1], 6);
                // The width enters squared, so the fit may return it with either sign.
                Assert.Equal(2.5, Math.Abs(fit[2]), 6);
                Assert.Equal(200, fit[3], 3);
                // Four points for four free parameters is not more points than parameters, so no
                // fit is returned.
                Assert.Null(window.Form.LMEst(x.Take(4).ToArray(), y.Take(4).ToArray(), gaussian, start, 10000, 1e-6, fixedParms, low, high));
            }
        }

        [Fact]
        public void LeastSquaresRecoversTheQuadraticAndRefusesDegenerateSystems()
        {
            object math = Activator.CreateInstance(typeof(ZoomReset).Assembly.GetType("USBCam.MathForPeakStatistics"));
            // The columns are p², p and 1, with 0 in place of 1 on unticked rows, so a zero row
            // adds nothing to the sums.
            Func<double[], double[], double[][]> fit = (at, wavelengths) => (double[][])math.GetType().GetMethod("linearLeastSquaresFit").Invoke(math,
                new object[] { at.Select(p => p * p).ToArray(), at, at.Select(p => p == 0 ? 0.0 : 1).ToArray(), wavelengths });

            // Unticked peaks come as rows of zeros.
            double[] pixels = { 100, 500, 0, 900, 1300, 1700 };
            double[][] abc = fit(pixels, pixels.Select(p => p == 0 ? 0 : 1e-5 * p * p + 0.2 * p + 400).ToArray());
            Assert.Equal(1e-5, abc[0][0], 12);
            Assert.Equal(0.2, abc[1][0], 9);
            Assert.Equal(400, abc[2][0], 6);

            // All-zero rows and all-equal pixels both give a singular system, and the fit then
            // returns null.
            Assert.Null(fit(new double[4], new double[4]));
            Assert.Null(fit(new double[] { 500, 500, 500, 500 }, new double[] { 502.5, 502.5, 502.5, 502.5 }));
        }

        [Theory]
        [InlineData(ZoomReset.camera.MITY, -15, -10)]
        [InlineData(ZoomReset.camera.ANDOR, -80, -60)]
        public void CoolingDialogValuesComeBackAndAreSaved(ZoomReset.camera family, int lowest, int target)
        {
            using (Window window = new Window())
            {
                window.Select(family);
                string[] gains = { "1x", "3x" };
                if (family == ZoomReset.camera.ANDOR)
                {
                    int count = 0;
                    float gain = 0;
                    window.Form.andor.GetNumberPreAmpGains(ref count);
                    // Andor gains come from the camera and are written with two decimals and an
                    // "x", so a gain of 1 shows as "1.00x".
                    gains = Enumerable.Range(0, count).Select(i => { window.Form.andor.GetPreAmpGain(i, ref gain); return gain.ToString("F2") + "x"; }).ToArray();
                }
                IAsyncResult click = ClickLater(window, "buttonCooling");
                Answer("Cooling Control", d =>
                {
                    NumericUpDown temperature = d.Controls.OfType<NumericUpDown>().Single();
                    ComboBox gain = d.Controls.OfType<ComboBox>().Single();
                    // The lowest target depends on the family. The highest is 25 for both.
                    Assert.Equal(lowest, temperature.Minimum);
                    Assert.Equal(25, temperature.Maximum);
                    Assert.Equal(gains, gain.Items.Cast<string>());
                    temperature.Value = target;
                    gain.SelectedIndex = gains.Length - 1;
                    d.Controls.OfType<CheckBox>().Single().Checked = true;
                    OK(d);
                });
                Finish(window, click);
                Assert.Equal(target, window.Form._globaltemp);
                Assert.Equal(gains.Length - 1, window.Form._globalGain);
                Assert.True(window.Form._coolingEnabled);
                Assert.True(window.Do(() => window.Get<CheckBox>("checkBoxCooling").Checked));
                XElement saved = XDocument.Load(window.Form.configFileName).Root.Element("camera_config");
                Assert.Equal(target + "", saved.Element("temperature").Value);
                Assert.Equal("True", saved.Element("cooling_enabled").Value);
                Assert.Equal(gains.Length - 1 + "", saved.Element("gain").Value);
            }
        }

        [Fact]
        public void ColourButtonSwitchesToTheDarkSchemeAndBack()
        {
            using (Window window = new Window())
            {
                Chart chart = window.Get<Chart>("chart1");
                window.Click("buttonColors");
                Assert.Equal(Color.Black, window.Do(() => chart.BackColor));
                Assert.Equal(Color.FromArgb(70, 70, 70), window.Do(() => chart.ChartAreas["ChartArea1"].BackColor));
                Assert.Equal(Color.Aqua, window.Do(() => chart.Series["Series1"].Color));
                window.Click("buttonColors");
                Assert.Equal(Color.White, window.Do(() => chart.BackColor));
                Assert.Equal(Color.WhiteSmoke, window.Do(() => chart.ChartAreas["ChartArea1"].BackColor));
                Assert.Equal(Color.FromArgb(244, 122, 17), window.Do(() => chart.Series["Series1"].Color));
            }
        }

        [Fact]
        public void GridButtonHidesTheGridAndShowsItAgain()
        {
            using (Window window = new Window())
            {
                ChartArea area = window.Do(() => window.Get<Chart>("chart1").ChartAreas["ChartArea1"]);
                window.Click("buttonGrid");
                Assert.False(window.Do(() => area.AxisX.MajorGrid.Enabled || area.AxisY.MajorGrid.Enabled));
                window.Click("buttonGrid");
                Assert.True(window.Do(() => area.AxisX.MajorGrid.Enabled && area.AxisY.MajorGrid.Enabled));
            }
        }

        /// <summary>A single collect, waited for until its worker has ended.</summary>
        private static void Collect(Window window)
        {
            int frames = window.Form.framecountGlobal;
            window.Click("BSingleFG");
            // The worker is tested after the count, since the frame may be counted before the
            // worker ends.
            Assert.True(Window.WaitFor(() => window.Form.framecountGlobal > frames && !window.Form.workThread.IsAlive, 10000), "no frame");
        }

        private static double[] Trace(Window window, string series)
        {
            return window.Do(() => window.Get<Chart>("chart1").Series[series].Points.Select(p => p.YValues[0]).ToArray());
        }

        /// <summary>Gaussian peaks, 4 pixels wide, over a flat level, on 2048 pixels.</summary>
        private static double[] Peaks(params double[] centres)
        {
            // The 4 is the Gaussian's standard deviation in pixels. At a centre the value is 100 +
            // 10000, plus the tails of any neighbouring peaks.
            return Enumerable.Range(0, 2048).Select(p => 100 + centres.Sum(c => 10000 * Math.Exp(-0.5 * Math.Pow((p - c) / 4, 2)))).ToArray();
        }

        private static void AssertAxis(Window window, Func<int, double> expected, string title, bool reversed)
        {
            double[] x = window.Form.xaxisGlobal;
            foreach (int p in new[] { 0, 1000, 2047 })
                Assert.Equal(expected(p), x[p], 6);
            Axis axis = window.Do(() => window.Get<Chart>("chart1").ChartAreas["ChartArea1"].AxisX);
            // The chart's axis bounds are the data range widened outward to whole numbers.
            Assert.Equal(Math.Floor(x.Min()), axis.Minimum);
            Assert.Equal(Math.Ceiling(x.Max()), axis.Maximum);
            Assert.Equal(title, axis.Title);
            Assert.Equal(reversed, axis.IsReversed);
        }

        /// <summary>Clicks a button whose handler waits on a dialog, without waiting for it.</summary>
        private static IAsyncResult ClickLater(Window window, string button)
        {
            // BeginInvoke returns at once, leaving this thread free to answer the dialog the
            // handler opens.
            return window.Form.BeginInvoke((Action)(() => window.Get<Button>(button).PerformClick()));
        }

        private static void Finish(Window window, IAsyncResult click)
        {
            Assert.True(click.AsyncWaitHandle.WaitOne(10000), "the handler did not return");
            // EndInvoke runs after the wait, so it only completes the call that has already
            // finished.
            window.Form.EndInvoke(click);
        }

        /// <summary>Waits for the dialog with this caption and works its controls on its own thread.</summary>
        private static void Answer(string caption, Action<Form> answer)
        {
            Form dialog = null;
            Assert.True(Window.WaitFor(() => (dialog = OpenDialog(caption)) != null, 10000), "no dialog \"" + caption + "\"");
            // The answer runs on the thread that owns the dialog, because its controls may only be
            // touched there.
            dialog.Invoke(answer, dialog);
        }

        private static Form OpenDialog(string caption)
        {
            try
            {
                // The main window and hidden forms are skipped. An empty caption matches a message
                // box.
                return Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is ZoomReset) && f.Visible && f.Text == caption);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private static TextBox[] Boxes(Form dialog)
        {
            // The boxes are sorted by Left, so index 0, 1 and 2 are A, B and C as laid out.
            return dialog.Controls.OfType<TextBox>().OrderBy(box => box.Left).ToArray();
        }

        private static void OK(Form dialog)
        {
            dialog.Controls.OfType<Button>().Single(button => button.Text == "OK").PerformClick();
        }

        /// <summary>The text of a message box (Mono shows it as a form).</summary>
        private static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }
    }
}
