/*
 * Asks the user, in a modal dialog, how to read the x values of a spectrum being loaded and how to
 * load its exposures, then reports whether OK was pressed. Every call builds a new form and new
 * controls and stores them in the public static fields. The caller therefore reads the choices
 * from those fields after ShowDialog returns and before the next call replaces them. Click and
 * ValueChanged handlers keep dependent inputs in step: the exposure number is usable only while
 * averaging is off, and the two rescale bounds stay at least one apart.
 */
using System;
using System.Windows.Forms;

namespace USBCam
{
    /// <summary>
    /// Static class that allows the user to set the x axis units and loading options for loaded files.
    /// </summary>
    public static class OverlayLoadOptions
    {
        /// <summary>
        /// The selected index follows the order the items are added: 0 pixel number, 1 wavelength,
        /// 2 wavenumber.
        /// </summary>
        public static ComboBox xAxisType;
        public static NumericUpDown wlOffset;
        /// <summary>
        /// Ranges from 1 to the exposure count passed to ShowDialog.
        /// </summary>
        public static NumericUpDown exposureNumber;
        public static CheckBox averageExposures;
        public static CheckBox rescale;
        public static NumericUpDown rescaleMaxValue;
        public static NumericUpDown rescaleMinValue;



        /// <summary>
        /// Show dialog asking user for what type of x axis and options for loading 
        /// </summary>
        /// <param name="caption">title of dialog box</param>
        /// <param name="minX">lowest x value of loaded spectrum</param>
        /// <param name="maxX">highest x value of loaded spectrum</param>
        /// <param name="nPix">number of points in loaded spectrum</param>
        /// <param name="nExp">number of exposures in loaded spectrum</param>
        /// <param name="wlOffsetInitial">default wl offset to use</param>
        /// <returns></returns>
        public static bool ShowDialog(string caption, double minX, double maxX, int nPix, int nExp, double wlOffsetInitial)
        {
            Form prompt = new Form();
            prompt.Height = 230;

            prompt.Text = caption;
            prompt.MaximizeBox = false;
            prompt.MinimizeBox = false;
            prompt.FormBorderStyle = FormBorderStyle.FixedSingle;

            xAxisType = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Top = 10 };
            xAxisType.Items.Add("Pixel Number");
            xAxisType.Items.Add("Wavelength");
            xAxisType.Items.Add("Wavenumber");

            // default based on value of the range
            if (Math.Round(maxX - minX + 1) == nPix)
            {
                // Chosen when the x span matches the point count, as pixel indices would: minX 0,
                // maxX 2047 and nPix 2048 give Round(2048) == 2048.
                xAxisType.SelectedIndex = 0;
            }
            else if (minX > 300 && minX < 2000 && maxX > 300 && maxX < 2000)
            {
                // Both ends must lie strictly between 300 and 2000, for example 400 to 1100. A
                // span such as 200 to 1100 falls through to wavenumber.
                xAxisType.SelectedIndex = 1;
            }
            else
            {
                // Anything not matched above, such as 100 to 3500, defaults to wavenumber, and the
                // user can still change it.
                xAxisType.SelectedIndex = 2;
            }

            Label labelXAxisType = new Label() { Text = "Loaded X Axis Type (" + Math.Round(minX, 1) + " - " +
                Math.Round(maxX, 1) + "): ", Top = 10, Left = 10 };
            labelXAxisType.AutoSize = true;

            // Forces AutoSize to compute the label width now, because the combo box position and
            // the form width below are derived from it.
            labelXAxisType.PerformLayout();
            prompt.Controls.Add(labelXAxisType);
            xAxisType.Left = labelXAxisType.Width + 10;
            prompt.Controls.Add(xAxisType);
            // The OK button's position is taken from this width, so the width must be set before
            // the button is placed.
            prompt.Width = labelXAxisType.Width + xAxisType.Width + 20;

