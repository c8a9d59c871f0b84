/*
 * Tests the MPR50Ifb processor's reply decoding and settings writes through a capturing sender.
 * Status replies with pending flags make the processor fetch errors and events at once; audio
 * settings replies fill Balance and VolumeLock, and their writes use the same signed-byte
 * encoding. The receiver band from a configuration reply drives frequency range checks and
 * channel-memory limits, and unknown or refused replies are reported through ErrorResponse as
 * UNHANDLED_CMD.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MPR50Ifb;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR50IfbTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv2Msg> Sent = new List<NETv2Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                Sent.Add((NETv2Msg)msg);
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv2Msg Reply(NETv2Msg.Cmd cmd, params byte[] payload)
        {
            return new NETv2Msg(new NETv2Msg.Hdr(1, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        /// <summary>
        /// The Sender is set here because status handling sends ERRORS and EVENTS requests as soon
        /// as flags are pending.
        /// </summary>
        private static TIProc CreateProc(CapturingTransport transport)
        {
            var proc = (TIProc)new MPR50Ifb().MainProcessor;
            proc.Sender = new Sender(transport);
            return proc;
        }

        [Fact]
        public void StatusAndAudioRepliesAreDecoded_AndSettingsAreSent()
        {
            var transport = new CapturingTransport();
            var proc = CreateProc(transport);

            // events and errors pending, receiver A, RSSI -60/-70 dBuV, audio level 40, peak 55
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.STATUS, 0x43, 0x00, 0x00, 0xC4, 0xBA, 40, 55, 7)));
            // 0xC4 and 0xBA are signed RSSI -60 and -70 dBuV; the pending flags in the first byte
            // queue ERRORS before EVENTS.
            Assert.True(proc.Status.RxA);
            Assert.Equal(-60, proc.Status.RssiA);
            Assert.Equal(55, proc.Status.NoScan.AudioDevPeak);
            // pending errors and events are fetched at once
            Assert.Equal(new[] { NETv2Msg.Cmd.ERRORS, NETv2Msg.Cmd.EVENTS }, transport.Sent.Select(m => m.Command).ToArray());

            // OUT_MODE 1 is what makes IsBalanceEnabled true; the balance byte 0xFD is -3.
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.OUT_MODE, 1)));
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.BALANCE, 0xFD)));
            Assert.True(proc.IsBalanceEnabled);
            Assert.Equal(-3, proc.Balance.Value);
            // Volume-lock bytes are signed: 0xF6 = -10 maximum, 0xEC = -20 fixed.
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.PANEL_CFG, (byte)NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK, 0xF6, 0xEC)));
            Assert.Equal(-10, proc.VolumeLock.MaxVolume);
            Assert.Equal(-20, proc.VolumeLock.FixedVolume);

            transport.Sent.Clear();
            proc.SendCmd_WriteBalance(-3);
            proc.SendCmd_WritePanelCfgVolLock(-10, -20);
            // -6 as a 16-bit two's-complement gain is 0xFFFA, sent low byte first as 0xFA, 0xFF
            // after band HIGH = 1.
            proc.SendCmd_WriteEq(Eq2B.Band.HIGH, -6);

            Assert.Equal(new byte[] { 0xFD }, transport.Sent[0].Payload);
            Assert.Equal(NETv2Msg.Cmd.PANEL_CFG, transport.Sent[1].Command);
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK, 0xF6, 0xEC }, transport.Sent[1].Payload);
            // band, then the gain low byte first
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.EQ_BAND, 1, 0xFA, 0xFF }, transport.Sent[2].Payload);

            // Balance 10 is out of range, so InvalidParamException is thrown before anything is
            // queued and the count stays at 3.
            Assert.Throws<InvalidParamException>(() => proc.SendCmd_WriteBalance(10));
            Assert.Equal(3, transport.Sent.Count);
        }

        [Fact]
        public void ReceiverBandAfterConfigGivesScanRangeAndChannelMemoryLimits()
        {
            var proc = CreateProc(new CapturingTransport());

            // 1 receiver, 4 groups of 16 channels
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.CONFIG, 1, 4, 16, 0)));
            // 470..790 MHz, 25 kHz step, little endian
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.RXCONFIG, 0xD6, 0x01, 0x16, 0x03, 0xA8, 0x61)));

            // RXCONFIG words are little-endian: 0x01D6 = 470 MHz, 0x0316 = 790 MHz, 0x61A8 = 25000
            // Hz step. The lower edge 470000000 Hz is in range, one hertz above 790 MHz is not.
            Assert.Equal(790, proc.Receiver.RxConfig.MaxFreqMHz);
            Assert.True(proc.IsFreqInRange(470000000));
            Assert.False(proc.IsFreqInRange(790000001));
            // Channel-memory limits come from the same band: minimum 470000000 Hz and a 25000 Hz
            // PLL step.
            Assert.Equal(470000000, proc.ChMemValidationData.MinFreqHz);
            Assert.Equal(25000, proc.ChMemValidationData.PllSteHz);
        }

        [Fact]
        public void UnknownAndRefusedRepliesAreReported()
        {
            var proc = CreateProc(new CapturingTransport());
            var errors = new List<Msg.ParseError>();
            proc.ErrorResponse += (s, e) => errors.Add(e.ParseError);

            // FAN_MOD has no handler in this processor, so HandleRxMsg returns false and reports
            // UNHANDLED_CMD.
            Assert.False(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.FAN_MOD, 0, 1)));
            // status 0x47: not supported
            Assert.False(proc.HandleRxMsg(new NETv2Msg(new NETv2Msg.Hdr(1, 254, 0, 1, 0x47), NETv2Msg.Cmd.BALANCE, new byte[] { 2 })));

            // The 0x47 BALANCE reply is reported with the same UNHANDLED_CMD code, and Balance
            // keeps its default 0.
            Assert.Equal(new[] { Msg.ParseError.UNHANDLED_CMD, Msg.ParseError.UNHANDLED_CMD }, errors.ToArray());
            Assert.Equal(0, proc.Balance.Value);
        }
    }
}
