/*
 * Checks that the NetV2 and NetV21 command senders turn each call into exactly one message with
 * the expected command, payload bytes and priority, and that FreqRange reads band limits from a
 * payload. Each sender is built over a Sender that wraps CapturingTransport, so the test reads the
 * message and priority the sender handed over. NETv21 messages are re-parsed from their raw Data
 * bytes so their header and payload fields can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
            /// <summary>
            /// Holds one pair per Send call, in call order. Assert.Single in the tests therefore
            /// also proves that a command produced exactly one send.
            /// </summary>
            public readonly List<KeyValuePair<Msg, CommMgr.TxPriorityLevel>> Sent = new List<KeyValuePair<Msg, CommMgr.TxPriorityLevel>>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                Sent.Add(new KeyValuePair<Msg, CommMgr.TxPriorityLevel>(msg, priority));
            }

            /// <summary>
            /// Only returns a constant. It reports NETV2 whichever sender is under test.
            /// </summary>
            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        [Fact]
        public void NetV2ChannelWriteCarriesFrequencyIn250HzUnitsAtLowPriority()
        {
            var transport = new CapturingTransport();
            // Little endian decides the byte order of multi-byte fields in the payload, here the
            // three frequency bytes.
            var sender = new NetV2CmdSender(new Sender(transport), 0x03, WDevice.Endianness.Little);

            // flag bits above the two low ones are dropped; 470.125 MHz = 1880500 units = 0x1CB1B4, low byte first
            sender.SendCmd_WriteCh(2, 9, 0xFF, 470.125);

            var sent = Assert.Single(transport.Sent);
            var msg = Assert.IsType<NETv2Msg>(sent.Key);
            Assert.Equal(NETv2Msg.Cmd.MEMCHANNEL, msg.Command);
            // The payload is the two channel arguments as given, the masked flag byte 0xFF & 0x03
            // = 0x03, then the frequency in three bytes.
            Assert.Equal(new byte[] { 2, 9, 0x03, 0xB4, 0xB1, 0x1C }, msg.Payload);
            Assert.Equal(CommMgr.TxPriorityLevel.Low, sent.Value);
        }

        [Fact]
        public void NetV2CommandOverNetV21TravelsInNetv2Group()
        {
            var transport = new CapturingTransport();
            // The trailing true makes this NetV2 sender emit a NETv21Msg, as the IsType assertion
            // below requires.
            var sender = new NetV2CmdSender(new Sender(transport), 0x01, WDevice.Endianness.Big, true);

            sender.SendCmd_WriteSelectNr(NR.A_ENR);

            var sent = Assert.IsType<NETv21Msg>(Assert.Single(transport.Sent).Key);
            // The captured object is rebuilt from its raw bytes, so the check covers the header as
            // it would go on the wire.
            var msg = new NETv21Msg(sent.Data, sent.Data.Length);
            Assert.Equal((byte)NETv21Msg.Group.Netv2, msg.Header.Group);
            Assert.Equal((byte)NETv2Msg.Cmd.NRSYSTEM, msg.Header.Command);
            // Both payload bytes are single bytes, so the big-endian setting has no effect on
            // them.
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.NRSYSTEM_SELECT, (byte)NR.A_ENR }, msg.Payload);
        }

        [Fact]
        public void NetV21EmptyChannelNameIsPaddedSoTheCompanderKeepsItsPlace()
        {
            var transport = new CapturingTransport();
            var sender = new NetV21CmdSender(new Sender(transport), 0x01, WDevice.Endianness.Little);

            // channel, a 12-byte name field of spaces, then the compander byte
            sender.SendCmd_WriteChNameExp(3, "", 1);

            var sent = Assert.IsType<NETv21Msg>(Assert.Single(transport.Sent).Key);
            var msg = new NETv21Msg(sent.Data, sent.Data.Length);
            // The expected payload is 14 bytes: the channel, 12 spaces for the empty name, then
            // the compander. Without the padding the compander would shift into the name field.
            Assert.Equal(new byte[] { 3 }.Concat(Enumerable.Repeat((byte)' ', 12)).Concat(new byte[] { 1 }), msg.Payload);
        }

        [Fact]
        public void NetV21DataListFloatWriteKeepsFractionAndSign()
        {
            var list = new SeldeVo.DataList.DataList(WDevice.Device.PFLX);
            // A minimal data list: domain 1 holds one read-write float32 parameter with id 5,
            // which Domains[1].Parameters[5] looks up below.
            list.LoadFromXml(new MemoryStream(Encoding.UTF8.GetBytes(
                "<data_list><parameters><domain id=\"1\" name=\"audio\">"
                + "<parameter id=\"5\" name=\"gain\" type=\"float32\" access=\"rw\"/></domain></parameters></data_list>")), null);
            var transport = new CapturingTransport();
            var sender = new NetV21CmdSender(new Sender(transport), 0x02, WDevice.Endianness.Little);

            // The value is passed as a double. The parameter's float32 type decides how it is
            // encoded.
            sender.SendCmd_DataListWriteData(list.Domains[1].Parameters[5], -2.5);

            var sent = Assert.IsType<NETv21Msg>(Assert.Single(transport.Sent).Key);
            var msg = new NETv21Msg(sent.Data, sent.Data.Length);
            Assert.Equal(8, msg.Payload.Length);
            // The float is read from offset 4 in little-endian order, the order the sender was
            // built with. -2.5 is exact in float32, so sign and fraction must survive unchanged.
            // The first four bytes are not checked here.
            Assert.Equal(-2.5f, BitConverter.ToSingle(msg.Payload, 4));
        }

        [Fact]
        public void ConfigBandsInMhzAreKeptInHz()
        {
            // two 16-bit big endian limits: 470 and 790 MHz
            var band = new FreqRange(WDevice.Endianness.Big, FreqRange.Unit.MHz);
            // Offset 1 skips the leading 0xAA. 0x01D6 = 470 and 0x0316 = 790; the MHz unit scales
            // them to 470000000 and 790000000 Hz.
            band.SetFromPayload(new byte[] { 0xAA, 0x01, 0xD6, 0x03, 0x16 }, 1);

            Assert.Equal(470000000, band.Min);
            Assert.Equal(790000000, band.Max);
            // The upper limit itself is inside the range and one hertz above it is not, so the
            // check is inclusive.
            Assert.True(band.IsFreqInRange(790000000));
            Assert.False(band.IsFreqInRange(790000001));
        }
    }
}
