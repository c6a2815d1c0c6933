/*
 * Collects numeric helpers for impulse responses, filters and small dense matrices, plus P/Invoke
 * bindings to two native libraries. The managed matrix code works on jagged arrays: MatrixInverse
 * and ComplexMatrixInverse first LU-factor a copy of the input, then solve once per unit column
 * with the matching back-substitution. DivideComplexMatrices builds on that inverse.
 * GetGaussianFilter builds a zero-phase Gaussian magnitude on a centred frequency grid, rotates it
 * with CircularShift into FFT order, and inverse-transforms it into a time-domain response. No
 * state is shared between calls; every member is static and works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;

namespace ML_DSP
{
    public static class DSP_Helpers
    {
        /// <summary>
        /// Library paths are relative and come in pairs by bitness, one folder each for the 32-bit
        /// and 64-bit builds of the same library.
        /// </summary>
        private const string dll64Path = "lib\\mldivide64\\ml4.dll";
        private const string dll32Path = "lib\\mldivide32\\ml4.dll";
        private const string Matlab_funcDll86Path = "lib\\Matlab_Functions86\\Matlab_Functions.dll";
        private const string Matlab_funcDll64Path = "lib\\Matlab_Functions64\\Matlab_Functions.dll";
        /// <summary>
        /// Native code receives only a pointer to each array's data, so the int size arguments are
        /// the only length information it gets and must match the real arrays.
        /// </summary>
        [DllImport(dll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mLdivide", ExactSpelling = true)]
        public static extern void mLdivide64(double[] x, double[] y, int sizeX, int sizeY, int ncolx, double[] fv);
        [DllImport(dll32Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mLdivide", ExactSpelling = true)]
        public static extern void mLdivide32(double[] x, double[] y, int sizeX, int sizeY, int ncolx, double[] fv);
        /// <summary>
        /// Each entry point is bound twice, once per library folder, because a process can only
        /// load the build matching its own bitness; callers must pick the 64 or 86 variant
        /// accordingly.
        /// </summary>
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "interp1q_Linear", ExactSpelling = true)]
        public static extern void performInterp1q64(double[] originalT, double[] coefficients, double[] newT, double[] newCoefficients, int size0, int size1);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "interp1q_Linear", ExactSpelling = true)]
        public static extern void performInterp1q86(double[] originalT, double[] coefficients, double[] newT, double[] newCoefficients, int size0, int size1);

        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "interp1_Cubic", ExactSpelling = true)]
        public static extern void performInterp1_Cubic64(double[] originalT, double[] coefficients, double[] newT, double[] newCoefficients, int size0, int size1);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "interp1_Cubic", ExactSpelling = true)]
        public static extern void performInterp1_Cubic86(double[] originalT, double[] coefficients, double[] newT, double[] newCoefficients, int size0, int size1);

        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "interp_Linear_Extrap", ExactSpelling = true)]
        public static extern void performInterp1_Linear_Extrap64(double[] originalT, double[] coefficients, double[] newT, double[] newCoefficients, int size0, int size1);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "interp_Linear_Extrap", ExactSpelling = true)]
        public static extern void performInterp1_Linear_Extrap86(double[] originalT, double[] coefficients, double[] newT, double[] newCoefficients, int size0, int size1);

        /// <summary>
        /// Unlike the void bindings that write into a caller-supplied output array, these return
        /// their scalar result directly.
        /// </summary>
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "norm", ExactSpelling = true)]
        public static extern double performInterp1_Vecto_Norm86(double[] vector, int size);
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "norm", ExactSpelling = true)]
        public static extern double performInterp1_Vecto_Norm64(double[] vector, int size);

        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Filter", ExactSpelling = true)]
        public static extern void Filter86(double[] p, double[] x, double[] y, double[] yout, int size0, int size1, int size2);
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Filter", ExactSpelling = true)]
        public static extern void Filter64(double[] p, double[] x, double[] y, double[] yout, int size0, int size1, int size2);

        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "erfcinv", ExactSpelling = true)]
        public static extern void erfcinv86(double[] x, double[] yout, int size);
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "erfcinv", ExactSpelling = true)]
        public static extern void erfcinv64(double[] x, double[] yout, int size);

        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Kron", ExactSpelling = true)]
        public static extern void Kron86(double[] p, double[] x, double[] yout, int size0, int size1);
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Kron", ExactSpelling = true)]
        public static extern void Kron64(double[] p, double[] x, double[] yout, int size0, int size1);

        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Polyfit", ExactSpelling = true)]
        public static extern void polyfit86(double[] p, double[] x, int degree, double[] yout, int size0, int size1);
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Polyfit", ExactSpelling = true)]
        public static extern void polyfit64(double[] p, double[] x, int degree, double[] yout, int size0, int size1);

        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mod", ExactSpelling = true)]
        public static extern void mod64(double[] x, double y, double[] yout, int size0);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mod", ExactSpelling = true)]
        public static extern void mod86(double[] x, double y, double[] yout, int size0);

        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "flipud", ExactSpelling = true)]
        public static extern void flipud64(double[] x, double[] yout, int size0);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "flipud", ExactSpelling = true)]
        public static extern void flipud86(double[] x, double[] yout, int size0);

        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "median", ExactSpelling = true)]
        public static extern double median64(double[] x, int size0);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "median", ExactSpelling = true)]
        public static extern double median86(double[] x, int size0);

        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Eval_std", ExactSpelling = true)]
        public static extern double std64(double[] x, int size0);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Eval_std", ExactSpelling = true)]
        public static extern double std86(double[] x, int size0);

        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "unwrap", ExactSpelling = true)]
        public static extern void unwrap86(double[] x, double[] yout, int size);
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "unwrap", ExactSpelling = true)]
        public static extern void unwrap64(double[] x, double[] yout, int size);

        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "conv", ExactSpelling = true)]
        public static extern void conv86(double[] x, double[] y, double[] yout, int size0, int size1);
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "conv", ExactSpelling = true)]
        public static extern void conv64(double[] x, double[] y, double[] yout, int size0, int size1);

        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Get_xtlk_noise_step", ExactSpelling = true)]
        public static extern double Get_xtlk_noise_step64(double[] x, double[] y, int size0, int size1, int samples_per_ui, double sigma_X);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Get_xtlk_noise_step", ExactSpelling = true)]
        public static extern double Get_xtlk_noise_step86(double[] x, double[] y, int size0, int size1, int samples_per_ui, double sigma_X);

        /// <summary>
        /// The two arrays come back as raw native addresses with their length in size, not as
        /// managed arrays, so the data has to be copied out using that returned count.
        /// </summary>
        [DllImport(Matlab_funcDll64Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "get_pdf_from_sampled_signal", ExactSpelling = true)]
        public static extern void get_pdf_from_sampled_signal64(double[] x, double L, double BinSize, ref IntPtr outx, ref IntPtr outy, ref double min, ref double bin, int size0, ref int size);
        [DllImport(Matlab_funcDll86Path, CallingConvention = CallingConvention.Cdecl, EntryPoint = "get_pdf_from_sampled_signal", ExactSpelling = true)]
        public static extern void get_pdf_from_sampled_signal86(double[] x, double L, double BinSize, ref IntPtr outx, ref IntPtr outy, ref double min, ref double bin, int size0, ref int size);

        /// <summary>
        /// Ratio of total absolute area to the absolute area of the last 1% of samples; a large
        /// value means the response has decayed to a small tail.
        /// </summary>
        public static double GetImpulseResponseValidationRatio(List<double> impulseResponse)
        {
            int length = impulseResponse.Count;
            double numerator = 0.0;
            for (int i = 0; i < length; i++)
            {
                numerator += Math.Abs(impulseResponse[i]);
            }
            double denominator = 0.0;
            // The start index truncates, so 1000 samples give a tail of 10 (indices 990 to 999),
            // while 50 samples give 49.5, truncated to 49, a tail of one sample.
            for (int i = (int)(0.99 * length); i < length; i++)
            {
                denominator += Math.Abs(impulseResponse[i]);
            }
            // A tail that sums to zero gives Infinity for a nonzero response, and an empty list
            // gives 0/0, which is NaN.
            return numerator / denominator;
        }

        /// <summary>
        /// Slides a circular window over the response, keeps the window with the largest energy
        /// (sum of squares) as a signed numerator, and divides by the largest window energy lying
        /// far enough from that peak. If no such window exists, it retries with a narrower window.
        /// </summary>
        public static double GetImpulseResponseValidationRatio(List<double> impulseResponse, int windowPercentage)
        {
            double numerator = 0.0;
            int location = 0;
            double denominator = 0.0;
            int length = impulseResponse.Count;
            // Both widths use integer division: 200 samples at 5% give a 10-sample window, and the
            // exclusion distance is 30% of the length, here 60 samples.
            int windowWidth = ((windowPercentage * length) / 100);
            int exclusion = ((30 * length) / 100);
            // The last sample is added up front only so that the first loop pass, which removes
            // index length - 1, cancels it and leaves the window at indices 0 to windowWidth - 1.
            double sum = Math.Pow(impulseResponse[length - 1], 2);
            double sumOfResponse = impulseResponse[length - 1];
            for (int i = 0; i < windowWidth - 1; i++)
            {
                sum += Math.Pow(impulseResponse[i], 2);
                sumOfResponse += impulseResponse[i];
            }
            // On pass i the window covers indices i to i + windowWidth - 1, wrapping past the end.
            // Each pass removes one sample and adds one, so the update is constant time.
            for (int i = 0; i < length; i++)
            {
                sum -= Math.Pow(impulseResponse[(i - 1 + length) % length], 2);
                sumOfResponse -= impulseResponse[(i - 1 + length) % length];
                sum += Math.Pow(impulseResponse[(i + windowWidth - 1) % length], 2);
                sumOfResponse += impulseResponse[(i + windowWidth - 1) % length];
                // Whether this window and the peak so far are more than the exclusion distance
                // apart in both circular directions.
                bool farFromPeak = (((location - i + length) % length) > exclusion) && (((i - location + length) % length) > exclusion);
                // farFromPeak uses the peak location from before this pass. With length 100 and
                // exclusion 30, a peak at 10 and a window at 50 give distances 60 and 40, which
                // counts as far; a window at 35 gives 25 one way, which does not.
                if (sum > Math.Abs(numerator))
                {
                    // The previous peak is demoted to denominator only if it sits far from the new
                    // peak.
                    if (Math.Abs(numerator) > denominator && farFromPeak)
                    {
                        denominator = Math.Abs(numerator);
                    }
                    // The stored peak carries the sign of the window's plain sum, so a mostly
                    // negative pulse yields a negative ratio; comparisons use its absolute value.
                    numerator = sum * (sumOfResponse < 0 ? -1 : 1);
                    location = i;
                }
                else if (sum > denominator && farFromPeak)
                {
                    // The denominator only ever grows, and only with windows far from the current
                    // peak, so it tracks the strongest energy outside the exclusion zone.
                    denominator = sum;
                }

            }
            // Each retry rescans the whole response with windowPercentage one lower; once it
            // reaches 1 with still no qualifying window, 0 is returned.
            if (denominator == 0)
                if (windowPercentage > 1)
                    return GetImpulseResponseValidationRatio(impulseResponse, windowPercentage - 1);
                else
                    return 0.0;
            else
                return numerator / denominator;
        }

        /// <summary>
        /// Works on a copy, so the source sequence is untouched; each value is divided by the plain
        /// sum, so [1, 3] becomes [0.25, 0.75], and a zero sum yields infinities or NaN.
        /// </summary>
        public static List<double> Normalize(IEnumerable<double> impulseResponse)
        {
            List<double> normalized = impulseResponse.ToList();
            double sum = normalized.Sum();
            for (int i = 0; i < normalized.Count; i++)
            {
                normalized[i] = normalized[i] / sum;
            }
            return normalized;
        }

        /// <summary>
        /// Straight-line interpolation through (x0, y0) and (x1, y1) with no clamping, so an x
        /// outside the pair extrapolates. For y0 = 2, y1 = 4, x0 = 0, x1 = 2 and x = 1, it gives 3.
        /// </summary>
        public static double InterpolateLinear(double y0, double y1, double x, double x0, double x1)        
        {
            if (x0 == x1)
            {
                // Coincident x positions leave no slope, so the midpoint of the two y values is
                // used.
                return (y1 + y0) / 2.0;
            }
            else
            {
                // A NaN result (for example from infinite inputs) is replaced by 0.
                double y = y0 + ((y1 - y0) * (x - x0) / (x1 - x0));
                return double.IsNaN(y) ? 0 : y;
            }
        }

        /// <summary>
        /// Returns a rows-by-cols jagged array with every element zero.
        /// </summary>
        public static double[][] MatrixCreate(int rows, int cols)
        {
            double[][] result = new double[rows][];
            for (int i = 0; i < rows; ++i)
            {
                result[i] = new double[cols];
            }
            for (int i = 0; i < rows; ++i)
                for (int j = 0; j < cols; ++j)
                    result[i][j] = 0.0;
            return result;
        }

        public static Complex[][] ComplexMatrixCreate(int rows, int cols)
        {
            Complex[][] result = new Complex[rows][];
            for (int i = 0; i < rows; ++i)
            {
                result[i] = new Complex[cols];
            }
            for (int i = 0; i < rows; ++i)
                for (int j = 0; j < cols; ++j)
                    result[i][j] = 0.0;
            return result;
        }

        /// <summary>
        /// Swaps two rows in place element by element and returns the same array reference; the row
        /// length is taken from row1, so row2 must be at least that long.
        /// </summary>
        public static Complex[][] ComplexMatrixSwapRows(int row1, int row2, Complex[][] x)
        { 
            int cols = x.Length > 0 ? x[row1].Length : 0;
            for (int i = 0; i < cols; ++i)
            {
                Complex temp = x[row1][i];
                x[row1][i] = x[row2][i];
                x[row2][i] = temp;
            }
            return x;
        }

        /// <summary>
        /// Inverts a square matrix by factoring it once and then solving A x = e_j for each unit
        /// vector e_j, whose solution x becomes column j of the result. Non-square input throws; an
        /// exactly singular matrix does not throw, because a zero pivot is replaced by a tiny
        /// value, which yields very large entries instead.
        /// </summary>
        public static double[][] MatrixInverse(double[][] matrix)
        {
            int rowsFirst = matrix.Length;
            int columnsFirst = matrix[0].Length;
            if (!(rowsFirst == columnsFirst))
                throw new Exception("Attempt to MatrixInverse a non-square mattrix");

            int n = rowsFirst;
            double[][] result = MatrixCreate(n, n);

            double[] b = new double[n];
            double[] x = new double[n];
            int[] indx = new int[n];
            double d;
            // indx receives the row interchanges the factorisation made; the back-substitution
            // needs it to reorder each right-hand side the same way.
            double[][] luMatrix = MatrixDecomposition(matrix, indx, out d);
            if (luMatrix == null)
                return null;


            // b is reset to all zeros on every pass before the single 1 is placed, so no earlier
            // unit vector leaks into the next column.
            for (int j = 0; j < n; ++j)
            {
                for (int i = 0; i < n; ++i)
                    b[i] = 0.0;
                b[j] = 1.0;
                x = MatrixBackSub(luMatrix, indx, b);
                for (int i = 0; i < n; ++i)
                    result[i][j] = x[i];
            } // j

            return result;
        }

        /// <summary>
        /// Complex counterpart of MatrixInverse with the same column-by-column solve.
        /// </summary>
        public static Complex[][] ComplexMatrixInverse(Complex[][] matrix)
        {
            int rowsFirst = matrix.Length;
            int columnsFirst = matrix[0].Length;
            if (!(rowsFirst == columnsFirst))
                throw new Exception("Attempt to MatrixInverse a non-square mattrix");

            int n = rowsFirst;
            Complex[][] result = ComplexMatrixCreate(n, n);

            Complex[] b = new Complex[n];
            Complex[] x = new Complex[n];
            int[] indx = new int[n];
            Complex d;
            Complex[][] luMatrix = ComplexMatrixDecomposition(matrix, indx, out d);
            if (luMatrix == null)
                return null;


            for (int j = 0; j < n; ++j)
            {
                for (int i = 0; i < n; ++i)
                    b[i] = 0.0;
                b[j] = 1.0;
                x = ComplexMatrixBackSub(luMatrix, indx, b);
                for (int i = 0; i < n; ++i)
                    result[i][j] = x[i];
            } // j

            return result;
        }

        /// <summary>
        /// LU factorisation in place on a copy, using Crout's ordering and partial pivoting scaled
        /// by each row's largest element. The returned matrix holds U on and above the diagonal and
        /// L below it, with L's unit diagonal implied. d ends as +1 or -1 for an even or odd number
        /// of row swaps, so the determinant equals d times the product of the diagonal.
        /// </summary>
        public static double[][] MatrixDecomposition(double[][] matrix, int[] indx, out double d)
        {
            int rowsFirst = matrix.Length;
            int columnsFirst = matrix[0].Length;
            if (!(rowsFirst == columnsFirst))
                throw new Exception("Attempt to MatrixDecomposition a non-square mattrix");

            int n = rowsFirst;

            int imax = 0;
            double big = 0.0;
            double sum = 0.0;
            double temp = 0.0;
            // vv[i] is the reciprocal of row i's largest absolute entry, so pivot candidates are
            // compared relative to their own row's scale rather than by raw size.
            double[] vv = new double[n];
            d = 1.0;

            double[][] m = MatrixDuplicate(matrix);

            // loop over rows to get implicit scaling info.
            for (int i = 0; i < n; i++)
            {
                big = 0.0;
                for (int j = 0; j < n; j++)
                {
                    temp = Math.Abs(m[i][j]);

                    if (temp > big)
                        big = temp;
                }
                // An all-zero row gets scale 0, so its candidates score 0 in every pivot search.
                if (big == 0.0)
                    vv[i] = 0.0;
                else
                    vv[i] = 1.0 / big;

            } // i
            // For column j, the upper part (rows above j) is finished first, because the lower
            // rows in the next loop need those U values.
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < j; i++)
                {
                    sum = m[i][j];

                    for (int k = 0; k < i; k++)

                        sum -= m[i][k] * m[k][j];
                    m[i][j] = sum;
                }

                big = 0.0;
                // The pivot search runs over rows j and below, scoring each as its scale factor
                // times the absolute value of its partial sum.
                for (int i = j; i < n; i++)
                {
                    sum = m[i][j];
                    for (int k = 0; k < j; k++)
                        sum -= m[i][k] * m[k][j];

                    m[i][j] = sum;
                    temp = vv[i] * Math.Abs(sum);
                    // The first candidate always passes the >= test against 0, so imax is set on
                    // every column. Ties go to the later row, so a column of zeros picks row n -
                    // 1.
                    if (temp >= big)
                    {
                        big = temp;
                        imax = i;
                    }
                } // i

                // interchange rows, if needed, change parity and the scale factor
                if (j != imax)
                {
                    for (int k = 0; k < n; ++k)
                    {
                        temp = m[imax][k];
                        m[imax][k] = m[j][k];
                        m[j][k] = temp;
                    }
                    // Each swap flips the parity sign.
                    d = -d;
                    // Row j's scale moves to imax along with its data; vv[j] itself is not needed
                    // again, because row j is never searched for a pivot in later columns.
                    vv[imax] = vv[j];
                }

                // indx[j] records which row was swapped into position j, in order; the
                // back-substitution replays these swaps one after another.
                indx[j] = imax;
                // A zero pivot becomes 1e-20 so the division below stays finite; the result then
                // has very large entries rather than an exception.
                if (m[j][j] == 0.0)
                    m[j][j] = 1.0e-20;

                // Dividing the entries below the pivot by it turns them into L's multipliers; the
                // last column has no rows below, so it is skipped.
                if (j != (n-1))
                {
                    temp = 1.0 / m[j][j];
                    for (int i = j + 1; i < n; i++)
                        m[i][j] *= temp;
                }
            } // j

            return m;
        }

        /// <summary>
        /// Same factorisation on complex entries. Scales and pivot scores are real magnitudes
        /// stored in Complex values, and every comparison is made by Magnitude.
        /// </summary>
        public static Complex[][] ComplexMatrixDecomposition(Complex[][] matrix, int[] indx, out Complex d)
        {
            int rowsFirst = matrix.Length;
            int columnsFirst = matrix[0].Length;
            if (!(rowsFirst == columnsFirst))
                throw new Exception("Attempt to MatrixDecomposition a non-square mattrix");

            int n = rowsFirst;

            int imax = 0;
            Complex big = 0.0;
            Complex sum = 0.0;
            Complex temp = 0.0;
            Complex[] vv = new Complex[n];
            d = 1.0;

            Complex[][] m = ComplexMatrixDuplicate(matrix);

            // loop over rows to get implicit scaling info.
            for (int i = 0; i < n; i++)
            {
                big = 0.0;
                for (int j = 0; j < n; j++)
                {
                    // Magnitude is already non-negative, so the row scale is the largest modulus
                    // in the row.
                    temp = Math.Abs(m[i][j].Magnitude);

                    if (temp.Magnitude > big.Magnitude)
                        big = temp;
                }
                if (big.Magnitude == 0.0)
                    vv[i] = 0;
                else
                    vv[i] = 1.0 / big;

            } // i

            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < j; i++)
                {
                    sum = m[i][j];

                    for (int k = 0; k < i; k++)

                        sum -= m[i][k] * m[k][j];
                    m[i][j] = sum;
                }

                big = 0.0;
                for (int i = j; i < n; i++)
                {
                    sum = m[i][j];
                    for (int k = 0; k < j; k++)
                        sum -= m[i][k] * m[k][j];

                    m[i][j] = sum;
                    temp = vv[i] * Math.Abs(sum.Magnitude);
                    // Candidates are ranked by modulus, so two entries with equal magnitude but
                    // different phase tie, and the later row wins.
                    if (temp.Magnitude >= big.Magnitude)
                    {
                        big = temp;
                        imax = i;
                    }
                } // i

                // interchange rows, if needed, change parity and the scale factor
                if (j != imax)
                {
                    for (int k = 0; k < n; ++k)
                    {
                        temp = m[imax][k];
                        m[imax][k] = m[j][k];
                        m[j][k] = temp;
                    }
                    d = -d;
                    vv[imax] = vv[j];
                }

                indx[j] = imax;
                if (m[j][j] == 0.0)
                    m[j][j] = 1.0e-20;
                if (j != (n - 1))
                {
                    temp = 1.0 / m[j][j];
                    for (int i = j + 1; i < n; i++)
                        m[i][j] *= temp;
                }
            } // j

            return m;
        }

        /// <summary>
        /// Deep copy, so the factorisation can overwrite the copy without touching the caller's
        /// matrix.
        /// </summary>
        public static double[][] MatrixDuplicate(double[][] matrix)
        {
            // duplicates a matrix.
            double[][] result = new double[matrix.Length][];
            // Every row gets the length of row 0, so the copy assumes a rectangular matrix; a
            // longer later row would index past its new row and throw.
            int len = matrix[0].Length;
            for (int i = 0; i < result.Length; i++)
                result[i] = new double[len];
            for (int i = 0; i < matrix.Length; ++i)
                for (int j = 0; j < matrix[i].Length; ++j)
                    result[i][j] = matrix[i][j];
            return result;
        }

        public static Complex[][] ComplexMatrixDuplicate(Complex[][] matrix)
        {
            // duplicates a matrix.
            Complex[][] result = new Complex[matrix.Length][];
            int len = matrix[0].Length;
            for (int i = 0; i < result.Length; i++)
                result[i] = new Complex[len];
            for (int i = 0; i < matrix.Length; ++i)
                for (int j = 0; j < matrix[i].Length; ++j)
                    result[i][j] = matrix[i][j];
            return result;
        }

        /// <summary>
        /// Solves A x = b from the output of MatrixDecomposition and its indx. It first replays the
        /// row swaps while running forward substitution with L's implied unit diagonal, then runs
        /// back substitution with U. The caller's b is copied first and is not modified.
        /// </summary>
        public static double[] MatrixBackSub(double[][] luMatrix, int[] indx, double[] b) // fwd went from col 0 -> n
        {
            // perform the Backsub.
            int rowsFirst = luMatrix.Length;
            int columnsFirst = luMatrix[0].Length;
            if (!(rowsFirst == columnsFirst))
                throw new Exception("Non-square LU mattrix");

            int zerorow = 0;
            int ip;
            int nb = b.Length;
            double sum = 0.0;
            double[] x = new double[b.Length];
            b.CopyTo(x, 0);
            for (int i = 0; i < nb; i++)
            {
                // Swapping x[ip] and x[i] in the same order the factorisation used applies the
                // permutation to the right-hand side as the substitution proceeds.
                ip = indx[i];
                sum = x[ip];
                x[ip] = x[i];
                if (zerorow == 0)
                    for (int j = zerorow; !(j > (i - 1)); j++)
                        sum -= luMatrix[i][j] * x[j];
                else if (sum == 0.0)
                    zerorow = i;
                x[i] = sum;
            }
            // Back substitution from the last row upward divides by U's diagonal, which the
            // factorisation keeps nonzero.
            for (int i = (nb - 1); !(i < 0); i--)
            {
                sum = x[i];
                for (int j = i + 1; j < nb; j++)
                    sum -= luMatrix[i][j] * x[j];
                x[i] = sum / luMatrix[i][i];
            }
            return x;
        }

        public static Complex[] ComplexMatrixBackSub(Complex[][] luMatrix, int[] indx, Complex[] b) // fwd went from col 0 -> n
        {
            // perform the Backsub.
            int rowsFirst = luMatrix.Length;
            int columnsFirst = luMatrix[0].Length;
            if (!(rowsFirst == columnsFirst))
                throw new Exception("Non-square LU mattrix");

            int zerorow = 0;
            int ip;
            int nb = b.Length;
            Complex sum = 0.0;
            Complex[] x = new Complex[b.Length];
            b.CopyTo(x, 0);
            for (int i = 0; i < nb; i++)
            {
                ip = indx[i];
                sum = x[ip];
                x[ip] = x[i];
                if (zerorow == 0)
                    for (int j = zerorow; !(j > (i - 1)); j++)
                        sum -= luMatrix[i][j] * x[j];
                else if (sum == 0.0)
                    zerorow = i;
                x[i] = sum;
            }
            for (int i = (nb - 1); !(i < 0); i--)
            {
                sum = x[i];
                for (int j = i + 1; j < nb; j++)
                    sum -= luMatrix[i][j] * x[j];
                x[i] = sum / luMatrix[i][i];
            }
            return x;
        }

        /// <summary>
        /// Multiplies a real matrix by a complex one using the standard row-by-column sums. The
        /// result has A's row count and B's column count.
        /// </summary>
        public static Complex[][] MultiplyDoubleComplexMatrix(double[][] A, Complex[][] B)
        {
            int rowsFirst = A.Length;
            int columnsFirst = A[0].Length;
            int rowSecond = B.Length;
            int columnSecond = B[0].Length;
            Complex sum = 0;
            Complex[][] result = new Complex[rowsFirst][];
            for (int i = 0; i < rowsFirst; i++)
            {
                result[i] = new Complex[columnSecond];
            }


            // On a shape mismatch this only writes a console message and returns the all-zero
            // result; it does not throw.
            if (!(columnsFirst == rowSecond))
            {
                Console.WriteLine("matrix can't be multiplied !!");
            }
            else
            {
                for (int c = 0; c < rowsFirst; c++)
                {
                    for (int d = 0; d < columnSecond; d++)
                    {
                        sum = 0;
                        for (int k = 0; k < columnsFirst; k++)
                        {
                            sum = sum + A[c][k] * B[k][d];
                        }

                        result[c][d] = sum;
                    }
                }
            }
            return result;
        }

        public static Complex[][] MultiplyComplexDoubleMatrix(Complex[][] A, double[][] B)
        {
            int rowsFirst = A.Length;
            int columnsFirst = A[0].Length;
            int rowSecond = B.Length;
            int columnSecond = B[0].Length;
            Complex sum = 0;
            Complex[][] result = new Complex[rowsFirst][];
            for (int i = 0; i < rowsFirst; i++)
            {
                result[i] = new Complex[columnSecond];
            }


            if (!(columnsFirst == rowSecond))
            {
                Console.WriteLine("matrix can't be multiplied !!");
            }
            else
            {
                for (int c = 0; c < rowsFirst; c++)
                {
                    for (int d = 0; d < columnSecond; d++)
                    {
                        sum = 0;
                        for (int k = 0; k < columnsFirst; k++)
                        {
                            sum = sum + A[c][k] * B[k][d];
                        }

                        result[c][d] = sum;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Real matrix product; unlike the mixed-type products, a shape mismatch throws here.
        /// </summary>
        public static double[][] MultiplyDoubleMatrices(double[][] A, double[][] B)        
        {
            int rowsFirst = A.Length;
            int columnsFirst = A[0].Length;
            int rowSecond = B.Length;
            int columnSecond = B[0].Length;
            double sum = 0;
            double[][] result = new double[rowsFirst][];
            for(int i=0; i<rowsFirst; i++)
            {
                result[i] = new double[columnSecond];
            }


            if (!(columnsFirst == rowSecond))
            {
                throw new Exception("matrix can't be multiplied !!");
            }
            else
            {
                for (int c = 0; c < rowsFirst; c++)
                {
                    for (int d = 0; d < columnSecond; d++)
                    {
                        sum = 0;
                        for (int k = 0; k < columnsFirst; k++)
                        {
                            sum = sum + A[c][k] * B[k][d];
                        }

                        result[c][d] = sum;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Swaps rows and columns using row 0's length as the column count, so A must be
        /// rectangular.
        /// </summary>
        public static double[][] MatrixTranspose(double[][] A)
        {
            int rowsFirst = A.Length;
            int columnsFirst = A[0].Length;
            double[][] result = new double[columnsFirst][];
            for(int i=0; i<columnsFirst; i++)
            {
                result[i] = new double[rowsFirst];
            }
            for (int c = 0; c < columnsFirst; c++)
            {
                for (int d = 0; d < rowsFirst; d++)
                    result[c][d] = A[d][c];
            }

            return result;
        }

        /// <summary>
        /// Computes inverse(A) times B, which solves A X = B. For A = [[2]] and B = [[4]], the
        /// inverse is [[0.5]] and the result is [[2]].
        /// </summary>
        public static Complex[][] DivideComplexMatrices(Complex[][] A, Complex[][] B)
        {
            int rowsFirst = B.Length;
            int columnsFirst = B[0].Length;
            Complex sum = 0;

            // A is inverted in full and then multiplied, rather than being solved against each
            // column of B.
            Complex[][] inverseA = ComplexMatrixInverse(A);
            int rowSecond = inverseA.Length;
            int columnSecond = inverseA[0].Length;

            Complex[][] result = new Complex[columnSecond][];
            for (int i = 0; i < columnSecond; i++)
            {
                result[i] = new Complex[columnsFirst];
            }


            // The shape check runs after the inversion, so a non-square A has already thrown
            // inside ComplexMatrixInverse by this point.
            if (!(rowSecond == rowsFirst))
            {
                throw new Exception("matrix can't be divided !!");
            }
            else
            {
                for (int c = 0; c < columnSecond; c++)
                {
                    for (int d = 0; d < columnsFirst; d++)
                    {
                        sum = 0;
                        for (int k = 0; k < rowSecond; k++)
                        {
                            sum = sum + inverseA[c][k] * B[k][d];
                        }

                        result[c][d] = sum;
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// Rotates the list and replaces the caller's reference with a new list. A positive idx
        /// rotates right and a negative idx rotates left.
        /// </summary>
        public static void CircularShift(int idx, ref List<double> listTobeShifted)
        {
            // For [a, b, c, d], idx 1 gives fromIdx 3 and the result [d, a, b, c], while idx -1
            // gives fromIdx 1 and the result [b, c, d, a]. There is no wrap-around, so a shift
            // larger than the count leaves the order unchanged through Skip and Take.
            int fromIdx = ((idx >= 0) ? (listTobeShifted.Count - idx) : -idx);
            listTobeShifted = listTobeShifted.Skip(fromIdx).Concat(listTobeShifted.Take(fromIdx)).ToList();
        }

        /// <summary>
        /// Builds a real, zero-phase Gaussian low-pass filter of length size as a time-domain
        /// impulse response, for sample period ts and a cutoff in the same frequency units as 1/ts.
        /// </summary>
        public static List<double> GetGaussianFilter(int size, double ts, double cutoff)        
        {
            // The grid runs from -fs/2 upward in steps of fs/size. With size 4 and ts 0.25, fs is
            // 4, the step is 1, and the frequencies are [-2, -1, 0, 1].
            double fs = 1.0 / ts;
            double f0 = fs / size;
            List<double> frequencies = new List<double>();
            for (int i = 0; i < size; ++i)
                frequencies.Add((i * f0) - (fs / 2));

            // Since a = pi^2 * cutoff^2 / ln(sqrt 2), the magnitude is exp(-ln(sqrt 2) * (f /
            // cutoff)^2). That is 1 at f = 0 and 1/sqrt 2, about 0.707, at f = cutoff.
            double a = (Math.Pow(Math.PI, 2) * Math.Pow(cutoff, 2)) / Math.Log(Math.Sqrt(2));
            List<double> absH = new List<double>();
            for (int i = 0; i < frequencies.Count; ++i)
                absH.Add(Math.Exp(-((Math.Pow(Math.PI, 2) * Math.Pow(frequencies[i],2)) / a)));

            // For odd size there is no exact zero bin; the two bins nearest zero tie, and
            // FindIndex takes the first.
            double max = absH.Select(v => Math.Abs(v)).ToList().Max();
            int idx = absH.Select(v => Math.Abs(v)).ToList().FindIndex(v => v == max);

            // Shift of -idx rotates left and moves the peak (the zero-frequency bin at size/2 for
            // even size) to index 0.
            DSP_Helpers.CircularShift(-idx, ref absH);

            // NOTE: here we directly apply results into impulse response in time domain!!
            Complex[] response = absH.Select(v => new Complex(v, 0.0)).ToArray();
            // In the size-4 example the peak is at index 2, so the spectrum is reordered to
            // frequencies [0, 1, -2, -1] before the transform, and the result is read back from
            // the same array.
            FFT_IFFT.Inverse(response, true);

            // Only the real parts are kept; with a real, zero-phase spectrum, these form the
            // filter's impulse response.
            return response.Select(r => r.Real).ToList();
        }
    }
}
