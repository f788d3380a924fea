/*
 * Fits the parameters of a model to data by repeated gradient steps. The caller's function f
 * returns, for x and the current parameters, the model values in row 0 and the partial derivative
 * for each parameter in rows 1 onward. The loop turns row 0 into residuals and sums their squares.
 * It then moves each free parameter against the gradient, using a step estimated from the last
 * parameter and gradient changes, and clamps the result to per-parameter bounds.
 */
#region USINGS
using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using ATMCD32CS;
using System.Xml.XPath;
using System.IO.Ports;
using System.Linq;
using ManagedLibFLI;
#endregion

namespace USBCam
{
    internal class GradientDescent
    {
        /// <summary>
        /// fixparm, minparm and maxparm need one entry per parameter, and y needs at least as many
        /// entries as f returns in row 0. With maxiter 0 a copy of parms comes back; otherwise the
        /// result is the last parameter set computed.
        /// </summary>
        public double[] gradientDescent(double[] x, double[] y, Func<double[], double[], double[][]> f, double[] parms, int maxiter, double thresh, bool[] fixparm, double[] minparm, double[] maxparm)
        {
            // setup
            double[] nextparm = (double[])parms.Clone();
            double[] prevparm;
            double[] prevgrad;
            double[] currgrad = new double[nextparm.Length];
            double gradsum;
            double[] diffarg = new double[nextparm.Length];
            for (int i = 0; i < currgrad.Length; i++)
            {
                currgrad[i] = 0;
                diffarg[i] = 0;
            }

            // main loop
            double err;
            double[][] dparms;
            for (int iter = 0; iter < maxiter; iter++)
            {
                // get error function value at current parameters
                dparms = f(x, nextparm);
                err = 0;
                for (int i = 0; i < dparms[0].Length; i++)
                {
                    // Row 0 is overwritten with residuals, which the gradient step below reuses.
                    dparms[0][i] = y[i] - dparms[0][i];
                    err += Math.Pow(dparms[0][i], 2);
                }

                // stop
                if (err < thresh)
                {
                    break;
                }

                // update current parameters for next iteration
                prevparm = nextparm;
                nextparm = new double[prevparm.Length];
                prevgrad = currgrad;
                currgrad = new double[prevparm.Length];
                double[] diffgrad = new double[prevparm.Length];

                // compute new gradient
                gradsum = 0;
                for (int i = 0; i < nextparm.Length; i++)
                {
                    currgrad[i] = 0;
                    for (int j = 0; j < dparms[0].Length; j++)
                    {
                        // Derivative of the squared-error sum: each residual times that
                        // parameter's row of partials, times -2.
                        currgrad[i] += -2 * dparms[0][j] * dparms[i + 1][j];
                    }
                    gradsum += currgrad[i] * currgrad[i];

                    diffgrad[i] = currgrad[i] - prevgrad[i];
                }
                // A norm of 0.01 or less is later replaced by 1, so err/gradsum stays finite for a
                // vanishing gradient.
                gradsum = Math.Sqrt(gradsum);

                // Let's make grad into unit vector
                if (gradsum <= 0.01)
                    gradsum = 1;

                // learning rate from the ratio of parameter change to gradient change
                double alpha = 0;
                // Sums, over free parameters, the last parameter change divided by the gradient
                // change. On the first pass diffarg is all zero, so alpha stays 0 and falls back
                // to 1e-5.
                for (int i = 0; i < diffarg.Length; i++)
                {
                    if (!fixparm[i] && diffgrad[i] != 0 && !Double.IsInfinity(diffarg[i]) && !Double.IsNaN(diffarg[i]))
                        alpha += diffarg[i] / diffgrad[i];
                }
                if (Double.IsNaN(alpha) || Double.IsInfinity(alpha) || alpha == 0)
                    alpha = .00001;

                // update parms
                for (int i = 0; i < nextparm.Length; i++)
                {
                    // With alpha 1e-5, currgrad 1, err 4 and norm 2, the step is 2e-5. A
                    // non-finite step resets the parameter to its starting value.
                    double deltak = alpha * currgrad[i] * Math.Abs(err / gradsum);
                    if (Double.IsInfinity(deltak) || Double.IsNaN(deltak))
                        nextparm[i] = parms[i];
                    else
                        nextparm[i] = prevparm[i] - (fixparm[i] ? 0 : 1) * deltak;
                    if (nextparm[i] < minparm[i])
                        nextparm[i] = minparm[i];
                    if (nextparm[i] > maxparm[i])
                        nextparm[i] = maxparm[i];
                    // Taken after clamping, so the next alpha uses the step actually made.
                    diffarg[i] = nextparm[i] - prevparm[i];
                }
            }

            return nextparm;
        }
    }
}
