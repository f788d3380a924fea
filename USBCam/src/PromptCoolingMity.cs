/*
 * Shows a small modal dialog for gain, cooling on or off and target temperature, seeded from the
 * caller's current values. Once the dialog closes, it returns the user's choices as a
 * three-element double array.
 */
using System;
using System.Windows.Forms;

namespace USBCam
{
    public static class PromptCoolingMity
    {
        /// <summary>
        /// The result holds [0] the target temperature in °C, [1] 1 if cooling is checked and
        /// otherwise 0, and [2] 0 for 1x gain and otherwise 1. gain must be 0 or 1, matching the
        /// two items, or setting SelectedIndex throws.
        /// </summary>
        public static double[] ShowDialog(double temp, bool coolingOn, int gain)
        {
            Form prompt = new Form();
            double[] dialogValues = new double[3];
            prompt.Width = 240;
            prompt.Height = 200;
            prompt.Text = "Cooling Control";
            prompt.MaximizeBox = false;
            prompt.MinimizeBox = false;
            prompt.FormBorderStyle = FormBorderStyle.FixedSingle;
            Label textLabel = new Label() { Left = 125, Top = 50, Text = "Target Temp (C)" };
            NumericUpDown targetTempBox = new NumericUpDown() { Left = 25, Top = 50, Width = 100 };
            targetTempBox.Minimum = -15;
            targetTempBox.Maximum = 25;


            CheckBox coolingEnabled = new CheckBox() { Left = 25, Top = 80 };
            Label coolingLabel = new Label() { Left = 50, Top = 80, Width = 200, Text = "Cooling Enabled" };
            ComboBox gainBox = new ComboBox() { Left = 25, Top = 20, Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
            Label gainBoxLabel = new Label() { Left = 125, Top = 20, Width = 140, Text = "Gain" };
            gainBox.Items.Add("1x");
            gainBox.Items.Add("3x");
            gainBox.SelectedIndex = gain;

            Button confirmation = new Button() { Text = "OK", Top = 140, Left = 25 };
            confirmation.Click += (sender, e) => { prompt.Close(); };
            // The value is truncated to a whole degree, so -7.8 becomes -7, and it must fall
            // within -15 to 25 or the Value setter throws.
            targetTempBox.Value = (int)temp;
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(textLabel);
            prompt.Controls.Add(coolingLabel);
            prompt.Controls.Add(targetTempBox);
            prompt.Controls.Add(coolingEnabled);
            prompt.Controls.Add(gainBox);
            prompt.Controls.Add(gainBoxLabel);
            if (coolingOn)
                coolingEnabled.Checked = true;
            else
                coolingEnabled.Checked = false;
            // Blocks until the user presses OK or the close box, and both paths return the values
            // read below.
            prompt.ShowDialog();
            // Reads the box's text, parsed with the current culture.
            dialogValues[0] = Convert.ToDouble(targetTempBox.Text);
            if (coolingEnabled.Checked) dialogValues[1] = 1;
            else dialogValues[1] = 0;
            if (gainBox.SelectedIndex == 0) dialogValues[2] = 0;
            else dialogValues[2] = 1;
            prompt.Dispose();
            return dialogValues;
        }
    }
}
