/*
 * Drives the MCR54_Dual main processor with no device attached. Each test builds a Proc whose
 * Sender wraps a CapturingTransport. It feeds the Proc hand-built NETv21 replies through
 * HandleRxMsg, then checks two things: what state the replies leave on the unit and its two
 * receivers, and what messages the processor sends back. A reply from source 1 or 2 is handled by
 * Receivers[0] or Receivers[1]. A reply from source 0 is divided or routed by its payload.
 * Outgoing traffic is only ever read from the transport's Sent list, so a test that expects
 * silence asserts that the list is empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MCR54_Dual;
using Xunit;

namespace SelvaVio.Tests
{
    public class MCR54DualTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            /// <summary>
            /// Filled in send order, so tests can index it to check ordering; tests clear it
            /// between phases.
            /// </summary>
            public readonly List<NETv21Msg> Sent = new List<NETv21Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                // The cast throws if the processor sends anything other than a NETv21Msg, and that
                // fails the test.
                var m = (NETv21Msg)msg;
                // Stores a new message built from the sent one's data and length, not the sent
                // instance.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// Builds a reply as a raw frame: a 10-byte header followed by the payload. Byte 2 is the
        /// source address, byte 3 is fixed at 254, bytes 6 and 7 are the group and command, and
        /// byte 8 is the payload length, which must fit in one byte. The other header bytes stay
        /// zero.
        /// </summary>
        private static NETv21Msg Reply(byte source, NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            var data = new byte[10 + payload.Length];
            data[2] = source;
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        /// <summary>
        /// Every test gets a fresh processor. The Sender must be set before any reply that makes
        /// the processor send, such as the System_Event reply below.
        /// </summary>
        private static (Proc, CapturingTransport) NewProc()
        {
            var proc = (Proc)new MCR54_Dual().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void ExtendedStatusIsSplitOverTheTwoReceivers()
        {
            var (proc, transport) = NewProc();
            var scanned = 0;
            // Counts ScanData events of the second receiver; the status below must raise it
            // exactly once.
            proc.Receivers[1].ScanData += (s, e) => scanned++;

            var payload = new List<byte>();
            // unit: nothing pending
            payload.AddRange(new byte[] { 0x00, 0x00 });
            // RX1: powered, PLL locked, green LED, RSSI -60/-70, quality 40/50; A active, out of
            // band, battery valid, deviation 26214/32767, battery level 3 at 75 %
            payload.AddRange(new byte[] { 0x84, 0x02, 0xC4, 0xBA, 40, 50, 0x09, 0x01, 0x66, 0x66, 0xFF, 0x7F, 3, 75 });
            // RX2: frequency scan at 606125000 Hz, RSSI -80/-90
            payload.AddRange(new byte[] { 0x20, 0x00, 0xB0, 0xA6, 0, 0, 0xC8, 0xBB, 0x20, 0x24 });

            // Source 0 with System_Status_Ext. One payload carries the unit block, then the RX1
            // block, then the RX2 block, and the processor slices it in that order.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext, payload.ToArray())));

            var rx1 = proc.Receivers[0].Status;
            Assert.True(rx1.Common.PoweredOn);
            Assert.True(rx1.Common.PllLocked);
            Assert.Equal(LedColor.Green, rx1.Common.Led);
            Assert.Equal(new[] { -60, -70 }, rx1.Common.Rssi);
            Assert.True(rx1.NoScan.RxA);
            Assert.True(rx1.NoScan.RxOutOfBand);
            Assert.Equal(100, rx1.NoScan.AudioDevLevel);
            Assert.Equal(125, rx1.NoScan.AudioDevPeak);
            Assert.Equal(75, rx1.NoScan.TrasmitterBatteryPercentage);

            var rx2 = proc.Receivers[1];
            Assert.Equal(RemoteScanMode.Frequency, rx2.Status.Common.RemoteScanMode);
            Assert.Equal(606125000, rx2.Status.Scan.Freq);
            // The scan-mode status of RX2 raises ScanData once, and EvalScanData takes the scan
            // frequency and the first RSSI value, -80.
            Assert.Equal(1, scanned);
            Assert.Equal(606125000, rx2.EvalScanData.FreqHz);
            Assert.Equal(-80, rx2.EvalScanData.RssiA);
            // Decoding a status must not make the processor send anything.
            Assert.Empty(transport.Sent);
        }

        [Fact]
        public void ReplyOfAReceiverGoesToThatReceiver_AndItsTuningIsSentToItsAddress()
        {
            var (proc, transport) = NewProc();

            // tuned channel reply of RX2 (address 2): group, channel, frequency
            Assert.True(proc.HandleRxMsg(Reply(2, NETv21Msg.Group.Control, NETv21Msg.Command.Control_TunedCh, 5, 9, 0, 0, 0)));
            // Source 2 routes the tuned-channel reply to Receivers[1]; Receivers[0] keeps its
            // default group 0.
            Assert.Equal(5, proc.Receivers[1].TunedChannel.Group);
            Assert.Equal(9, proc.Receivers[1].TunedChannel.Channel);
            Assert.Equal(0, proc.Receivers[0].TunedChannel.Group);

            // a parameters-modified event of RX1 makes it read its tuning again, then its parameters
            Assert.True(proc.HandleRxMsg(Reply(1, NETv21Msg.Group.System, NETv21Msg.Command.System_Event, 1)));
            // The first message sent after the event is the tuned-channel read. Every message it
            // triggers goes to address 1, the event's source.
            var read = transport.Sent[0];
            Assert.All(transport.Sent, m => Assert.Equal(1, m.Header.Destination));
            Assert.Equal((byte)NETv21Msg.Command.Control_TunedCh, read.Header.Command);

            // Cleared so that the Single below sees only the write.
            transport.Sent.Clear();
            // A write on Receivers[1] goes to address 2, carrying group and channel as two payload
            // bytes.
            proc.Receivers[1].SendCmd_WriteTuneCh(3, 7);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal(2, sent.Header.Destination);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_TunedCh, sent.Header.Command);
            Assert.Equal(new byte[] { 3, 7 }, sent.Payload);
        }

        [Fact]
        public void OfferedCompandersAreTheValuesOfTheReceiversCompanderParameter()
        {
            var (proc, _) = NewProc();

            // The COMPANDER parameter refers to enum 9. The processor fills EnabledNR from that
            // enum's items in their order, ENS then ENR; the second argument is null.
            proc.DataList.LoadFromXml(new MemoryStream(Encoding.UTF8.GetBytes(
                "<data_list><enums><enum id=\"9\" name=\"COMPANDER\"><item value=\"22\" name=\"ENS\" /><item value=\"27\" name=\"ENR\" /></enum></enums>" +
                "<parameters><domain id=\"0\" name=\"USER\"><parameter id=\"1035\" name=\"COMPANDER\" type=\"UInt8\" access=\"RW\" index=\"2\" enum_id=\"9\" /></domain></parameters></data_list>")), null);

            Assert.Equal(new[] { SeldeVo.NR.D_DSP_ENS, SeldeVo.NR.D_DSP_ENR }, proc.EnabledNR.NoiseReduction.ToArray());
        }

        [Fact]
        public void SquelchTextsFollowTheDbuvTable_LevelZeroIsOff()
        {
            // Index 0 is "OFF"; indices 1 to 14 hold dBuV levels from 0 to 46, each formatted with
            // one decimal.
            Assert.Equal(15, Proc.SQUELCH_DBUV_STRING_TAB.Length);
            Assert.Equal("OFF", Proc.SQUELCH_DBUV_STRING_TAB[0]);
            Assert.Equal(string.Format("{0:F1}", 0), Proc.SQUELCH_DBUV_STRING_TAB[1]);
            Assert.Equal(string.Format("{0:F1}", 46), Proc.SQUELCH_DBUV_STRING_TAB[14]);
        }

        [Fact]
        public void SettingsApplySendsTheSaveAfterTheWrite()
        {
            var (proc, transport) = NewProc();

            // as DeviceSettingsWnd Apply: the pages write their values, then the processor saves them
            proc.SendCmd_DataListWriteData(proc.Parameters[DataId.UserBasic.Common.HP_VOL], 5);
            // The save follows the write. The first sent message is the DataList_Data write and
            // the second is Control_Save in the Control group.
            proc.SaveAllParameters();

            Assert.Equal(2, transport.Sent.Count);
            Assert.Equal((byte)NETv21Msg.Command.DataList_Data, transport.Sent[0].Header.Command);
            Assert.Equal((byte)NETv21Msg.Group.Control, transport.Sent[1].Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_Save, transport.Sent[1].Header.Command);
        }

        [Fact]
        public void FirmwareCanBeUpdatedOverUsb_ElsewhereOnlyFromBootloader12()
        {
            // Over SiUSB the update is allowed even though no bootloader version has been received
            // yet.
            var device = new MCR54_Dual();
            device.ConnectionData = new ConnectionData { LogicalPort = ConnectionData.LogicPort.SiUSB };
            Assert.True(device.FwCanBeUpdated);

            // bootloader v1.1.0-rc0 over Ethernet
            Assert.True(device.MainProcessor.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_BootVer, 1, 1, 0, 0)));
            device.ConnectionData = new ConnectionData { LogicalPort = ConnectionData.LogicPort.Ethernet };
            Assert.False(device.FwCanBeUpdated);
            Assert.Equal("Required bootloader v1.2 or USB connection.", device.FwCantUpdateMessage);
        }

        [Fact]
        public void EmbeddedDataListGivesUnitAndReceiverParameters_AndADataReplySetsTheTunedFrequency()
        {
            // The data list is present right after construction, with no LoadFromXml call. It
            // gives HP_VOL on the unit and COMPANDER on each receiver.
            var (proc, _) = NewProc();
            Assert.True(proc.Parameters.ContainsKey(DataId.UserBasic.Common.HP_VOL));
            Assert.All(proc.Receivers, rx => Assert.True(rx.Parameters.ContainsKey(DataId.UserBasic.Channeled.COMPANDER)));

            // address: domain 0, id 1028 (tuned frequency), index 1; then 606125000 Hz
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data,
                1, 0, 0x04, 0x04, 0xC8, 0xBB, 0x20, 0x24)));

            // Index 1 in the data address selects Receivers[1]; Receivers[0] stays at 0 Hz.
            Assert.Equal(606125000, proc.Receivers[1].TunedFreq.FreqHz);
            Assert.Equal(0, proc.Receivers[0].TunedFreq.FreqHz);
        }
    }
}
