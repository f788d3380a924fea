/*
 * Loads baselines and overlay spectra from CSV and SPC files written here, runs collection with a
 * settings folder that does not yet exist, and saves settings that must come back in a fresh
 * window. Every window works against Window.ConfigHome, so the settings file there is deleted
 * before and after each test. File dialogs and message boxes are answered through
 * FileTests.Dialogs, and frames come from FileTests.Grab. WriteCsv and WriteSpc build inputs in
 * the layouts the program's loaders read; the settings test reads the saved XML back through
 * Setting.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using Xunit;
using static USBCam.Tests.FileTests;

namespace USBCam.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so every test gets its
    /// own folder and starts without a settings file.
    /// </summary>
    public class FileBranchTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per instance keeps the files of one test apart from those of any
        /// other.
        /// </summary>
        private readonly string folder = Path.Combine(Window.ConfigHome, Guid.NewGuid().ToString());

        public FileBranchTests()
        {
            Directory.CreateDirectory(folder);
            // Calling Dispose here deletes settings left by an earlier run; File.Delete does not
            // throw when the file is absent.
            Dispose();
        }

        public void Dispose()
        {
            File.Delete(Path.Combine(Window.ConfigHome, "USBCam.config.xml"));
        }

        [Fact]
        public void LoadBaselineTakesTheMeanOfCsvAndSpcAndRefusesAnotherDetectorLength()
        {
            using (Window window = Avantes(false))
            {
                ZoomReset f = window.Form;
                // Worked example at i = 20: the three rows hold 103, 203 and 303, so their mean is
                // 203, which is 200 + 20 % 17.
                double[] x = Enumerable.Range(0, 2048).Select(i => (double)i).ToArray();
                double[][] rows = Enumerable.Range(1, 3).Select(k => x.Select(i => 100.0 * k + i % 17).ToArray()).ToArray();
                double[] mean = x.Select(i => 200.0 + i % 17).ToArray();
                // The CSV gets only rows 1 and 3, whose mean (100k + 300k)/2 is again 200 + i %
                // 17, so both files must yield the same baseline.
                string csv = WriteCsv(folder + "/base.csv", x, rows[0], rows[2]), spc = WriteSpc(folder + "/base.spc", x, rows);
                // At 1000 points this file is shorter than the 2048 the selected camera reports,
                // so it must be refused.
                string other = WriteCsv(folder + "/short.csv", x.Take(1000).ToArray(), rows[0].Take(1000).ToArray());
                Series baseline = window.Do(() => window.Get<Chart>("chart1").Series["Series2"]);
                // Filter 1 of the dialog is CSV and filter 2 is SPC, matching the file chosen in
                // each pass.
                for (int filter = 1; filter <= 2; filter++)
                {
                    // Clearing the baseline series first makes the point checks below show only
                    // what this load drew.
                    window.Do(() => baseline.Points.Clear());
                    // The dialog title must match exactly, or Dialogs treats the dialog as
                    // unexpected.
                    Dialogs(window, () => window.Click("loadBaselineButton"), Choose("Load Baseline", filter == 1 ? csv : spc, filter));
                    Near(mean, f.baselineCorrectionGlobal);
                    Near(mean, window.Do(() => baseline.Points.Select(p => p.YValues[0]).ToArray()));
                    Near(x, window.Do(() => baseline.Points.Select(p => p.XValue).ToArray()));
                    Assert.True(window.Do(() => window.Get<CheckBox>("checkBoxBaseCor").Enabled));
                }
                // Holding the array reference lets Assert.Same prove the refused load did not
                // replace it.
                double[] kept = f.baselineCorrectionGlobal;
                string message = null;
                Dialogs(window, () => window.Click("loadBaselineButton"), Choose("Load Baseline", other, 1),
                    On(null, d => { message = (string)Field(d, "msgbox_text"); d.Close(); }));
                Assert.Equal("Loaded data file has the wrong detector length.", message);
                Assert.Same(kept, f.baselineCorrectionGlobal);
                Near(mean, kept);
                // The chart still shows the earlier 2048-point baseline after the refusal.
                Assert.Equal(2048, window.Do(() => baseline.Points.Count));
            }
        }

        [Theory]
        [InlineData("Pixel Number")]
        [InlineData("Wavelength")]
        [InlineData("Wavenumber")]
        public void LoadOverlayDrawsAPurpleTraceInTheChartsUnit(string kind)
        {
            using (Window window = Avantes(true))
            {
                ZoomReset f = window.Form;
                if (kind == "Wavenumber")
                    window.Do(() => window.Get<CheckBox>("checkBoxWaveNumber").Checked = true);
                // Wavelength runs from 450 to 824.75 nm in 0.25 steps; wavenumber from 200 to 3198
                // in steps of 2.
                int n = kind == "Pixel Number" ? 2048 : 1500;
                double[] x = Enumerable.Range(0, n).Select(i => kind == "Pixel Number" ? i : kind == "Wavelength" ? 450 + 0.25 * i : 200 + 2.0 * i).ToArray();
                // The overlay is the mean of the two rows, 20 + x % 7; for wavelength 450.25 that
                // is 20 + 2.25 = 22.25.
                double[][] rows = { x.Select(i => 10.0 + i % 7).ToArray(), x.Select(i => 30.0 + i % 7).ToArray() };
                string file = WriteCsv(folder + "/overlay.csv", x, rows);
                Dialogs(window, () => window.Click("loadOverlayButton"), Choose("Load Overplot Spectrum", file, 1),
                    On("Overlay Details", d =>
                    {
                        // Before OK is pressed, the dialog's x-axis picker must already show the
                        // unit of the chart.
                        Assert.Equal(kind, OverlayLoadOptions.xAxisType.SelectedItem);
                        d.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    }));
                Series overlay = window.Do(() => window.Get<Chart>("chart1").Series["Series3"]);
                // In pixel mode the overlay is drawn against the window's own x axis; otherwise
                // against the x values in the file.
                double[] expected = kind == "Pixel Number" ? f.xaxisGlobal : x;
                Assert.Equal(Color.Purple, window.Do(() => overlay.Color));
                Near(expected, window.Do(() => overlay.Points.Select(p => p.XValue).ToArray()));
                // The expected y always comes from the file's x, even when the expected x is the
                // window's axis.
                Near(expected.Select((v, i) => 20.0 + x[i] % 7).ToArray(), window.Do(() => overlay.Points.Select(p => p.YValues[0]).ToArray()));
                CheckBox shown = window.Get<CheckBox>("overplotCheckBox");
                // Unchecking the box clears the overlay series, and checking it again redraws
                // every point.
                window.Do(() => shown.Checked = false);
                Assert.Equal(0, window.Do(() => overlay.Points.Count));
                window.Do(() => shown.Checked = true);
                Assert.Equal(expected.Length, window.Do(() => overlay.Points.Count));
            }
        }

        [Fact]
        public void ANewAccountWithoutASettingsFolderCanCollect()
        {
            string home = Path.Combine(folder, "new-account");
            // The variable names a folder that does not exist yet, so the grab must create it
            // before writing the settings.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                using (Window window = Avantes(false))
                {
                    Grab(window);
                    Assert.True(File.Exists(Path.Combine(home, "USBCam.config.xml")), "settings not saved");
                }
            }
            finally
            {
                // The environment variable is process-wide, so it goes back to the shared folder
                // even when the test fails.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Window.ConfigHome);
            }
        }

        [Fact]
        public void SettingsSavedBySaveAndGrabComeBackInANewWindow()
        {
            string configFile;
            using (Window window = new Window())
            {
                ZoomReset f = window.Form;
                configFile = f.configFileName;
                // Every control set below is changed while MITY is active and is then checked in a
                // window opened later.
                window.Select(ZoomReset.camera.MITY);
                window.Do(() =>
                {
                    window.Get<NumericUpDown>("numericUpDownNumExp").Value = 3;
                    window.Get<NumericUpDown>("numericUpDownDelta").Value = 4;
                    window.Get<NumericUpDown>("NUpDownExposureTime").Value = 15;
                    window.Get<NumericUpDown>("NUpDownInterexposureTime").Value = 5;
                    window.Get<CheckBox>("checkBoxAxesChange").Checked = true;
                    window.Get<NumericUpDown>("numericUpDownCooling").Value = -10;
                    window.Get<CheckBox>("checkBoxCooling").Checked = true;
                });
                // The expected values further down are invertScheme true with a black chart
                // background, and grid status false with the major grid off.
                window.Click("buttonColors");
                window.Click("buttonGrid");
                Dialogs(window, () => window.Click("buttonCalibrate"), On("HyperFlux Calibration", d =>
                {
                    TextBox[] abc = d.Controls.OfType<TextBox>().ToArray();
                    // The three text boxes take A, B and C in control order; unchecking the box
                    // sets showPixels to false, and 785 becomes globalOffset.
                    abc[0].Text = "1.5E-05";
                    abc[1].Text = "0.25";
                    abc[2].Text = "480.5";
                    d.Controls.OfType<CheckBox>().Single().Checked = false;
                    d.Controls.OfType<NumericUpDown>().Single().Value = 785;
                    d.Controls.OfType<Button>().Single().PerformClick();
                }));
                window.Do(() => window.Get<CheckBox>("checkBoxWaveNumber").Checked = true);
                Dialogs(window, () => window.Click("buttonCooling"), On("Cooling Control", d =>
                {
                    // Index 1 of the cooling dialog's combo box is read back as _globalGain 1.
                    d.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
                    d.Controls.OfType<Button>().Single().PerformClick();
                }));
                window.Click("buttonSaveSettings");
                Assert.Equal("3", Setting(configFile, "averaging"));
                Assert.Equal("15", Setting(configFile, "exposure_time_ms"));

                window.Select(ZoomReset.camera.AVANTES);
                window.Do(() => window.Get<NumericUpDown>("NUpDownExposureTime").Value = 20);
                // A grab also saves the settings, so 20 replaces the 15 written by the save
                // button.
                Grab(window);
                Assert.Equal("20", Setting(configFile, "exposure_time_ms"));
            }
            using (Window window = new Window())
            {
                ZoomReset f = window.Form;
                // Check boxes give a bool and numeric boxes a decimal Value, hence the 3m-style
                // literals compared below.
                Func<string, object> value = name => window.Do(() => window.Get<Control>(name) is CheckBox box ? box.Checked : (object)window.Get<NumericUpDown>(name).Value);
                Assert.Equal(new object[] { 3m, 4m, 20m, 5m, true, true, -10m, true }, new[] { "numericUpDownNumExp", "numericUpDownDelta", "NUpDownExposureTime",
                    "NUpDownInterexposureTime", "checkBoxAxesChange", "checkBoxWaveNumber", "numericUpDownCooling", "checkBoxCooling" }.Select(value));
                // Exposure returns as 20 from the grab, not the 15 of the explicit save.
                Assert.Equal(new object[] { 3, 20, 5, true, false, Color.Black, false, 1.5e-5, 0.25, 480.5, 785.0, false, -10, 1, true },
                    new object[] { f.numExposureGlobal, f.exposureGlobal, f.interexposureGlobal, f.invertScheme, f.gridstatus, window.Do(() => window.Get<Chart>("chart1").BackColor),
                        window.Do(() => window.Get<Chart>("chart1").ChartAreas["ChartArea1"].AxisX.MajorGrid.Enabled), f.A, f.B, f.C, f.globalOffset, f.showPixels, f._globaltemp, f._globalGain, f._coolingEnabled });
            }
        }

        private static string Setting(string file, string name)
        {
            // The value lies under root, settings_config, then the named element; a missing
            // element ends in a null dereference.
            return XDocument.Load(file).Root.Element("settings_config").Element(name).Value;
        }

        /// <summary>A CSV as the program saves it: header block, x row, blank line, one row per spectrum.</summary>
        private static string WriteCsv(string path, double[] x, params double[][] rows)
        {
            string[] header = { "Camera, test", "Exposure (ms), 10", "Averaging, 1", "Framecount, 1", "A, 0", "B, 1", "C, 0", "Offset, 0" };
            // Each spectrum row ends in a comma after every value, e.g. [1, 2] becomes "1,2,",
            // while the x row has none.
            File.WriteAllLines(path, header.Concat(new[] { string.Join(",", x), "" }).Concat(rows.Select(r => string.Join("", r.Select(v => v + ",")))));
            return path;
        }

        /// <summary>A Galactic SPC of float y values sharing one x array, without a log block.</summary>
        private static string WriteSpc(string path, double[] x, double[][] rows)
        {
            // The header carries the point count, the number of subfiles, and the first and last
            // x; flag values are passed as given.
            SPCHDR header = new SPCHDR { ftflgs = 0x84, fversn = 0x4B, fexp = 0x80, fnpts = (uint)x.Length, fnsub = (uint)rows.Length, ffirst = x[0], flast = x[x.Length - 1] };
            using (FileStream file = File.Create(path))
            {
                file.Write(SPC_Constants.getSPCHDRBytes(header), 0, SPC_Constants.SPCHSZ);
                // The x array comes first, then one block per row.
                foreach (double[] values in new[] { x }.Concat(rows))
                {
                    // Arrays compare by reference here, so only the x array itself goes without a
                    // subheader.
                    if (values != x)
                        file.Write(SPC_Constants.getSUBHDRBytes(new SUBHDR { subexp = 0x80 }), 0, SPC_Constants.SUBHSZ);
                    // Each value is written as a 4-byte float, so a file holds SPCHSZ + 4n bytes
                    // for x plus SUBHSZ + 4n for each row.
                    foreach (double v in values)
                        file.Write(BitConverter.GetBytes((float)v), 0, 4);
                }
            }
            return path;
        }
    }
}
