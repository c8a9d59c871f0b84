using System.Collections.Generic;
using Norberio.Physical;
using Norberio.Protocol;
using SeldeVo;
using SeldeVo.xFA;
using Xunit;

namespace SelvaVio.Tests
{
    public class XfaTests
    {
        /// <summary>
        /// Stands for the PL master's sender: keeps each PL payload the filter sends through it.
        /// </summary>
        private class CapturingPlmSender : AppMsgSender, IPlmCmdSender
        {
            public readonly List<byte[]> Sent = new List<byte[]>();

            /// <summary>
            /// No inner sender is passed. The sends checked here reach the two SendCmd_NetRaw
            /// methods, which only record.
            /// </summary>
            public CapturingPlmSender() : base(null, WDevice.Endianness.Little)
            {
            }

            /// <summary>
            /// The priority is dropped. Only the payload is kept for comparison.
            /// </summary>
            public void SendCmd_NetRaw(byte[] payload, CommMgr.TxPriorityLevel priority) => Sent.Add(payload);

            public void SendCmd_NetRaw(byte[] payload) => Sent.Add(payload);
        }

        private static TIProc NewFilterProc(CapturingPlmSender master)
        {
            // Channel 2 and Index 3 match the addressing bytes that Reply writes and that open
            // every captured payload.
            var filter = new xFA(new PLDevice()) { Channel = 2, Index = 3 };
            filter.MainProcessor.AppMsgSender = master;
            return (TIProc)filter.MainProcessor;
        }

        /// <summary>
        /// PL reply of antenna channel 2, device 3, as the master gets it inside a NETv2 payload.
        /// </summary>
        private static PLMsg Reply(PLMsg.Cmd cmd, byte status, params byte[] data)
        {
            // Byte 0 is left at zero. Bytes 1 to 4 hold channel, device, command and status, and
            // the data follows from byte 5.
            var payload = new byte[5 + data.Length];
            payload[1] = 2;
            payload[2] = 3;
            payload[3] = (byte)cmd;
            payload[4] = status;
            data.CopyTo(payload, 5);
            var net = new NETv2Msg(new NETv2Msg.Hdr(1, 254, 0, (byte)payload.Length, 0x40), NETv2Msg.Cmd.STATUS, payload);
            // The PL message is taken back out of the NETv2 payload. Both out values are
            // discarded.
            return PLMsg.CreateFromNetv2(net, out _, out _);
        }

        [Fact]
        public void StatusWithPendingEventsAndErrorsReadsBothBack()
        {
            var master = new CapturingPlmSender();
            var proc = NewFilterProc(master);

            // events and errors pending, led green
            Assert.True(proc.HandleRxMsg(Reply(PLMsg.Cmd.STATUS, 0x40, 0x83)));

            Assert.True(proc.Status.EventsPending);
            Assert.True(proc.Status.ErrorsPending);
            Assert.False(proc.Status.AlarmDcIn);
            Assert.Equal(SeldeVo.xFA.Status.LedColor.Green, proc.Status.Led);
            // The order is part of the check: EVENTS is requested before ERRORS. Each payload is
            // channel, index, command, 0.
            Assert.Equal(new[] { new byte[] { 2, 3, (byte)PLMsg.Cmd.EVENTS, 0 }, new byte[] { 2, 3, (byte)PLMsg.Cmd.ERRORS, 0 } }, master.Sent);
        }

        [Fact]
        public void BlinkTimeIsClampedToThirtySeconds()
        {
            var master = new CapturingPlmSender();
            var proc = NewFilterProc(master);

            proc.SendCmd_BlinkOn(45);

            // The requested 45 seconds is cut to 30 in the last payload byte.
            Assert.Equal(new byte[] { 2, 3, (byte)PLMsg.Cmd.BLINK, 0, 30 }, Assert.Single(master.Sent));
        }

