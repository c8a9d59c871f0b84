/*
 * Exercises the MPR60Iem processor with NETv2.1 messages, where each reply is a raw frame carrying
 * a group and a command. Replies pass through HandleRxMsg into the receiver status, the alarm
 * manager and the DataList parameters, which are keyed by 32-bit addresses. Writes such as the
 * receiver name and the tuned frequency go out as DataList_Data frames aimed at those addresses.
 * The last test decodes a Config payload directly, with no processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Data;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR60IemTests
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
                // Each sent message is stored as a NETv21Msg rebuilt from its data bytes and
                // length, so tests can read its header and payload.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv21Msg Reply(NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            // The frame layout used here is 10 header bytes, with the group at 6, the command at 7
            // and the payload length at 8, then the payload from byte 10; the other header bytes
            // stay zero apart from byte 3.
            var data = new byte[10 + payload.Length];
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        private static (Proc, CapturingTransport) NewDevice()
        {
            var proc = (Proc)new MPR60Iem().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void StatusReplyGoesToTheReceiver_AndPendingAlarmsAndEventsAreRead()
        {
            var (proc, transport) = NewDevice();

            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Status,
                0x0C, 0, 0xC4, 0xBA, 200, 100, 0x09, 0, 0x32, 0x01, 0x66, 0x66, 0xFF, 0x7F, 3, 75)));

            // The bytes 0xC4 and 0xBA, read as signed, give -60 and -70; the last byte, 75,
            // becomes the transmitter battery percentage.
            Assert.Equal(new[] { -60, -70 }, proc.Receiver.Status.Common.Rssi);
            Assert.Equal(LedColor.Green, proc.Receiver.Status.NoScan.LedOnRf);
            Assert.Equal(75, proc.Receiver.Status.NoScan.TransmitterBatteryPercentage);
            // Handling the status also sends reads of the alarm queue and the system events;
            // Contains allows for other frames in the list.
            Assert.Contains(transport.Sent, m => m.Header.Group == (byte)NETv21Msg.Group.Alarm && m.Header.Command == (byte)NETv21Msg.Command.Alarms_Queue);
            Assert.Contains(transport.Sent, m => m.Header.Group == (byte)NETv21Msg.Group.System && m.Header.Command == (byte)NETv21Msg.Command.System_Event);
        }

        [Fact]
        public void AlarmStateReplyOfTheEmbeddedAlarmTypeIsRecorded()
        {
            var (proc, _) = NewDevice();

            // type 0 once, then code 5, index 1: enabled, active, once; device time 1500 ms
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Alarm, NETv21Msg.Command.Alarms_State,
                0, 5, 1, 0x07, 0xDC, 0x05, 0x00, 0x00)));

            // Type 0 already has a name before any type reply arrives.
            Assert.Equal("Device", proc.AlarmManager.GetTypeName(0));
            var alarm = Assert.Single(proc.AlarmManager.Items);
            // The ID is built from type 0, code 5 and index 1 as taken from the payload.
            Assert.Equal(SeldeVo.Alarms.AlarmData.CreateID(0, 5, 1), alarm.ID);
            Assert.True(alarm.IsActive);
            // Bytes 0xDC, 0x05, 0, 0 read low byte first give 1500 ms, printed as 01s 500ms.
            Assert.Equal("01s 500ms", alarm.State.FormattedDeviceTime);
        }

        [Fact]
        public void DataListRepliesSetParametersAndTuning_AndNameIsWrittenToItsAddress()
        {
            var (proc, transport) = NewDevice();

            // group 3 (address 0x00010000), squelch mode User (address 0x000A0000)
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0, 0, 1, 0, 3)));
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0, 0, 0x0A, 0, 2)));

            Assert.Equal(3, proc.Receiver.TunedChannel.Group);
            // The squelch value byte 2 maps to DL_SquelchMode.User; the parameter is looked up by
            // id and cast to its enum parameter type.
            Assert.Equal(DL_SquelchMode.User, ((EnumParameter<DL_SquelchMode>)proc.Parameters[ParameterId.RF_SQUELCH_MODE]).Value);

            proc.Receiver.SendCmd_WriteName("STAGE");

            // Last() takes the newest frame, since other frames may come before it.
            var sent = transport.Sent.Last();
            Assert.Equal((byte)NETv21Msg.Command.DataList_Data, sent.Header.Command);
            // Address 0 for the name, then the ASCII text STAGE padded with NUL bytes to 12
            // characters.
            Assert.Equal(new byte[] { 0, 0, 0, 0, (byte)'S', (byte)'T', (byte)'A', (byte)'G', (byte)'E', 0, 0, 0, 0, 0, 0, 0 }, sent.Payload);
        }

        [Fact]
        public void RetuningWritesTheTunedFrequencyParameterInHz()
        {
            var (proc, transport) = NewDevice();

            // The frequency is given in MHz and written in Hz, so 606.125 becomes 606125000.
            proc.Receiver.SendCmd_WriteTuneFreq(606.125);

            var sent = transport.Sent.Last();
            Assert.Equal((byte)NETv21Msg.Command.DataList_Data, sent.Header.Command);
            // Address 0x00030000, then 606125000 as a 32-bit unsigned value in BitConverter's byte
            // order.
            Assert.Equal(new byte[] { 0, 0, 3, 0 }.Concat(BitConverter.GetBytes(606125000u)), sent.Payload);
        }

        [Fact]
        public void ConfigGivesEachBandInTenthsOfMHz()
        {
            // Little endian makes the multi-byte fields below read low byte first.
            var config = new Config(WDevice.Endianness.Little);

            // 4 groups, 16 channels, 25 kHz step, two bands of 8 bytes: 470.0-694.0 and 823.0-832.0 MHz
            config.SetFromPayload(new byte[] { 4, 16, 0xA8, 0x61, 0, 0, 2,
                0x5C, 0x12, 0x1C, 0x1B, 0, 0, 0, 0,
                0x26, 0x20, 0x80, 0x20, 0, 0, 0, 0 }, 0);

            Assert.Equal(16, config.ChNum);
            // 0xA8, 0x61, 0, 0 is a 32-bit 25000; the byte 2 after it is the band count.
            Assert.Equal(25000, config.PllStep);
            Assert.Equal(2, config.Ranges.Count);
            // Each band is 8 bytes: 0x125C is 4700 tenths of a MHz, so 470000000 Hz, and 0x1B1C is
            // 6940, so 694000000 Hz.
            Assert.Equal(470000000, config.Ranges[0].Min);
            Assert.Equal(694000000, config.Ranges[0].Max);
            Assert.Equal(823000000, config.Ranges[1].Min);
            // 0x2080 is 8320 tenths, and the band's upper limit counts as in range.
            Assert.True(config.Ranges[1].IsFreqInRange(832000000));
        }
    }
}
