/*
 * Tests drive the Galactica acquisition through the real main window and read the stitched
 * spectrum from the form's public fields. The first two tests start acquisition with a button
 * click. They wait for Gal_Size to become positive or for Gal_plotGlobal to become a new array,
 * then stop and wait for the work thread to end before checking results. The third test skips the
 * loop: for each channel layout it rewrites the calibration and throughput arrays in place and
 * calls the stitch method by reflection on the UI thread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace USBCam.Tests
{
    public class GalacticaTests : WithoutSettings
    {
        [Fact]
        public void GalacticaStitchesTheThreeSpectrometersIntoOneSpectrumUntilStop()
        {
            using (Window window = new Window())
            {
                // With the exposure the window opens with.
                window.Click("buttonGalactica");
                // Gal_Size stays zero until the first stitched spectrum is stored; the wait polls
                // for up to 10 s.
                Assert.True(Window.WaitFor(() => window.Form.Gal_Size > 0, 10000), "no stitched spectrum");
                Stop(window);
                Assert.True(window.Form.framecountGlobal > 0, "the stitched frames are not counted");

                // Only the first Gal_Size entries belong to the spectrum, so both arrays are
                // trimmed to that length.
                double[] x = window.Form.Gal_plotGlobal.Take(window.Form.Gal_Size).ToArray();
                double[] y = window.Form.currentPlotGlobal.Take(window.Form.Gal_Size).ToArray();
                // Galactica.csv: 553.9 to 339.0 nm, 530.0 to 734.7 nm and 930.6 to 721.7 nm.
                Assert.Equal(339.0, x.First(), 1);
                // The last point must be the top of the third range, 930.58 nm, checked to two
                // decimals.
                Assert.Equal(930.58, x.Last(), 2);
                // Strictly rising wavelengths show that the descending ranges were turned around
                // and the overlaps were merged rather than appended.
                for (int i = 1; i < x.Length; i++)
                    Assert.True(x[i] > x[i - 1], "the wavelength falls back at " + x[i] + " nm");
                Assert.All(y, value => Assert.True(value > 0));
                // The chart must plot exactly the stitched wavelengths; the points are read on the
                // UI thread through Do.
                Assert.Equal(x, window.Do(() => window.Get<Chart>("chart1").Series["Series1"].Points.Select(p => p.XValue).ToArray()));
            }
        }

        [Fact]
        public void GalacticaBaselineIsSubtractedOnceTakenAndCorrectionBeforeOneIsHarmless()
        {
            using (Window window = new Window())
            {
                window.Do(() => window.Get<NumericUpDown>("NUpDownExposureTime").Value = 10);
                // Correction is switched on before any baseline exists, and the stitch wait below
                // shows the loop keeps running anyway.
                window.Do(() => window.Get<CheckBox>("checkBoxBaseCor").Checked = true);
                window.Click("buttonGalactica");
                Assert.True(Window.WaitFor(() => window.Form.Gal_Size > 0, 10000), "no stitched spectrum");

                window.Click("buttonBaseCor");
                // The baseline holds one raw value per detector pixel, 3 × 2048 = 6144 entries,
                // not the stitched length.
                double[] baseline = window.Form.Gal_baseline;
                Assert.Equal(3 * 2048, baseline.Length);
                Assert.True(baseline.Average() > 1000, "the baseline is not a frame");
                // Two more stitches, so one was made wholly after the baseline.
                for (int i = 0; i < 2; i++)
                {
                    double[] stitched = window.Form.Gal_plotGlobal;
                    // Each stitch stores a new array, so a changed reference marks a new spectrum;
                    // after two changes, one stitch began after the baseline click.
                    Assert.True(Window.WaitFor(() => window.Form.Gal_plotGlobal != stitched, 10000), "no new spectrum");
                }
                Stop(window);
                // The baseline must still be the same object, so later frames neither retook nor
                // replaced it.
                Assert.Same(baseline, window.Form.Gal_baseline);
                double[] y = window.Form.currentPlotGlobal.Take(window.Form.Gal_Size).ToArray();
                // With the baseline taken at the same exposure, what remains must stay below 200
                // in magnitude.
                Assert.True(y.Max(Math.Abs) < 200, "the baseline is not subtracted: " + y.Max(Math.Abs));
            }
        }

        [Fact]
        public void StitchOfAConstantSpectrumStaysConstantAcrossTheOverlapsInAnyChannelOrder()
        {
            using (Window window = new Window())
            {
                ZoomReset form = window.Form;
                // The copies keep the original calibration, because each layout overwrites Gal_A,
                // Gal_B and Gal_C in place.
                double[] a = (double[])form.Gal_A.Clone(), b = (double[])form.Gal_B.Clone(), c = (double[])form.Gal_C.Clone();
                // Channel k takes the calibration of channel order[k], moved up by shift nm; the
                // last layout lies wholly above 1000 nm. Each detector's throughput rises from one
                // end to the other.
                var layouts = new[] { new[] { 0, 1, 2 }, new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 0, 2, 1 }, new[] { 1, 0, 2 }, new[] { 2, 1, 0 } }
                    .Select(order => Tuple.Create(order, 0.0)).Concat(new[] { Tuple.Create(new[] { 0, 1, 2 }, 600.0) });
                foreach (var layout in layouts)
                {
                    double[] channels = new double[3 * 2048];
                    for (int k = 0; k < 3; k++)
                    {
                        // Only Gal_A receives the shift; the end checks below expect every
                        // wavelength of the channel to move by that amount.
                        form.Gal_A[k] = a[layout.Item1[k]] + layout.Item2;
                        form.Gal_B[k] = b[layout.Item1[k]];
                        form.Gal_C[k] = c[layout.Item1[k]];
                        for (int p = 0; p < 2048; p++)
                        {
                            // Throughput rises linearly from 0.4 at pixel 0 to 0.9 at pixel 2047;
                            // pixel 1023 gives about 0.65.
                            form.Gal_TP[k][p] = 0.4 + 0.5 * p / 2047;
                            // Each channel sees the same level through its own throughput.
                            channels[k * 2048 + p] = 1000 * form.Gal_TP[k][p];
                        }
                    }
                    window.Do(() =>
                    {
                        // A fresh output array per layout keeps values from the previous layout
                        // out of the check.
                        form.currentPlotGlobal = new double[3 * 2048];
                        Type grab = typeof(ZoomReset).Assembly.GetType("USBCam.GalacticaRealTimeGrab");
                        // The grab is built around this form and stitch runs on the UI thread, as
                        // it would inside the acquisition loop.
                        grab.GetMethod("stitch").Invoke(Activator.CreateInstance(grab, form), new object[] { channels });
                    });
                    string name = string.Join(",", layout.Item1) + " +" + layout.Item2;
                    double[] x = form.Gal_plotGlobal.Take(form.Gal_Size).ToArray();
                    Assert.Equal(339.0 + layout.Item2, x.First(), 1);
                    Assert.Equal(930.58 + layout.Item2, x.Last(), 2);
                    for (int i = 1; i < x.Length; i++)
                        Assert.True(x[i] > x[i - 1], name + ": the wavelength falls back at " + x[i] + " nm");
                    // Every stitched point, overlaps included, must lie within 1 % of 1000 ×
                    // Gal_threshold, whichever channel supplied it.
                    double level = 1000 * form.Gal_threshold;
                    Assert.All(form.currentPlotGlobal.Take(form.Gal_Size), value => Assert.True(Math.Abs(value - level) < 0.01 * level, name + ": " + value));
                }
            }
        }

        /// <summary>Stop, waited for until the acquisition loop has ended.</summary>
        private static void Stop(Window window)
        {
            window.Click("buttonStop");
            // Results are read only after the work thread has ended, so no later stitch can change
            // them.
            Assert.True(Window.WaitFor(() => !window.Form.workThread.IsAlive, 5000), "Stop did not end the loop");
        }
    }
}
