using System;
using System.Collections.Generic;
using System.Linq;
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
            double mean = Enumerable.Range(0, size).Average(k => H((double)k / size - 0.5));
            Assert.Equal(size, h.Count);
            Assert.Equal(1.0, h.Sum(), 9);
            Assert.Equal(mean, h[0], 9);
            Assert.Equal(h.Max(), h[0]);
            Assert.Equal(h[1], h[size - 1], 9);
        }
    }
}
