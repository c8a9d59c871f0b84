using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Xunit;

namespace SelvaVio.Tests
{
    /// <summary>
    /// Each test builds a fresh Proc and feeds it hand-built NETv21 replies. It then checks what
    /// was decoded and what was sent back through CapturingTransport.
    /// </summary>
    public class MATFTests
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

        private static NETv21Msg Reply(byte source, NETv21Msg.Group group, NETv21Msg.Command command, byte status, params byte[] payload)
        {
            // Only the header fields the processor reads are set, and the rest of the 10-byte
            // header stays zero. The payload length is a single byte, so a payload over 255 bytes
            // would wrap.
            var data = new byte[10 + payload.Length];
            data[2] = source;
            data[3] = 254;
            data[5] = status;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        /// <summary>
        /// Common chunk: an RF input board in slot 1 (declared and detected), one output board,
        /// the interconnection board, analyzer present, power line initialised; then one scan
        /// band 470..700 MHz.
        /// </summary>
        private static readonly byte[] ConfigPayload = new byte[]
        {
            1, 25,
            0x00, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0x00, 0xFE, 0x00,
            0x00, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0x00, 0xFE, 0x00,
            0, 1, 1,
            2, 8
        }.Concat(BitConverter.GetBytes(470000000)).Concat(BitConverter.GetBytes(700000000)).ToArray();

        /// <summary>
        /// The Sender wraps the capturing transport, so every outgoing message ends up in Sent. A
        /// new device per test keeps state from carrying over.
        /// </summary>
        private static (Proc, CapturingTransport) NewProc()
        {
            var proc = (Proc)new MATF().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void ConfigBuildsTheSlotsAndPutsTheAnalyzerOnTheFirstFreeInput()
        {
            var (proc, transport) = NewProc();

            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, ConfigPayload)));

            Assert.Equal(8, proc.InputSlots.Count);
            var rf = Assert.IsType<InputSlot100>(proc.InputSlots[0]);
            Assert.Equal(SlotDetectionState.Detected, rf.SlotDetectionState);
            Assert.Equal(SlotDetectionState.NotPresent, proc.InputSlots[1].SlotDetectionState);
            Assert.Equal(SlotDetectionState.Detected, proc.OutputSlots[0].SlotDetectionState);
            Assert.Equal(SlotDetectionState.Detected, proc.InterConnection.SlotDetectionState);
            Assert.Equal(new[] { 0 }, proc.ScanInputIndexesList);
            Assert.True(proc.IsPowerLineSupported);
            var band = Assert.Single(proc.RemoteScanRanges);
            Assert.Equal(470000000, band.MinFreqHz);
            Assert.Equal(700000000, band.MaxFreqHz);

            // The analyzer input (SA_IN_SEL, 0x09600000) is written to input code 1, slot 1.
            var sent = Assert.Single(transport.Sent);
            // 0x09600000 written low byte first gives 00 00 60 09, followed by the value 1.
            Assert.Equal((byte)NETv21Msg.Group.DataList, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.DataList_Data, sent.Header.Command);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x60, 0x09, 1 }, sent.Payload);
        }

        [Fact]
        public void StatusSetsInputLedsAndReadsPendingEventsAndAlarms()
        {
            var (proc, transport) = NewProc();
            proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, ConfigPayload));
            // Cleared so that only messages caused by the status reply are checked, not the
            // analyzer write sent after the config.
            transport.Sent.Clear();

            // main chunk: events and errors pending, AC/DC leds, input 1 led green
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Status, 0,
                0, 12, 0x06, 0x00, 2, 2, 2, 0, 0, 0, 0, 0, 0, 0)));

            Assert.Equal(InputLedColor.Green, proc.InputSlots[0].LedColor);
            // Compared as an ordered array, so the event read must come before the alarm-queue
            // read.
            Assert.Equal(new[] { ((byte)NETv21Msg.Group.System, (byte)NETv21Msg.Command.System_Event), ((byte)NETv21Msg.Group.Alarm, (byte)NETv21Msg.Command.Alarms_Queue) },
                transport.Sent.Select(m => (m.Header.Group, m.Header.Command)).ToArray());
        }

        [Fact]
        public void AlarmStateReplyIsDescribedByTheEmbeddedAlarmList()
        {
            var (proc, _) = NewProc();

            // type 0, code 0 (VIN alarm), index 0: enabled, active, once; device time 10 s
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.Alarm, NETv21Msg.Command.Alarms_State, 0,
                0, 0, 0, 0x07, 0x10, 0x27, 0x00, 0x00)));

            // The time bytes 10 27 00 00 are 0x2710 = 10000 ms low byte first, shown as "10s
            // 000ms".
            Assert.Equal("Power supply", proc.AlarmManager.GetTypeName(0));
            var alarm = Assert.Single(proc.AlarmManager.Items);
            Assert.True(alarm.IsActive);
            Assert.Equal(SeldeVo.Alarms.Severity.Error, alarm.Severity);
            Assert.Equal("DC input voltage under threshold", alarm.Description);
            Assert.Equal("10s 000ms", alarm.State.FormattedDeviceTime);
        }

        [Fact]
        public void RefusedDataListReadRaisesCommunicationAlarmNamingTheParameter()
        {
            var (proc, _) = NewProc();

            // CONFIG_CONFIG (0x012F0000) refused with an invalid parameter code
            Assert.False(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, (byte)NetMsg.RespCode.INVALID_PARAM,
                0x00, 0x00, 0x2F, 0x01)));

            // A refused read makes HandleRxMsg return false and adds exactly one alarm. The
            // address bytes 00 00 2F 01 are 0x012F0000 low byte first, and the description names
            // it CONFIG.CONFIG.
            var alarm = Assert.Single(proc.AlarmManager.Items);
            Assert.Equal("Main", alarm.Source);
            Assert.Equal("DataList Rd/Wr error. Parameter: CONFIG.CONFIG", alarm.Description);
        }
    }
}
