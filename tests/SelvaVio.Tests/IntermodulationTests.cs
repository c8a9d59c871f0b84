/*
 * Tests intermodulation checking and frequency planning in the Intermodulation tool.
 * CalcConflicts2 maps each frequency (kHz) to the two- and three-transmitter products that fall
 * within the matching spread of it. CalcSolutions picks free frequencies on a step inside
 * calculation ranges that SolutionRangeManager derives from avoided spans. Its results are fed
 * back into CalcConflicts2 to show they are free of products. The last two tests drive an MCR42 on
 * a StandIn through ChMemGroupWriter, reading a group name and writing a group of frequencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MCR42;
using Splat;
using Wpf_SelvaVio.Frequency_Tool;
using Wpf_SelvaVio.Intermodulation;
using Wpf_SelvaVio.Intermodulation.Models;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Xunit;

namespace SelvaVio.Tests
{
    public class IntermodulationTests
    {
        /// <summary>
        /// Spread_Ch32 applies to two-transmitter products and Spread_Ch33 to three-transmitter
        /// ones. Solutions are given in kHz.
        /// </summary>
        private static Intermodulation Make(double spread32, double spread33, params double[] solutionsKHz)
        {
            var interm = new Intermodulation { Spread_Ch32 = spread32, Spread_Ch33 = spread33 };
            foreach (double f in solutionsKHz)
                interm.AddSolution(f);
            return interm;
        }

        [Fact]
        public void TwoTxThirdOrderProductFlagsTheHitFrequencyOnly()
        {
            // Two-transmitter spread 150 kHz, three-transmitter spread 50 kHz.
            var dict = Make(150, 50, 500000, 500300, 500700, 510000).CalcConflicts2();

            // 2 x 500300 - 500000 = 500600 lies 100 kHz from 500700.
            var c = Assert.Single(dict[500700]);
            Assert.Equal(500300, c.F1);
            Assert.Equal(500000, c.F2);
            Assert.Equal(500600, c.Product);
            Assert.False(c.IsThreeTx);
            // 500000 + 510000 - 500300 = 509700 is near 510000, but 510000 is one of its generators.
            Assert.Empty(dict[510000]);
            // 500300 generates the product, so it is not listed as hit by it.
            Assert.Empty(dict[500300]);
        }

        [Fact]
        public void ThreeTxProductIsCheckedAgainstItsOwnSpread()
        {
            // Both spreads are 150 kHz, so a three-transmitter product 50 kHz away counts.
            var dict = Make(150, 150, 500000, 501000, 503000, 504050).CalcConflicts2();

            // 500000 + 504050 - 501000 = 503050 lies 50 kHz from 503000.
            var c = Assert.Single(dict[503000]);
            Assert.True(c.IsThreeTx);
            Assert.Equal(503050, c.Product);
            Assert.Equal(50, c.Distance);
            // At the 50 kHz limit the product no longer counts.
            Assert.Empty(Make(150, 50, 500000, 501000, 503000, 504050).CalcConflicts2()[503000]);
        }

        /// <summary>
        /// No scan is loaded: solutions have no noise level.
        /// </summary>
        private class NoScan : INoiseLevelOnScanGetter
        {
            public double? GetNoiseLevelOnFrequency(double freqMhz) => null;
        }

        /// <summary>
        /// The calculation ranges as the window takes them from SolutionRangeManager, in kHz.
        /// </summary>
        private static List<RangeFreq> CalculationRangesKHz(params RangeFreq[] avoidMHz)
        {
            // Registered in Splat's global locator before SolutionRangeManager is built, since the
            // manager asks for it. The registration stays for later tests.
            Locator.CurrentMutable.RegisterConstant<INoiseLevelOnScanGetter>(new NoScan());
            var manager = new SolutionRangeManager(null);
            // The avoided spans are in MHz, as are the 170 to 1300 MHz bounds and the 0.025 MHz
            // step. The ranges left over are then converted to kHz by multiplying by 1000.
            manager.UpdateCalculationRanges(avoidMHz.ToList(), 170.0, 1300.0, 0.025);
            return manager.CalculationRanges.Select(r => new RangeFreq(r.Name, r.StartFreq * 1000, r.StopFreq * 1000)).ToList();
        }

        [Fact]
        public void CalculationFindsTheAskedFrequenciesOnTheStepInRangeFreeOfProducts()
        {
            var level = ProtectionLevelData.ForLevel(ProtectionLevel.Standard);
            // This avoids everything between 170 and 1300 MHz except 600 to 606 MHz and 610 to 622
            // MHz.
            var ranges = CalculationRangesKHz(new RangeFreq("", 170, 600), new RangeFreq("", 606, 610), new RangeFreq("", 622, 1300));
            var interm = new Intermodulation { Spread_Ch32 = level.Tx2Intermodulation, Spread_Ch33 = level.Tx3Intermodulation, CarrierSpacing = level.ChannelsSpacing };

            // Step 25 kHz, 10 frequencies, group size 0 (no grouping). The solutions come back in
            // Hz, hence the % 25000 and /1000 below.
            SolutionsCalculation calc = interm.CalcSolutions(DeviceConstraint.STANDARD, ranges, 25, 10, 0);

            Assert.Equal(10, calc.Solutions.Count);
            var check = Make(level.Tx2Intermodulation, level.Tx3Intermodulation);
            foreach (FrequencySolution s in calc.Solutions)
            {
                Assert.Equal(0, s.Frequency % 25000);
                // r is in kHz, so r × 1000 compares it with the solution's Hz.
                Assert.Contains(ranges, r => s.Frequency >= r.StartFreq * 1000 && s.Frequency <= r.StopFreq * 1000);
                check.AddSolution(s.Frequency / 1000.0);
            }
            Assert.All(check.CalcConflicts2(), x => Assert.Empty(x.Value));
            var khz = calc.Solutions.Select(s => s.Frequency / 1000).OrderBy(f => f).ToList();
            // Adjacent sorted solutions, in kHz, must be at least the level's channel spacing
            // apart.
            Assert.All(khz.Zip(khz.Skip(1), (a, b) => b - a), d => Assert.True(d >= level.ChannelsSpacing));
        }

        [Fact]
        public void Mcr54GroupsFitTheInputFilterAndAvoidTheImposedFrequencyProducts()
        {
            // This leaves one range, 470 to 790 MHz.
            var ranges = CalculationRangesKHz(new RangeFreq("", 170, 470), new RangeFreq("", 790, 1300));
            var interm = new Intermodulation { Spread_Ch32 = 100, Spread_Ch33 = 50, CarrierSpacing = 300 };
            // Frequencies added before the calculation are imposed: new solutions must avoid their
            // products, as the final check with them included shows.
            interm.AddSolution(470500);
            interm.AddSolution(471000);

            // 12 frequencies in groups of 6. With MCR54_32MHz, each group must fit in a 32 MHz
            // span, checked below in Hz as 32000000.
            SolutionsCalculation calc = interm.CalcSolutions(DeviceConstraint.MCR54_32MHz, ranges, 25, 12, 6);

            Assert.Equal(6, calc.SolutionsGroupSize);
            Assert.Equal(12, calc.Solutions.Count);
            // Each MCR54 is assigned the next 6 (IntermodulationMainWndViewModel.AutomaticAssignFrequencies): one group.
            for (int g = 0; g < 2; g++)
            {
                var group = calc.Solutions.Skip(g * 6).Take(6).ToList();
                Assert.All(group, s => Assert.Equal(g, s.GroupIndex));
                Assert.True(group.Max(s => s.Frequency) - group.Min(s => s.Frequency) <= 32000000);
            }
            foreach (FrequencySolution s in calc.Solutions)
                interm.AddSolution(s.Frequency / 1000.0);
            Assert.All(interm.CalcConflicts2(), x => Assert.Empty(x.Value));
        }

        /// <summary>
        /// The conflict check as the window's button runs it (MainWindow.ControlSolutions): spreads
        /// of the protection level in use.
        /// </summary>
        [Fact]
        public void ConflictCheckWithTheDefaultLevelFlagsAKnownProduct()
        {
            var level = ProtectionLevelData.ForLevel(ProtectionLevel.Robust);
            // 2 x 600000 - 599000 = 601000 lies 50 kHz from 601050.
            var dict = Make(level.Tx2Intermodulation, level.Tx3Intermodulation, 599000, 600000, 601050, 605000).CalcConflicts2();

            // The hit is 50 kHz from the product and is flagged, so the Robust level's
            // two-transmitter spread is wider than 50 kHz.
            var c = Assert.Single(dict[601050]);
            Assert.Equal(601000, c.Product);
            Assert.Empty(dict[605000]);
        }

        /// <summary>
        /// A scan above the exclusion threshold (here up to 601.000 MHz) leaves no solution there.
        /// </summary>
        [Fact]
        public void CalculationLeavesOutWhereTheScanLiesAboveTheExclusionThreshold()
        {
            Locator.CurrentMutable.RegisterConstant<INoiseLevelOnScanGetter>(new NoScan());
            var interm = new Intermodulation
            {
                Spread_Ch32 = 100, Spread_Ch33 = 50, CarrierSpacing = 300,
                ScanLevel = f => f <= 601000 ? 40 : 10,
                ExclusionThreshold = 20
            };

            SolutionsCalculation calc = interm.CalcSolutions(DeviceConstraint.STANDARD, new List<RangeFreq> { new RangeFreq("", 600000, 602000) }, 25, 3, 0);

            Assert.Equal(3, calc.Solutions.Count);
            // Solutions are in Hz, so 601000000 is the 601000 kHz edge.
            Assert.All(calc.Solutions, s => Assert.True(s.Frequency > 601000000));
        }

        /// <summary>
        /// A device added to the window (DeviceControllerViewModel) asks its group headers: the
        /// selected group's name, given on an earlier connection, comes with the answer.
        /// </summary>
        [Fact]
        public void GroupNameComesWithTheHeaderTheDeviceAnswers()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                // The first connection writes the name of group 3 and waits until the channel
                // memory shows it. The StandIn keeps the name for the second connection.
                var first = DeviceStandInTests.ConnectMcr42(standIn);
                var proc = (TIProc)first.MainProcessor;
                proc.SendCmd_WriteGrHeader(3, false, false, "STAGE", "");
                DeviceStandInTests.WaitFor(() => proc.ChMem.Groups[3].Name == "STAGE");
                first.Disconnect();

                var device = DeviceStandInTests.ConnectMcr42(standIn);
                try
                {
                    proc = (TIProc)device.MainProcessor;
                    string name = null;
                    // Nothing is emitted before the header answer arrives, which is why name is
                    // still null before the read is sent.
                    using (ChMemGroupWriter.GroupName(proc, 3).Subscribe(x => name = x))
                    {
                        Assert.Null(name);
                        proc.SendCmd_ReadGrHeader(3);
                        DeviceStandInTests.WaitFor(() => name == "STAGE");
                    }
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }

        /// <summary>
        /// Writing a device's assignment (DeviceControllerViewModel.DeployAssignments): the group of
        /// the stand-in's channel memory holds the frequencies from slot 1, the other slots hidden
        /// at the lower end of the device's band.
        /// </summary>
        [Fact]
        public void AssignmentIsWrittenIntoTheChannelMemoryGroup()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var device = DeviceStandInTests.ConnectMcr42(standIn);
                try
                {
                    var proc = (TIProc)device.MainProcessor;
                    // The device controller counts the write's channel answers to report success.
                    int answered = 0;
                    // Counted with Interlocked and read with Volatile.Read, since the handler and
                    // WaitFor's polling need not run on one thread.
                    proc.DataChanged += (s, e) => { if (e.Command == (byte)NETv2Msg.Cmd.MEMCHANNEL) Interlocked.Increment(ref answered); };

                    // Writes group 2 with the name "CALC" and three frequencies in Hz.
                    ChMemGroupWriter.WriteGroup(proc, proc, 2, "CALC", new List<int> { 606125000, 610000000, 613250000 });
                    // The write counts as done when one MEMCHANNEL answer has arrived for each
                    // channel of the group.
                    DeviceStandInTests.WaitFor(() => Volatile.Read(ref answered) == proc.ChMem.ChannelsNum);

                    var read = new ManualResetEventSlim();
                    proc.RdDone += (s, e) => read.Set();
                    Assert.True(proc.ReadChMem(2, 1, 0, 8, false));
                    Assert.True(read.Wait(10000));
                    var channels = proc.ChMem.Groups[2].Channels;
                    // Slot 0 and slots 4 to 7 hold 470000000 and are hidden. The three frequencies
                    // fill slots 1 to 3 in the order given.
                    Assert.Equal(new[] { 470000000, 606125000, 610000000, 613250000, 470000000, 470000000, 470000000, 470000000 },
                        channels.Select(c => c.Freq));
                    Assert.Equal(new[] { true, false, false, false, true, true, true, true }, channels.Select(c => c.IsHidden));
                    // The name read back is trimmed before the comparison, so padding around it
                    // does not count.
                    Assert.Equal("CALC", proc.ChMem.Groups[2].Name.Trim());
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }
    }
}
