/*
 * StatsViewModel subscribes to a stream of response times and stores the samples. Minimum,
 * maximum, mean and standard deviation change only when UpdateMeasure runs, and Reset discards the
 * stored samples.
 */
using System.Reactive.Subjects;
using Wpf_SelvaVio.Tools.Diagnostic.ViewModels;
using Xunit;

namespace SelvaVio.Tests
{
    public class ToolsBTests
    {
        [Fact]
        public void ResponseTimeStatisticsFollowTheSamplesUntilReset()
        {
            var times = new Subject<double>();
            var stats = new StatsViewModel(times);
            foreach (double t in new[] { 2.0, 4, 4, 4, 5, 5, 7, 9 })
                times.OnNext(t);

            // Nothing is computed before UpdateMeasure.
            Assert.Equal(0, stats.Mean);
            stats.UpdateMeasure();
            Assert.Equal(2, stats.Minimum);
            Assert.Equal(9, stats.Maximum);
            Assert.Equal(5, stats.Mean);
            // The sum is 40 over 8 samples, so the mean is 5. The squared deviations add up to 32,
            // and 32 / 8 = 4 gives 2, so the deviation is taken over n, not n - 1.
            Assert.Equal(2, stats.StandardDeviation, 6);

            stats.Reset();
            times.OnNext(10);
            stats.UpdateMeasure();
            Assert.Equal(10, stats.Minimum);
            Assert.Equal(10, stats.Mean);
            // After Reset only the sample 10 remains, so minimum and mean are 10 and the deviation
            // is 0.
            Assert.Equal(0, stats.StandardDeviation);
        }
    }
}
