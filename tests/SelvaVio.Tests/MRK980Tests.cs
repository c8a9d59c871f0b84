/*
 * Tests the MRK980 processor with no hardware attached. Each test builds a device, replaces its
 * sender with one that records outgoing NETv2.1 frames, then either feeds hand-built reply frames
 * into HandleRxMsg or calls a send method. It then checks the decoded state or the recorded
 * payloads. Reply and NewDevice are shared by every test: one builds frames in the layout the
 * processor parses, the other connects device, processor and capture before anything can be sent.
 * The cases covered are the two-receiver extended status, data-list writes, bridged answers,
 * service commands, bridge mode and the embedded data list.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MRK980;
using Xunit;

namespace SelvaVio.Tests
{
    public class MRK980Tests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            /// <summary>
            /// Frames in the order they were sent, so tests can read them by position (Last, [0],
            /// [1]).
            /// </summary>
            public readonly List<NETv21Msg> Sent = new List<NETv21Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                var m = (NETv21Msg)msg;
                // Rebuilds the frame from its raw bytes, so the asserts read Header and Payload as
                // parsed from exactly what was sent.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            /// <summary>
            /// Reports a fixed NETV2 transport protocol; no other member is needed to stand in as a
            /// transport.
            /// </summary>
            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// Device reached through the bridge: its processor keeps what it is handed.
        /// </summary>
        private class RemoteProc : Processor
        {
            /// <summary>
            /// Every message the bridge hands to this processor, in arrival order.
            /// </summary>
            public readonly List<Msg> Received = new List<Msg>();

            public RemoteProc(WDevice device)
                : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 1 }, null, WDevice.Endianness.Little, WDevice.Device.MTP40)
            {
            }

            /// <summary>
            /// Records each message and reports it as handled.
            /// </summary>
            public override bool HandleRxMsg(Msg msg)
            {
                Received.Add(msg);
                return true;
            }
        }

        /// <summary>
        /// Sets _mainProc to a RemoteProc, so the cast of MainProcessor in the bridge test finds
        /// the recorder.
        /// </summary>
        private class RemoteDevice : WDevice
        {
            public RemoteDevice()
            {
                _mainProc = new RemoteProc(this);
            }
        }

        /// <summary>
        /// Builds a 10-byte header followed by the payload: byte 2 is 0 and byte 3 is 254 (device
        /// address 0 to the PC, as in the MTP60 tests), bytes 6 and 7 hold group and command, and
        /// byte 8 holds the payload length. The status byte 5 stays 0. Because the length fits in
        /// one byte, payloads must stay under 256 bytes. For example, a 6-byte payload gives a
        /// 16-byte frame with the payload at offsets 10 to 15.
        /// </summary>
        private static NETv21Msg Reply(NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            var data = new byte[10 + payload.Length];
            data[2] = 0;
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        /// <summary>
        /// The Sender is attached before the tuple is returned, so any send a test triggers lands
        /// in the capture. The device is returned too, for calls made at device level.
        /// </summary>
        private static (MRK980, Proc, CapturingTransport) NewDevice()
        {
            var device = new MRK980();
            var proc = (Proc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (device, proc, transport);
        }

        [Fact]
        public void ExtendedStatusIsSplitOverTheTwoReceivers()
        {
            var (_, proc, transport) = NewDevice();

            var payload = new List<byte>();
            // unit: nothing pending
            payload.AddRange(new byte[] { 0x00, 0x00 });
            // RX1: PLL locked, RSSI -60/-70, quality 40/50; A active, main out, battery valid,
            // talk sub-carrier, deviation 26214/32767, battery level 3 at 75 %
            payload.AddRange(new byte[] { 0x04, 0x00, 0xC4, 0xBA, 40, 50, 0x05, 0x03, 0x66, 0x66, 0xFF, 0x7F, 3, 75 });
            // RX2: scan data at 606125000 Hz
            payload.AddRange(new byte[] { 0x20, 0x00, 0xB0, 0xA6, 0, 0, 0xC8, 0xBB, 0x20, 0x24 });
            // second blocks: RX1 margins 9/8 and noise -90/-91, RX2 none of a known kind
            payload.AddRange(new byte[] { 0, 9, 8, 0xA6, 0xA5, 7 });

            // The payload is laid out as 2 unit bytes, 14 bytes for RX1, 10 bytes for RX2 and then
            // 6 bytes of second blocks, 32 bytes in all. One frame fills both receivers.
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext, payload.ToArray())));

            var rx1 = proc.Receivers[0].Status;
            Assert.True(rx1.Common.PllLocked);
            // 0xC4 and 0xBA are read as signed bytes: 196 - 256 = -60 and 186 - 256 = -70.
            Assert.Equal(new[] { -60, -70 }, rx1.Common.Rssi);
            Assert.Equal(new[] { 40, 50 }, rx1.Common.ChQuality);
            Assert.True(rx1.NoScan.RxA);
            Assert.True(rx1.NoScan.MainOutActive);
            Assert.Equal(SubCarrierIndex.Talk, rx1.NoScan.SubCarrierIndex);
            // 0x66,0x66 is 26214 and 0xFF,0x7F is 32767, both little-endian. The expected 100 and
            // 125 fit a scale where 32767 maps to 125: 26214 / 32767 × 125 ≈ 100.
            Assert.Equal(100, rx1.NoScan.AudioDevLevel);
            Assert.Equal(125, rx1.NoScan.AudioDevPeak);
            Assert.Equal(75, rx1.NoScan.TrasmitterBatteryPercentage);
            Assert.Equal(new[] { 9, 8 }, rx1.Common.ChMargin);
            // Noise bytes 0xA6 and 0xA5 read as signed give -90 and -91.
            Assert.Equal(new[] { -90, -91 }, rx1.Common.ChNoise);

            var rx2 = proc.Receivers[1].Status;
            Assert.True(rx2.Common.IsScanData);
            // 0xC8,0xBB,0x20,0x24 read little-endian is 0x2420BBC8, which is 606125000.
            Assert.Equal(606125000, rx2.Scan.Freq);
            // The unit bytes are 0, so nothing is pending and decoding the status must not send
            // any request.
            Assert.Empty(transport.Sent);
        }

        [Fact]
        public void DcAlarmThresholdIsWrittenThroughTheDataListInterface_AsTheDcPageDoes()
        {
            var (device, proc, transport) = NewDevice();

            ((IDataListSupported)device.MainProcessor).SendCmd_DataListWriteData(proc.Parameters[2], 12.5 * 1000);

            // Only the last frame is checked, because the write is the final thing sent.
            var sent = transport.Sent.Last();
            Assert.Equal((byte)NETv21Msg.Command.DataList_Data, sent.Header.Command);
            // The payload is the parameter address bytes followed by 12.5 × 1000 = 12500 as a
            // ushort (0x30D4).
            Assert.Equal(System.BitConverter.GetBytes(proc.Parameters[2].Address).Concat(System.BitConverter.GetBytes((ushort)12500)), sent.Payload);
        }

        [Fact]
        public void BridgedAnswerGoesToTheDeviceBehindTheBridge()
        {
            var (device, proc, _) = NewDevice();
            var remote = new RemoteDevice();
            // Attaches the device behind the bridge so that Net_Bridge replies have somewhere to
            // go.
            device.RemoteDevice = remote;

            // The raw bytes of this NETv2 answer become the payload of a NETv2.1 Net_Bridge reply.
            var answer = new NETv2Msg(new NETv2Msg.Hdr(1, 254, 5, 2, 0x40), NETv2Msg.Cmd.SQUELCH, new byte[] { 3, 4 });
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Net, NETv21Msg.Command.Net_Bridge, answer.Data)));

            // Exactly one message must reach the remote processor, and it must arrive parsed as a
            // NETv2Msg rather than as the outer frame.
            var bridged = Assert.IsType<NETv2Msg>(Assert.Single(((RemoteProc)remote.MainProcessor).Received));
            Assert.Equal(NETv2Msg.Cmd.SQUELCH, bridged.Command);
            Assert.Equal(new byte[] { 3, 4 }, bridged.Payload);

            // the bridge mode the unit reports is kept
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Net, NETv21Msg.Command.Net_Bridge_Enable, 2)));
            // A reported mode byte of 2 maps to EnabledService.
            Assert.Equal(BridgeEnableMode.EnabledService, device.BridgeEnableMode);
        }

        [Fact]
        public void ServiceCommandsAndBridgeModeBecomeTheirMessages()
        {
            var (device, proc, transport) = NewDevice();

            proc.SendCmd_WriteServiceCommandStartRmsRivelator();
            device.SendCmd_WriteBridgeEnable(BridgeEnableMode.EnabledNormal);

            // Two calls produce two frames, recorded in call order.
            Assert.Equal(2, transport.Sent.Count);
            var service = transport.Sent[0];
            Assert.Equal((byte)NETv21Msg.Group.Service, service.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Service_Command, service.Header.Command);
            // With no arguments, the start command carries only the command id followed by 1.
            Assert.Equal(new byte[] { (byte)ServiceCommand.RmsRivelator, 1 }, service.Payload);
            var bridge = transport.Sent[1];
            Assert.Equal((byte)NETv21Msg.Group.Net, bridge.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Net_Bridge_Enable, bridge.Header.Command);
            // EnabledNormal is sent as 1; the unit reporting 2 reads back as EnabledService.
            Assert.Equal(new byte[] { 1 }, bridge.Payload);
        }

        [Fact]
        public void ServiceCommandsOnAReceiverCarryTheReceiverAndTheirArguments()
        {
            var (_, proc, transport) = NewDevice();

            proc.SendCmd_WriteServiceCommandStartInternalGenerator(Rx.RX1, 24, 1000, -14.2f);
            proc.SendCmd_WriteServiceCommandStartRmsRivelator(Rx.RX2, 100, 2000, 100, 5);
            proc.SendCmd_WriteServiceCommandStopRmsRivelator(Rx.RX2);

            Assert.Equal(3, transport.Sent.Count);
            Assert.All(transport.Sent, m => Assert.Equal((byte)NETv21Msg.Command.Service_Command, m.Header.Command));
            var level = System.BitConverter.GetBytes(-14.2f);
            // The payload is the command id, 1 for start, receiver 0 (RX1 is zero-based on the
            // wire), 24 and 1000 as little-endian 32-bit ints (1000 = 0x03E8), and then the 4
            // bytes of the float -14.2.
            Assert.Equal(new byte[] { (byte)ServiceCommand.InternalGenerator, 1, 0, 24, 0, 0, 0, 0xE8, 0x03, 0, 0 }.Concat(level), transport.Sent[0].Payload);
            // RX2 is sent as 1, followed by 100, 2000 (0x07D0), 100 and 5, each as a little-endian
            // 32-bit int.
            Assert.Equal(new byte[] { (byte)ServiceCommand.RmsRivelator, 1, 1, 100, 0, 0, 0, 0xD0, 0x07, 0, 0, 100, 0, 0, 0, 5, 0, 0, 0 }, transport.Sent[1].Payload);
            // The stop command sends 0 in place of 1, then the receiver, and no arguments.
            Assert.Equal(new byte[] { (byte)ServiceCommand.RmsRivelator, 0, 1 }, transport.Sent[2].Payload);
        }

        [Fact]
        public void EmbeddedDataListGivesUserAndServiceParameters_AndADataReplySetsTheReceiversFrequency()
        {
            var (device, proc, _) = NewDevice();
            // These parameters exist straight after construction, with no reply received, so they
            // come from the embedded data list.
            Assert.True(proc.Parameters.ContainsKey(DataId.UserBasic.EXT_DC_ALARM_TH));
            Assert.True(proc.Receivers[1].ServiceParameters.ContainsKey(DataId.ServiceDomain.DC_CUT));
            Assert.True(device.IsServiceSupportedByTargetDevice);

            // address: domain 0, id 1047 (tuned frequency), index 1; then 606125000 Hz
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data,
                1, 0, 0x17, 0x04, 0xC8, 0xBB, 0x20, 0x24)));

            // The id bytes 0x17,0x04 read little-endian give 0x0417 = 1047. With index 1 only the
            // second receiver is retuned, and the value bytes give 606125000 as in the status
            // test.
            Assert.Equal(606125000, proc.Receivers[1].TunedFreq.FreqHz);
            // The first receiver keeps its default of 0.
            Assert.Equal(0, proc.Receivers[0].TunedFreq.FreqHz);
        }
    }
}
