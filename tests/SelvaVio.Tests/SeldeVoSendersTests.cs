using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using Xunit;

namespace SelvaVio.Tests
{
    public class CoreDataTests
    {
        /// <summary>
        /// Keeps what a sender hands to the transport; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<KeyValuePair<Msg, CommMgr.TxPriorityLevel>> Sent = new List<KeyValuePair<Msg, CommMgr.TxPriorityLevel>>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                Sent.Add(new KeyValuePair<Msg, CommMgr.TxPriorityLevel>(msg, priority));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        [Fact]
        public void NetV21AutoStatusSettingBecomesControlFrame()
        {
            var transport = new CapturingTransport();
            var sender = new NetV21CmdSender(new Sender(transport), 0x07, WDevice.Endianness.Big);

            sender.SendCmd_WriteAutoStatus(true, 500);

            var sent = Assert.IsType<NETv21Msg>(Assert.Single(transport.Sent).Key);
            var msg = new NETv21Msg(sent.Data, sent.Data.Length);
            Assert.Equal((byte)NETv21Msg.Group.Control, msg.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_Autostatus, msg.Header.Command);
            Assert.Equal(0x07, msg.Header.Destination);
            // enabled flag, then 500 ms as big endian 01 F4
            Assert.Equal(new byte[] { 0x01, 0x01, 0xF4 }, msg.Payload);
        }

        [Fact]
        public void NetV2ChannelWriteCarriesFrequencyIn250HzUnitsAtLowPriority()
        {
            var transport = new CapturingTransport();
            var sender = new NetV2CmdSender(new Sender(transport), 0x03, WDevice.Endianness.Little);

            // flag bits above the two low ones are dropped; 470.125 MHz = 1880500 units = 0x1CB1B4, low byte first
            sender.SendCmd_WriteCh(2, 9, 0xFF, 470.125);

            var sent = Assert.Single(transport.Sent);
            var msg = Assert.IsType<NETv2Msg>(sent.Key);
            Assert.Equal(NETv2Msg.Cmd.MEMCHANNEL, msg.Command);
            Assert.Equal(new byte[] { 2, 9, 0x03, 0xB4, 0xB1, 0x1C }, msg.Payload);
            Assert.Equal(CommMgr.TxPriorityLevel.Low, sent.Value);
        }

        [Fact]
        public void NetV2CommandOverNetV21TravelsInNetv2Group()
        {
            var transport = new CapturingTransport();
            var sender = new NetV2CmdSender(new Sender(transport), 0x01, WDevice.Endianness.Big, true);

            sender.SendCmd_WriteSelectNr(NR.A_ENR);

            var sent = Assert.IsType<NETv21Msg>(Assert.Single(transport.Sent).Key);
            var msg = new NETv21Msg(sent.Data, sent.Data.Length);
            Assert.Equal((byte)NETv21Msg.Group.Netv2, msg.Header.Group);
            Assert.Equal((byte)NETv2Msg.Cmd.NRSYSTEM, msg.Header.Command);
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.NRSYSTEM_SELECT, (byte)NR.A_ENR }, msg.Payload);
        }

        [Fact]
        public void RemoteScanSettingsSentByNetV2AreReadBack()
        {
            var transport = new CapturingTransport();
            var sender = new NetV2CmdSender(new Sender(transport), 0x02, WDevice.Endianness.Big);
            sender.SendCmd_StartRemoteScan(470000000, 790000000, 25000, 300);
            var payload = ((NETv2Msg)Assert.Single(transport.Sent).Key).Payload;

            var scan = new RemoteScanData(WDevice.Endianness.Big, true);
            scan.SetFromPayload(payload, 0);

            Assert.Equal(470000000, scan.StartHz);
            Assert.Equal(790000000, scan.StopHz);
            Assert.Equal(25000, scan.StepHz);
            Assert.Equal(300, scan.Timeout);
        }

        [Fact]
        public void ConfigBandsInMhzAreKeptInHz()
        {
            // two 16-bit big endian limits: 470 and 790 MHz
            var band = new FreqRange(WDevice.Endianness.Big, FreqRange.Unit.MHz);
            band.SetFromPayload(new byte[] { 0xAA, 0x01, 0xD6, 0x03, 0x16 }, 1);

            Assert.Equal(470000000, band.Min);
            Assert.Equal(790000000, band.Max);
            Assert.True(band.IsFreqInRange(790000000));
            Assert.False(band.IsFreqInRange(790000001));
        }

        [Fact]
        public void ShortStatusPayloadIsRejected()
        {
            var timeout = new U16Data(WDevice.Endianness.Little);

            Assert.Throws<MsgPayloadSizeException>(() => timeout.SetFromPayload(new byte[] { 0x10, 0x20 }, 1));
        }

        /// <summary>
        /// Power line master whose device factory is never reached by these tests.
        /// </summary>
        private class TestMasterProc : PwrLineMasterProc
        {
            public TestMasterProc(WDevice device, ISender transport)
                : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0x09 }, null, WDevice.Endianness.Big, WDevice.Device.BFLx2)
            {
                _sender = new NetV21CmdSender(new Sender(transport), _ad[0], _endianness);
            }

            protected override PLDevice CreatePlmDevice(PLDevice.Type type, byte ch, byte diversity, uint busId, byte index)
            {
                throw new MsgPayloadDataException("Unknown power line device.");
            }

            public bool Handle(NETv21Msg msg) => HandlePlmRxMsg(msg);
        }

        private class TestMasterDevice : ConnectionDevice
        {
            public TestMasterProc Proc { get; }

            public TestMasterDevice(ISender transport)
            {
                Proc = new TestMasterProc(this, transport);
            }
        }

        [Fact]
        public void PowerLineDeviceCountsAskForEachDeviceInfo()
        {
            var transport = new CapturingTransport();
            var proc = new TestMasterDevice(transport).Proc;
            var reply = NETv21Msg.Create(NETv21Msg.Group.Plm, NETv21Msg.Command.Plm_GetDevices, 0xFE, new byte[] { 2, 0, 1 });

            Assert.True(proc.Handle(new NETv21Msg(reply.Data, reply.Data.Length)));

            // one count byte per input: input 0 has devices 0 and 1, input 2 has device 0
            var asked = transport.Sent.Select(s => new NETv21Msg(s.Key.Data, s.Key.Data.Length)).ToList();
            Assert.All(asked, m => Assert.Equal((byte)NETv21Msg.Command.Plm_DeviceInfo, m.Header.Command));
            Assert.Equal(new[] { "0,0", "0,1", "2,0" }, asked.Select(m => m.Payload[0] + "," + m.Payload[1]).ToArray());
            Assert.Equal(3, proc.PowerLineDevices.Count);
        }
    }
}