        [Fact]
        public void FullBrowseLoadsTheFilterDataListAndDecodesTunableInfo()
        {
            var filter = new xFA(new PLDevice()) { Channel = 2, Index = 3 };
            filter.MainProcessor.AppMsgSender = new CapturingPlmSender();
            // The model is set before the browse, and the identity reply below is handled with
            // this model in place.
            filter.DeviceModel = WDevice.Device.BodyPackFilter;
            var proc = (TIProc)filter.MainProcessor;

            // the identity reply of a full browse loads the embedded data list
            proc.Browse(WDevice.BrowsingMode.Full, "");
            // HandleRxMsg returns true for a reply the processor takes as addressed to it.
            Assert.True(proc.HandleRxMsg(Reply(PLMsg.Cmd.ID, 0x40, System.Text.Encoding.ASCII.GetBytes("XFA-TST\0\x01\x01Eu"))));
            Assert.True(proc.Data.Domains[DataId.UserBasic.DOMAIN].Parameters.ContainsKey(DataId.UserBasic.FILTER_TYPE_NAME));

            // data reply of TUN_INFO (address 0x00100000): 600 MHz in 470..790
            Assert.True(proc.HandleRxMsg(Reply(PLMsg.Cmd.DATA_LIST, 0x40, 1, 0x00, 0x00, 0x10, 0x00, 0x58, 0x02, 0xD6, 0x01, 0x16, 0x03)));

            // The value bytes 58 02, D6 01 and 16 03 are read low byte first: 0x0258 = 600, 0x01D6
            // = 470, 0x0316 = 790.
            Assert.Equal(600, proc.TunableInfo.Frequency);
            Assert.Equal(470, proc.TunableInfo.Minimum);
            Assert.Equal(790, proc.TunableInfo.Maximum);
        }

        [Fact]
        public void FilterTypeNamesReadALastNameThatFillsThePayload()
        {
            var filter = new xFA(new PLDevice()) { Channel = 2, Index = 3 };
            filter.MainProcessor.AppMsgSender = new CapturingPlmSender();
            filter.DeviceModel = WDevice.Device.BodyPackFilter;
            var proc = (TIProc)filter.MainProcessor;
            proc.Browse(WDevice.BrowsingMode.Full, "");
            Assert.True(proc.HandleRxMsg(Reply(PLMsg.Cmd.ID, 0x40, System.Text.Encoding.ASCII.GetBytes("XFA-TST\0\x01\x01Eu"))));

            // data reply of FILTER_TYPE_NAME (address 0x00130000): 30 bytes, the last name runs to the end
            var reply = new List<byte> { 1, 0x00, 0x00, 0x13, 0x00 };
            // The three names take 8 + 7 + 15 = 30 bytes. Only the first two end in a NUL, so the
            // last name is read up to the end of the payload.
            reply.AddRange(System.Text.Encoding.ASCII.GetBytes("TUNABLE\0NARROW\0WIDEBAND 470790"));
            Assert.True(proc.HandleRxMsg(Reply(PLMsg.Cmd.DATA_LIST, 0x40, reply.ToArray())));

            Assert.Equal("TUNABLE", proc.FilterTypeNames.TunableName);
            Assert.Equal("NARROW", proc.FilterTypeNames.NarrowBandName);
            Assert.Equal("WIDEBAND 470790", proc.FilterTypeNames.WideBandName);
        }

        [Fact]
        public void NotSupportedReplyOutsideAnUpgradeSetsError()
        {
            var proc = NewFilterProc(new CapturingPlmSender());
            Msg.ErrorMsgEventArgs error = null;
            proc.ErrorResponse += (s, e) => error = e;

            // No upgrade is running when this reply arrives, so NOT_SUPPORTED is treated as an
            // error.
            Assert.True(proc.HandleRxMsg(Reply(PLMsg.Cmd.STATUS, 0x40 | (byte)PLMsg.RespCode.NOT_SUPPORTED)));

            Assert.NotNull(error);
            Assert.Equal(DeviceCommunicationStatus.Error, proc.DeviceCommunicationStatus);
            // The error reply does not update the status, so no pending events are reported.
            Assert.False(proc.Status.EventsPending);
        }
    }
}
