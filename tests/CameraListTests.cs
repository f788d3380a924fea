using System.Linq;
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
                Assert.Equal(new[] { "MIGHTEX", "MITY", "ANDOR", "AVANTES", "AVANTES", "AVANTES", "Fli" }, entries.Select(e => e.Split(' ')[2]));
                Assert.Equal("Camera #1: MIGHTEX " + window.Form.serialNumbers[0], entries[0]);
                Assert.Equal(entries.Length, window.Form.serialNumbers.Count);
            }
        }
    }
}
