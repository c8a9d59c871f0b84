/*
 * Checks two things on an MTH610: its processor carries the MTH610 data list, and a channel retune
 * from its transmitter goes out as a Control_TunedCh frame. The first test feeds a raw
 * DataList_Data frame straight into HandleRxMsg. The second records sent frames through a Sender
 * over a fake transport.
 */
using System.Collections.Generic;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MTH610;
using SeldeVo.MTP61;
using Xunit;

namespace SelvaVio.Tests
{
    public class MTH610Tests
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
                // Rebuilds the frame from its raw bytes so the asserts read the header and payload
                // parsed from what was sent.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        [Fact]
        public void ProcessorOfAnMth610LoadsTheMth610DataList()
        {
            var proc = (Proc)new MTH610().MainProcessor;

            // 208 is the Bluetooth switch of the MTH610 pages (the power profile on an MTP61)
            Assert.IsType<Brarolio.Core.DataList.EnumParameter>(proc.Parameters[208]);

            // address: domain 0, id 224 (battery temperature), index 0; then -5 degrees
            var data = new byte[] { 0, 0, 0, 254, 0, 0, (byte)NETv21Msg.Group.DataList, (byte)NETv21Msg.Command.DataList_Data, 5, 0, 0, 0, 224, 0, 0xFB };
            // The frame is built by hand: byte 3 is 254, group and command are at bytes 6 and 7,
            // length 5 is at byte 8, and the payload starts at byte 10. Within the payload, 224,0
            // is the id read little-endian and 0xFB is -5 as a signed byte.
            Assert.True(proc.HandleRxMsg(new NETv21Msg(data, data.Length)));

            Assert.Equal(-5, Brarolio.Core.DataList.ParameterExtension.GetDoubleValue(proc.Parameters[224]));
        }

        [Fact]
        public void RetuneOfTheRfPageBecomesTunedChannelFrameOfAnMth610()
        {
            var device = new MTH610();
            var proc = (Proc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            // Retunes to group 3, channel 12.
            proc.Transmitter.SendCmd_WriteTuneCh(3, 12);

            // The model is known from construction alone; no ID reply has been handled.
            Assert.Equal(WDevice.Device.MTH610, device.DeviceModel);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_TunedCh, sent.Header.Command);
            // group, channel
            Assert.Equal(new byte[] { 3, 12 }, sent.Payload);
        }
    }
}
