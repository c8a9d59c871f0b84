/*
 * Tests the MFL unit's FSProc using NETv2 replies built in memory. NewDevice sends a CONFIG reply
 * that makes slot 1 a transmitter and slot 2 a receiver, then clears the captured messages. Each
 * test therefore sees only what its own replies trigger. The tests check how an extended status is
 * divided among the configured channels, which follow-up reads it sends, and how a gain write is
 * gated by channel state and clipped to the channel's real range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MFL;
using Xunit;

namespace SelvaVio.Tests
{
    public class MFLTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv2Msg> Sent = new List<NETv2Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                // Keeps the sent instance itself.
                Sent.Add((NETv2Msg)msg);
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv2Msg Reply(byte source, NETv2Msg.Cmd cmd, params byte[] payload)
        {
            // The header carries the source, destination 254, the payload length and a fixed flag
            // byte; the command is passed alongside the header.
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        /// <summary>
        /// A unit whose slot 1 is a transmitter and slot 2 a receiver (slots 3 and 4 unused).
        /// </summary>
        private static (MFL, FSProc, CapturingTransport) NewDevice()
        {
            var device = new MFL();
            var proc = (FSProc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            // CONFIG must come first, because the channels and their links exist only after it.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.CONFIG, 1, 0, 2, 2, 1, 1, 0, 0, 0, 0, 0, 0)));
            transport.Sent.Clear();
            return (device, proc, transport);
        }

        [Fact]
        public void ExtendedStatusIsSplitOverTheConfiguredChannels()
        {
            var (device, proc, transport) = NewDevice();
            Assert.Equal(1, proc.TxNum);
            Assert.Equal(1, proc.RxNum);

            // The payload is the unit block followed by one block per configured channel in slot
            // order. Slots 3 and 4 are unused, so nothing follows the RX block.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.STATUS_EXT,
                // unit: errors pending; fan 1 and AC LEDs on
                0x04, 0x05,
                // TX: on, LED on, RF -2.00, gain out of nominal range, booster 12.50 V 300 mA
                0x01, 0x01, 0xFF, 0x38, 0x02, 0x04, 0xE2, 0x01, 0x2C,
                // RX: on with events pending, RF 1.00, optical power low at -12.34
                0x09, 0x00, 0x00, 0x64, 0x04, 0xFB, 0x2E)));

            Assert.True(proc.Status.ErrorsPending);
            Assert.True(proc.Status.LedAC);
            var tx = (OptChTx)device.GetLink(FSProc.Link.Link1);
            var txStatus = (OptChTx.TxStatus)tx.Status;
            Assert.True(txStatus.On);
            Assert.Equal(-2.0, txStatus.RFLevel);
            Assert.True(txStatus.GainOutOfNominalRange);
            Assert.Equal(12.5, txStatus.BoostVoltage);
            Assert.Equal(300, txStatus.BoostCurrent);
            var rxStatus = (OptChRx.RxStatus)device.GetLink(FSProc.Link.Link2).Status;
            Assert.True(rxStatus.EventsPending);
            Assert.True(rxStatus.OpticalPwrLowAlarm);
            Assert.Equal(-12.34, rxStatus.OpticalRxPower);
            // Slot 3 was left unused by CONFIG, so it has no link.
            Assert.Null(device.GetLink(FSProc.Link.Link3));

            // the unit's errors are read from it, the receiver's events from the receiver
            Assert.Equal(new[] { (NETv2Msg.Cmd.ERRORS, (byte)0), (NETv2Msg.Cmd.EVENTS, (byte)2) },
                transport.Sent.Select(m => (m.Command, m.Header.Dest)).ToArray());
        }

        [Fact]
        public void GainIsWrittenOnlyOnAnActiveChannelWithinItsRealRange()
        {
            var (device, proc, transport) = NewDevice();
            var tx = device.GetLink(FSProc.Link.Link1);

            // With no LINK_ACTIVATE reply yet the channel counts as off. The write throws, and the
            // Single below confirms nothing was sent.
            var ex = Assert.Throws<Exception>(() => tx.SendCmd_LinkWriteGain(10));
            Assert.Equal("Parameter modifiable only when channel is ON.", ex.Message);

            // The activation reply from address 1 marks Link1 on.
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.LINK, (byte)NETv2Msg.SubCmd.LINK_ACTIVATE, 1)));
            // nominal -10.0..20.0 dB, real -15.0..15.0 dB, in tenths, high byte first
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.LINK, (byte)NETv2Msg.SubCmd.LINK_GAIN_RANGE,
                0xFF, 0x9C, 0x00, 0xC8, 0xFF, 0x6A, 0x00, 0x96)));
            Assert.Equal(15.0, tx.GainRanges.RealMax);

            // 20 dB is above the real maximum of 15.0. The value sent is 150 tenths, the real
            // maximum, written high byte first as 0x00, 0x96.
            tx.SendCmd_LinkWriteGain(20);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.LINK, sent.Command);
            Assert.Equal(1, sent.Header.Dest);
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.LINK_GAIN, 0x00, 0x96 }, sent.Payload);
        }
    }
}
