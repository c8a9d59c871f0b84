using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MCR54;
using Xunit;

namespace SelvaVio.Tests
{
    /// <summary>
    /// Each test builds a fresh MCR54 and feeds its Proc hand-built NETv21 replies. It checks the
    /// unit and its four receivers.
    /// </summary>
    public class MCR54Tests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv21Msg> Sent = new List<NETv21Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                var m = (NETv21Msg)msg;
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv21Msg Reply(byte source, NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            // Only the header fields the processor reads are set. The one-byte length wraps above
            // 255.
            var data = new byte[10 + payload.Length];
            data[2] = source;
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        private static (Proc, CapturingTransport) NewProc()
        {
            var proc = (Proc)new MCR54().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void ExtendedStatusIsSplitOverTheFourReceivers()
        {
            var (proc, transport) = NewProc();
            var scanned = 0;
            // Counts ScanData events on RX2. Its frequency-scan block must raise it exactly once.
            proc.Receivers[1].ScanData += (s, e) => scanned++;

            var payload = new List<byte>();
            // RX1: no scan, PLL locked, RSSI -60/-70, quality 40/50, A active, battery valid,
            // deviation 26214/32767, battery level 3 at 75 %
            payload.AddRange(new byte[] { 0x04, 0x02, 0xC4, 0xBA, 40, 50, 0x01, 0x01, 0x66, 0x66, 0xFF, 0x7F, 3, 75 });
            // RX2: frequency scan (mode 1) at 606125000 Hz
            payload.AddRange(new byte[] { 0x30, 0x00, 0xB0, 0xA6, 0, 0, 0xC8, 0xBB, 0x20, 0x24 });
            // RX3: group scan (mode 2), errors pending
            payload.AddRange(new byte[] { 0x52, 0x00, 0xB0, 0xB0, 0, 0, 0, 0, 0, 0, 1, 2, 0 });
            // RX4: no scan, nothing set
            payload.AddRange(new byte[14]);

            // RSSI bytes are signed (0xC4 = -60, 0xB0 = -80). Deviation 26214/32767 = 0.8 gives
            // 100 of 125. RX2's C8 BB 20 24 is 0x2420BBC8 = 606125000 Hz, low byte first.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext, payload.ToArray())));

            var rx1 = proc.Receivers[0].Status;
            Assert.True(rx1.Common.PllLocked);
            Assert.Equal(LedColor.Green, rx1.Common.Led);
            Assert.Equal(new[] { -60, -70 }, rx1.Common.Rssi);
            Assert.Equal(new[] { 40, 50 }, rx1.Common.ChQuality);
            Assert.True(rx1.NoScan.RxA);
            Assert.True(rx1.NoScan.BatteryValid);
            Assert.Equal(100, rx1.NoScan.AudioDevLevel);
            Assert.Equal(125, rx1.NoScan.AudioDevPeak);
            Assert.Equal(75, rx1.NoScan.TrasmitterBatteryPercentage);

            var rx2 = proc.Receivers[1];
            Assert.Equal(RemoteScanMode.Frequency, rx2.Status.Common.RemoteScanMode);
            Assert.Equal(606125000, rx2.Status.Scan.Freq);
            Assert.Equal(1, scanned);
            Assert.Equal(606125000, rx2.EvalScanData.FreqHz);
            Assert.Equal(-80, rx2.EvalScanData.RssiA);

            Assert.Equal(RemoteScanMode.Group, proc.Receivers[2].Status.Common.RemoteScanMode);
            // The all-zero RX4 block decodes to defaults, PLL unlocked.
            Assert.False(proc.Receivers[3].Status.Common.PllLocked);

            // RX3 flagged pending errors: they are read from its own address (3)
            var read = Assert.Single(transport.Sent);
            // Only RX3 flags errors, so exactly one read is sent, to Receivers[2] at address 3.
            Assert.Equal(3, read.Header.Destination);
            Assert.Equal((byte)NETv21Msg.Command.System_Error, read.Header.Command);
        }

        [Fact]
        public void TuningAReceiverGoesToItsAddress()
        {
            var (proc, transport) = NewProc();

            // Receivers[1] is addressed 2, and the payload is group then channel.
            proc.Receivers[1].SendCmd_WriteTuneCh(3, 7);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(2, sent.Header.Destination);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_TunedCh, sent.Header.Command);
            Assert.Equal(new byte[] { 3, 7 }, sent.Payload);
        }

        [Fact]
        public void ReplyOfAnotherReceiverIsNotTakenByThisOne()
        {
            var (proc, _) = NewProc();

            // tuned channel reply from RX4 (address 4): group 5, channel 9, 606.125 MHz
            Assert.True(proc.HandleRxMsg(Reply(4, NETv21Msg.Group.Control, NETv21Msg.Command.Control_TunedCh, 5, 9, 0xB4, 0xFE, 0x24)));

            // Source 4 selects Receivers[3]. B4 FE 24 is 0x24FEB4 = 2424500 low byte first, and
            // times 250 Hz that gives 606125000.
            Assert.Equal(5, proc.Receivers[3].TunedChannel.Group);
            Assert.Equal(9, proc.Receivers[3].TunedChannel.Channel);
            Assert.Equal(606125000, proc.Receivers[3].TunedChannel.FreqHz);
            Assert.Equal(0, proc.Receivers[0].TunedChannel.Group);
        }

        [Fact]
        public void ConfigReplyGivesBandsAndBaseUnit()
        {
            var (proc, _) = NewProc();

            // 4 receivers, 6 groups, 32 channels, PLL step 25000 Hz, one band 470-608 MHz
            // (12-byte record), base BPA54, external supply
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config,
                4, 6, 32, 0xA8, 0x61, 1,
                0x80, 0xA1, 0x03, 0x1C, 0x00, 0x58, 0x3D, 0x24, 0, 0, 0, 0,
                3, 1)));

            // A8 61 is 0x61A8 = 25000. The band limits are 80 A1 03 1C = 0x1C03A180 = 470000000
            // and 00 58 3D 24 = 0x243D5800 = 608000000, all low byte first.
            Assert.Equal(25000, proc.Config.PllStep);
            Assert.Equal(1, proc.Config.BandsNum);
            Assert.Equal(470000000, proc.Config.Ranges[0].Min);
            Assert.Equal(608000000, proc.Config.Ranges[0].Max);
            Assert.Equal(BaseId.BPA54, proc.Config.BaseId);
            Assert.Equal(SupplySource.External, proc.Config.SupplySource);
        }

        [Fact]
        public void AutoStatusIsFollowedAndSwitchedOff()
        {
            var (proc, transport) = NewProc();

            // enabled, every 500 ms
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.Control, NETv21Msg.Command.Control_Autostatus, 1, 0xF4, 0x01)));
            // F4 01 is 0x01F4 = 500 ms, low byte first.
            Assert.True(proc.AutoStatus.Enabled);
            Assert.Equal(500, proc.AutoStatus.Period);

            proc.SendCmd_WriteAutoStatus(false);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(0, sent.Header.Destination);
            Assert.Equal((byte)NETv21Msg.Command.Control_Autostatus, sent.Header.Command);
            // The write goes to the unit at address 0 with the same layout as the reply: flag byte
            // then the two-byte period, all zero here.
            Assert.Equal(new byte[] { 0, 0, 0 }, sent.Payload);
        }

        [Fact]
        public void PresetIsSavedOnTheUnitAsUserPreset()
        {
            var (proc, transport) = NewProc();

            proc.SendCmd_PresetSave(2, "#3");

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(0, sent.Header.Destination);
            Assert.Equal((byte)NETv21Msg.Group.Prs, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Prs_Save, sent.Header.Command);
            // type User (0), index 2, the name padded with spaces to 16 characters
            Assert.Equal(new byte[] { 0, 2, (byte)'#', (byte)'3' }, sent.Payload.Take(4));
            // The payload is 2 bytes (type, index) plus the 16-character padded name.
            Assert.Equal(18, sent.Payload.Length);
            Assert.All(sent.Payload.Skip(4), b => Assert.Equal((byte)' ', b));
        }

        [Fact]
        public void EmbeddedDataListGivesUnitAndReceiverParameters_AndADataReplySetsTheReceiversName()
        {
            var (proc, _) = NewProc();
            Assert.True(proc.Parameters.ContainsKey(SeldeVo.ConfigSpecs.ParameterId.HpVolCh43));
            // Each receiver's parameter set holds the tuned-frequency id, next to the unit
            // parameters.
            Assert.All(proc.Receivers, rx => Assert.True(rx.Parameters.ContainsKey(Proc.uid_Tuning_Rx_TunedFreq)));

            // address: domain 0, id 1024 (name), index 2; then the 12 name bytes
            var payload = new List<byte> { 2, 0, 0x00, 0x04 };
            payload.AddRange(System.Text.Encoding.ASCII.GetBytes("Stage left\0\0"));
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, payload.ToArray())));

            // Index 2 selects Receivers[2], and the trailing NULs are cut from the name. Other
            // receivers keep an empty name.
            Assert.Equal("Stage left", proc.Receivers[2].Name.Value);
            Assert.Equal("", proc.Receivers[1].Name.Value);
        }
    }
}
