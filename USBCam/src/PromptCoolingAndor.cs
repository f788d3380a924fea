/*
 * Shows a modal cooling dialog and returns the user's choices as a three-element array: [0] the
 * target temperature in C, [1] 1 if cooling is checked, else 0, and [2] the selected preamp gain
 * index. The gain list is filled from the camera object held by the ZoomReset window. The incoming
 * temp, coolingOn and gain values preset the controls. The call blocks until the form closes, then
 * reads the controls and disposes the form.
 */
using System;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace USBCam
{
    /* CoolingpromptWindowAndor
     * Main functionality is to change the cooling temperature of the andor camera as well as enable it to be
     * set in the temperature prompt.
     * */
    public static class PromptCoolingAndor
    {
        public static double[] ShowDialog(double temp, bool coolingOn, int gain, ZoomReset mainWindow)
        {
            Form prompt = new Form();

            double[] result = new double[3];
            prompt.Width = 240;
            prompt.Height = 200;
            prompt.Text = "Cooling Control";
            prompt.MaximizeBox = false;
            prompt.MinimizeBox = false;
            prompt.FormBorderStyle = FormBorderStyle.FixedSingle;
            Label textLabel = new Label() { Left = 125, Top = 50, Text = "Target Temp (C)" };
            NumericUpDown inputBox = new NumericUpDown() { Left = 25, Top = 50, Width = 100};
            inputBox.Minimum = -80;
            inputBox.Maximum = 25;
            CheckBox enableBox = new CheckBox() { Left = 25, Top = 80};
            Label coolLabel = new Label() { Left = 50, Top = 80, Width = 200, Text = "Cooling Enabled" };
            ComboBox gainSelector = new ComboBox() { Left = 25, Top = 20, Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
            Label gainLabel = new Label() { Left = 125, Top = 20, Width = 140, Text = "Gain" };
            int numGains = 0;
            // The gain list is read from the camera held in mainWindow.andor, so the items follow
            // that camera's own preamp gains.
            mainWindow.andor.GetNumberPreAmpGains(ref numGains);
            float gainFactor = 0;
            for (int i = 0; i < numGains; i++)
            {
                mainWindow.andor.GetPreAmpGain(i, ref gainFactor);
                gainSelector.Items.Add(gainFactor.ToString("F2")+"x");
            }
            // gain must be a valid index from 0 to numGains − 1, or -1 for no selection; any other
            // value makes the ComboBox throw.
            gainSelector.SelectedIndex = gain;



            Button confirmation = new Button() { Text = "OK", Top = 140, Left = 25};
            // The cast truncates toward zero, so -20.7 shows as -20. A value outside -80 to 25
            // makes NumericUpDown throw.
            inputBox.Value = (int)temp;
            if (coolingOn) enableBox.Checked = true; else enableBox.Checked = false;

            confirmation.Click += (sender, e) => { prompt.Close(); };
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(textLabel);
            prompt.Controls.Add(coolLabel);
            prompt.Controls.Add(inputBox);
            prompt.Controls.Add(enableBox);
            prompt.Controls.Add(gainSelector);
            prompt.Controls.Add(gainLabel);
            if (coolingOn) enableBox.Checked = true; else enableBox.Checked = false;
            // Closing the form from the title bar also returns here, and the current control
            // values are still read and returned.
            prompt.ShowDialog();
            // The displayed text is parsed with the current culture.
            result[0] = Convert.ToDouble(inputBox.Text);
            if (enableBox.Checked)
                result[1] = 1;
            else
                result[1] = 0;
            result[2] = gainSelector.SelectedIndex;
            prompt.Dispose();
            return result;
        }
    }
}
