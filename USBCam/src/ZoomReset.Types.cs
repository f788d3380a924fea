/*
 * Declares, on the ZoomReset form, the camera-brand enumeration, a delegate type and three helper
 * classes whose methods serve as event handlers. Each helper keeps the references its handler
 * needs in public fields, which must be filled before the method is attached. One helper closes a
 * selection form. One fits a calibration polynomial to the checked peaks and re-runs calibration.
 * One enables a peak's location box while its checkbox is ticked.
 */
#region USINGS
using System;
using System.Collections.Generic;
using System.Windows.Forms;
#endregion

namespace USBCam
{
    #region Camera Select
    public partial class ZoomReset : Form
    {
        #region helps with multiple cameras using callbacks
        /// <summary>
        /// Different camera brands that are supported.
        /// MIGHTEX
        /// AVANTES
        /// MITY
        /// TSS
        /// ANDOR
        /// </summary>
        public enum camera : byte { UNKNOWN = 0, MIGHTEX = 1, AVANTES = 2, MITY = 3, TSS = 4, GALACTICA = 5, ANDOR = 6, Fli = 7 }
        #endregion

        #region TSS
        public delegate void addListItem();
        #endregion

        private class CameraSelectCloser
        {
            /// <summary>
            /// Set this before CloseCameraSelect is attached, since the handler closes this form.
            /// </summary>
            public System.Windows.Forms.Form cameraSelect;

            public void CloseCameraSelect(object sender, System.EventArgs e)
            {
                cameraSelect.Close();
            }
        }

        private class PeakFitHandler
        {
            public double[] peakCenter;
            public System.Windows.Forms.CheckBox[] usePeak;
            public System.Windows.Forms.NumericUpDown[] peakLocations;
            public ZoomReset owner;

            /// <summary>
            /// Pairs each checked peak's center with the value typed in its location box. It then
            /// passes those pairs, the polynomial model and the current coefficients to LMEst.
            /// </summary>
            public void FitPeaks(object sender, System.EventArgs e)
            {
                owner.spectralCalibrationPrompt.Hide();
                try
                {
                    // for use peak checkboxes
                    List<double> checkedCenters = new List<double>();
                    List<double> checkedLocations = new List<double>();
                    for (int i = 0; i < usePeak.Length; i++)
                    {
                        if (usePeak[i].Checked == true)
                        {
                            checkedCenters.Add(peakCenter[i]);
                            checkedLocations.Add((double)peakLocations[i].Value);
                        }
                    }
                    double[] initialParams = new double[3];
                    // The order C, B, A matches fitPolynomial's ascending powers: C is the
                    // constant, B multiplies the center and A multiplies its square. For C 400, B
                    // 0.5, A 0 and center 100, the location is 450.
                    initialParams[0] = owner.C; initialParams[1] = owner.B; initialParams[2] = owner.A;
                    bool[] fixParams = new bool[3];
                    for (int i = 0; i < fixParams.Length; i++)
                        fixParams[i] = false;
                    double[] parmMins = new double[3];
                    double[] parmMaxs = new double[3];
                    for (int i = 0; i < parmMins.Length; i++)
                    {
                        // Unbounded limits leave all three coefficients free.
                        parmMins[i] = Double.NegativeInfinity;  // negative infinity
                        parmMaxs[i] = Double.PositiveInfinity;  // positive infinity
                    }
                    double[] fitted = owner.LMEst(checkedCenters.ToArray(), checkedLocations.ToArray(), owner.mathForPeakStatistics.fitPolynomial,
                                                        initialParams, 10000, 1e-6, fixParams, parmMins, parmMaxs);
                    // The fitted values come back in the same C, B, A order.
                    owner.A = fitted[2];
                    owner.B = fitted[1];
                    owner.C = fitted[0];

                    // showPixels is cleared and the coefficients stored before the stop and
                    // calibrate buttons are clicked programmatically, so their handlers see the
                    // new values.
                    owner.showPixels = false;
                    owner.buttonStop.PerformClick();
                    owner.buttonCalibrate.PerformClick();
                }
                catch (NullReferenceException)
                {
                    // Only a NullReferenceException is caught; the prompt is shown again so the
                    // peaks can be changed and the fit retried.
                    MessageBox.Show(owner, "Fitting requires locations for at least four peaks.");
                    owner.spectralCalibrationPrompt.Show();
                    return;
                }

            }
        }

        private class UsePeakToggle
        {
            public USBCam.ZoomReset.PeakFitHandler peakFitHandler;

            // for use peak checkbox
            public System.Windows.Forms.CheckBox useCheckBox;
            public System.Windows.Forms.NumericUpDown locationBox;
            public void UsePeakChanged(Object sender, System.EventArgs e)
            {
                // A location box is editable only while its peak is checked, which matches the
                // peaks FitPeaks reads.
                locationBox.Enabled = useCheckBox.Checked;
            }
        }
    }
    #endregion
}
