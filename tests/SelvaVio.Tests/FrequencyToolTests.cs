using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DeviceStandIn;
using SeldeVo;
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

        /// <summary>
        /// Write Device of the frequency table: a channel of 900 MHz on the 470-790 MHz unit is
        /// refused by the library with the message the table shows.
        /// </summary>
        [Fact]
        public void TableWrite_OutOfTheUnitsRange_IsRefusedWithTheLibrarysMessage()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var device = DeviceStandInTests.ConnectMcr42(standIn);
                try
                {
                    var mgr = (IChMemMgr)device.MainProcessor;
                    DeviceStandInTests.WaitFor(() => mgr.ChMemValidationData != null);
                    var read = new ManualResetEventSlim();
                    mgr.RdDone += (s, e) => read.Set();
                    Assert.True(mgr.ReadChMem());
                    Assert.True(read.Wait(10000));
                    var chMem = new ChMem(mgr.ChMem);
                    chMem.Groups[0].Channels[0].Freq = 900000000;

                    Exception refused = Assert.ThrowsAny<Exception>(() => mgr.WriteChMem(chMem));

                    Assert.Equal("GR[0] - CH[0]: frequency (900000000 Hz) greater than maximum (790000000 Hz)", refused.Message);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }
    }
}
