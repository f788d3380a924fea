using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static USBCam.Tests.AcquisitionTests;

namespace USBCam.Tests
{
    public class AcquisitionBranchTests
    {
        static double[] Frame(int size, Func<int, double> value)
        {
            return Enumerable.Range(0, size).Select(value).ToArray();
        }

        [Fact]
        public void AveragingPlotsTheMeanOfEachThreeExposures()
        {
            using (Window window = Open())
            {
                window.Select(ZoomReset.camera.AVANTES);
                Set(window, "numericUpDownNumExp", 3);
                int size = (int)window.Form.frameSizeGlobal;
                int before = Frames(window);
                window.Do(() =>
                {
                    window.Form.mainThreadCallback(Frame(size, i => 1000 + i));
                    window.Form.mainThreadCallback(Frame(size, i => 2000 + i));
                });
                Assert.Equal(before, Frames(window));
                window.Do(() => window.Form.mainThreadCallback(Frame(size, i => 6000 + i)));
                Assert.Equal(before + 1, Frames(window));
                Assert.Equal(Frame(size, i => 3000 + i), window.Form.currentPlotGlobal);
            }
        }

        /// <summary>Ten low readings, one 3.3 sd above the mean, then nine in between.</summary>
        static double Pixel600(int exposure)
        {
            return exposure < 10 ? 990 : exposure == 10 ? 1040 : 1005;
        }

        [Fact]
        public void CosmicRayFilterRaisesTheAveragingAndLeavesASpikeOut()
        {
            using (Window window = Open())
            {
                window.Select(ZoomReset.camera.AVANTES);
                Set(window, "numericUpDownNumExp", 3);
                window.Do(() => window.Get<CheckBox>("filterCosmicRaysCheckBox").Checked = true);
                int needed = window.Form.numberAveragesCosmic;
                Assert.Equal(needed, window.Do(() => window.Get<NumericUpDown>("numericUpDownNumExp").Minimum));
                Assert.Equal(needed, window.Form.numExposureGlobal);

                int size = (int)window.Form.frameSizeGlobal;
                int before = Frames(window);
                window.Do(() =>
                {
                    for (int j = 0; j < needed; j++)
                    {
                        int exposure = j;
                        window.Form.mainThreadCallback(Frame(size, i => (i == 500 && exposure == 7) ? 60000 : i == 600 ? Pixel600(exposure) : 1000 + exposure % 4));
                    }
                });
                Assert.Equal(before + 1, Frames(window));
                double mean = Enumerable.Range(0, needed).Average(j => 1000.0 + j % 4);
                double meanWithoutSpike = Enumerable.Range(0, needed).Where(j => j != 7).Average(j => 1000.0 + j % 4);
                Assert.Equal(mean, window.Form.currentPlotGlobal[499], 6);
                Assert.Equal(meanWithoutSpike, window.Form.currentPlotGlobal[500], 6);
                // A high reading under 4 sd stays, even after a run of low ones.
                Assert.Equal(Enumerable.Range(0, needed).Average(Pixel600), window.Form.currentPlotGlobal[600], 6);

                window.Do(() => window.Get<CheckBox>("filterCosmicRaysCheckBox").Checked = false);
                Assert.Equal(1, window.Do(() => window.Get<NumericUpDown>("numericUpDownNumExp").Minimum));
            }
        }

        [Fact]
        public void SaturatedFrameIsFlaggedInRedAndANormalOneShowsItsAverage()
        {
            using (Window window = Open())
            {
                window.Select(ZoomReset.camera.MIGHTEX);
                // The brightest line reaches 65535 counts within 80 ms.
                Set(window, "NUpDownExposureTime", 80);
                window.Click("BSingleFG");
                Assert.True(Window.WaitFor(() => Enabled(window, "BSingleFG")), "single grab did not end");
                Assert.Contains(window.Form.currentPlotGlobal, v => v >= 65500);
                Assert.Equal("Saturation/Underflow Detected", Status(window, "toolStripStatusPixelAverage"));
                Assert.Equal(Color.Red, window.Do(() => window.Get<ToolStripStatusLabel>("toolStripStatusPixelAverage").BackColor));

                Set(window, "NUpDownExposureTime", 10);
                window.Click("BSingleFG");
                Assert.True(Window.WaitFor(() => Frames(window) == 2 && Enabled(window, "BSingleFG")), "second single grab did not end");
                Assert.Equal("Pixel Average: " + window.Form.averageGlobal.ToString("N2"), Status(window, "toolStripStatusPixelAverage"));
                Assert.NotEqual(Color.Red, window.Do(() => window.Get<ToolStripStatusLabel>("toolStripStatusPixelAverage").BackColor));
            }
        }

        [Theory]
        [InlineData(ZoomReset.camera.UNKNOWN)]
        [InlineData(ZoomReset.camera.AVANTES)]
        [InlineData(ZoomReset.camera.MIGHTEX)]
        [InlineData(ZoomReset.camera.ANDOR)]
        public void ClosingIdleOrWhileGrabbingClearsThePowerRequest(ZoomReset.camera grabbing)
        {
            List<Exception> errors = new List<Exception>();
            ThreadExceptionEventHandler onError = (sender, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            try
            {
                Window window = Open();
                IntPtr request = window.Form.JalvaLiaPowerRequest;
                Assert.NotEqual(IntPtr.Zero, request);
                if (grabbing != ZoomReset.camera.UNKNOWN)
                {
                    window.Select(grabbing);
                    Set(window, "NUpDownExposureTime", 10);
                    window.Click("BContFG");
                    Assert.True(Window.WaitFor(() => Frames(window) > 1), "no frames");
                }
                window.Dispose();
                Assert.True(window.Form.IsDisposed, "window did not close");
                Assert.True(Window.WaitFor(() => WorkerDone(window), 5000), "worker still running");
                Thread.Sleep(100);
                Assert.Empty(errors);
                // Nothing is left to clear.
                Assert.False(PowerManagement.PowerClearRequest(request, PowerManagement.PowerRequestType.PowerRequestSystemRequired));
            }
            finally
            {
                Application.ThreadException -= onError;
            }
        }
    }
}
