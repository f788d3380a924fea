/*
 * Opens the main form through Window and checks its camera picker: the entries and serial numbers
 * listed at start, what choosing an entry sets in the form, and the message shown when an added
 * camera cannot be found. Entries are chosen by setting the combo box index and then calling the
 * form's private handler by name, because setting the index in code does not raise
 * SelectionChangeCommitted. Message boxes are answered through FileTests.Dialogs.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace USBCam.Tests
{
    public class CameraListTests
    {
        [Fact]
        public void StartListsEveryStandInCameraWithItsSerial()
        {
            using (Window window = new Window())
            {
                string[] entries = window.Do(() => window.Get<ComboBox>("CBCameraSelect").Items.Cast<object>().Select(i => i.ToString()).ToArray());
                // An entry reads "Camera #1: MIGHTEX" followed by the serial, so splitting on
                // spaces gives "Camera", "#1:", the kind and the serial, and index 2 is the kind.
                Assert.Equal(new[] { "MIGHTEX", "MITY", "ANDOR", "AVANTES", "AVANTES", "AVANTES", "Fli" }, entries.Select(e => e.Split(' ')[2]));
                Assert.Equal("Camera #1: MIGHTEX " + window.Form.serialNumbers[0], entries[0]);
                // There is one serial per entry, in list order, so serialNumbers[i] belongs to
                // entry i.
                Assert.Equal(entries.Length, window.Form.serialNumbers.Count);
                // Every start looks for the FLI camera; a look leaves no handle of it open.
                MethodInfo check = typeof(ZoomReset).Assembly.GetType("USBCam.FLICamera").GetMethod("CheckIfFliIsConnected");
                // The check is found by reflection in ZoomReset's assembly; Invoke boxes each
                // result, which must be 0 on all 65 calls.
                Assert.All(Enumerable.Range(0, 65), i => Assert.Equal(0, check.Invoke(null, null)));
            }
        }

        [Fact]
        public void ChoosingTheAddedMityEntryLooksForItsSerial()
        {
            using (Window window = new Window())
            {
                window.Click("buttonAddMity");
                string message = null;
                FileTests.Dialogs(window, () => window.Do(() =>
                {
                    ComboBox list = window.Get<ComboBox>("CBCameraSelect");
                    // The added entry is appended, so the last index picks it.
                    list.SelectedIndex = list.Items.Count - 1;
                    window.Call("CBCameraSelect_SelectionChangeCommitted", list);
                }), FileTests.On(null, box => { message = (string)FileTests.Field(box, "msgbox_text"); box.Close(); }));
                Assert.Equal("Unable to find Mity camera with serial #", message);
                // The selection moves to MITY even though no camera was found.
                Assert.Equal(ZoomReset.camera.MITY, window.Form.cameraSelection);
            }
        }

        [Fact]
        public void SelectingACameraMakesItTheActiveOneWithItsFrameSize()
        {
            using (Window window = new Window())
            {
                window.Select(ZoomReset.camera.ANDOR);
                Assert.Equal(ZoomReset.camera.ANDOR, window.Form.cameraSelection);
                Assert.Equal(2000u, window.Form.frameSizeGlobal);
                Assert.Equal(2000, window.Form.xaxisGlobal.Length);
                // ANDOR is the third entry at start, hence "#3".
                Assert.StartsWith("Camera #3: ANDOR", window.Do(() => window.Get<ToolStripStatusLabel>("toolStripStatusCamera").Text));
                Assert.True(window.Do(() => window.Get<Button>("BSingleFG").Enabled));

                // The second Avantes in the list is device 1 of the Avantes library.
                window.Do(() =>
                {
                    ComboBox list = window.Get<ComboBox>("CBCameraSelect");
                    // Counting from 0, the list holds MIGHTEX, MITY and ANDOR at 0 to 2, then
                    // Avantes entries at 3, 4 and 5.
                    list.SelectedIndex = 4;
                    window.Call("CBCameraSelect_SelectionChangeCommitted", list);
                });
                Assert.Equal(ZoomReset.camera.AVANTES, window.Form.cameraSelection);
                Assert.Equal(1, window.Form.AvantesCameraSelect);
                // This differs from ANDOR's 2000, so it shows that switching cameras reset the
                // frame size.
                Assert.Equal(2048u, window.Form.frameSizeGlobal);
            }
        }
    }
}
