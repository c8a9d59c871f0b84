/*
 * Covers the MRK980 service measurement classes. DistortionTestData collects plain and notch
 * levels for nominal and maximum deviation and computes each distortion. NotWeightedSNTest
 * computes signal-to-noise from signal and noise samples. Both write their results as two-decimal
 * attributes on an XElement. Reset empties the samples, and after that nothing is logged and the
 * calculation throws. The S/N result is logged only once Result is Pass.
 */
using System.Linq;
using System.Xml.Linq;
using Wpf_SelvaVio.MRK980.Service;
using Xunit;

namespace SelvaVio.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void DistortionIsTheNotchLevelAgainstThePlainLevelOfTheLastSamples()
        {
            var test = new DistortionTestData("Distortion at 1KHz", 2, "ADS");
            // a level settles once its last three samples lie within 0.5 dB
            test.NominalDeviation.AddRange(new[] { -20.0, -10.2, -10.0, -9.8 });
            // The last three samples are -10.2, -10.0 and -9.8: a spread of 0.4 dB, inside 0.5.
            // The earlier -20 is outside the window and does not matter.
            Assert.True(test.IsLevelStable(test.NominalDeviation, 3, 0.5));
            test.MaximumDeviation.AddRange(new[] { -4.0, -4.0 });
            // Only two samples exist, fewer than the three the window needs, so the level counts
            // as unstable.
            Assert.False(test.IsLevelStable(test.MaximumDeviation, 3, 0.5));
            // With this third sample the maximum-deviation list also reaches three samples.
            test.MaximumDeviation.Add(-4.0);
            test.NominalNotchDeviation.AddRange(new[] { -56.0, -56.0, -56.0 });
            test.MaximumNotchDeviation.AddRange(new[] { -44.0, -44.0, -44.0 });

            test.CalculateDistortions();

            // the first nominal sample is outside the last three and is not averaged
            Assert.Equal(0.501, test.NominalDeviationDistortion, 3);
            // -4 dB against -44 dB is a 40 dB gap. 10^(-40/20) = 0.01, which is 1.00 percent.
            Assert.Equal(1.0, test.MaximumDeviationDistortion, 6);
            var log = new XElement("Test");
            test.AddDetailsResultsToLog(log);
            Assert.Equal("0.50", log.Attribute("ADistNom").Value);
            Assert.Equal("1.00", log.Attribute("ADistMax").Value);

            test.Reset();
            log = new XElement("Test");
            test.AddDetailsResultsToLog(log);
            Assert.Empty(log.Attributes());
            // With no samples left after Reset, the calculation throws instead of returning a
            // number.
            Assert.Throws<System.InvalidOperationException>(() => test.CalculateDistortions());
        }

        [Fact]
        public void SignalToNoiseIsLoggedOnlyForAPassedTest()
        {
            var test = new NotWeightedSNTest("Not weighted S/N", 3, "ASN");
            test.SignalLevel.AddRange(new[] { -8.0, -8.2, -8.1 });
            test.NoiseLevel.AddRange(new[] { -110.0, -111.0, -112.0 });
            test.CalculateSN();
            // The signal averages -8.1 dB and the noise -111 dB, so S/N = -8.1 - (-111) = 102.9
            // dB.
            Assert.Equal(102.9, test.SNLevel, 6);

            var log = new XElement("Test");
            test.AddDetailsResultsToLog(log);
            // Result is not yet Pass, so nothing is written even though SNLevel holds a value.
            Assert.Empty(log.Attributes());

            test.Result = TestExecution.Pass;
            test.AddDetailsResultsToLog(log);
            // Single() also proves that exactly one attribute is written, formatted with two
            // decimals.
            Assert.Equal("102.90", log.Attributes().Single().Value);
        }
    }
}
