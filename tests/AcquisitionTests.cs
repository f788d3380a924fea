using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace USBCam.Tests
{
    public class AcquisitionTests
    {
        /// <summary>A window with the default settings (every collect saves them for the next start).</summary>
        internal static Window Open()
        {
            // The window reads its saved settings when it is built, so deleting the file first
            // gives the defaults. A missing file is not an error for File.Delete.
            File.Delete(Path.Combine(Window.ConfigHome, "USBCam.config.xml"));
            return new Window();
        }

        internal static void Set(Window window, string box, decimal value)
        {
            window.Do(() => window.Get<NumericUpDown>(box).Value = value);
        }

        internal static string Status(Window window, string label)
        {
            return window.Do(() => window.Get<ToolStripStatusLabel>(label).Text);
        }

        internal static bool Enabled(Window window, string button)
        {
            return window.Do(() => window.Get<Button>(button).Enabled);
        }

        /// <summary>X values of the plotted spectrum.</summary>
        internal static double[] Points(Window window)
        {
            return window.Do(() => window.Get<Chart>("chart1").Series["Series1"].Points.Select(p => p.XValue).ToArray());
        }

        internal static int Frames(Window window)
        {
            return window.Form.framecountGlobal;
        }

        internal static bool WorkerDone(Window window)
        {
            Thread worker = window.Form.workThread;
            // A null worker means no grab was ever started, which counts as done.
            return worker == null || !worker.IsAlive;
        }

        /// <summary>Seconds the next n frames take.</summary>
        static double FrameTime(Window window, int n)
        {
            // The first wait lines the stopwatch up with a frame's arrival, so no partial frame is
            // timed. With start 10 it waits for frame 11, then for frame 11 + n. For n = 4 that is
            // frame 15, so four whole frame intervals are averaged.
            int start = Frames(window);
            Assert.True(Window.WaitFor(() => Frames(window) > start), "no frame");
            Stopwatch watch = Stopwatch.StartNew();
            Assert.True(Window.WaitFor(() => Frames(window) >= start + 1 + n), "frames stopped");
            return watch.Elapsed.TotalSeconds / n;
        }

        static void Stop(Window window)
        {
            // Stop may become enabled only after the grab has started, so it is waited for rather
            // than clicked at once.
            Assert.True(Window.WaitFor(() => Enabled(window, "buttonStop"), 5000), "Stop is off while grabbing");
            window.Click("buttonStop");
            Assert.True(Window.WaitFor(() => WorkerDone(window), 5000), "worker still running after Stop");
            Assert.True(Enabled(window, "BSingleFG") && Enabled(window, "BContFG") && !Enabled(window, "buttonStop"));
        }

        [Theory]
        [InlineData(ZoomReset.camera.MIGHTEX)]
        [InlineData(ZoomReset.camera.MITY)]
        [InlineData(ZoomReset.camera.ANDOR)]
        [InlineData(ZoomReset.camera.AVANTES)]
        [InlineData(ZoomReset.camera.Fli)]
        public void SingleGrabPlotsOneSpectrumAndGivesTheButtonsBack(ZoomReset.camera family)
        {
            using (Window window = Open())
            {
                window.Select(family);
                Set(window, "NUpDownExposureTime", 10);
                window.Click("BSingleFG");
                // Requiring both conditions means the single frame has been counted and plotted
                // before the checks below read it.
                Assert.True(Window.WaitFor(() => Enabled(window, "BSingleFG") && WorkerDone(window)), "single grab did not end");

                Assert.True(Enabled(window, "BContFG"));
                // Stop is off again, or does nothing.
                window.Call("buttonStop_Click");
                Assert.True(Enabled(window, "BSingleFG") && Enabled(window, "BContFG") && !Enabled(window, "buttonStop"));
                Assert.Equal(1, Frames(window));
                Assert.Equal((int)window.Form.frameSizeGlobal, Points(window).Length);
                Assert.Contains(window.Form.currentPlotGlobal, v => v != 0);
                Assert.Equal("Frame Count: 1", Status(window, "toolStripStatusFrameCount"));
                Assert.Equal("Exposure Time (ms): 10", Status(window, "toolStripStatusExposureTime"));
            }
        }

        [Theory]
        [InlineData(ZoomReset.camera.MIGHTEX)]
        [InlineData(ZoomReset.camera.ANDOR)]
        public void ContinuousGrabRunsUntilStopAndFollowsTheExposure(ZoomReset.camera family)
        {
            using (Window window = Open())
            {
                window.Select(family);
                Set(window, "NUpDownExposureTime", 10);
                window.Click("BContFG");
                Assert.True(Window.WaitFor(() => Frames(window) > 3), "frames stopped coming");
                double shortExposure = window.Form.averageGlobal;

                Set(window, "NUpDownExposureTime", 100);
                // The exposure grows tenfold, but the average only has to rise by more than 30%.
                Assert.True(Window.WaitFor(() => window.Form.averageGlobal > 1.3 * shortExposure, 5000), "counts did not rise with the exposure");

                Stop(window);
                int frames = Frames(window);
                // 200 ms is two 100 ms exposures, long enough for a frame from a worker still
                // running to show in the count.
                Thread.Sleep(200);
                Assert.Equal(frames, Frames(window));

                Set(window, "NUpDownExposureTime", 10);
                window.Click("BSingleFG");
                Assert.True(Window.WaitFor(() => Enabled(window, "BSingleFG") && WorkerDone(window)), "single grab after Stop did not end");
                // Neither Stop nor a new grab resets the frame count, so one more collect adds
                // exactly one frame.
                Assert.Equal(frames + 1, Frames(window));
            }
        }

        [Fact]
        public void InterExposureTimeDelaysTheNextFrame()
        {
            using (Window window = Open())
            {
                window.Select(ZoomReset.camera.ANDOR);
                Set(window, "NUpDownExposureTime", 10);
                window.Click("BContFG");
                double plain = FrameTime(window, 4);
                Set(window, "NUpDownInterexposureTime", 250);
                // This frame is thrown away, because it may still be running when the delay is
                // set.
                FrameTime(window, 1);
                double delayed = FrameTime(window, 2);
                Stop(window);
                // The 250 ms delay alone puts each delayed frame at 0.25 s or more.
                Assert.True(delayed >= 0.25 && delayed > plain, "frame time " + plain + ", with delay " + delayed);
            }
        }

        /// <summary>Answers the cooling dialog the Cooling button opens: gain index, cooling on, target.</summary>
        static void AnswerCoolingDialog(Window window, int gain, int target)
        {
            // The Cooling handler shows its dialog and does not return until the dialog is
            // answered. BeginInvoke leaves the test thread free to find and answer it.
            window.Form.BeginInvoke(new Action(() => window.Form.buttonCooling.PerformClick()));
            Form dialog = null;
            Assert.True(Window.WaitFor(() => (dialog = window.Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Cooling Control"))) != null, 5000), "no cooling dialog");
            window.Do(() =>
            {
                // The first control of each kind is taken: the gain list, the cooling box, the
                // target temperature and the confirming button.
                dialog.Controls.OfType<ComboBox>().First().SelectedIndex = gain;
                dialog.Controls.OfType<CheckBox>().First().Checked = true;
                dialog.Controls.OfType<NumericUpDown>().First().Value = target;
                dialog.Controls.OfType<Button>().First().PerformClick();
            });
            // The gain reaching the form is the sign that the dialog was confirmed and applied.
            Assert.True(Window.WaitFor(() => window.Form._globalGain == gain, 5000), "gain not taken");
        }

        static double Temperature(Window window)
        {
            // The first "Temp:" in the text is taken, so the "Target Temp" part is never read.
            // From "Cooling: ENABLED Temp: -3.2C Target Temp: -15C" this gives -3.2. Without a
            // match it returns NaN, and since every comparison with NaN is false, a wait on it
            // keeps polling.
            Match match = Regex.Match(Status(window, "toolStripStatusCooling"), @"Temp: (-?[\d.]+)C");
            return match.Success ? double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : double.NaN;
        }

        [Theory]
        [InlineData(ZoomReset.camera.MITY, 1)]
        [InlineData(ZoomReset.camera.ANDOR, 2)]
        public void CoolingAndGainReachTheCameraWhileGrabbing(ZoomReset.camera family, int gain)
        {
            using (Window window = Open())
            {
                window.Select(family);
                Set(window, "NUpDownExposureTime", 20);
                window.Click("BContFG");
                Assert.True(Window.WaitFor(() => Frames(window) > 1 && Status(window, "toolStripStatusCooling").StartsWith("Cooling: DISABLED Temp: ")), "no cooling state while grabbing");
                Assert.EndsWith("Target Temp: NA", Status(window, "toolStripStatusCooling"));
                double gainOne = window.Form.currentPlotGlobal.Max();

                // Cooling on and a target set on the window while grabbing
                window.Do(() => window.Get<CheckBox>("checkBoxCooling").Checked = true);
                Set(window, "numericUpDownCooling", -15);
                Assert.True(Window.WaitFor(() => Status(window, "toolStripStatusCooling").StartsWith("Cooling: ENABLED") && Status(window, "toolStripStatusCooling").EndsWith("Target Temp: -15C"), 5000), Status(window, "toolStripStatusCooling"));
                double start = Temperature(window);
                Assert.True(Window.WaitFor(() => Temperature(window) <= start - 1, 5000), "temperature stays at " + start);
                Stop(window);

                // Gain from the cooling dialog
                AnswerCoolingDialog(window, gain, -15);
                int frames = Frames(window);
                window.Click("BContFG");
                Assert.True(Window.WaitFor(() => Frames(window) > frames + 1), "no frames at the new gain");
                // Gain index 0 is where the first peak was read. The new gain must lift the peak
                // by more than 40%.
                Assert.True(window.Form.currentPlotGlobal.Max() > 1.4 * gainOne, "peak " + window.Form.currentPlotGlobal.Max() + " at gain 1 was " + gainOne);
                Stop(window);
            }
        }

        [Fact]
        public void TssStartPlotsBoardFramesUntilStop()
        {
            using (Window window = Open())
            {
                // The board integrates for the exposure the window shows, 100 ms at the start.
                window.Click("buttonFX3");
                window.Click("buttonStartTSS");
                Assert.True(Window.WaitFor(() => Frames(window) > 1), "no TSS frames");
                // At the 100 ms exposure each board frame should take at least 0.1 s. The 0.09
                // bound leaves 10 ms for timing jitter.
                Assert.True(FrameTime(window, 2) > 0.09, "board frames shorter than the exposure");
                Assert.Equal("Exposure Time (ms): " + window.Do(() => window.Get<NumericUpDown>("NUpDownExposureTime").Value), Status(window, "toolStripStatusExposureTime"));
                // Board frames always plot 2060 points, whichever camera family is selected.
                Assert.Equal(2060, Points(window).Length);
                Assert.Contains(window.Form.currentPlotGlobal, v => v != 0);
                Assert.StartsWith("Pixel Average: ", Status(window, "toolStripStatusPixelAverage"));
                Stop(window);
                int frames = Frames(window);
                Thread.Sleep(100);
                Assert.Equal(frames, Frames(window));
            }
        }

        [Fact]
        public void MityStartGrabsWithPixelNumbersAsTheAxis()
        {
            using (Window window = Open())
            {
                window.Select(ZoomReset.camera.MITY);
                Set(window, "NUpDownExposureTime", 10);
                // A single collect first: Start then runs on until Stop all the same.
                window.Click("BSingleFG");
                Assert.True(Window.WaitFor(() => Enabled(window, "BSingleFG") && WorkerDone(window)), "single grab did not end");
                window.Do(() =>
                {
                    window.Form.A = 1e-5;
                    window.Form.B = 0.2;
                    window.Form.C = 500;
                    window.Form.showPixels = false;
                });
                window.Click("buttonMityStart");
                Assert.True(Window.WaitFor(() => Frames(window) > 4, 5000), "Mity frames stopped");
                // Mity start resets the calibration to A = 0, B = 1, C = 0, and showPixels no
                // longer matters. Under the values set above, pixel 1000 would plot at 1e-5·1000²
                // + 0.2·1000 + 500 = 710; here it plots at 1000.
                Assert.Equal(new[] { 0.0, 1.0, 0.0 }, new[] { window.Form.A, window.Form.B, window.Form.C });
                double[] x = Points(window);
                Assert.Equal(Enumerable.Range(0, 2048).Select(i => (double)i), x);
                Stop(window);
            }
        }

        [Fact]
        public void TestCameraLogsTheSelfTestOfEachFamily()
        {
            // The old log is removed so that its presence afterwards proves this click wrote it.
            string log = Path.Combine(Window.ConfigHome, "TestCam.log");
            File.Delete(log);
            using (Window window = Open())
            {
                // A failing self-test shows a message box, which would hold the click.
                IAsyncResult click = window.Form.BeginInvoke(new Action(() => window.Get<Button>("buttonTestCamera").PerformClick()));
                Assert.True(click.AsyncWaitHandle.WaitOne(10000), "Test Camera did not finish");
                Assert.True(File.Exists(log), "no " + log + " in " + string.Join(", ", Directory.GetFiles(Window.ConfigHome)));
                string text = File.ReadAllText(log);
                Assert.Contains("Testing Mity Camera", text);
                Assert.Contains("Mity Test: Open USB Mity Camera return: 0", text);
                Assert.Contains("Testing Andor Camera", text);
                Assert.Contains("Andor Test: Andor Initialize return: 20002", text);
                Assert.Contains("Testing Fli Camera", text);
                Assert.Contains("Fli Test: Fli Open return: 0", text);
                Assert.Contains("Testing Mightex Camera", text);
                Assert.Contains("Mightex Test: Get Device Count return: 1", text);
                // The serial number logged must be the first one the form holds.
                Assert.Contains("Mightex Test: Get Serial Number return: " + window.Form.serialNumbers[0], text);
                Assert.DoesNotContain("Error connecting", text);
            }
        }
    }
}
