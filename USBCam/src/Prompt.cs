/*
 * Shows a modal dialog to edit the coefficients of a quadratic pixel-to-wavelength mapping, a
 * wavelength offset and a pixel-display flag. It returns {A, B, C, offset}.
 */
using System;
using System.Windows.Forms;

namespace USBCam
{
public static class Prompt
{
    public static double[] ShowDialog(string text, string caption, double A, double B, double C, ref bool usePixels, double offset)
    {
        
        Form prompt = new Form();
		
        // Slots 0 to 2 hold A, B and C, and slot 3 holds the offset.
        double[] returnVal = new double[4];
        prompt.Width = 420;
		prompt.Height = 300;
        prompt.Text = caption;
		prompt.MaximizeBox = false;
		prompt.MinimizeBox = false;
		prompt.FormBorderStyle = FormBorderStyle.FixedSingle;
		Label ALabel = new Label() { Left = 15, Top = 20, Text = "A" };
		Label BLabel = new Label() { Left = 145, Top = 20, Text = "B" };
		Label CLabel = new Label() { Left = 275, Top = 20, Text = "C" };
		Label textLabel = new Label() { Left = 15, Width = 200, Height = 60, Top = 80, Text = "y = A*x^2 + B*x + C \nx = pixel\ny = wavelength (nm)" };
        TextBox AInput = new TextBox() { Left = 15, Top = 50, Width = 120 };
		TextBox BInput = new TextBox() { Left = 145, Top = 50, Width = 120 };
		TextBox CInput = new TextBox() { Left = 275, Top = 50, Width = 120 };
		CheckBox usePixelsCheckbox = new CheckBox() { Left = 15, Top = 150, Width = 200, Text = "Display Pixel Numbers" };
		usePixelsCheckbox.Checked = usePixels;
		Label OffsetLabel = new Label() { Left = 15, Top = 180, Width = 200, Text = "Wavelength Offset" };
		// Assigning the offset below throws ArgumentOutOfRangeException if it falls outside 0 to
		// 2000.
		NumericUpDown offsetUpDown = new NumericUpDown() { Left = 15, Top = 210, Width = 100, Minimum = 0, Maximum = 2000, DecimalPlaces = 3 };
        Button confirmation = new Button() { Text = "OK", Top = 210, Left = 245 };
        AInput.Text = "" + A;
		BInput.Text = "" + B;
		CInput.Text = "" + C;
		offsetUpDown.Value = (decimal) offset;
		// Setting DialogResult before Close lets the loop below tell OK apart from closing the
		// window.
		confirmation.Click += (sender, e) => { prompt.DialogResult = DialogResult.OK; prompt.Close(); };
		prompt.Controls.Add(confirmation);
        prompt.Controls.Add(ALabel);
		prompt.Controls.Add(BLabel);
		prompt.Controls.Add(CLabel);
        prompt.Controls.Add(textLabel);
		prompt.Controls.Add(OffsetLabel);
		prompt.Controls.Add(usePixelsCheckbox);
        prompt.Controls.Add(AInput);
		prompt.Controls.Add(BInput);
		prompt.Controls.Add(CInput);
		prompt.Controls.Add(offsetUpDown);
		// A form closed after ShowDialog is hidden rather than disposed. After invalid input the
		// same form reopens with the typed text kept; it is disposed once the values are read.
		while(true) {
			prompt.ShowDialog();
			if (prompt.DialogResult == DialogResult.OK) {
				try {
					// Double.Parse follows the current culture's number format. Any failure shows
					// a message and reopens the dialog without changing usePixels.
					returnVal[0] = Double.Parse(AInput.Text);
					returnVal[1] = Double.Parse(BInput.Text);
					returnVal[2] = Double.Parse(CInput.Text);
					returnVal[3] = (double) offsetUpDown.Value;
					usePixels = usePixelsCheckbox.Checked;
				} catch {
					MessageBox.Show("Invalid parameters.");
					continue;
				}
			} else {
				// Closing without OK returns the values passed in and leaves usePixels unchanged.
				returnVal[0] = A;
				returnVal[1] = B;
				returnVal[2] = C;
				returnVal[3] = offset;
			}
			break;
		}
		prompt.Dispose();
		return returnVal;
    }
}
}
