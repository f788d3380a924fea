/*
 * Saves collected data as CSV, SPC, raw index-value lines and images, then reads the data files
 * back with the program's own loaders and checks series saving into one file or into one file per
 * frame. The static helpers are used by the other test classes too: Avantes opens a window on an
 * Avantes camera, Grab waits out one frame, and Dialogs runs an action while a polling task
 * answers, in order, the dialogs it opens. Choose, On and Field answer those dialogs by reaching
 * private members through reflection. Load, Matches and Near compare what was written with the
 * form's arrays, and Log checks the SPC log block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace USBCam.Tests
{
    public class FileTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per instance keeps each test's files apart; the series tests count
        /// its files.
        /// </summary>
        private readonly string folder = Path.Combine(Window.ConfigHome, Guid.NewGuid().ToString());

        public FileTests()
        {
            // The folder exists before any dialog saves into it.
            Directory.CreateDirectory(folder);
            Dispose();
        }

        /// <summary>Saved settings would carry into the next window: each test starts and ends without them.</summary>
        public void Dispose()
        {
            File.Delete(Path.Combine(Window.ConfigHome, "USBCam.config.xml"));
        }

        [Fact]
        public void SaveDataWritesCsvAndSpcThatTheLoadersReadBack()
        {
            using (Window window = Avantes(true))
            {
                ZoomReset f = window.Form;
                // Two grabs, the second after the baseline is taken and switched on, give the
                // framecount of 2 checked in the header.
                Grab(window);
                window.Click("buttonBaseCor");
                window.Do(() => window.Get<CheckBox>("checkBoxBaseCor").Checked = true);
                Grab(window);
                string csv = Path.Combine(folder, "one.csv"), spc = Path.Combine(folder, "one.spc");
                Dialogs(window, () => window.Click("buttonSaveData"), Choose("Save Data", csv, 1));
                Dialogs(window, () => window.Click("buttonSaveData"), Choose("Save Data", spc, 2));

                string[] lines = File.ReadAllLines(csv);
                Assert.Equal(new[] { "Camera, " + window.Get<ToolStripStatusLabel>("toolStripStatusCamera").Text, "Exposure (ms), 10",
                    "Averaging, 1", "Framecount, 2", "A, " + f.A, "B, " + f.B, "C, " + f.C, "Offset, 0" }, lines.Take(8));
                Near(f.baselineCorrectionGlobal, lines[9].TrimEnd(',').Split(',').Select(double.Parse).ToArray());
                Assert.Equal("", lines[10]);
                Assert.Equal(12, lines.Length);
                foreach (string file in new[] { csv, spc })
                    Matches(Load(window, file), f.xaxisGlobal, f.currentPlotGlobal);

                byte[] bytes = File.ReadAllBytes(spc);
                SPCHDR header = SPC_Constants.fromBytesSPCHDR(bytes);
                Assert.Equal(1u, header.fnsub);
                Log(bytes, header, "NSUBS = 1");
                // Each pair names an SPCHDR field and its length in bytes; Marshal.OffsetOf gives
                // where the field starts in the struct's marshalled layout, which the file bytes
                // are read against.
                foreach (var (field, size) in new[] { ("fres", 9), ("fspare", 32), ("fcmnt", 130), ("fcatxt", 30), ("fmethod", 48) })
                    Assert.True(bytes.Skip((int)Marshal.OffsetOf(typeof(SPCHDR), field)).Take(size).All(b => b == 0), field + " holds stray bytes");
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void SeriesIntoOneFileIsWrittenToTempAndMovedAfterTheLastFrame(int filter)
        {
            using (Window window = Avantes(false))
            {
                ZoomReset f = window.Form;
                Grab(window);
                window.Do(() => window.Get<NumericUpDown>("numericUpDownDelta").Value = 3);
                // Only the target's name comes from the dialog; the data goes to a file named temp
                // beside it until the run is over.
                string target = Path.Combine(folder, filter == 1 ? "series.csv" : "series.spc"), temp = Path.Combine(folder, "temp");
                Stopwatch watch = Stopwatch.StartNew();
                Dialogs(window, () => window.Click("buttonMultiSave"), Choose("Save Data", target, filter));
                ProgressBar progress = window.Get<ProgressBar>("progressBar1");
                // Scaling the last raw frame by 1, 2 and 3 gives three frames that differ, so a
                // frame written out of order would fail the match.
                double[][] frames = Enumerable.Range(1, 3).Select(k => f.rawGlobal.Select(v => v * k).ToArray()).ToArray();
                for (int k = 1; k <= 3; k++)
                {
                    // Each pass checks the temp file before feeding its frame, so the target must
                    // be missing until after the third.
                    Assert.True(File.Exists(temp) && !File.Exists(target), "no temp file beside the target");
                    // Each frame is passed as a copy, so frames keeps the values later compared
                    // against the loaded file.
                    window.Do(() => { f.mainThreadCallback((double[])frames[k - 1].Clone()); f.plotRefresh(); });
                    // The progress bar shows 1 and 2 after the first frames and is back at 0 once
                    // the last frame has been written.
                    Assert.Equal(k < 3 ? k : 0, window.Do(() => progress.Value));
                }
                Assert.False(f.seriesSaveActive);
                Assert.True(File.Exists(target) && !File.Exists(temp));
                // The target alone is left in the folder, so the temp file was moved rather than
                // copied.
                Assert.Equal(new[] { target }, Directory.GetFiles(folder));
                // A name holding a backslash in the shared folder would be a path joined with
                // backslashes and then written as a single file name.
                Assert.DoesNotContain(Directory.GetFileSystemEntries(Window.ConfigHome), n => n.Contains("\\"));
                Matches(Load(window, target), f.xaxisGlobal, frames);
                if (filter == 2)
                {
                    byte[] bytes = File.ReadAllBytes(target);
                    SPCHDR header = SPC_Constants.fromBytesSPCHDR(bytes);
                    Assert.Equal(3u, header.fnsub);
                    for (int k = 0; k < 3; k++)
                    {
                        // The offset skips the main header and the x block, then k pairs of
                        // subheader and values, taking 8192 bytes for each block of values, the
                        // size of 2048 four-byte floats; for k = 1 it lands past subfile 0.
                        SUBHDR sub = SPC_Constants.fromBytesSUBHDR(bytes.Skip(SPC_Constants.SPCHSZ + 8192 + k * (SPC_Constants.SUBHSZ + 8192)).ToArray());
                        Assert.Equal(k, sub.subindx);
                        // Milliseconds from the start of the file, the z unit; each subfile spans its exposure.
                        Assert.InRange(sub.subtime, 0, watch.ElapsedMilliseconds);
                        // The time span of each subfile equals the exposure after both values are
                        // rounded to one decimal place.
                        Assert.Equal(f.exposureGlobal, sub.subnext - sub.subtime, 1);
                    }
                    Log(bytes, header, "NSUBS = 3");
                }
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void SeriesAsSeparateFilesGivesOneWholeFilePerFrame(int filter)
        {
            using (Window window = Avantes(false))
            {
                window.Do(() => window.Get<NumericUpDown>("numericUpDownDelta").Value = 3);
                string name = Path.Combine(folder, filter == 1 ? "run.csv" : "run.spc"), message = null;
                // The first name lacks [date], so the message box appears and the dialog is
                // answered a second time with a name holding it.
                Dialogs(window, () => window.Click("buttonMultiFileSave"), Choose("Save Data", name, filter),
                    On(null, d => { message = (string)Field(d, "msgbox_text"); d.Close(); }), Choose("Save Data", name.Replace("run", "run[date]"), filter));
                Assert.Equal("Multiple file export requires [date] identifier in file name.", message);
                for (int k = 0; k < 3; k++)
                    Grab(window);
                Assert.False(window.Form.seriesSaveActive);
                string[] files = Directory.GetFiles(folder);
                // Three files show that one file was written per grab and none for the refused
                // name.
                Assert.Equal(3, files.Length);
                foreach (string file in files)
                {
                    // [date] is replaced by a timestamp of digit groups between hyphens and dots.
                    Assert.Matches(@"run\d{4}-\d\d-\d\d\.\d\d\.\d\d\.\d\d\.\d{3}\." + (filter == 1 ? "csv" : "spc") + "$", file);
                    // Casting null keeps params from taking it as the whole array: spectra becomes
                    // one null entry, which Matches checks only for counts above 100.
                    Matches(Load(window, file), window.Form.xaxisGlobal, (double[])null);
                }
            }
        }

        [Fact]
        public void SaveRawDataWritesIndexValueLines()
        {
            using (Window window = Avantes(false))
            {
                Grab(window);
                string file = Path.Combine(folder, "raw.csv");
                Dialogs(window, () => window.Click("buttonSaveRaw"), Choose("Save Raw Data", file, 1));
                double[] plot = window.Form.rawGlobal;
                // Each line holds the pixel index, a comma and a space, then the raw value.
                Assert.Equal(plot.Select((v, i) => i + ", " + v), File.ReadAllLines(file));
            }
        }

        [Fact]
        public void SavePlotAsImageWritesEachFormatShowingTheTrace()
        {
            using (Window window = Avantes(false))
            {
                Grab(window);
                Chart chart = window.Get<Chart>("chart1");
                Color trace = window.Do(() => chart.Series["Series1"].Color);
                // The dialog's filters are in this order, so filter k + 1 selects formats[k]; the
                // file name takes the format's name as its extension.
                ImageFormat[] formats = { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Tiff, ImageFormat.Bmp };
                for (int k = 0; k < 4; k++)
                {
                    string file = Path.Combine(folder, "plot." + formats[k]);
                    Dialogs(window, () => window.Click("buttonPlotImage"), Choose("Save Plot as Image", file, k + 1));
                    using (Bitmap image = new Bitmap(file))
                    {
                        // RawFormat of the loaded image must carry the Guid of the format asked
                        // for.
                        Assert.Equal(formats[k].Guid, image.RawFormat.Guid);
                        Assert.Equal(window.Do(() => chart.Size), image.Size);
                        // Every fourth pixel in row-major order is sampled: for a width of 100, i
                        // = 30 is pixel 120, at x 20 and y 1.
                        Color[] pixels = Enumerable.Range(0, image.Width * image.Height / 4).Select(i => image.GetPixel(i * 4 % image.Width, i * 4 / image.Width)).ToArray();
                        // More than two colours means the image is not blank.
                        Assert.True(pixels.Distinct().Count() > 2);
                        // A summed RGB gap below 60 lets compressed formats such as JPEG shift the
                        // trace colour and still match it.
                        Assert.True(pixels.Count(p => Math.Abs(p.R - trace.R) + Math.Abs(p.G - trace.G) + Math.Abs(p.B - trace.B) < 60) > 20, "no trace");
                    }
                }
            }
        }

        /// <summary>The window on the first stand-in Avantes at 10 ms, in pixels or in wavelength.</summary>
        internal static Window Avantes(bool wavelength)
        {
            Window window = new Window();
            if (wavelength)
                window.Do(() => { window.Form.A = 2e-5; window.Form.B = 0.21; window.Form.C = 512.5; window.Form.showPixels = false; });
            window.Select(ZoomReset.camera.AVANTES);
            window.Do(() => window.Get<NumericUpDown>("NUpDownExposureTime").Value = 10);
            return window;
        }

        internal static void Grab(Window window)
        {
            // The count is read before the click, so only a frame taken by this click ends the
            // wait.
            int count = window.Form.framecountGlobal;
            window.Click("BSingleFG");
            // Waiting for the worker thread to end as well leaves the frame fully handled before
            // the caller goes on.
            Assert.True(Window.WaitFor(() => window.Form.framecountGlobal > count && !window.Form.workThread.IsAlive), "no frame");
        }

        /// <summary>
        /// Runs act, answering the dialogs it opens in turn, each known by its title (null for a
        /// message box). A dialog left unanswered for 10 s is closed, so act cannot hang.
        /// </summary>
        internal static void Dialogs(Window window, Action act, params Tuple<string, Action<Form>>[] answers)
        {
            Exception failure = null;
            bool finished = false;
            int next = 0;
            // Dialogs already answered stay in this set while they close, so a dialog still
            // visible is not answered twice; they drop out once hidden.
            HashSet<Form> done = new HashSet<Form>();
            // The 10 s allowance for an unexpected dialog is counted from the start or from the
            // last answer.
            Stopwatch waiting = Stopwatch.StartNew();
            Action step = () =>
            {
                done.RemoveWhere(d => !d.Visible);
                // The first visible form other than the main one that has not yet been answered is
                // taken as the current dialog.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(d => d != window.Form && d.Visible && !done.Contains(d));
                if (dialog == null)
                    return;
                try
                {
                    bool box = dialog.GetType().Name == "MessageBoxForm";
                    // A null title matches only a message box, found by its type name; any other
                    // answer needs the exact dialog title.
                    if (next < answers.Length && (answers[next].Item1 == null ? box : dialog.Text == answers[next].Item1))
                    {
                        done.Add(dialog);
                        waiting.Restart();
                        // next is raised before the answer runs, so an answer that throws still
                        // counts as used.
                        answers[next++].Item2(dialog);
                    }
                    else if (waiting.ElapsedMilliseconds > 10000)
                        throw new Exception("unexpected dialog " + dialog.Text + (box ? ": " + Field(dialog, "msgbox_text") : ""));
                }
                catch (Exception e)
                {
                    // Only the first failure is kept; closing every other form lets the modal call
                    // inside act return.
                    failure = failure ?? e;
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(d => d != window.Form).ToArray())
                        open.Close();
                }
            };
            // The polling task runs step through window.Do until finished is set or 60 s pass.
            Task answering = Task.Run(() => Window.WaitFor(() =>
            {
                if (!finished)
                    window.Do(step);
                return finished;
            }, 60000));
            try
            {
                act();
            }
            finally
            {
                finished = true;
                // The poller gets up to 20 s to see finished, after act returns or throws.
                answering.Wait(20000);
            }
            if (failure != null)
                throw failure;
            // A dialog that never appeared leaves next short of the answer count and fails here.
            Assert.Equal(answers.Length, next);
        }

        /// <summary>Types a path into a file dialog, picks its filter (from 1) and presses Save/Open.</summary>
        internal static Tuple<string, Action<Form>> Choose(string title, string path, int filter)
        {
            return On(title, dialog =>
            {
                // The file dialog's controls hang off its private owner field, and each control is
                // reached by name through Field.
                object owner = Field(dialog, "owner");
                ((ComboBox)Field(owner, "fileTypeComboBox")).SelectedIndex = filter - 1;
                ((ComboBox)Field(owner, "fileNameComboBox")).Text = path;
                ((Button)Field(owner, "openSaveButton")).PerformClick();
            });
        }

        internal static Tuple<string, Action<Form>> On(string title, Action<Form> answer)
        {
            // The title and answer are only paired; Dialogs does the matching.
            return Tuple.Create(title, answer);
        }

        internal static object Field(object o, string name)
        {
            Type t = o.GetType();
            // GetField on a type does not return private fields declared in its base classes, so
            // the loop walks up until one declares the name; if none does, t becomes null and the
            // next call throws.
            while (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
                t = t.BaseType;
            return t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Reads a file with the program's own loader for its extension.</summary>
        internal static float[,] Load(Window window, string file)
        {
            // Loading runs on a worker task so a loader that hangs fails the test after 10 s
            // rather than blocking it.
            object loader = window.Get<object>("createSPCFile");
            // The loader method is picked by extension, and Invoke passes the file as its only
            // argument.
            Task<float[,]> load = Task.Run(() => (float[,])loader.GetType().GetMethod(file.EndsWith(".spc") ? "loadSPC" : "loadCSV").Invoke(loader, new[] { file }));
            Assert.True(load.Wait(10000), "loader failed");
            Assert.NotNull(load.Result);
            return load.Result;
        }

        /// <summary>Loaded rows: the x values, then each spectrum (a null spectrum: any with counts).</summary>
        private static void Matches(float[,] data, double[] x, params double[][] spectra)
        {
            // One row more than the spectra, since row 0 holds the x values.
            Assert.Equal(spectra.Length + 1, data.GetLength(0));
            for (int j = 0; j <= spectra.Length; j++)
            {
                double[] row = Enumerable.Range(0, data.GetLength(1)).Select(i => (double)data[j, i]).ToArray();
                if (j > 0 && spectra[j - 1] == null)
                    Assert.Contains(row, v => v > 100);
                else
                    Near(j == 0 ? x : spectra[j - 1], row);
            }
        }

        /// <summary>Equal as far as a float holds them.</summary>
        internal static void Near(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.True(Math.Abs(expected[i] - actual[i]) <= 1e-6 * Math.Max(1, Math.Abs(expected[i])), i + ": " + expected[i] + " vs " + actual[i]);
        }

        /// <summary>The log block sits at flogoff, ends the file and holds the given entry.</summary>
        private static void Log(byte[] bytes, SPCHDR header, string entry)
        {
            // The log structure is read from its offset in the header.
            LOGSTC log = SPC_Constants.fromBytesLOGSTC(bytes.Skip((int)header.flogoff).ToArray());
            // The log block must end exactly at the end of the file.
            Assert.Equal(bytes.Length, (int)(header.flogoff + log.logsizd));
            // The text starts logtxto bytes into the block and runs to its end.
            string text = Encoding.ASCII.GetString(bytes, (int)(header.flogoff + log.logtxto), (int)(log.logsizd - log.logtxto));
            Assert.Contains(entry + "\r\n", text);
            // Every file here comes from a window set by Avantes to 10 ms, so the log must record
            // that exposure.
            Assert.Contains("EXPOSURE_MS = 10\r\n", text);
        }
    }
}
