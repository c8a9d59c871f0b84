using System;

namespace SeldeVo.MTK952
{
    /// <summary>
    /// Second-order (biquad) audio filter of the transmitter's equalizer and mode filters, after the
    /// audio EQ cookbook formulas. It is used to draw the frequency response: CalcMagnitude gives the
    /// gain in dB at each frequency.
    /// </summary>
    public class EqFilter
    {
        private double _b0, _b1, _b2, _a1, _a2;

        private EqFilter(double b0, double b1, double b2, double a0, double a1, double a2)
        {
            // Coefficients are normalised so that a0 = 1.
            _b0 = b0 / a0;
            _b1 = b1 / a0;
            _b2 = b2 / a0;
            _a1 = a1 / a0;
            _a2 = a2 / a0;
        }

        /// <summary>
        /// Low shelf of dbGain below cutoffFrequency. A shelfSlope of 0 or less is taken as 1, the
        /// steepest slope without overshoot (layout not in the code: callers pass 0).
        /// </summary>
        public static EqFilter LowShelf(float sampleRate, float cutoffFrequency, float shelfSlope, float dbGain)
        {
            return Shelf(sampleRate, cutoffFrequency, shelfSlope, dbGain, 1);
        }

        /// <summary>
        /// High shelf of dbGain above cutoffFrequency; shelfSlope as for LowShelf.
        /// </summary>
        public static EqFilter HighShelf(float sampleRate, float cutoffFrequency, float shelfSlope, float dbGain)
        {
            return Shelf(sampleRate, cutoffFrequency, shelfSlope, dbGain, -1);
        }

        /// <summary>
        /// Bell of dbGain at centreFrequency with quality factor q.
        /// </summary>
        public static EqFilter PeakingEQ(float sampleRate, float centreFrequency, float q, float dbGain)
        {
            double a = Math.Pow(10, dbGain / 40);
            double w0 = 2 * Math.PI * centreFrequency / sampleRate;
            double alpha = Math.Sin(w0) / (2 * q);
            double cos = Math.Cos(w0);
            return new EqFilter(1 + alpha * a, -2 * cos, 1 - alpha * a, 1 + alpha / a, -2 * cos, 1 - alpha / a);
        }

        /// <summary>
        /// High-pass at cutoffFrequency with quality factor q.
        /// </summary>
        public static EqFilter HighPassFilter(float sampleRate, float cutoffFrequency, float q)
        {
            double w0 = 2 * Math.PI * cutoffFrequency / sampleRate;
            double alpha = Math.Sin(w0) / (2 * q);
            double cos = Math.Cos(w0);
            return new EqFilter((1 + cos) / 2, -(1 + cos), (1 + cos) / 2, 1 + alpha, -2 * cos, 1 - alpha);
        }

        /// <summary>
        /// Low-pass at cutoffFrequency with quality factor q.
        /// </summary>
        public static EqFilter LowPassFilter(float sampleRate, float cutoffFrequency, float q)
        {
            double w0 = 2 * Math.PI * cutoffFrequency / sampleRate;
            double alpha = Math.Sin(w0) / (2 * q);
            double cos = Math.Cos(w0);
            return new EqFilter((1 - cos) / 2, 1 - cos, (1 - cos) / 2, 1 + alpha, -2 * cos, 1 - alpha);
        }

        /// <summary>
        /// Writes the gain in dB at frequencies[i] into magnitudes[i], for count points from start.
        /// </summary>
        public void CalcMagnitude(double[] frequencies, int sampleRate, ref double[] magnitudes, int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                double w = 2 * Math.PI * frequencies[i] / sampleRate;
                double cos1 = Math.Cos(w), sin1 = Math.Sin(w), cos2 = Math.Cos(2 * w), sin2 = Math.Sin(2 * w);
                // H(e^jw) = (b0 + b1 e^-jw + b2 e^-2jw) / (1 + a1 e^-jw + a2 e^-2jw)
                double numRe = _b0 + _b1 * cos1 + _b2 * cos2, numIm = -(_b1 * sin1 + _b2 * sin2);
                double denRe = 1 + _a1 * cos1 + _a2 * cos2, denIm = -(_a1 * sin1 + _a2 * sin2);
                double num = numRe * numRe + numIm * numIm, den = denRe * denRe + denIm * denIm;
                magnitudes[i] = 10 * Math.Log10(num / den);
            }
        }

        /// <summary>
        /// Shelf coefficients; sign 1 gives the low shelf, -1 the high shelf.
        /// </summary>
        private static EqFilter Shelf(float sampleRate, float cutoffFrequency, float shelfSlope, float dbGain, int sign)
        {
            double s = shelfSlope > 0 ? shelfSlope : 1;
            double a = Math.Pow(10, dbGain / 40);
            double w0 = 2 * Math.PI * cutoffFrequency / sampleRate;
            double cos = Math.Cos(w0);
            double alpha = Math.Sin(w0) / 2 * Math.Sqrt((a + 1 / a) * (1 / s - 1) + 2);
            double sq = 2 * Math.Sqrt(a) * alpha;
            return new EqFilter(
                a * ((a + 1) - sign * (a - 1) * cos + sq),
                sign * 2 * a * ((a - 1) - sign * (a + 1) * cos),
                a * ((a + 1) - sign * (a - 1) * cos - sq),
                (a + 1) + sign * (a - 1) * cos + sq,
                -sign * 2 * ((a - 1) + sign * (a + 1) * cos),
                (a + 1) + sign * (a - 1) * cos - sq);
        }
    }
}
