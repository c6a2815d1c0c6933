/*
 * Checks DSP_Helpers against small hand-worked cases: the Gaussian filter, the impulse-response
 * validation ratio, real and complex matrix routines, list helpers, and the interpolation,
 * filtering, statistics and noise routines that take raw arrays and explicit lengths. Each
 * expected value follows from the inputs written in the test, and doubles are compared either with
 * a digit count or with the Tolerance comparer at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using ML_DSP;
using Xunit;

namespace Tests
{
    public class MLDSPTests
    {
        // 4 takes the power-of-two transform and 6 the one for any other length. With ts = 1 the
        // bins lie at k/size, and |H(f)| = 2^(-f^2 / (2 cutoff^2)).
        [Theory]
        [InlineData(4, 0.25)]
        [InlineData(6, 1.0 / 6)]
        public void GaussianFilterIsTheZeroPhaseInverseOfItsResponse(int size, double cutoff)
        {
            List<double> h = DSP_Helpers.GetGaussianFilter(size, 1.0, cutoff);

            Func<double, double> H = f => Math.Pow(2, -f * f / (2 * cutoff * cutoff));
            // The bins k/size - 0.5 run from -0.5 up to just under 0.5; for size 4 they are -0.5,
            // -0.25, 0 and 0.25. Their mean response is the value at index 0 of an inverse
            // transform of that response, which is what h[0] must equal.
            double mean = Enumerable.Range(0, size).Average(k => H((double)k / size - 0.5));
            Assert.Equal(size, h.Count);
            Assert.Equal(1.0, h.Sum(), 9);
            Assert.Equal(mean, h[0], 9);
            // A real, even response gives a real impulse that peaks at index 0 and is symmetric
            // about it, so h[1] must equal the last tap h[size - 1].
            Assert.Equal(h.Max(), h[0]);
            Assert.Equal(h[1], h[size - 1], 9);
        }

        /// <summary>
        /// Builds a zero list and sets each (index, value) pair in turn; indexes arrive as doubles
        /// and are truncated by the cast, a later pair for the same index overwrites an earlier
        /// one, and an odd argument count throws on the last pair.
        /// </summary>
        static List<double> Spikes(int length, params double[] indexValuePairs)
        {
            var list = new double[length].ToList();
            for (int i = 0; i < indexValuePairs.Length; i += 2)
                list[(int)indexValuePairs[i]] = indexValuePairs[i + 1];
            return list;
        }

        [Fact]
        public void ImpulseResponseValidationRatio()
        {
            // The whole response over its last 1 percent.
            Assert.Equal(7.0, DSP_Helpers.GetImpulseResponseValidationRatio(new List<double> { 1, -2, 0, 0, 0, 0, 0, 0, 0, 0.5 }));

            // Width 1, exclusion 30: the peak at 40 is demoted to denominator when the larger,
            // negative one at 80 comes.
            Assert.Equal(-9.0 / 4, DSP_Helpers.GetImpulseResponseValidationRatio(Spikes(100, 40, 2, 80, -3), 1));
            // A window further than the exclusion from the peak.
            Assert.Equal(-9.0 / 4, DSP_Helpers.GetImpulseResponseValidationRatio(Spikes(100, 20, 1, 60, -3, 95, 2), 1));
            // Windows beside the peak, after it or demoted before it, are never the denominator.
            Assert.Equal(4.0, DSP_Helpers.GetImpulseResponseValidationRatio(Spikes(100, 50, 2, 51, 1.5, 90, 1), 1));
            // The values at 50 and 51 swapped must give the same 4.0.
            Assert.Equal(4.0, DSP_Helpers.GetImpulseResponseValidationRatio(Spikes(100, 50, 1.5, 51, 2, 90, 1), 1));
            // One spike near the start: no denominator at any width, down to 1 percent, gives 0.
            Assert.Equal(0.0, DSP_Helpers.GetImpulseResponseValidationRatio(Spikes(100, 10, 1), 3));
        }

        [Fact]
        public void NormalizeAndInterpolateLinear()
        {
            // Each value is divided by the sum 4: 1 / 4 and 3 / 4.
            Assert.Equal(new List<double> { 0.25, 0.75 }, DSP_Helpers.Normalize(new[] { 1.0, 3.0 }));

            // The three cases fit the order (y0, y1, x, x0, x1): 1.5 lies halfway from 1 to 2, so
            // the result lies halfway from 1 to 3, giving 2.
            Assert.Equal(2.0, DSP_Helpers.InterpolateLinear(1, 3, 1.5, 1, 2));
            // Both positions are 2, and the expected result is the mean of 4 and 6 rather than a
            // division by zero.
            Assert.Equal(5.0, DSP_Helpers.InterpolateLinear(4, 6, 9, 2, 2));
            // x equals x0, so y0 = 0 must come back exactly, where 0 times an infinite difference
            // would give NaN.
            Assert.Equal(0.0, DSP_Helpers.InterpolateLinear(0, double.PositiveInfinity, 1, 1, 2));
        }

        [Fact]
        public void RealMatrices()
        {
            // A zero first pivot forces a row interchange.
            double[][] a = { new double[] { 0, 2, 1 }, new double[] { 1, 1, 0 }, new double[] { 2, 0, 3 } };
            int[] indx = new int[3];
            double d;
            // Checking the solution: 2*2 + 3 = 7, 1 + 2 = 3 and 2*1 + 3*3 = 11, so {1, 2, 3}
            // solves a x = b through the stored row order in indx.
            double[][] lu = DSP_Helpers.MatrixDecomposition(a, indx, out d);
            Assert.Equal(new double[] { 1, 2, 3 }, DSP_Helpers.MatrixBackSub(lu, indx, new double[] { 7, 3, 11 }), new Tolerance());
            // The decomposition must leave the input unchanged, even though it had to swap rows.
            Assert.Equal(0.0, a[0][0]);

            // The inverse times the original must come back as the identity to within 1e-9 on
            // every row.
            double[][] product = DSP_Helpers.MultiplyDoubleMatrices(DSP_Helpers.MatrixInverse(a), a);
            for (int i = 0; i < 3; i++)
                Assert.Equal(Enumerable.Range(0, 3).Select(j => i == j ? 1.0 : 0.0), product[i], new Tolerance());

            // The duplicate must be deep: a write to a row of the copy must not reach a.
            double[][] copy = DSP_Helpers.MatrixDuplicate(a);
            copy[0][0] = 9;
            Assert.Equal(0.0, a[0][0]);

            double[][] t = DSP_Helpers.MatrixTranspose(new[] { new double[] { 1, 2, 3 }, new double[] { 4, 5, 6 } });
            Assert.Equal(new[] { new double[] { 1, 4 }, new double[] { 2, 5 }, new double[] { 3, 6 } }, t);
            // MatrixCreate(3, 2) gives 3 rows of 2 zeros; the last row is checked.
            Assert.Equal(new double[2], DSP_Helpers.MatrixCreate(3, 2)[2]);

            // t is 3 by 2, so t times t has inner sizes 2 and 3; the exact type Exception is
            // required, since Assert.Throws does not accept subclasses.
            Assert.Throws<Exception>(() => DSP_Helpers.MultiplyDoubleMatrices(t, t));
        }

        [Fact]
        public void ComplexMatrices()
        {
            Complex i = Complex.ImaginaryOne;
            Complex[][] a = { new Complex[] { 0, 1 + i }, new Complex[] { 2, 1 } };
            Complex[][] b = { new Complex[] { i - 1 }, new Complex[] { 2 + i } };
            // Left division, solving a x = b: 0*1 + (1 + i)i = i - 1 and 2*1 + 1*i = 2 + i.
            Complex[][] x = DSP_Helpers.DivideComplexMatrices(a, b);
            Assert.True((x[0][0] - 1).Magnitude < 1e-12 && (x[1][0] - i).Magnitude < 1e-12);

            Complex[][] identity = DSP_Helpers.DivideComplexMatrices(a, a);
            Assert.True((identity[0][0] - 1).Magnitude + identity[0][1].Magnitude + identity[1][0].Magnitude + (identity[1][1] - 1).Magnitude < 1e-12);

            Complex[][] copy = DSP_Helpers.ComplexMatrixDuplicate(a);
            // The swap happens on the copy, so a's first row must keep 0 and 1 + i.
            DSP_Helpers.ComplexMatrixSwapRows(0, 1, copy);
            Assert.Equal(new Complex[] { 2, 1 }, copy[0]);
            Assert.Equal(new Complex[] { 0, 1 + i }, a[0]);

            // [1 2] times [i; 1] is i + 2, and [i 1] times [2; 3] is 2i + 3 on the next line.
            Assert.Equal(2 + i, DSP_Helpers.MultiplyDoubleComplexMatrix(new[] { new double[] { 1, 2 } }, new[] { new[] { i }, new Complex[] { 1 } })[0][0]);
            Assert.Equal(3 + 2 * i, DSP_Helpers.MultiplyComplexDoubleMatrix(new[] { new[] { i, 1 } }, new[] { new double[] { 2 }, new double[] { 3 } })[0][0]);
            // A size mismatch only prints, and leaves zeros.
            Assert.Equal(Complex.Zero, DSP_Helpers.MultiplyComplexDoubleMatrix(new[] { new[] { i, 1 } }, new[] { new double[] { 2 } })[0][0]);
        }

        [Fact]
        public void CircularShiftRotatesBothWays()
        {
            var list = new List<double> { 1, 2, 3, 4, 5 };
            // A positive count moves the last two items to the front; the -3 below moves the first
            // three to the end.
            DSP_Helpers.CircularShift(2, ref list);
            Assert.Equal(new List<double> { 4, 5, 1, 2, 3 }, list);
            DSP_Helpers.CircularShift(-3, ref list);
            Assert.Equal(new List<double> { 2, 3, 4, 5, 1 }, list);
        }

        [Fact]
        public void NativeInterpolation()
        {
            // pchip slopes: 0 where the differences change sign or vanish, one-sided at the ends.
            double[] x = { 0, 1, 2, 3, 4 }, y = { 0, 1, 1, 0, 3 }, xi = { 0.5, 2.5, 3.5, 4.5 };
            double[] yi = new double[4];
            // The last two arguments are the lengths of x and xi; 4.5 lies beyond the last x, so
            // its result must be NaN and not an extrapolated value.
            DSP_Helpers.performInterp1_Cubic64(x, y, xi, yi, 5, 4);
            Assert.Equal(new[] { 0.6875, 0.5, 0.875, double.NaN }, yi, new Tolerance());

            DSP_Helpers.performInterp1q64(x, y, xi, yi, 5, 4);
            // Plain linear: 3.5 lies halfway between 0 and 3, giving 1.5; 4.5 is again out of
            // range and NaN.
            Assert.Equal(new[] { 0.5, 0.5, 1.5, double.NaN }, yi, new Tolerance());

            // Ends are extrapolated along their outer segments: slope 1 gives -1 at -1, and slope
            // 3 from (3, 0) to (4, 3) gives 6 at 5; only three of yi's four slots are written.
            DSP_Helpers.performInterp1_Linear_Extrap64(x, y, new[] { -1.0, 3.5, 5 }, yi, 5, 3);
            Assert.Equal(new[] { -1, 1.5, 6 }, yi.Take(3), new Tolerance());
        }

        [Fact]
        public void NativeSignalAndAlgebra()
        {
            double[] y = new double[4];
            // The trailing counts are the lengths of b, a and x. With a normalised by a[0] = 2,
            // y[n] = x[n] + y[n-1] / 2, giving 1, 0.5 and 0.25.
            DSP_Helpers.Filter64(new double[] { 2 }, new double[] { 2, -1 }, new double[] { 1, 0, 0 }, y, 1, 2, 3);
            Assert.Equal(new[] { 1, 0.5, 0.25 }, y.Take(3));

            // (1 + 2z)(1 + 3z) = 1 + 5z + 6z^2, which fills 2 + 2 - 1 = 3 slots.
            DSP_Helpers.conv64(new double[] { 1, 2 }, new double[] { 1, 3 }, y, 2, 2);
            Assert.Equal(new double[] { 1, 5, 6 }, y.Take(3));

            DSP_Helpers.Kron64(new double[] { 1, 2 }, new double[] { 1, 10 }, y, 2, 2);
            Assert.Equal(new double[] { 1, 10, 2, 20 }, y);

            // The points lie on 2t + 1, and the degree-1 coefficients come back highest power
            // first.
            DSP_Helpers.polyfit64(new double[] { 0, 1, 2 }, new double[] { 1, 3, 5 }, 1, y, 3, 3);
            Assert.Equal(new double[] { 2, 1 }, y.Take(2), new Tolerance());

            // [1 0; 1 1; 1 2] \ [1; 2; 2], column-major: the least-squares line 7/6 + t/2.
            DSP_Helpers.mLdivide64(new double[] { 1, 1, 1, 0, 1, 2 }, new double[] { 1, 2, 2 }, 6, 3, 2, y);
            Assert.Equal(new[] { 7.0 / 6, 0.5 }, y.Take(2), new Tolerance());
        }

        [Fact]
        public void NativeStatisticsAndElementWise()
        {
            double[] values = { 4, 1, 3, 2 };
            Assert.Equal(5.0, DSP_Helpers.performInterp1_Vecto_Norm64(new double[] { 3, 4 }, 2));
            // With an even count the median is the mean of the middle pair 2 and 3, and the next
            // line requires the input array left unsorted.
            Assert.Equal(2.5, DSP_Helpers.median64(values, 4));
            Assert.Equal(new double[] { 4, 1, 3, 2 }, values);
            // The mean is 5 and the squared deviations sum to 32; dividing by n - 1 = 7 gives the
            // expected sqrt(32 / 7).
            Assert.Equal(Math.Sqrt(32.0 / 7), DSP_Helpers.std64(new double[] { 2, 4, 4, 4, 5, 5, 7, 9 }, 8), 12);

            double[] y = new double[4];
            // The result takes the divisor's sign: -1 mod 3 is 2, and 5 mod -3 below is -1; a zero
            // divisor must return the input, -1.5.
            DSP_Helpers.mod64(new double[] { -1, 5, 3 }, 3, y, 3);
            Assert.Equal(new double[] { 2, 2, 0 }, y.Take(3));
            DSP_Helpers.mod64(new double[] { 5 }, -3, y, 1);
            Assert.Equal(-1.0, y[0]);
            DSP_Helpers.mod64(new double[] { -1.5 }, 0, y, 1);
            Assert.Equal(-1.5, y[0]);

            DSP_Helpers.flipud64(new double[] { 1, 2, 3 }, y, 3);
            Assert.Equal(new double[] { 3, 2, 1 }, y.Take(3));

            // The step from 3 to -3 is -6, larger in size than pi, so 2 pi is added to that sample
            // and to every later one.
            DSP_Helpers.unwrap64(new double[] { 0, 3, -3, -2 }, y, 4);
            Assert.Equal(new[] { 0, 3, 2 * Math.PI - 3, 2 * Math.PI - 2 }, y, new Tolerance());

            DSP_Helpers.erfcinv64(new[] { 1, 0, 2, 0.4795001221869535 }, y, 4);
            // erfc(0.5) is about 0.4795, so its inverse is 0.5; 1, 0 and 2 map to 0 and the two
            // infinities.
            Assert.Equal(new[] { 0, double.PositiveInfinity, double.NegativeInfinity, 0.5 }, y, new Tolerance());
        }

        [Fact]
        public void NativeNoiseAnalysis()
        {
            // Levels -1 and 1: the sums -1.5, -0.5, 0.5 and 1.5, each a quarter, on a grid of 0.5.
            IntPtr px = IntPtr.Zero, py = IntPtr.Zero;
            double min = 0, bin = 0;
            int size = 0;
            // The routine writes the two native buffers' addresses and their length into the ref
            // arguments; Marshal.Copy then reads size values from each.
            DSP_Helpers.get_pdf_from_sampled_signal64(new[] { 1, 0.5 }, 2, 0.5, ref px, ref py, ref min, ref bin, 2, ref size);
            double[] xs = new double[size], ys = new double[size];
            Marshal.Copy(px, xs, 0, size);
            Marshal.Copy(py, ys, 0, size);
            // The grid runs from -1.5 to 1.5 in steps of 0.5, seven points, and only the four sums
            // carry probability.
            Assert.Equal(new[] { -1.5, -1, -0.5, 0, 0.5, 1, 1.5 }, xs);
            Assert.Equal(new[] { 0.25, 0, 0.25, 0, 0.25, 0, 0.25 }, ys);
            Assert.Equal(-3.0, min);
            Assert.Equal(0.5, bin);

            // Pulse response, two samples per UI: 0, 0.5, 2, 1.5, 0, 0; phase 0 has 0 + 4 + 0.
            double[] step = { 0, 0.5, 2, 2, 2, 2 };
            // The pulse is the step less the step delayed by one UI of two samples: 0, 0.5, 2,
            // 1.5, 0, 0.
            Assert.Equal(0.2, DSP_Helpers.Get_xtlk_noise_step64(new double[6], step, 6, 6, 2, 0.1), 12);
        }

        /// <summary>
        /// a.Equals(b) makes NaN equal NaN and each infinity equal itself, where a - b would be
        /// NaN; GetHashCode returns one constant, so values within 1e-9 of each other never land in
        /// different hash buckets.
        /// </summary>
        class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return a.Equals(b) || Math.Abs(a - b) < 1e-9; }
            public int GetHashCode(double v) { return 0; }
        }
    }
}