            Label labelWlOffset = new Label() { Text = "Wavelength Offset: ", Top = 40, Left = 10 };
            labelWlOffset.AutoSize = true;
            labelWlOffset.PerformLayout();
            // Value is assigned after Minimum and Maximum in the initializer, so wlOffsetInitial
            // must lie between 0 and 10000 or the NumericUpDown setter throws.
            wlOffset = new NumericUpDown() { Minimum = 0, Maximum = 10000, DecimalPlaces = 3, Width = 80, Value = (decimal)wlOffsetInitial,
            Top = 40};
            prompt.Controls.Add(labelWlOffset);
            wlOffset.Left = labelWlOffset.Width + 10;
            prompt.Controls.Add(wlOffset);

            Label labelexpNumber = new Label() { Text = "Exposure Number: ", Top = 70, Left = 10};
            labelexpNumber.AutoSize = true;
            labelexpNumber.PerformLayout();
            exposureNumber = new NumericUpDown() { Value = 1, Minimum = 1, Maximum = nExp, Width = 80, Enabled=false, Top = 70 };
            prompt.Controls.Add(labelexpNumber);
            exposureNumber.Left = labelexpNumber.Width + 10;
            prompt.Controls.Add(exposureNumber);

            averageExposures = new CheckBox() { Text = "Average all exposures", Width = 200, Checked=true, Top = 100, Left = 10 };
            averageExposures.Click += (object sender, EventArgs e) =>
            {
                // Click fires after Checked has toggled, so this reads the new state and enables
                // the number exactly when averaging is unchecked.
                exposureNumber.Enabled = !(averageExposures.Checked);
            };
            prompt.Controls.Add(averageExposures);


            // The minimum tops out at 65534 and the maximum starts at 1, so the defaults of 0 and
            // 65535 already leave the two at least one apart.
            rescaleMinValue = new NumericUpDown()
            {
                Minimum = 0,
                Maximum = 0xFFFE,
                DecimalPlaces = 0,
                Width = 80,
                Value = 0,
                Enabled = false,
                Top = 130,
                Left = 150
            };
            rescaleMaxValue = new NumericUpDown()
            {
                Minimum = 1,
                Maximum = 0xFFFF,
                DecimalPlaces = 0,
                Width = 80,
                Value = 0xFFFF,
                Enabled = false,
                Top = 130,
                Left = 255
            };

            rescale = new CheckBox()
            {
                Text = "Rescale Min Max",
                Checked = false,
                Top = 130,
                Left = 10
            };
            rescale.AutoSize = true;
            rescale.PerformLayout();
            rescale.Click += (object sender, EventArgs e) =>
            {
                rescaleMaxValue.Enabled = rescale.Checked;
                rescaleMinValue.Enabled = rescale.Checked;
            };

            rescaleMinValue.ValueChanged += delegate (object sender, EventArgs e)
            {
                // Keeps max above min: setting min to 100 raises the max control's Minimum to 101,
                // which also lifts the max value if it was lower.
                rescaleMaxValue.Minimum = rescaleMinValue.Value + 1;
            };
            rescaleMaxValue.ValueChanged += delegate (object sender, EventArgs e)
            {
                // The mirror rule: setting max to 500 lowers the min control's Maximum to 499.
                rescaleMinValue.Maximum = rescaleMaxValue.Value - 1;
            };

            prompt.Controls.Add(rescale);
            prompt.Controls.Add(rescaleMinValue);
            prompt.Controls.Add(rescaleMaxValue);
           

            Button confirmation = new Button() { Text = "OK",  Top = 160};
            // Right-aligned against the form width computed from the first row.
            confirmation.Left = prompt.Width - 85;
            bool confirmed = false;
            // Only this handler sets confirmed, so closing the window any other way leaves it
            // false.
            confirmation.Click += delegate (object sender1, EventArgs e1) { confirmed = true; prompt.Close(); };
            prompt.Controls.Add(confirmation);
            // Blocks until the form closes, and then the captured flag is returned.
            prompt.ShowDialog();

            return confirmed;
        }
    }
}
