/*
 * Tests the MPR50Iem receiver path: a STATUS reply is decoded into flags, LED colours and battery
 * charge and, once a walk test has started, is also handed out as a walk-test sample. A second
 * test writes the pilot-squelch setting for one mode and feeds the same bytes back as the reply,
 * checking that only that mode's pilot-tone value changes.
 */
using System.Collections.Generic;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MPR50Iem;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR50IemTests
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

        private static (TIProc, CapturingTransport) NewProc()
        {
            var proc = (TIProc)new MPR50Iem().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void StatusIsDecodedAndFeedsTheWalkTest()
        {
            var (proc, transport) = NewProc();
            var samples = new List<WalkTestDataItem>();
            proc.Receiver.SampleDataReceived += (s, e) => samples.Add(e.Data);
            // Starting the walk test sends the detector write first; after that each status reply
            // is raised as a SampleDataReceived sample.
            proc.Receiver.StartWalkTest(RssiDetector.Detector.Peak);

            // PLL locked, A active; line out off by squelch, stereo; LEDs on blue, audio green,
            // top red; RSSI -60/-70; deviation 80/95; battery 7 (70 %)
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.STATUS, 0x44, 0x09, 0x1B, 0xC4, 0xBA, 80, 95, 7)));

            // 0xC4 and 0xBA are signed RSSI -60 and -70, and the last byte 7 is reported as 70 %
            // charge.
            var status = proc.Status;
            Assert.True(status.PllLocked);
            Assert.True(status.RxA);
            Assert.Equal(LineOut.OffSquelch, status.LineOut);
            Assert.Equal(RxSigType.Stereo, status.RxSigType);
            Assert.Equal(LedColor.Blue, status.LedOn);
            Assert.Equal(LedColor.Green, status.LedAudio);
            Assert.Equal(LedColor.Red, status.LedTop);
            Assert.Equal(70, status.NoScan.BatteryCharge);

            // the walk test started by writing the detector, then took the status as a sample
            Assert.Equal(NETv2Msg.Cmd.DETECTOR, Assert.Single(transport.Sent).Command);
            // The sample carries RssiA and the peak deviation 95 taken from that same status.
            var sample = Assert.Single(samples);
            Assert.Equal(-60, sample.RssiA);
            Assert.Equal(95, sample.AudioDevPeak);
        }

        [Fact]
        public void PilotToneOfAModeIsSentAndReadBack()
        {
            var (proc, transport) = NewProc();

            // The payload is the subcommand, the mode byte (IFB goes out as 1) and the flag as 0
            // or 1.
            proc.Receiver.SendCmd_WriteRfSettingsPilotSquelch(IemIfb.Mode.IFB, true);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.RF_SETTINGS, sent.Command);
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.RF_SETTINGS_PILOT_SQUELCH, 1, 1 }, sent.Payload);

            // The reply reuses the write's own bytes, so encoding and decoding must agree;
            // PilotTone for mode A keeps its false value.
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.RF_SETTINGS, sent.Payload)));
            Assert.True(proc.Receiver.PilotTone[IemIfb.Mode.IFB].Value);
            Assert.False(proc.Receiver.PilotTone[IemIfb.Mode.A].Value);
        }
    }
}
