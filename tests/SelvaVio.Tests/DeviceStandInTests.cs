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
using Preset = SeldeVo.MTK952.Preset;
using Xunit;

namespace SelvaVio.Tests
{
    /// <summary>
    /// The program's own search, connection, settings, channel memory and firmware upgrade against
    /// the device stand-in (stubs/DeviceStandIn) on 127.0.0.1.
    /// </summary>
    public class DeviceStandInTests
    {
        /// <summary>
        /// The limit, in milliseconds, on every event wait and every WaitFor poll in these tests. A
        /// wait that reaches it fails its assertion instead of hanging the test run.
        /// </summary>
        private const int TimeoutMs = 10000;

        /// <summary>
        /// Keeps the lines the stand-in prints; read while the stand-in may still be writing.
        /// </summary>
        private class LogLines : TextWriter
        {
            private readonly List<string> _lines = new List<string>();

            /// <summary>
            /// TextWriter requires an Encoding, but the lines kept here never use it.
            /// </summary>
            public override Encoding Encoding => Encoding.UTF8;

            /// <summary>
            /// Only this overload is overridden, so only text passed to WriteLine(string) is
            /// recorded, one entry per call.
            /// </summary>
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

        internal static ConnectionData EthernetTo(StandIn standIn)
        {
            // RespTimeout and MaxTries govern how the transport waits for and repeats requests on
            // this link.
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
        internal static MCR42 ConnectMcr42(StandIn standIn)
        {
            // The caller owns the returned device and must Disconnect it.
            var device = new MCR42();
            var browsed = new ManualResetEventSlim();
            // Subscribed before Connect and Browse so that a completion raised quickly on another
            // thread still sets the event, which stays set once raised.
            device.BrowseCompleted += (s, e) => browsed.Set();
            Assert.True(device.Connect(EthernetTo(standIn)));
            // CompleteReadOnly with an empty password string.
            device.Browse(WDevice.BrowsingMode.CompleteReadOnly, "");
            // Fails the test if no completion arrives within TimeoutMs, so callers can read
            // browsed fields straight after this returns.
            Assert.True(browsed.Wait(TimeoutMs));
            return device;
        }

        /// <summary>
        /// The unit the search browses on the stand-in's port, as discovery hands it on (its link
        /// closed).
        /// </summary>
        internal static WDevice Discover(StandIn standIn)
        {
            // LocalIP pins the search to the loopback interface.
            var searcher = new DeviceSearcher { LocalIP = IPAddress.Loopback };
            WDevice found = null;
            var browsed = new ManualResetEventSlim();
            // found is written on the search's thread before Set, and the Wait below orders the
            // read after that write.
            searcher.DeviceBrowsed += (s, e) => { found = e.Device; browsed.Set(); };
            try
            {
                searcher.FindDevicesOnEthPort(IPAddress.Loopback, standIn.Port);
                Assert.True(browsed.Wait(TimeoutMs));
                return found;
            }
            finally
            {
                // Cancel runs in finally so that a timed-out assertion still stops the search. The
                // returned device is left for the caller to connect.
                searcher.Cancel();
            }
        }

        private static bool ReadsStatus(MCR42 device)
        {
            // The cast assumes an MCR42 whose main processor is a TIProc.
            var proc = (TIProc)device.MainProcessor;
            var statusRead = new ManualResetEventSlim();
            proc.DataChanged += (s, e) => { if (e.Command == (byte)NETv2Msg.Cmd.STATUS_EXT) statusRead.Set(); };
            proc.SendCmd_ReadStatusExt();
            // && short-circuits: on a timeout the receiver status is not read and the result is
            // false.
            return statusRead.Wait(TimeoutMs) && device.GetReceiver(TIProc.RX.Rx2).Status.Common.RssiA == -60;
        }

        /// <summary>
        /// Polls condition every 10 ms until it holds and fails the test once TimeoutMs has passed.
        /// A condition that is already true returns without sleeping. The deadline is checked only
        /// after a false result, so the last check can run just past it.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for the device.");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Builds one Intel HEX record: length, 16-bit address (high byte then low byte), type,
        /// data, then a checksum that makes the byte sum 0 mod 256. Only the low 16 bits of address
        /// are written; higher bits come from a type-4 record. Example: HexRecord(0, 4, {0x00,
        /// 0xE8}) sums 0x02+0x04+0xE8 = 0xEE, so the checksum is 0x100-0xEE = 0x12, giving
        /// ":0200000400E812".
        /// </summary>
        internal static string HexRecord(int address, byte type, byte[] data)
        {
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, type };
            bytes.AddRange(data);
            // If the sum is already a multiple of 256, 0x100 - 0 is 0x100, which the byte cast
            // turns into 0, the correct checksum. The end record, holding only type 1, gets 0xFF
            // and reads ":00000001FF".
            bytes.Add((byte)(0x100 - bytes.Sum(b => b) % 0x100));
            // BitConverter gives upper-case hex pairs separated by dashes. Removing the dashes
            // leaves the record text that follows the colon.
            return ":" + BitConverter.ToString(bytes.ToArray()).Replace("-", "");
        }

