using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using Abt.Controls.SciChart.Model.DataSeries;
using SeldeVo;
using Wpf_SelvaVio;
using Wpf_SelvaVio.Frequency_Tool;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.ScanControl;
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
        /// Write to file and Read from file of the frequency table, on its copy of a unit's channel
        /// memory: the copy of a unit with a channel name saves a .wdf, and the copy's group and
        /// channel counts read the frequency back.
        /// </summary>
        [Fact]
        public void TableCopyOfAChannelMemory_SavesToWdf_AndReadsItBack()
        {
            var unit = new ChMem(2, 4);
            unit.ChNameExpMem.Add(0, new ChMem.ChNameExp(0, "VOX", 0, "NONE"));
            unit.Groups[1].IsRead = true;
            unit.Groups[1].Channels[2].Freq = 606125000;
            var copy = new ChMem(unit);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wdf");
            try
            {
                copy.SaveToWDF(path);
                ChMem read = ChMem.ReadFromWDF(path, copy.GroupsNum, copy.ChannelsNum);

                Assert.Equal(606125000, read.Groups[1].Channels[2].Freq);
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
                    var proc = (SeldeVo.MCR42.TIProc)device.MainProcessor;
                    // The browse's configuration and band replies set up the channel memory.
                    DeviceStandInTests.WaitFor(() => proc.ChMemMgr != null && proc.ChMemValidationData != null);
                    IChMemMgr mgr = proc;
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

        /// <summary>
        /// The scan window's path: the scan plug-in of the MCR42 (the plug-in base) scans the
        /// stand-in's first receiver over 470-471 MHz in 250 kHz steps; its readings (dBm) fill the
        /// range's data series in dBuV, a finished sweep the last-sweep series.
        /// </summary>
        [Fact]
        public void Mcr42Scan_ThroughThePluginBase_FillsTheDataSeries()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var device = DeviceStandInTests.ConnectMcr42(standIn);
                try
                {
                    DeviceStandInTests.WaitFor(() => ((IRemoteScanDevice)device.MainProcessor).RemoteScanRanges.Count > 0);
                    var plugin = (PluginScanBase)PluginMgr.GetScanControlInterface(WDevice.Device.MCR42);
                    RemoteScan scan = plugin.CreateRemoteScan(device, 170000000, 1200000000, action => action());
                    Assert.Equal(2, scan.GetNum());
                    Assert.Equal(790000000, scan.GetMaxFreq(0));
                    scan.Ranges[0].Clicked = true;
                    // A span wholly outside the band is refused as a reversed one; the range keeps its span.
                    Assert.False(scan.SetRangeScan(800000000, 850000000, 0, false));
                    Assert.Equal(790000000, scan.GetSelMaxFreq(0));
                    Assert.True(scan.SetRangeScan(470000000, 471000000, 0, true));
                    Assert.True(scan.SetSelStepFreq(0, 250000));

                    scan.Start();
                    XyDataSeries<double, double> lastSweep = scan.GetData(0, RemoteScan.TypeDataSeries.LastRssA);
                    DeviceStandInTests.WaitFor(() => lastSweep.Count == 5);
                    scan.Stop();

                    Assert.Equal(new[] { 470.0, 470.25, 470.5, 470.75, 471.0 }, lastSweep.XValues.ToArray());
                    Assert.All(lastSweep.YValues.ToArray(), level => Assert.Equal(47, level));
                    Assert.Equal(45, scan.GetDataMin(0));
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }
    }
}
