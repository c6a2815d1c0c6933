using System;
using System.Numerics;

namespace ML_DSP
{
    public static class FFT_IFFT
    {
        /// <summary>
        /// Inverse discrete Fourier transform of data, in place, for any length. With scale true
        /// the result is divided by data.Length, as MATLAB's ifft does.
        /// </summary>
        public static void Inverse(Complex[] data, bool scale)
        {
            int n = data.Length;
            if (n == 0)
                return;
            if ((n & (n - 1)) == 0)
                Radix2(data, 1);
            else
                Bluestein(data);
            if (scale)
                for (int i = 0; i < n; i++)
                    data[i] /= n;
        }

        /// <summary>
        /// Unscaled iterative radix-2 transform; the length must be a power of two. sign -1 gives
        /// the forward transform, +1 the inverse.
        /// </summary>
        private static void Radix2(Complex[] a, int sign)
        {
            int n = a.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    Complex temp = a[i];
                    a[i] = a[j];
                    a[j] = temp;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                int half = len / 2;
                for (int k = 0; k < half; k++)
                {
                    Complex w = Complex.FromPolarCoordinates(1.0, sign * 2.0 * Math.PI * k / len);
                    for (int i = k; i < n; i += len)
                    {
                        Complex v = a[i + half] * w;
                        a[i + half] = a[i] - v;
                        a[i] += v;
                    }
                }
            }
        }

        /// <summary>
        /// Unscaled inverse transform of any length as a convolution (Bluestein): with
        /// w[m] = exp(i pi m^2 / n), x[k] = w[k] * sum over j of (X[j] w[j]) conj(w[k - j]), and the
        /// convolution is done by radix-2 transforms of a power-of-two length of at least 2n - 1.
        /// </summary>
        private static void Bluestein(Complex[] data)
        {
            int n = data.Length;
            int m = 1;
            while (m < 2 * n - 1)
                m <<= 1;

            Complex[] w = new Complex[n];
            for (int i = 0; i < n; i++)
                w[i] = Complex.FromPolarCoordinates(1.0, Math.PI * (((long)i * i) % (2L * n)) / n);

            Complex[] a = new Complex[m];
            Complex[] b = new Complex[m];
            for (int i = 0; i < n; i++)
                a[i] = data[i] * w[i];
            b[0] = Complex.Conjugate(w[0]);
            for (int i = 1; i < n; i++)
                b[i] = b[m - i] = Complex.Conjugate(w[i]);

            Radix2(a, -1);
            Radix2(b, -1);
            for (int i = 0; i < m; i++)
                a[i] *= b[i];
            Radix2(a, 1);

            for (int k = 0; k < n; k++)
                data[k] = w[k] * a[k] / m;
        }
    }
}