        /// <summary>
        /// HEX lines of an image in the first flash area of the MTK952_PLUS (0xE88000): an extended
        /// linear address record, the data records of 16 bytes, the end record.
        /// </summary>
        private static IEnumerable<string> FlashHex(byte[] image)
        {
            return new[] { HexRecord(0, 4, new byte[] { 0x00, 0xE8 }) }
                .Concat(Enumerable.Range(0, image.Length / 16).Select(i => HexRecord(0x8000 + 16 * i, 0, image.Skip(16 * i).Take(16).ToArray())))
                .Concat(new[] { HexRecord(0, 1, new byte[0]) });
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
                    // The cast to IDeviceConnection exposes the ConnectionData that discovery
                    // stored for the unit.
                    Assert.Equal(standIn.Port, ((IDeviceConnection)found).ConnectionData.Eth.IpPort);
                }
                finally
                {
                    searcher.Cancel();
                }
            }
        }

        /// <summary>
        /// The library path of a grid row's connect and disconnect (ConnListCtrl, a WPF control):
        /// the link of the unit discovery browsed and closed opens again, the row's status poll
        /// reaches the unit, and the link closes.
        /// </summary>
        [Fact]
        public void DiscoveredUnit_LinkOpenedAsTheRowConnects_AnswersItsStatusPoll()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                // Discover returns the unit with its link closed, which the first assertion below
                // checks.
                var found = (MCR42)Discover(standIn);
                // GetIConnection gives the connection interface a grid row drives, so connect and
                // disconnect go through it rather than through the device.
                IDeviceConnection link = WDevice.GetIConnection(found);
                try
                {
                    Assert.False(found.IsPortOpened);
                    // Reconnects with the connection data discovery stored, so no new address or
                    // port is built.
                    Assert.True(link.Connect(link.ConnectionData));
                    Assert.True(ReadsStatus(found));

                    // Subscribed before Disconnect so the close event cannot be missed.
                    var closed = new ManualResetEventSlim();
                    link.ConnectionClosed += (s, e) => closed.Set();
                    link.Disconnect();
                    Assert.True(closed.Wait(TimeoutMs));
                }
                finally
                {
                    // Disconnects again in finally so the link is closed even when an assertion
                    // above fails, including after the explicit close.
                    link.Disconnect();
                }
            }
        }

        /// <summary>
        /// The library path of a show's row joining its unit (ConnListCtrl.ReadFromXml and Join):
        /// the row's device keeps the saved serial, so it has the UniqueId of the unit discovery
        /// finds (another serial, another entry); it takes the unit's link, reads the unit and its
        /// receivers' status reaches it.
        /// </summary>
        [Fact]
        public void ShowDevice_WithTheSavedSerial_JoinsTheDiscoveredUnit()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                // Plays a device read from a saved show: only its serial is set and it has no link
                // yet.
                var showDevice = new MCR42();
                showDevice.Serial.Value = "STANDIN001";
                // A second serial, used only to show that UniqueId differs when the serial
                // differs.
                var otherDevice = new MCR42();
                otherDevice.Serial.Value = "STANDIN002";
                var found = Discover(standIn);
                // Equal UniqueIds for equal serials, and different ones for different serials, are
                // what let a saved row find its discovered unit.
                Assert.Equal(found.UniqueId, showDevice.UniqueId);
                Assert.NotEqual(showDevice.UniqueId, otherDevice.UniqueId);

                // The show device gets a ConnectionData built from the discovered unit's, so it
                // connects to the same port.
                showDevice.ConnectionData = new ConnectionData(((IDeviceConnection)found).ConnectionData);
                var browsed = new ManualResetEventSlim();
                showDevice.BrowseCompleted += (s, e) => browsed.Set();
                Assert.True(showDevice.Connect(showDevice.ConnectionData));
                try
                {
                    // Browsed with the password held in that connection data, as the join does.
                    showDevice.Browse(WDevice.BrowsingMode.CompleteReadOnly, showDevice.ConnectionData.Psw);
                    Assert.True(browsed.Wait(TimeoutMs));
                    // After the browse the serial still reads the saved value, which is also the
                    // unit's serial.
                    Assert.Equal("STANDIN001", showDevice.Serial.Value);
                    Assert.True(ReadsStatus(showDevice));
                }
                finally
                {
                    showDevice.Disconnect();
                }
            }
        }

        /// <summary>
        /// An MTK952_PLUS show's row joining its unit (Join): the join's read ends before the row's
        /// connect starts its Self browse, as for a row connecting a unit discovery read, so the
        /// unit is read whole (transmitter names, tuned frequencies, presets).
        /// </summary>
        [Fact]
        public void ShowMtk952_JoiningItsUnit_ReadsItWhole()
        {
            using (var standIn = new StandIn("MTK952_PLUS", 0, null))
            {
                var showDevice = new MTK952 { DeviceModel = WDevice.Device.MTK952_PLUS };
                showDevice.Serial.Value = "STANDIN952";
                showDevice.ConnectionData = new ConnectionData(((IDeviceConnection)Discover(standIn)).ConnectionData);
                var browsed = new ManualResetEventSlim();
                showDevice.BrowseCompleted += (s, e) => browsed.Set();
                Assert.True(showDevice.Connect(showDevice.ConnectionData));
                try
                {
                    // First the join's read, a CompleteReadOnly browse; its completion must arrive
                    // before the Self browse starts.
                    showDevice.Browse(WDevice.BrowsingMode.CompleteReadOnly, showDevice.ConnectionData.Psw);
                    Assert.True(browsed.Wait(TimeoutMs));
                    // Reset is needed because the event stays set; without it the second Wait
                    // would return before the Self browse finished.
                    browsed.Reset();
                    showDevice.Browse(WDevice.BrowsingMode.Self, showDevice.ConnectionData.Psw);
                    Assert.True(browsed.Wait(TimeoutMs));
                    var tx2 = showDevice.GetTransmitter(FSProc.TX.TX1);
                    // One assertion covers the transmitter's name and its tuned frequency of
                    // 470100000, both expected to be filled after the Self browse.
                    Assert.True(tx2.Name.Value == "TX2" && tx2.TunedFreq.FreqHz == 470100000);
                    // The first default preset's name shows that presets were read as well.
                    Assert.Equal("PRESET 1", ((FSProc)showDevice.MainProcessor).PresetMgr.DefaultPrs[0].Header.Name.Value);
                }
                finally
                {
                    showDevice.Disconnect();
                }
            }
        }

        /// <summary>
        /// ActivityMgr's frequency load browses a unit its grid row has connected and browsed
        /// (BrowseDevice, ChMemAccess): the second browse reads no bootloader version and ends on
        /// WHO, read last.
        /// </summary>
        [Fact]
        public void BrowsedMcr42_BrowsedAgainAsActivityMgrDoes_ReportsCompletion()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var device = ConnectMcr42(standIn);
                try
                {
                    var browsed = new ManualResetEventSlim();
                    // Subscribes on the main processor, whose own browse starts next, not on the
                    // device.
                    device.MainProcessor.BrowseCompleted += (s, e) => browsed.Set();
                    // ChMemAccess on a unit that ConnectMcr42 has already connected and browsed.
                    // The test passes once this second browse reports completion within TimeoutMs.
                    device.MainProcessor.Browse(WDevice.BrowsingMode.ChMemAccess, "");
                    Assert.True(browsed.Wait(TimeoutMs));
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }

        /// <summary>
        /// Connects a found MTK952 again and browses it as its grid row and configuration plug-in
        /// do (the processor's own browse, which reads the whole unit); returns once that browse
        /// has completed.
        /// </summary>
        internal static FSProc ConnectMtk952(MTK952 device)
        {
            // The device must already carry ConnectionData, as a discovered unit does, and the
            // caller must disconnect it.
            var browsed = new ManualResetEventSlim();
            device.BrowseCompleted += (s, e) => browsed.Set();
            Assert.True(device.Connect(device.ConnectionData));
            // Self browse with an empty password. Callers read the processor's fields right after
            // this wait succeeds.
            device.Browse(WDevice.BrowsingMode.Self, "");
            Assert.True(browsed.Wait(TimeoutMs));
            // The cast assumes the MTK952's main processor is an FSProc.
            return (FSProc)device.MainProcessor;
        }

        [Fact]
        public void SearchOnAnMtk952StandIn_FindsItsMtk952Plus_WhoseTransmittersAreRead()
        {
            using (var standIn = new StandIn("MTK952_PLUS", 0, null))
            {
                // IsType both checks the class and returns the typed device.
                var device = Assert.IsType<MTK952>(Discover(standIn));
                Assert.Equal(WDevice.Device.MTK952_PLUS, device.DeviceModel);
                Assert.Equal("STANDIN952", device.Serial.Value);
                var errors = new List<Msg.ParseError>();
                // Attached before the browse in ConnectMtk952 so that parse errors from that
                // browse's replies are collected. The list is locked because replies are handled
                // on another thread.
                device.MainProcessor.ErrorResponse += (s, e) => { lock (errors) errors.Add(e.ParseError); };
                var proc = ConnectMtk952(device);
                try
                {
                    var tx2 = device.GetTransmitter(FSProc.TX.TX1);
                    // Read by the time the browse reports completion, as the settings pages and the plug-in take them.
                    Assert.True(tx2.Name.Value == "TX2" && tx2.Audio.ModulationGain.Max == 30 && proc.PowerLimit.Profiles[0].Values.Count == 8);
                    Assert.Equal(SeldeVo.MTK952.Mode.Mode.CodeId.ENS, tx2.SelectedMode);
                    // Convert.ToInt32 lets the comparison hold whatever numeric type PeakDev.Value
                    // has.
                    Assert.Equal(56000, Convert.ToInt32(tx2.OpModeData.PeakDev.Value));
                    Assert.Equal(470100000, tx2.TunedFreq.FreqHz);
                    Assert.Equal(100, tx2.MaxSettablePower);
                    Assert.Equal("PRESET 1", proc.PresetMgr.DefaultPrs[0].Header.Name.Value);
                    // Only wrong-size payloads and exceptions raised while parsing fail the test;
                    // other parse errors in the list are tolerated.
                    lock (errors)
                        Assert.DoesNotContain(errors, e => e == Msg.ParseError.WRONG_PAYLOAD_SIZE || e == Msg.ParseError.RAISED_EX);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }

        /// <summary>
        /// The MTK952 configuration plug-in's path through the library (its panel is WPF, not run
        /// here): the save takes the valid presets of a browsed unit from its PresetMgr; the load
        /// writes each into another unit as PreparePresetsCmdList does (valid off, name and
        /// parameters, load/lock masks, flags, valid on) and is done when every PRESET reply it
        /// counts (57/5, 57/6) has come.
        /// </summary>
        [Fact]
        public void Mtk952Configuration_SavedThroughThePluginPath_LoadsIntoAnotherUnit()
        {
            using (var source = new StandIn("MTK952_PLUS", 0, null))
            using (var target = new StandIn("MTK952_PLUS", 0, null))
            {
                // The unit's first preset changed, as its preset page does.
                var edited = (MTK952)Discover(source);
                var editProc = ConnectMtk952(edited);
                try
                {
                    // Renames preset 0 and sets its group index to 3. The wait below passes once
                    // the processor's PresetMgr holds the new group.
                    editProc.SendCmd_WritePresetMemParamString(Preset.Type.Default, 0, Preset.Param.Name, "STAGE LEFT");
                    editProc.SendCmd_WritePresetMemParamByte(Preset.Type.Default, 0, Preset.Param.Gr, 3);
                    WaitFor(() => editProc.PresetMgr.DefaultPrs[0].Data.GrIndex == 3);
                }
                finally
                {
                    edited.Disconnect();
                }

                // The plug-in's save takes the presets once its browse has completed.
                var saving = (MTK952)Discover(source);
                // Only valid presets are kept, and Assert.Single checks that exactly one remains.
                var saved = ConnectMtk952(saving).PresetMgr.DefaultPrs.Where(p => p.IsValid).ToList();
                Assert.Equal("STAGE LEFT", Assert.Single(saved).Header.Name.Value);
                Assert.Equal(3, saved[0].Data.GrIndex);
                saving.Disconnect();

                var loading = (MTK952)Discover(target);
                var loadProc = ConnectMtk952(loading);
                try
                {
                    // Incremented on the processor's thread, so it is updated with Interlocked and
                    // read with Volatile.Read.
                    int replies = 0;
                    // Attached after ConnectMtk952 so that the browse's own PRESET replies are not
                    // counted.
                    loadProc.DataChanged += (s, e) =>
                    {
                        // Only PRESET replies with subcommand 5 or 6 are counted, as the plug-in
                        // counts them.
                        if (e.Command == (byte)NETv2Msg.Cmd.PRESET && (e.SubCommand == 5 || e.SubCommand == 6))
                            Interlocked.Increment(ref replies);
                    };
                    // Nine writes per preset: valid off, name, transmitter name, group, channel,
                    // power, load/lock masks, flags, valid on. With one saved preset, the wait
                    // below needs 9 replies.
                    foreach (var preset in saved)
                    {
                        loadProc.SendCmd_WritePresetValid(preset.Type, preset.Index, false);
                        loadProc.SendCmd_WritePresetMemParamString(preset.Type, preset.Index, Preset.Param.Name, preset.Header.Name.Value);
                        loadProc.SendCmd_WritePresetMemParamString(preset.Type, preset.Index, Preset.Param.TxName, preset.Data.Name.Value);
                        loadProc.SendCmd_WritePresetMemParamByte(preset.Type, preset.Index, Preset.Param.Gr, (byte)preset.Data.GrIndex);
                        loadProc.SendCmd_WritePresetMemParamByte(preset.Type, preset.Index, Preset.Param.Ch, (byte)preset.Data.ChIndex);
                        // RfPower.Value is narrowed to ushort for the 16-bit parameter write.
                        loadProc.SendCmd_WritePresetMemParamUInt16(preset.Type, preset.Index, Preset.Param.Pwr, (ushort)preset.Data.RfPower.Value);
                        loadProc.SendCmd_WritePresetMemLoadLockFlags(preset.Type, preset.Index, preset.Header.LoadLockFlags);
                        loadProc.SendCmd_WritePresetMemFlags(preset.Type, preset.Index, preset.Header.Flags);
                        loadProc.SendCmd_WritePresetValid(preset.Type, preset.Index, true);
                    }
                    // As the plug-in, counted until every write has its reply; a valid preset is read again after.
                    WaitFor(() => Volatile.Read(ref replies) >= 9 * saved.Count);
                }
                finally
                {
                    loading.Disconnect();
                }

                // A fresh discovery and browse of the target reads back what the unit stored, not
                // what the loading processor held.
                var loaded = (MTK952)Discover(target);
                var loadedPreset = ConnectMtk952(loaded).PresetMgr.DefaultPrs[0];
                // The preset is taken before disconnecting and checked afterwards.
                loaded.Disconnect();
                Assert.Equal("STAGE LEFT", loadedPreset.Header.Name.Value);
                Assert.Equal(3, loadedPreset.Data.GrIndex);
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
                    // ConnectMcr42 has already browsed the unit, so its model is known.
                    Assert.Equal(WDevice.Device.MCR42, device.DeviceModel);
                    var proc = (TIProc)device.MainProcessor;
                    var statusRead = new ManualResetEventSlim();
                    // Attached before the request is sent; a STATUS_EXT reply is the signal that
                    // the status was parsed.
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
                    // Polled until the local Name shows the written value, before the link is
                    // closed.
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
                    // Rx1 keeps its default name, so the write changed only Rx2.
                    Assert.Equal("RX1", second.GetReceiver(TIProc.RX.Rx1).Name.Value);
                }
                finally
                {
                    second.Disconnect();
                }
            }
        }

        [Fact]
        public void FirmwareHexFile_IsWrittenByTheMtk952Upgrader_AndReportedByTheDevice()
        {
            // A unique temp file name, removed in the outer finally whether or not the test
            // passes.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
            // 64 bytes of generated data, which become four HEX data records after the address
            // record.
            File.WriteAllLines(file, FlashHex(Enumerable.Range(0, 64).Select(i => (byte)(i * 7 + 1)).ToArray()));
            var log = new LogLines();
            try
            {
                using (var standIn = new StandIn("MTK952_PLUS", 0, log))
                {
                    var device = (MTK952)Discover(standIn);
                    // Connected without a browse; the upgrader works through the main processor's
                    // FwUpdateManager.
                    Assert.True(device.Connect(device.ConnectionData));
                    try
                    {
                        var upgrader = ((IFwUpdateDevice)device.MainProcessor).FwUpdateManager;
                        // Starts at Error, so only a Done event carrying Success makes the later
                        // assertion pass.
                        ActivityResultCode result = ActivityResultCode.Error;
                        var done = new ManualResetEventSlim();
                        // result is written on the upgrader's thread before Set and read only
                        // after the Wait.
                        upgrader.Done += (s, e) => { result = e.Result; done.Set(); };

                        // Erases the flash areas, writes every record and reads each one back.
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
        /// The upgrade window's path: a firmware package of the library is written through
        /// ActivityMgr (FwUpgrade) into a unit of the grid, connected and read by its row, which is
        /// reset into its bootloader first (the boot step on, as the window runs it); the device is
        /// reported done with success.
        /// </summary>
        [Fact]
        public void FirmwarePackage_UpgradedByActivityMgr_IsInTheMtk952()
        {
            // A GUID-named folder under temp holds the package and the library's work folder, and
            // is deleted recursively at the end.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The records, joined with newlines, become main.hex inside the package.
            string hex = string.Join("\n", FlashHex(Enumerable.Range(0, 64).Select(i => (byte)(i * 3 + 2)).ToArray()));
            // The upgrade.xml descriptor names main.hex as the file for the main processor; the
            // package carries it as its own entry.
            string xml = "<UpgradePkg><Info><Ver>2.2</Ver><Date>2024/05/17 10:20:30</Date><PC>PC1</PC><User>tester</User></Info>"
                + "<Upgrade><Device name=\"MTK952A\"><Id>MTK952A</Id><HwClass>01</HwClass></Device>"
                + "<Fw Ver=\"v1.2.3\" Date=\"17/05/2024 10:20:30\"><File type=\".hex\" md5=\"00\">main.hex</File><Processor main=\"True\">Main</Processor></Fw>"
                + "</Upgrade></UpgradePkg>";
            var log = new LogLines();
            try
            {
                // WorkDir is a static setting on Pkg, not a per-instance one, and its folder is
                // created before the package is opened.
                SeldeVo.FwUpgrade.Pkg.WorkDir = Path.Combine(dir, "work");
                Directory.CreateDirectory(SeldeVo.FwUpgrade.Pkg.WorkDir);
                // The package file uses the library's own extension, PKG_FILE_EXT.
                string file = Path.Combine(dir, "test" + SeldeVo.FwUpgrade.Pkg.PKG_FILE_EXT);
                // DotNetZip builds the package from two entries: the XML descriptor and the hex
                // file.
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("upgrade.xml", Encoding.UTF8.GetBytes(xml));
                    zip.AddEntry("main.hex", Encoding.ASCII.GetBytes(hex));
                    zip.Save(file);
                }
                var pkg = new SeldeVo.FwUpgrade.Pkg();
                // Opened in Inspect mode; the package and its path then make the library item the
                // upgrade uses.
                pkg.Open(file, SeldeVo.FwUpgrade.Pkg.OpenMode.Inspect);

                using (var standIn = new StandIn("MTK952_PLUS", 0, log))
                {
                    var device = (MTK952)Discover(standIn);
                    // Connected and browsed the way a grid row does before the upgrade starts.
                    ConnectMtk952(device);
                    try
                    {
                        var mgr = new ActivityMgr();
                        ActivityMgr.DoneEventArgs done = null;
                        var finished = new ManualResetEventSlim();
                        // Success is reported once the unit, reset after the write, has closed.
                        mgr.DeviceDone += (s, e) => { done = e; finished.Set(); };

                        // A single entry: an FwUpgrade of this device, using the library item
                        // built from the opened package and its file.
                        mgr.Start(new List<ActivityMgr.Data>
                        {
                            new ActivityMgr.Data
                            {
                                ActivityRequired = ActivityMgr.Activity.FwUpgrade,
                                Device = device,
                                FwLibIem = new SeldeVo.FwUpgrade.LibraryItem(pkg, file)
                            }
                        });

                        // DeviceDone, not Done, ends this wait. A failure message carries the
                        // error and the accessory message.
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
                        // Sets group 1, channel 2 to 606.125; the wait below sees it in ChMem as
                        // 606125000, a factor of 1,000,000.
                        proc.SendCmd_WriteCh(1, 2, 0x03, 606.125);
                        WaitFor(() => proc.ChMem.Groups[1].Channels[2].Freq == 606125000);
                        var read = new ManualResetEventSlim();
                        // Subscribed before ReadChMem so its completion is seen.
                        proc.RdDone += (s, e) => read.Set();

                        // Reads the device's channel memory into the file. The return value is
                        // asserted, and completion is awaited through RdDone.
                        Assert.True(proc.ReadChMem(file, true));

                        Assert.True(read.Wait(TimeoutMs));
                        // The channel still holds the written value after the full read.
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
                        // Both completion events are attached before either operation starts.
                        proc.WrDone += (s, e) => written.Set();
                        proc.RdDone += (s, e) => read.Set();

                        // Writes the file into the device and waits for WrDone before reading
                        // back.
                        Assert.True(proc.WriteChMem(file, true));
                        Assert.True(written.Wait(TimeoutMs));
                        // Reads back part of the channel memory with the ReadChMem(1, 1, 2, 1,
                        // false) overload. RdDone ends the read, then group 1 channel 2 is
                        // checked.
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
            // The source phase matches the previous test: set one channel, then save the whole
            // memory to the file.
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
                        // A single ChMemWr entry. DisconnectOnDone is false so that the device
                        // stays connected for the read-back that follows.
                        var mgr = new ActivityMgr();
                        ActivityMgr.DoneEventArgs done = null;
                        var finished = new ManualResetEventSlim();
                        // DeviceDone records the result and Done ends the wait, so the test
                        // expects DeviceDone to be raised before Done.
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
                        // The read-back shows that the write reached the device.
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
        /// A frequency load cancelled while it writes stops: the manager no longer runs, the
        /// device's own end of the write reports nothing through it, and a new load runs.
        /// </summary>
        [Fact]
        public void FrequencyLoad_CancelledWhileWriting_StopsAndRunsAgain()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wdf");
            try
            {
                using (var standIn = new StandIn("MCR42", 0, null))
                {
                    var device = ConnectMcr42(standIn);
                    try
                    {
                        var proc = (TIProc)device.MainProcessor;
                        WaitFor(() => proc.ChMemMgr != null && proc.ChMemValidationData != null);
                        var read = new ManualResetEventSlim();
                        proc.RdDone += (s, e) => read.Set();
                        Assert.True(proc.ReadChMem(file, true));
                        Assert.True(read.Wait(TimeoutMs));

                        var mgr = new ActivityMgr();
                        var events = new List<string>();
                        mgr.DeviceDone += (s, e) => { lock (events) events.Add("device done " + e.Success + " " + e.Error); };
                        mgr.Done += (s, e) => { lock (events) events.Add("done"); };
                        var load = new List<ActivityMgr.Data>
                        {
                            new ActivityMgr.Data
                            {
                                ActivityRequired = ActivityMgr.Activity.ChMemWr,
                                Device = device,
                                ChMemData = new ActivityMgr.ChMemData { FileName = file }
                            }
                        };
                        // Start begins the write, and Cancel follows at once while the write is
                        // expected to still be running.
                        mgr.Start(load);
                        var written = new ManualResetEventSlim();
                        // WrDone is attached after Start and before Cancel; the test requires it
                        // to arrive anyway, because the device finishes its write.
                        proc.WrDone += (s, e) => written.Set();
                        mgr.Cancel();

                        // Right after Cancel the manager reports that it is not running. The
                        // device's own WrDone then reaches no manager event, so the list stays
                        // empty.
                        Assert.False(mgr.IsRunning);
                        Assert.True(written.Wait(TimeoutMs));
                        lock (events)
                            Assert.Empty(events);

                        var finished = new ManualResetEventSlim();
                        mgr.Done += (s, e) => finished.Set();
                        // The same load list is started again. This time the list must hold one
                        // successful device result with Error None, followed by the manager's
                        // Done, in that order.
                        mgr.Start(load);
                        Assert.True(finished.Wait(TimeoutMs));
                        lock (events)
                            Assert.Equal(new[] { "device done True None", "done" }, events);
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
