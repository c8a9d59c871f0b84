using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DeviceStandIn;
using Norberio.Discovery;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MCR42;
using SeldeVo.MTK952;
using Xunit;

namespace SelvaVio.Tests
{
    /// <summary>
    /// The program's own search, connection, settings, channel memory and firmware upgrade against
    /// the device stand-in (stubs/DeviceStandIn) on 127.0.0.1.
    /// </summary>
    public class DeviceStandInTests
    {
        private const int TimeoutMs = 10000;

        /// <summary>
        /// A NETv2 unit with a flash area at 0x8000. The MCR42 processor has no firmware upgrader,
        /// so the upgrader is given this one, on the stand-in's unit address.
        /// </summary>
        private class FlashProc : Processor, IFwUpdateDevice
        {
            private readonly Netv2FwUpgrader _upgrader;

            public FlashProc(WDevice device)
                : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0 },
                      new List<DeviceMemory> { new DeviceMemory(0x8000, 0x400, WDevice.MemType.Flash, 0x200, true) },
                      WDevice.Endianness.Big, WDevice.Device.MCR42)
            {
                _upgrader = new Netv2FwUpgrader(this);
            }

            public override Sender Sender
            {
                set { _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness); }
            }

            public override bool HandleRxMsg(Msg msg)
            {
                if (msg is NETv2Msg reply && reply.Command == NETv2Msg.Cmd.BOOTLOADER && IsMsgForMe(reply.Header.Source))
                {
                    _upgrader.RxMsg(reply);
                    return true;
                }
                return base.HandleRxMsg(msg);
            }

            public IFwUpdater FwUpdateManager => _upgrader;
        }

        private class FlashDevice : ConnectionDevice
        {
            public FlashDevice()
            {
                _mainProc = new FlashProc(this);
                InitMainProcessor();
            }
        }

        /// <summary>
        /// Keeps the lines the stand-in prints; read while the stand-in may still be writing.
        /// </summary>
        private class LogLines : TextWriter
        {
            private readonly List<string> _lines = new List<string>();

            public override Encoding Encoding => Encoding.UTF8;

            public override void WriteLine(string value)
            {
                lock (_lines)
                    _lines.Add(value);
            }

            public bool Contains(string line)
            {
                lock (_lines)
                    return _lines.Contains(line);
            }
        }

        private static ConnectionData EthernetTo(StandIn standIn)
        {
            var connData = new ConnectionData
            {
                LogicalPort = ConnectionData.LogicPort.Ethernet,
                PhysicalPort = ConnectionData.PhyPort.Ethernet,
                AppProtocol = ConnectionData.ApplicationProtocol.NETv2,
                TransProtocol = ConnectionData.TransportProtocol.NETV2,
                RespTimeout = 1000,
                MaxTries = 3
            };
            connData.Eth.RemoteIP = IPAddress.Loopback;
            connData.Eth.LocalIP = IPAddress.Loopback;
            connData.Eth.IpPort = standIn.Port;
            return connData;
        }

        /// <summary>
        /// Connects an MCR42 and browses it as the search does; returns once the browse completed.
        /// </summary>
        private static MCR42 ConnectMcr42(StandIn standIn)
        {
            var device = new MCR42();
            var browsed = new ManualResetEventSlim();
            device.BrowseCompleted += (s, e) => browsed.Set();
            Assert.True(device.Connect(EthernetTo(standIn)));
            device.Browse(WDevice.BrowsingMode.CompleteReadOnly, "");
            Assert.True(browsed.Wait(TimeoutMs));
            return device;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for the device.");
                Thread.Sleep(10);
            }
        }

        private static string HexRecord(int address, byte type, byte[] data)
        {
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, type };
            bytes.AddRange(data);
            bytes.Add((byte)(0x100 - bytes.Sum(b => b) % 0x100));
            return ":" + BitConverter.ToString(bytes.ToArray()).Replace("-", "");
        }

        [Fact]
        public void SearchOnTheStandInPort_FindsItsMcr42()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var searcher = new DeviceSearcher { LocalIP = IPAddress.Loopback };
                WDevice found = null;
                var browsed = new ManualResetEventSlim();
                searcher.DeviceBrowsed += (s, e) => { found = e.Device; browsed.Set(); };
                try
                {
                    searcher.FindDevicesOnEthPort(IPAddress.Loopback, standIn.Port);

                    Assert.True(browsed.Wait(TimeoutMs));
                    Assert.IsType<MCR42>(found);
                    Assert.Equal("STANDIN001", found.Serial.Value);
                    Assert.Equal(standIn.Port, ((IDeviceConnection)found).ConnectionData.Eth.IpPort);
                }
                finally
                {
                    searcher.Cancel();
                }
            }
        }

        /// <summary>
        /// The program's unicast search on the stand-in's port: the unit it reports is browsed and
        /// its connection closed again, as the device grid gets it.
        /// </summary>
        private static WDevice Find(StandIn standIn)
        {
            var searcher = new DeviceSearcher { LocalIP = IPAddress.Loopback };
            WDevice found = null;
            var browsed = new ManualResetEventSlim();
            searcher.DeviceBrowsed += (s, e) => { found = e.Device; browsed.Set(); };
            try
            {
                searcher.FindDevicesOnEthPort(IPAddress.Loopback, standIn.Port);
                Assert.True(browsed.Wait(TimeoutMs));
                return found;
            }
            finally
            {
                searcher.Cancel();
            }
        }

        /// <summary>
        /// Connects a found MTK952 again and browses it as the processor reads its whole unit (the
        /// browse of its own that needs the versions of a first browse); returns once the valid
        /// preset has been read, the last reads of that browse.
        /// </summary>
        private static FSProc ConnectMtk952(MTK952 device)
        {
            var proc = (FSProc)device.MainProcessor;
            var browsed = new ManualResetEventSlim();
            var presetRead = new ManualResetEventSlim();
            device.BrowseCompleted += (s, e) => browsed.Set();
            proc.PresetReadComplete += (s, e) => presetRead.Set();
            Assert.True(device.Connect(device.ConnectionData));
            device.Browse(WDevice.BrowsingMode.CompleteReadOnly, "");
            Assert.True(browsed.Wait(TimeoutMs));
            device.Browse(WDevice.BrowsingMode.Self, "");
            Assert.True(presetRead.Wait(TimeoutMs));
            return proc;
        }

        [Fact]
        public void SearchOnAnMtk952StandIn_FindsItsMtk952Plus_WhoseTransmittersAreRead()
        {
            using (var standIn = new StandIn("MTK952_PLUS", 0, null))
            {
                var device = Assert.IsType<MTK952>(Find(standIn));
                Assert.Equal(WDevice.Device.MTK952_PLUS, device.DeviceModel);
                Assert.Equal("STANDIN952", device.Serial.Value);
                var errors = new List<Msg.ParseError>();
                device.MainProcessor.ErrorResponse += (s, e) => { lock (errors) errors.Add(e.ParseError); };
                var proc = ConnectMtk952(device);
                try
                {
                    var tx2 = device.GetTransmitter(FSProc.TX.TX1);
                    WaitFor(() => tx2.Name.Value == "TX2" && tx2.Audio.ModulationGain.Max == 30 && proc.PowerLimit.Profiles[0].Values.Count == 8);
                    Assert.Equal(SeldeVo.MTK952.Mode.Mode.CodeId.ENS, tx2.SelectedMode);
                    Assert.Equal(56000, Convert.ToInt32(tx2.OpModeData.PeakDev.Value));
                    Assert.Equal(470100000, tx2.TunedFreq.FreqHz);
                    Assert.Equal(100, tx2.MaxSettablePower);
                    Assert.Equal("PRESET 1", proc.PresetMgr.DefaultPrs[0].Header.Name.Value);
                    lock (errors)
                        Assert.DoesNotContain(errors, e => e == Msg.ParseError.WRONG_PAYLOAD_SIZE || e == Msg.ParseError.RAISED_EX);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }

        [Fact]
        public void Mcr42_ConnectsAndReadsItsStatus()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var device = ConnectMcr42(standIn);
                try
                {
                    Assert.Equal(WDevice.Device.MCR42, device.DeviceModel);
                    var proc = (TIProc)device.MainProcessor;
                    var statusRead = new ManualResetEventSlim();
                    proc.DataChanged += (s, e) => { if (e.Command == (byte)NETv2Msg.Cmd.STATUS_EXT) statusRead.Set(); };

                    proc.SendCmd_ReadStatusExt();

                    Assert.True(statusRead.Wait(TimeoutMs));
                    var rx2 = device.GetReceiver(TIProc.RX.Rx2).Status;
                    Assert.True(rx2.Common.PllLocked);
                    Assert.Equal(-60, rx2.Common.RssiA);
                    Assert.Equal(75, rx2.NoScan.BatteryPercentage);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }

        [Fact]
        public void SettingWritten_IsReadBackOnTheNextConnection()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var first = ConnectMcr42(standIn);
                try
                {
                    var rx = first.GetReceiver(TIProc.RX.Rx2);
                    rx.SendCmd_WriteName("STAGE LEFT");
                    WaitFor(() => rx.Name.Value == "STAGE LEFT");
                }
                finally
                {
                    first.Disconnect();
                }

                var second = ConnectMcr42(standIn);
                try
                {
                    WaitFor(() => second.GetReceiver(TIProc.RX.Rx2).Name.Value == "STAGE LEFT");
                    Assert.Equal("RX1", second.GetReceiver(TIProc.RX.Rx1).Name.Value);
                }
                finally
                {
                    second.Disconnect();
                }
            }
        }

        [Fact]
        public void FirmwareHexFile_IsWrittenByTheUpgrader_AndReportedByTheDevice()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
            var image = Enumerable.Range(0, 64).Select(i => (byte)(i * 7 + 1)).ToArray();
            File.WriteAllLines(file, Enumerable.Range(0, 4)
                .Select(i => HexRecord(0x8000 + 16 * i, 0, image.Skip(16 * i).Take(16).ToArray()))
                .Concat(new[] { HexRecord(0, 1, new byte[0]) }));
            var log = new LogLines();
            try
            {
                using (var standIn = new StandIn("MCR42", 0, log))
                {
                    var device = new FlashDevice();
                    Assert.True(device.Connect(EthernetTo(standIn)));
                    try
                    {
                        var upgrader = ((IFwUpdateDevice)device.MainProcessor).FwUpdateManager;
                        ActivityResultCode result = ActivityResultCode.Error;
                        var done = new ManualResetEventSlim();
                        upgrader.Done += (s, e) => { result = e.Result; done.Set(); };

                        // Erases the area, writes every record and reads each one back.
                        upgrader.FwUpgrade(file, SeldeVo.FwUpgrade.Pkg.FileType.Hex, true, null, 0);

                        Assert.True(done.Wait(TimeoutMs));
                        Assert.Equal(ActivityResultCode.Success, result);
                        device.MainProcessor.SendCmd_Reset(false);
                        WaitFor(() => log.Contains("DeviceStandIn: received 64 firmware bytes"));
                    }
                    finally
                    {
                        device.Disconnect();
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The upgrade window's path: a firmware package of the library is written into the unit
        /// through ActivityMgr (FwUpgrade), which reports the device done with success.
        /// </summary>
        [Fact]
        public void FirmwarePackage_UpgradedByActivityMgr_IsInTheDevice()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var image = Enumerable.Range(0, 64).Select(i => (byte)(i * 3 + 2)).ToArray();
            string hex = string.Join("\n", Enumerable.Range(0, 4)
                .Select(i => HexRecord(0x8000 + 16 * i, 0, image.Skip(16 * i).Take(16).ToArray()))
                .Concat(new[] { HexRecord(0, 1, new byte[0]) }));
            string xml = "<UpgradePkg><Info><Ver>2.2</Ver><Date>2024/05/17 10:20:30</Date><PC>PC1</PC><User>tester</User></Info>"
                + "<Upgrade><Device name=\"MCR42\"><Id>MCR42</Id><HwClass>01</HwClass></Device>"
                + "<Fw Ver=\"v1.2.3\" Date=\"17/05/2024 10:20:30\"><File type=\".hex\" md5=\"00\">main.hex</File><Processor main=\"True\">Main</Processor></Fw>"
                + "</Upgrade></UpgradePkg>";
            var log = new LogLines();
            try
            {
                SeldeVo.FwUpgrade.Pkg.WorkDir = Path.Combine(dir, "work");
                Directory.CreateDirectory(SeldeVo.FwUpgrade.Pkg.WorkDir);
                string file = Path.Combine(dir, "test" + SeldeVo.FwUpgrade.Pkg.PKG_FILE_EXT);
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("upgrade.xml", Encoding.UTF8.GetBytes(xml));
                    zip.AddEntry("main.hex", Encoding.ASCII.GetBytes(hex));
                    zip.Save(file);
                }
                var pkg = new SeldeVo.FwUpgrade.Pkg();
                pkg.Open(file, SeldeVo.FwUpgrade.Pkg.OpenMode.Inspect);

                using (var standIn = new StandIn("MCR42", 0, log))
                {
                    var device = new FlashDevice();
                    // The flash area is written by the running application: no bootloader needed.
                    ((IFwUpdateDevice)device.MainProcessor).FwUpdateManager.IsBootRequired = false;
                    Assert.True(device.Connect(EthernetTo(standIn)));
                    try
                    {
                        var mgr = new ActivityMgr();
                        ActivityMgr.DoneEventArgs done = null;
                        var finished = new ManualResetEventSlim();
                        // Success is reported once the unit, reset after the write, has closed.
                        mgr.DeviceDone += (s, e) => { done = e; finished.Set(); };

                        mgr.Start(new List<ActivityMgr.Data>
                        {
                            new ActivityMgr.Data
                            {
                                ActivityRequired = ActivityMgr.Activity.FwUpgrade,
                                Device = device,
                                DisconnectOnDone = false,
                                FwLibIem = new SeldeVo.FwUpgrade.LibraryItem(pkg, file)
                            }
                        });

                        Assert.True(finished.Wait(TimeoutMs));
                        Assert.True(done != null && done.Success, done == null ? "no device done" : done.Error + " " + done.AccesoryMsg);
                        WaitFor(() => log.Contains("DeviceStandIn: received 64 firmware bytes"));
                    }
                    finally
                    {
                        device.Disconnect();
                    }
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ChannelMemory_SavedToFile_LoadsIntoAnotherDevice()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wdf");
            try
            {
                using (var source = new StandIn("MCR42", 0, null))
                {
                    var device = ConnectMcr42(source);
                    try
                    {
                        var proc = (TIProc)device.MainProcessor;
                        // The browse's configuration and band replies set up the channel memory.
                        WaitFor(() => proc.ChMemMgr != null && proc.ChMemValidationData != null);
                        proc.SendCmd_WriteCh(1, 2, 0x03, 606.125);
                        WaitFor(() => proc.ChMem.Groups[1].Channels[2].Freq == 606125000);
                        var read = new ManualResetEventSlim();
                        proc.RdDone += (s, e) => read.Set();

                        Assert.True(proc.ReadChMem(file, true));

                        Assert.True(read.Wait(TimeoutMs));
                        Assert.Equal(606125000, proc.ChMem.Groups[1].Channels[2].Freq);
                    }
                    finally
                    {
                        device.Disconnect();
                    }
                }

                using (var target = new StandIn("MCR42", 0, null))
                {
                    var device = ConnectMcr42(target);
                    try
                    {
                        var proc = (TIProc)device.MainProcessor;
                        WaitFor(() => proc.ChMemMgr != null && proc.ChMemValidationData != null);
                        var written = new ManualResetEventSlim();
                        var read = new ManualResetEventSlim();
                        proc.WrDone += (s, e) => written.Set();
                        proc.RdDone += (s, e) => read.Set();

                        Assert.True(proc.WriteChMem(file, true));
                        Assert.True(written.Wait(TimeoutMs));
                        Assert.True(proc.ReadChMem(1, 1, 2, 1, false));

                        Assert.True(read.Wait(TimeoutMs));
                        Assert.Equal(606125000, proc.ChMem.Groups[1].Channels[2].Freq);
                    }
                    finally
                    {
                        device.Disconnect();
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The frequency loader's path: a frequency file goes into a connected device's channel
        /// memory through ActivityMgr (ChMemWr), which reports the device done with success.
        /// </summary>
        [Fact]
        public void FrequencyFile_WrittenByActivityMgr_IsInTheDevice()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wdf");
            try
            {
                using (var source = new StandIn("MCR42", 0, null))
                {
                    var device = ConnectMcr42(source);
                    try
                    {
                        var proc = (TIProc)device.MainProcessor;
                        WaitFor(() => proc.ChMemMgr != null && proc.ChMemValidationData != null);
                        proc.SendCmd_WriteCh(1, 2, 0x03, 606.125);
                        WaitFor(() => proc.ChMem.Groups[1].Channels[2].Freq == 606125000);
                        var read = new ManualResetEventSlim();
                        proc.RdDone += (s, e) => read.Set();
                        Assert.True(proc.ReadChMem(file, true));
                        Assert.True(read.Wait(TimeoutMs));
                    }
                    finally
                    {
                        device.Disconnect();
                    }
                }

                using (var target = new StandIn("MCR42", 0, null))
                {
                    var device = ConnectMcr42(target);
                    try
                    {
                        var proc = (TIProc)device.MainProcessor;
                        WaitFor(() => proc.ChMemMgr != null && proc.ChMemValidationData != null);
                        var mgr = new ActivityMgr();
                        ActivityMgr.DoneEventArgs done = null;
                        var finished = new ManualResetEventSlim();
                        mgr.DeviceDone += (s, e) => done = e;
                        mgr.Done += (s, e) => finished.Set();

                        mgr.Start(new List<ActivityMgr.Data>
                        {
                            new ActivityMgr.Data
                            {
                                ActivityRequired = ActivityMgr.Activity.ChMemWr,
                                Device = device,
                                DisconnectOnDone = false,
                                ChMemData = new ActivityMgr.ChMemData { FileName = file }
                            }
                        });

                        Assert.True(finished.Wait(TimeoutMs));
                        Assert.True(done != null && done.Success, done == null ? "no device done" : done.Error + " " + done.AccesoryMsg);
                        var read = new ManualResetEventSlim();
                        proc.RdDone += (s, e) => read.Set();
                        Assert.True(proc.ReadChMem(1, 1, 2, 1, false));
                        Assert.True(read.Wait(TimeoutMs));
                        Assert.Equal(606125000, proc.ChMem.Groups[1].Channels[2].Freq);
                    }
                    finally
                    {
                        device.Disconnect();
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
