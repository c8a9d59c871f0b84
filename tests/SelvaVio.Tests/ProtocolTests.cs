/*
 * Checks NETv2 and NETv21 framing without any link: messages are encoded to packets and decoded
 * back, with payloads that hold the reserved frame and escape bytes so byte stuffing is exercised.
 * Decode takes a buffer, a length and a start index that it advances, so the tests also check
 * where decoding stops. Further cases cover a 64-byte message, a frame with a bad checksum that
 * yields null while a good frame behind it still decodes, and a NETv21 frame whose XOR checksum
 * must match.
 */
using System.Linq;
using Norberio.Protocol;
using Xunit;

namespace SelvaVio.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void NetV2MessageSurvivesStuffingAndDecode()
        {
            // The payload holds both reserved bytes, WP_BOF and WP_ESC, so each must be escaped on
            // the wire.
            var payload = new byte[] { 0x01, NETv2Pkt.WP_BOF, NETv2Pkt.WP_ESC };
            var msg = NETv2Msg.Create(NETv2Msg.Cmd.SERIAL, 0x05, payload);
            var pkt = NETv2Pkt.Encode(msg, ProtocolType.NETv2);

            // 0xC0 and 0x7D travel escaped as 7D E0 and 7D 5D, after BOF, the six header bytes and the
            // payload's 0x01; the token counts up across the run, and a token that is escaped too takes a byte more
            var wire = pkt.Data.Take(pkt.Size).ToArray();
            // A header byte needs escaping if it equals WP_ESC or lies anywhere from WP_BOF
            // through WP_EOF, so the whole reserved range is counted, not just its two ends.
            int escapedInHeader = msg.Data.Take(6).Count(b => b == NETv2Pkt.WP_ESC || (b >= NETv2Pkt.WP_BOF && b <= NETv2Pkt.WP_EOF));
            Assert.Equal(new byte[] { 0x7D, 0xE0, 0x7D, 0x5D }, wire.Skip(8 + escapedInHeader).Take(4).ToArray());

            int start = 0;
            var back = new NETv2Pkt(ProtocolType.NETv2).Decode(wire, wire.Length, ref start) as NETv2Msg;
            Assert.NotNull(back);
            Assert.Equal(NETv2Msg.Cmd.SERIAL, back.Command);
            Assert.Equal(0x05, back.Header.Dest);
            Assert.Equal(msg.Header.Token, back.Header.Token);
            Assert.Equal(payload, back.Payload);
            // start ending at wire.Length shows Decode consumed every byte of the packet.
            Assert.Equal(wire.Length, start);
        }

        [Fact]
        public void NetV2FrameOfFullSizeIsDecoded()
        {
            // 57 payload bytes make a 64-byte message, so the rest of the message adds 7 bytes.
            var payload = Enumerable.Repeat((byte)0x11, 57).ToArray();
            var msg = NETv2Msg.Create(NETv2Msg.Cmd.SERIAL, 0x05, payload);
            var pkt = NETv2Pkt.Encode(msg, ProtocolType.NETv2);

            int start = 0;
            var back = new NETv2Pkt(ProtocolType.NETv2).Decode(pkt.Data, pkt.Size, ref start) as NETv2Msg;
            Assert.NotNull(back);
            Assert.Equal(64, back.Data.Length);
            Assert.Equal(payload, back.Payload);
        }

        [Fact]
        public void NetV2FrameWithBadChecksumIsSkipped()
        {
            var good = NETv2Msg.Create(NETv2Msg.Cmd.ID, 0x01, new byte[] { 0x10 });
            var bad = (byte[])good.Data.Clone();
            // Flipping all bits of the last message byte makes the checksum fail.
            bad[bad.Length - 1] ^= 0xFF;

            // Encode also accepts raw bytes, so the corrupted array gets valid framing around
            // contents that don't verify.
            var badPkt = NETv2Pkt.Encode(bad, ProtocolType.NETv2);
            var goodPkt = NETv2Pkt.Encode(good, ProtocolType.NETv2);
            var wire = badPkt.Data.Take(badPkt.Size).Concat(goodPkt.Data.Take(goodPkt.Size)).ToArray();

            var decoder = new NETv2Pkt(ProtocolType.NETv2);
            int start = 0;
            // With the length limited to badPkt.Size, Decode sees only the bad frame and returns
            // null; the next call starts again at 0 with the whole wire on the same decoder and
            // gets the good frame behind it.
            Assert.Null(decoder.Decode(wire, badPkt.Size, ref start));
            start = 0;
            var back = decoder.Decode(wire, wire.Length, ref start) as NETv2Msg;
            Assert.NotNull(back);
            Assert.Equal(good.Data, back.Data);
        }

        [Fact]
        public void NetV21MessageSurvivesStuffingAndDecode()
        {
            // WP_EOF as the first payload byte checks escaping under NETv21.
            var payload = new byte[] { NETv2Pkt.WP_EOF, 0x22 };
            var msg = NETv21Msg.Create(NETv21Msg.Group.Control, NETv21Msg.Command.Control_Blink, 0x03, payload);
            var pkt = NETv2Pkt.Encode(msg, ProtocolType.NETv21);

            int start = 0;
            var back = new NETv2Pkt(ProtocolType.NETv21).Decode(pkt.Data, pkt.Size, ref start) as NETv21Msg;
            Assert.NotNull(back);
            Assert.Equal((byte)NETv21Msg.Group.Control, back.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_Blink, back.Header.Command);
            Assert.Equal(0x03, back.Header.Destination);
            // No source is passed to Create, yet PC_SRC_AD comes back, so Create fills it in.
            Assert.Equal(NetMsg.PC_SRC_AD, back.Source);
            Assert.Equal(msg.Header.Token, back.Header.Token);
            Assert.Equal(payload, back.Payload);
            Assert.Equal("[02|01]: Blink", NETv21Msg.GetActionDescr(this, back));
        }

        [Fact]
        public void NetV21XorChecksumMustMatch()
        {
            // checksum, protocol (0x40 = XOR), source, destination, token, status (0x40 = ack),
            // group, command, size 1 (little-endian), payload 0xAA.
            // XOR of bytes 1..10: 40^01^FE^07^40^00^03^01^00^AA = 0x50
            var frame = new byte[] { 0x50, 0x40, 0x01, 0xFE, 0x07, 0x40, 0x00, 0x03, 0x01, 0x00, 0xAA };

            var ack = NETv21Msg.CreateFromStream(frame, frame.Length);
            Assert.NotNull(ack);
            Assert.True(ack.IsCmdAck);
            Assert.Equal(NetMsg.RespCode.OK, ack.ResponseCode);

            // Raising the checksum by one breaks the XOR match, so CreateFromStream rejects the
            // frame with null.
            frame[0] = 0x51;
            Assert.Null(NETv21Msg.CreateFromStream(frame, frame.Length));
        }
    }
}
