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
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        [Fact]
        public void RetuneOfTheRfPageBecomesTunedChannelFrameOfAnMth610()
        {
            var device = new MTH610();
            var proc = (Proc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            proc.Transmitter.SendCmd_WriteTuneCh(3, 12);

            Assert.Equal(WDevice.Device.MTH610, device.DeviceModel);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_TunedCh, sent.Header.Command);
            // group, channel
            Assert.Equal(new byte[] { 3, 12 }, sent.Payload);
        }
    }
}
