/*
 * Supplies model functions for the gradient-descent fitter and small matrix routines on jagged
 * arrays. Each model function returns a table in the layout gradientDescent reads: row 0 holds the
 * model value at each x, and row k+1 holds the partial derivative with respect to parameter k.
 * MatrixMultiply and MatrixMultiplyTransposeA multiply row-major jagged arrays.
 * linearLeastSquaresFit chains them with ZoomReset.Invert to solve the normal equations.
 */
#region USINGS
using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using ATMCD32CS;
using System.Xml.XPath;
using System.Xml.Linq;
using System.IO.Ports;
using ManagedLibFLI;
#endregion

namespace USBCam
{
    internal class MathForPeakStatistics
    {
        // same as x in f(x,parms) in the code
        public double[][] fitPolynomial(double[] x, double[] parms)
        {
            // dparms
            double[][] dparms = new double[parms.Length + 1][];

            // x, y data is the first term of dparms here
            dparms[0] = new double[x.Length];
            // loop that sets up dparms for dimensionality of the parameters included in the function
            for (int i = 0; i < parms.Length; i++)
            {
                // One derivative row per parameter, each as long as x.
                dparms[i + 1] = new double[x.Length];
            }

            // loop to add the different parameters up for calculating the calibration equation
            for (int i = 0; i < x.Length; i++)
            {
                dparms[0][i] = 0;
                // curx runs through 1, x, x², ..., so parms[j] is the coefficient of x to the
                // power j and its derivative row holds that power. For parms {2, 3, 1} and x = 2,
                // the value is 2 + 3·2 + 1·4 = 12, and the derivative rows get 1, 2 and 4.
                double curx = 1;
                for (int j = 0; j < parms.Length; j++)
                {
                    dparms[0][i] += curx * parms[j];
                    dparms[j + 1][i] = curx;
                    curx *= x[i];
                }
            }
            return dparms;
        }

        /// <summary>
        /// parms[0] is the peak height, parms[1] the center and parms[2] the width. A fourth, fifth
        /// and sixth parameter add a constant, a linear and a quadratic baseline. With more than
        /// six parameters, every value and derivative stays 0, and fewer than three makes the
        /// indexing of parms throw.
        /// </summary>
        public double[][] fitGaussian(double[] x, double[] parms)
        {
            double[][] dparms = new double[parms.Length + 1][];
            dparms[0] = new double[x.Length];
            for (int i = 0; i < parms.Length; i++)
            {
                dparms[i + 1] = new double[x.Length];
            }

            for (int i = 0; i < x.Length; i++)
            {
                // Distance from the center measured in widths; for center 500, width 2 and x 503,
                // z is 1.5.
                double z = (x[i] - parms[1]) / parms[2];
                dparms[0][i] = 0;
                switch (parms.Length)
                {
                    case 6:
                        dparms[0][i] += parms[0] * Math.Exp(-.5 * z * z);
                        dparms[1][i] = Math.Exp(-.5 * z * z);
                        // Partial derivatives of height·exp(-z²/2): for the center it is
                        // height·exp·z/width, and for the width it is height·exp·z²/width.
                        dparms[2][i] = parms[0] * Math.Exp(-.5 * z * z) * z / parms[2];
                        dparms[3][i] = parms[0] * Math.Exp(-.5 * z * z) * z * z / parms[2];
                        dparms[0][i] += parms[3];
                        dparms[4][i] = 1;
                        dparms[0][i] += parms[4] * x[i];
                        dparms[5][i] = x[i];
                        dparms[0][i] += parms[5] * x[i] * x[i];
                        dparms[6][i] = x[i] * x[i];
                        break;
                    case 5:
                        dparms[0][i] += parms[0] * Math.Exp(-.5 * z * z);
                        dparms[1][i] = Math.Exp(-.5 * z * z);
                        dparms[2][i] = parms[0] * Math.Exp(-.5 * z * z) * z / parms[2];
                        dparms[3][i] = parms[0] * Math.Exp(-.5 * z * z) * z * z / parms[2];
                        dparms[0][i] += parms[3];
                        dparms[4][i] = 1;
                        dparms[0][i] += parms[4] * x[i];
                        dparms[5][i] = x[i];
                        break;
                    case 4:
                        dparms[0][i] += parms[0] * Math.Exp(-.5 * z * z);
                        dparms[1][i] = Math.Exp(-.5 * z * z);
                        dparms[2][i] = parms[0] * Math.Exp(-.5 * z * z) * z / parms[2];
                        dparms[3][i] = parms[0] * Math.Exp(-.5 * z * z) * z * z / parms[2];
                        dparms[0][i] += parms[3];
                        dparms[4][i] = 1;
                        break;
                    case 3:
                        dparms[0][i] += parms[0] * Math.Exp(-.5 * z * z);
                        dparms[1][i] = Math.Exp(-.5 * z * z);
                        dparms[2][i] = parms[0] * Math.Exp(-.5 * z * z) * z / parms[2];
                        dparms[3][i] = parms[0] * Math.Exp(-.5 * z * z) * z * z / parms[2];
                        break;
                }
            }
            return dparms;
        }

        public double[][] MatrixMultiply(double[][] X, double[][] Y)
        {
            // The result has X's row count and Y[0]'s column count, and each entry is summed from
            // the zero a new array starts at. It returns null when X is empty or X's column count
            // differs from Y's row count.
            if (X.Length < 1 || X[0].Length != Y.Length)
                return null;
            double[][] result = new double[X.Length][];
            for (int i = 0; i < X.Length; i++)
            {
                result[i] = new double[Y[0].Length];
                for (int j = 0; j < Y[0].Length; j++)
                {
                    for (int k = 0; k < X[0].Length; k++)
                    {
                        result[i][j] += X[i][k] * Y[k][j];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Least-squares fit of b ~ a*A + b*B + c*C through the normal equations. Returns the
        /// coefficients as a 3 x 1 column, or null when the equations are degenerate.
        /// </summary>
        public double[][] linearLeastSquaresFit(double[] A, double[] B, double[] C, double[] b)
        {
            // One design row (A[i], B[i], C[i]) per sample, so A, B and C must be at least as long
            // as b.
            double[][] design = new double[b.Length][];
            double[][] rhs = new double[b.Length][];
            for (int i = 0; i < b.Length; i++)
            {
                design[i] = new double[] { A[i], B[i], C[i] };
                rhs[i] = new double[] { b[i] };
            }
            // Forms the 3 x 3 matrix DᵀD and inverts it; a null from ZoomReset.Invert is passed on
            // as null.
            double[][] inverse = ZoomReset.Invert(MatrixMultiplyTransposeA(design, design));
            if (inverse == null)
                return null;
            return MatrixMultiply(inverse, MatrixMultiplyTransposeA(design, rhs));
        }

        // Transpose of Jacobian Matrix
        public double[][] MatrixMultiplyTransposeA(double[][] X, double[][] Y)
        {
            // Computes XᵀY without building the transpose: entry (i, j) sums X[k][i]·Y[k][j] over
            // the shared row index k. For a 2 x 3 X and a 2 x 1 Y, the result is 3 x 1. It returns
            // null when the row counts differ.
            if (X.Length != Y.Length)
                return null;
            double[][] result = new double[X[0].Length][];
            for (int i = 0; i < X[0].Length; i++)
            {
                result[i] = new double[Y[0].Length];
                for (int j = 0; j < Y[0].Length; j++)
                {
                    for (int k = 0; k < X.Length; k++)
                    {
                        result[i][j] += X[k][i] * Y[k][j];
                    }
                }
            }
            return result;
        }
    }
}
