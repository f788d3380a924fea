using System;
using System.Windows.Forms;
using PG = USBCam.ZoomReset;

namespace USBCam
{
    public static class PromptCoolingMity
    {
        /// <summary>
        /// Returns {target temperature, 1 or 0 for cooling on, gain index 0 or 1}. The values are
        /// read even when the window is closed without OK.
        /// </summary>
        public static double[] ShowDialog(double temp, bool check, int gain)
        {
            Form prompt = new Form();
            double[] returnTemp = new double[3];
            prompt.Width = 240;
            prompt.Height = 200;
            prompt.Text = "Cooling Control";
            prompt.MaximizeBox = false;
            prompt.MinimizeBox = false;
            prompt.FormBorderStyle = FormBorderStyle.FixedSingle;
            Label textLabel = new Label() { Left = 125, Top = 50, Text = "Target Temp (C)" };
            // Setting Value outside -15..25 throws, so the incoming temp must truncate into that
            // range (-10.7 becomes -10).
            NumericUpDown Temperature = new NumericUpDown() { Left = 25, Top = 50, Width = 100 };
            Temperature.Minimum = -15;
            Temperature.Maximum = 25;


            CheckBox coolingEnabled = new CheckBox() { Left = 25, Top = 80 };
            Label coolingLabel = new Label() { Left = 50, Top = 80, Width = 200, Text = "Cooling Enabled" };
            ComboBox quantumStatus = new ComboBox() { Left = 25, Top = 20, Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
            Label quantumLabel = new Label() { Left = 125, Top = 20, Width = 140, Text = "Gain" };
            quantumStatus.Items.Add("1x");
            quantumStatus.Items.Add("3x");
            // gain must be 0 or 1, or setting SelectedIndex throws.
            quantumStatus.SelectedIndex = gain;

            Button confirmation = new Button() { Text = "OK", Top = 140, Left = 25 };
            confirmation.Click += (sender, e) => { prompt.Close(); };
            Temperature.Value = (int)temp;
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(textLabel);
            prompt.Controls.Add(coolingLabel);
            prompt.Controls.Add(Temperature);
            prompt.Controls.Add(coolingEnabled);
            prompt.Controls.Add(quantumStatus);
            prompt.Controls.Add(quantumLabel);
            if (check)
                coolingEnabled.Checked = true;
            else
                coolingEnabled.Checked = false;
            prompt.ShowDialog();
            // Parses the control text with the current culture, which Main fixes to en-US.
            returnTemp[0] = Convert.ToDouble(Temperature.Text);
            if (coolingEnabled.Checked) returnTemp[1] = 1;
            else returnTemp[1] = 0;
            if (quantumStatus.SelectedIndex == 0) returnTemp[2] = 0;
            else returnTemp[2] = 1;
            prompt.Dispose();
            return returnTemp;
        }
    }
}
