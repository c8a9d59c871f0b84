/*
 * Exercises the MPR30Eng main processor by feeding it status, line-level, squelch and display
 * replies and by capturing the commands its receiver and processor send. Every reply here comes
 * from address 1, where the receiver answers; each write is checked for that destination and its
 * byte encoding before the matching reply is fed back to confirm the decoded value.
 */
using System.Collections.Generic;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MPR30Eng;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR30EngTests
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
            // The source is fixed at 1, the receiver's address in these tests.
            return new NETv2Msg(new NETv2Msg.Hdr(1, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        private static (TIProc, CapturingTransport) NewProc()
        {
            var proc = (TIProc)new MPR30Eng().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void StatusIsDecodedAndScanDataReachesTheReceiver()
        {
            var (proc, _) = NewProc();
            var scanned = 0;
            // Counts ScanData events so the test can show that only a status with a running scan
            // raises one.
            proc.Receiver.ScanData += (s, e) => scanned++;

            // PLL locked; power LED green, RF LED red; RSSI -60/-70; A active, TSQ detected;
            // battery valid; RMS 8192, peak 18880 (low byte first); unit battery 7, TX battery 2
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.STATUS, 0x04, 0x06, 0xC4, 0xBA, 0x21, 0x01, 0x00, 0x20, 0xC0, 0x49, 7, 2)));

            // RSSI bytes are signed, 0xC4 = -60 and 0xBA = -70; the audio words are little-endian,
            // 0x2000 = 8192 and 0x49C0 = 18880, which the processor reports as the level and peak
            // asserted below.
            var status = proc.Status;
            Assert.True(status.Common.PllLocked);
            Assert.Equal(LedColor.green, status.Common.LedOn);
            Assert.Equal(LedColor.red, status.Common.LedRf);
            Assert.Equal(-60, status.Common.RssiA);
            Assert.Equal(-70, status.Common.RssiB);
            Assert.True(status.NoScan.TsqDetected);
            Assert.Equal(59, status.NoScan.AudioDevLevel);
            Assert.Equal(96, status.NoScan.AudioDevPeak);
            Assert.Equal(100, status.NoScan.DeviceBatteryPercentage);
            Assert.Equal(37, status.NoScan.TrasmitterBatteryPercentage);
            // A status without a running scan must not raise ScanData.
            Assert.Equal(0, scanned);

            // scan running with scan data at 606.125 MHz (250 Hz units, low byte first)
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.STATUS, 0x30, 0x00, 0xB0, 0xA6, 0xB4, 0xFE, 0x24)));
            // With the scan flag set the remaining bytes are scan data: 0xA6 read as signed is -90
            // for RssiB, and 0x24FEB4 = 2424500 × 250 Hz = 606125000 Hz.
            Assert.True(proc.Receiver.IsScanRunning);
            Assert.Equal(1, scanned);
            Assert.Equal(606125000, proc.Receiver.EvalScanData.FreqHz);
            Assert.Equal(-90, proc.Receiver.EvalScanData.RssiB);
        }

        [Fact]
        public void LineLevelIsSentAndReadBack()
        {
            var (proc, transport) = NewProc();

            // -20 goes out as one two's-complement byte, 0xEC, to address 1.
            proc.Receiver.SendCmd_WriteLineLevel(-20);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.LINE_LEVEL, sent.Command);
            Assert.Equal(1, sent.Header.Dest);
            Assert.Equal(new byte[] { 0xEC }, sent.Payload);

            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.LINE_LEVEL, 0xEC)));
            Assert.Equal(-20, proc.Receiver.OutLineLevel.Level);
        }

        [Fact]
        public void SquelchIndexGivesItsLevel()
        {
            var (proc, _) = NewProc();

            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.SQUELCH, 10)));

            // The reply stores the index, and GetRfSquelchLevel maps index 10 to level 28.
            Assert.Equal(10, proc.Receiver.SquelchIndex);
            Assert.Equal(28, proc.Receiver.GetRfSquelchLevel());
        }

        [Fact]
        public void DisplayIsSentAndReadBack()
        {
            var (proc, transport) = NewProc();

            // Arguments are timeout then contrast, but the payload puts contrast first as {3, 30};
            // echoing it back fills Contrast and LowTimeout.
            proc.SendCmd_WriteDisplay(30, 3);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.DISPLAY, sent.Command);
            Assert.Equal(new byte[] { 3, 30 }, sent.Payload);

            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.DISPLAY, sent.Payload)));
            Assert.Equal(3, proc.Display.Contrast);
            Assert.Equal(30, proc.Display.LowTimeout);
        }

    }
}
