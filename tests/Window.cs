/*
 * Runs the main form on its own STA thread with its own message loop. Tests reach the form through
 * a few helpers: Do marshals work onto that thread with Invoke, Get and Call reach private fields
 * and handlers by reflection, and WaitFor polls a condition from the test thread. Before the first
 * window opens, the static constructor points XDG_CONFIG_HOME at a temporary folder for this
 * process. Test parallelization is off for the assembly, so only one window at a time uses that
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using USBCam;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USBCam.Tests
{
    /// <summary>
    /// The main window as Program starts it, running its own message loop on a UI thread, with
    /// the settings file and camera log in a folder of the test's own.
    /// </summary>
    public sealed class Window : IDisposable
    {
        /// <summary>
        /// The process id in the folder name keeps separate test runs from sharing settings.
        /// </summary>
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "usbcam-tests-" + Process.GetCurrentProcess().Id);
        public ZoomReset Form;
        private readonly Thread ui;

        static Window()
        {
            Directory.CreateDirectory(ConfigHome);
            // The static constructor runs before the first Window is built, so the form reads its
            // settings from this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        }

        public Window()
        {
            ManualResetEventSlim shown = new ManualResetEventSlim();
            Exception failure = null;
            // The form is created on the thread that runs its loop, because controls belong to the
            // thread that made them.
            ui = new Thread(() =>
            {
                try
                {
                    Form = new ZoomReset();
                    // Shown fires once the window handle exists, so Invoke calls made after the
                    // constructor returns can reach the form.
                    Form.Shown += (s, e) => shown.Set();
                    Application.Run(Form);
                }
                catch (Exception e)
                {
                    // Setting the event on failure stops the constructor from waiting the full 60
                    // s; the assert below then reports the exception.
                    failure = e;
                    shown.Set();
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            // As a background thread, a hung message loop cannot keep the test process alive.
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.Wait(60000), "main window did not open");
            Assert.Null(failure);
        }

        public T Do<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Do(Action a)
        {
            Form.Invoke(a);
        }

        public T Get<T>(string name)
        {
            // If no field has this name, GetField returns null and the call throws.
            return (T)typeof(ZoomReset).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>Calls one of the window's event handlers, as its control would.</summary>
        public void Call(string handler, object sender = null)
        {
            Do(() => typeof(ZoomReset).GetMethod(handler, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Form, new object[] { sender, EventArgs.Empty }));
        }

        public void Click(string button)
        {
            Do(() => Get<Button>(button).PerformClick());
        }

        /// <summary>Picks the first camera of a family in the camera list, as a user does.</summary>
        public void Select(ZoomReset.camera family)
        {
            Do(() =>
            {
                ComboBox list = Get<ComboBox>("CBCameraSelect");
                for (int i = 0; i < list.Items.Count; i++)
                {
                    // The family is matched against the third space-separated word of each list
                    // entry.
                    if (list.Items[i].ToString().Split(' ')[2] == family.ToString())
                    {
                        list.SelectedIndex = i;
                        break;
                    }
                }
                // Setting SelectedIndex in code does not raise SelectionChangeCommitted, so the
                // handler is called directly.
                Call("CBCameraSelect_SelectionChangeCommitted", list);
            });
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition runs on the calling thread, every 20 ms, and the method gives up with
            // false once the time limit has passed.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                // Closing the form ends Application.Run on the UI thread; an
                // ObjectDisposedException means the form is already gone.
                Do(() => Form.Close());
            }
            catch (ObjectDisposedException)
            {
            }
            // The join is bounded so that a stuck loop cannot hang the test run.
            ui.Join(20000);
        }
    }
}
