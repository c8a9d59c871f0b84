/*
 * Checks the MPR51Eng main processor against hand-built NETv2 replies and the commands it sends.
 * Each test makes a fresh processor whose Sender wraps a CapturingTransport. It then either feeds
 * replies through HandleRxMsg or calls a SendCmd method. Finally it asserts on the decoded status,
 * the frequency limits or the captured messages.
 */
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MPR51Eng;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR51EngTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            /// <summary>
            /// Every message passed to Send, in call order; Assert.Single on this list proves that
            /// exactly one command went out.
            /// </summary>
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
            // The header's length byte is set from the payload, and the other header values are
            // the same for every reply here; the byte cast limits a payload to 255 bytes.
            return new NETv2Msg(new NETv2Msg.Hdr(1, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        private static (TIProc, CapturingTransport) NewProc()
        {
            // MainProcessor is cast to TIProc to reach its SendCmd and status members; Sender is
            // set before any call so every outgoing command lands in the capture list.
            var proc = (TIProc)new MPR51Eng().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void StatusGivesLedsRssiDeviationAndBatteryAndReadsPendingErrors()
        {
            var (proc, transport) = NewProc();

            // errors pending; led on red, rf green; rssi -80/-60; rx A+B; battery valid in tenths;
            // rms 0, peak 9440; device battery 80, transmitter level 7
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.STATUS,
                0x02, 0x09, 0xB0, 0xC4, 0x03, 0x05, 0, 0, 0xE0, 0x24, 80, 7)));

            Assert.True(proc.Status.Common.ErrorsPending);
            Assert.Equal(LedColor.Red, proc.Status.Common.LedOn);
            Assert.Equal(LedColor.Green, proc.Status.Common.LedRf);
            // The RSSI bytes 0xB0 and 0xC4, read as signed bytes, give -80 and -60.
            Assert.Equal(-80, proc.Status.Common.RssiA);
            Assert.Equal(-60, proc.Status.Common.RssiB);
            Assert.True(proc.Status.NoScan.RxB);
            // The peak 9440 comes from bytes 0xE0, 0x24 read low byte first; the test expects it
            // shown as 48.
            Assert.Equal(48, proc.Status.NoScan.AudioDevPeak);
            Assert.Equal(80, proc.Status.NoScan.DeviceBatteryLevel);
            // A transmitter level of 7 in tenths becomes 70 percent.
            Assert.Equal(70, proc.Status.NoScan.TrasmitterBatteryPercentage);
            // With errors pending, handling the status makes the processor send exactly one ERRORS
            // read.
            Assert.Equal(NETv2Msg.Cmd.ERRORS, Assert.Single(transport.Sent).Command);
        }

        [Fact]
        public void ReceiverBandSetsChannelMemoryLimitsOnceConfigIsKnown()
        {
            var (proc, _) = NewProc();

            // 1 receiver, 2 groups of 3 channels
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.CONFIG, 1, 2, 3)));
            // 470..790 MHz, 25 kHz step
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.RXCONFIG, 0xD6, 0x01, 0x16, 0x03, 0xA8, 0x61)));

            // CONFIG is handled before RXCONFIG, the order the test name requires. The 3 channels
            // per group come from CONFIG's third byte.
            Assert.Equal(3, proc.DeviceConfig.ChMemChannels);
            // RXCONFIG carries 16-bit values with the low byte first: 0xD6, 0x01 is 470 and 0x16,
            // 0x03 is 790, in MHz.
            Assert.Equal(790, proc.Receiver.RxConfig.MaxFreqMHz);
            Assert.Equal(470000000, proc.ChMemValidationData.MinFreqHz);
            // The upper limit is inclusive: 790000000 Hz is in range and 800000000 Hz is not.
            Assert.True(proc.IsFreqInRange(790000000));
            Assert.False(proc.IsFreqInRange(800000000));
        }

        [Fact]
        public void DisplayOffTimeoutIsSentInTenSecondUnits()
        {
            var (proc, transport) = NewProc();

            proc.SendCmd_WriteDisplayOffTimeout(120);
            // 125 s is not a multiple of 10, so it throws InvalidParamException; the single
            // capture below shows that nothing was sent for it.
            Assert.Throws<InvalidParamException>(() => proc.SendCmd_WriteDisplayOffTimeout(125));

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.DISPLAY_OFF_TIMEOUT, sent.Command);
            // 120 s counted in 10 s units gives the single payload byte 12.
            Assert.Equal(new byte[] { 12 }, sent.Payload);
        }
    }
}
