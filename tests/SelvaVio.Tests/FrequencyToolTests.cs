using System.Collections.Generic;
using System.IO;
using Wpf_SelvaVio;
using Wpf_SelvaVio.Frequency_Tool;
using Xunit;

namespace SelvaVio.Tests
{
    public class FrequencyToolTests
    {
        [Fact]
        public void TvChannelIsCountedFromTheStartOfItsRange()
        {
            Assert.Equal("21", ChTvMgr.GetChTv(Region.Europe, 470));
            Assert.Equal("69", ChTvMgr.GetChTv(Region.Europe, 861));
            // The stop of a range is no longer in it.
            Assert.Equal("", ChTvMgr.GetChTv(Region.Europe, 862));
            // China's second range starts again at its own first channel.
            Assert.Equal("25", ChTvMgr.GetChTv(Region.China, 606));
            Assert.Equal("", ChTvMgr.GetChTv(Region.China, 590));
        }

        [Fact]
        public void RegionWithoutPlanScansTheEuropeanSpanAndHasNoChannels()
        {
            Assert.Null(ChTvMgr.GetRegionById(Region.Korea));
            Assert.Equal(470, ChTvMgr.GetScanMinFrequency(Region.Korea));
            Assert.Equal(862, ChTvMgr.GetScanMaxFrequency(Region.Korea));
            Assert.Equal("", ChTvMgr.GetChTv(Region.Korea, 500));
            Assert.Equal(958, ChTvMgr.GetScanMaxFrequency(Region.China));
        }

        [Fact]
        public void ScanFileHoldsSpansAndEmptyFieldsWhereATraceHasNoPoint()
        {
            string path = Path.GetTempFileName();
            try
            {
                ScanCsvFile.Write(path,
                    new Dictionary<double, double> { { 470.5, 20 }, { 470.025, 10.5 } },
                    new Dictionary<double, double> { { 470.025, -5 } },
                    new Dictionary<double, double>(),
                    new Dictionary<double, double> { { 471, 40 } });

                Assert.Equal(new[]
                {
                    "freq2d",
                    "3;470025;471000;-5;40",
                    "470.025;10.5;-5;;",
                    "470.5;20;;;",
                    "471;;;;40"
                }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
