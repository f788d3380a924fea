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
                Assert.True(Window.WaitFor(() => window.Form.Gal_Size > 0, 10000), "no stitched spectrum");
                Stop(window);

                double[] x = window.Form.Gal_plotGlobal.Take(window.Form.Gal_Size).ToArray();
                double[] y = window.Form.currentPlotGlobal.Take(window.Form.Gal_Size).ToArray();
                // Galactica.csv: 553.9 to 339.0 nm, 530.0 to 734.7 nm and 930.6 to 721.7 nm.
                Assert.Equal(339.0, x.First(), 1);
                Assert.Equal(930.58, x.Last(), 2);
                for (int i = 1; i < x.Length; i++)
                    Assert.True(x[i] > x[i - 1], "the wavelength falls back at " + x[i] + " nm");
                Assert.All(y, value => Assert.True(value > 0));
                Assert.Equal(x, window.Do(() => window.Get<Chart>("chart1").Series["Series1"].Points.Select(p => p.XValue).ToArray()));
            }
        }

        [Fact]
        public void GalacticaBaselineIsSubtractedOnceTakenAndCorrectionBeforeOneIsHarmless()
        {
            using (Window window = new Window())
            {
                window.Do(() => window.Get<NumericUpDown>("NUpDownExposureTime").Value = 10);
                window.Do(() => window.Get<CheckBox>("checkBoxBaseCor").Checked = true);
                window.Click("buttonGalactica");
                Assert.True(Window.WaitFor(() => window.Form.Gal_Size > 0, 10000), "no stitched spectrum");

                window.Click("buttonBaseCor");
                double[] baseline = window.Form.Gal_baseline;
                Assert.Equal(3 * 2048, baseline.Length);
                Assert.True(baseline.Average() > 1000, "the baseline is not a frame");
                // Two more stitches, so one was made wholly after the baseline.
                for (int i = 0; i < 2; i++)
                {
                    double[] stitched = window.Form.Gal_plotGlobal;
                    Assert.True(Window.WaitFor(() => window.Form.Gal_plotGlobal != stitched, 10000), "no new spectrum");
                }
                Stop(window);
                Assert.Same(baseline, window.Form.Gal_baseline);
                double[] y = window.Form.currentPlotGlobal.Take(window.Form.Gal_Size).ToArray();
                Assert.True(y.Max(Math.Abs) < 200, "the baseline is not subtracted: " + y.Max(Math.Abs));
            }
        }

        [Fact]
        public void StitchOfAConstantSpectrumStaysConstantAcrossTheOverlaps()
        {
            using (Window window = new Window())
            {
                ZoomReset form = window.Form;
                // Each channel sees the same level through its own throughput.
                double[] channels = new double[3 * 2048];
                for (int c = 0; c < 3; c++)
                    for (int p = 0; p < 2048; p++)
                        channels[c * 2048 + p] = 1000 * form.Gal_TP[c][p];
                window.Do(() =>
                {
                    form.currentPlotGlobal = new double[3 * 2048];
                    Type grab = typeof(ZoomReset).Assembly.GetType("USBCam.GalacticaRealTimeGrab");
                    grab.GetMethod("stitch").Invoke(Activator.CreateInstance(grab, form), new object[] { channels });
                });
                double level = 1000 * form.Gal_threshold;
                Assert.All(form.currentPlotGlobal.Take(form.Gal_Size), value => Assert.InRange(value, 0.99 * level, 1.01 * level));
            }
        }

        /// <summary>Stop, waited for until the acquisition loop has ended.</summary>
        private static void Stop(Window window)
        {
            window.Click("button11");
            Assert.True(Window.WaitFor(() => !window.Form.workThread.IsAlive, 5000), "Stop did not end the loop");
        }
    }
}
