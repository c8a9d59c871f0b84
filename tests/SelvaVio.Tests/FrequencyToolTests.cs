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
