/******************************************************
 * 
 * PeakFindingPopup.cs
 * 
 * Description:
 *     Dialog box for setting peak finding spectrum finding configuration
 * 
 ******************************************************/

using System;
using System.Linq;
using System.Windows.Forms;

namespace USBCam
{
    /// <summary>
    /// Keeps one peak-finding dialog for the life of the program. Its controls are public static,
    /// so other code can read smoothing, threshold, feature types, type threshold and spacing.
    /// Because the controls are reused, the values entered stay in place between openings.
    /// </summary>
    public static class PeakFindingPopup
    {
        public static Form prompt = null;
        public static CheckBox peakFindingEnabledCheckBox = null;
        public static NumericUpDown nSmooth = null;
        public static NumericUpDown thresh = null;
        public static CheckBox peaks = null;
        public static CheckBox troughs = null;
        public static CheckBox saddle = null;
        public static NumericUpDown typeThresh = null;
        public static NumericUpDown minSpacing = null;
        /// <summary>
        /// Reset at the start of each ShowDialog and set to true only by the OK handler, so it
        /// reports on the latest opening alone.
        /// </summary>
        public static bool confirmed = false;

        /// <summary>
        /// Displays a dialog box for setting peak / trough finding configuration
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="peakFinding">Whether or not peak finding is enabled</param>
        /// <param name="mainWindow">ZoomReset dialog - used to kick off the next data refresh</param>
        /// <returns></returns>
        public static bool ShowDialog(string caption, bool peakFinding, ZoomReset mainWindow)
        {
            // Only the first call builds the form. Later calls skip this block, so the caption and
            // mainWindow are taken from the first call only.
            if (prompt == null)
            {
                // Closing a form shown with ShowDialog hides it rather than disposing it, which is
                // what lets later calls show this same instance again.
                prompt = new Form();
                prompt.Width = 330;
                prompt.Height = 250;

                prompt.Text = caption;
                prompt.MaximizeBox = false;
                prompt.MinimizeBox = false;
                prompt.FormBorderStyle = FormBorderStyle.FixedSingle;

                peakFindingEnabledCheckBox = new CheckBox() { Left = 10, Top = 10, Width = 400, Text = "Enable Peak Finding" };

                prompt.Controls.Add(peakFindingEnabledCheckBox);

                // Smoothing defaults to 3, within 1 to 100. Value is set first, which works
                // because the default range of 0 to 100 already contains 3.
                nSmooth = new NumericUpDown()
                {
                    Value = 3,
                    Minimum = 1,
                    Maximum = 100,
                    DecimalPlaces = 0,
                    Width = 80,
                    Enabled = false,
                    Left = 130,
                    Top = 40
                };
                prompt.Controls.Add(nSmooth);
                prompt.Controls.Add(new Label() { Left = 10, Top = 40, Width = 120, Text = "Smoothing: " });

                // The threshold runs from 0 to 1 in steps of 0.01 and starts at 0.05.
                thresh = new NumericUpDown()
                {
                    Value = 0.05M,
                    Minimum = 0,
                    Maximum = 1.0M,
                    Increment = 0.01M,
                    DecimalPlaces = 2,
                    Width = 80,
                    Enabled = false,
                    Left = 130,
                    Top = 70
                };
                prompt.Controls.Add(thresh);
                prompt.Controls.Add(new Label() { Left = 10, Top = 70, Width = 120, Text = "Threshold: " });

                // Peaks start checked, and troughs and saddle points start unchecked. The three
                // are independent check boxes, not exclusive choices.
                peaks = new CheckBox() { Left = 10, Top = 100, Width = 75, Enabled = false, Text = "Peaks", Checked = true };
                troughs = new CheckBox() { Left = 110, Top = 100, Width = 95, Enabled = false, Text = "Troughs", Checked = false };
                saddle = new CheckBox() { Left = 210, Top = 100, Width = 150, Enabled = false, Text = "Saddle Points", Checked = false };
                prompt.Controls.Add(peaks);
                prompt.Controls.Add(troughs);
                prompt.Controls.Add(saddle);

                // The type threshold runs from 0 up to ushort.MaxValue, 65535, in steps of 0.1.
                typeThresh = new NumericUpDown()
                {
                    Value = 0.1M,
                    Minimum = 0,
                    Maximum = ushort.MaxValue,
                    Increment = 0.1M,
                    DecimalPlaces = 1,
                    Width = 80,
                    Enabled = false,
                    Left = 130,
                    Top = 130
                };
                prompt.Controls.Add(typeThresh);
                prompt.Controls.Add(new Label() { Left = 10, Top = 130, Width = 120, Text = "Type Threshold: " });

                minSpacing = new NumericUpDown()
                {
                    Value = 5M,
                    Minimum = 0,
                    Maximum = 1000M,
                    DecimalPlaces = 0,
                    Width = 80,
                    Enabled = false,
                    Left = 130,
                    Top = 160
                };
                prompt.Controls.Add(minSpacing);
                prompt.Controls.Add(new Label() { Left = 10, Top = 160, Width = 120, Text = "Min Spacing: " });

                // Enables or disables all seven settings together. The same list is repeated after
                // the build block, so a new setting must be added in both places.
                peakFindingEnabledCheckBox.Click += (object sender, EventArgs e) =>
                {
                    nSmooth.Enabled = peakFindingEnabledCheckBox.Checked;
                    thresh.Enabled = peakFindingEnabledCheckBox.Checked;
                    peaks.Enabled = peakFindingEnabledCheckBox.Checked;
                    troughs.Enabled = peakFindingEnabledCheckBox.Checked;
                    saddle.Enabled = peakFindingEnabledCheckBox.Checked;
                    typeThresh.Enabled = peakFindingEnabledCheckBox.Checked;
                    minSpacing.Enabled = peakFindingEnabledCheckBox.Checked;
                };

                Button confirmation = new Button() { Text = "OK", Left = 245, Top = 190 };
                // The form is closed before Invoke, so the dialog is already hidden when the
                // update runs. Invoke runs the update on the main window's thread and waits for it
                // to finish before this handler returns.
                confirmation.Click += delegate (object sender1, EventArgs e1) {
                    confirmed = true; prompt.Close();
                    mainWindow.Invoke(new Action(() => {
                        mainWindow.peakFindingEnabled = peakFindingEnabledCheckBox.Checked;
                        if (mainWindow.peakFindingEnabled)
                        {
                            // Peaks are recomputed only when peak finding is enabled, and the plot
                            // is refreshed in both cases.
                            mainWindow.findCurrentPeaks();
                        }
                        mainWindow.plotRefresh();
                    })); 
                };
                prompt.Controls.Add(confirmation);
                // Gives the OK button the initial focus, so pressing Enter clicks it.
                confirmation.Select();
            }
            // Cleared on every call so that an OK from an earlier opening cannot make this one
            // return true.
            confirmed = false;

            // Setting Checked from code raises no Click event, so the enabled states below are set
            // by hand to match.
            peakFindingEnabledCheckBox.Checked = peakFinding;
            nSmooth.Enabled = peakFinding;
            thresh.Enabled = peakFinding;
            peaks.Enabled = peakFinding;
            troughs.Enabled = peakFinding;
            saddle.Enabled = peakFinding;
            typeThresh.Enabled = peakFinding;
            minSpacing.Enabled = peakFinding;

            // Blocks until the form is closed, either by OK or by the window's close box.
            prompt.ShowDialog();
            return confirmed;
        }
    }
}
