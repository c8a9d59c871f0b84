using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Norberio.Discovery;
using Norberio.Physical;
using Norberio.Protocol;
using SeldeVo;
using Xunit;
using ProtocolType = Norberio.Protocol.ProtocolType;

namespace SelvaVio.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void ProbeOverBridge_TakesModelFromBridgedIdReply()
        {
            // A bridge device relays the far device's NETv2 ID reply inside a NETv21 Net/Net_Bridge answer.
            var probe = new SearchingDevice(false) { ConnectionData = new ConnectionData { LogicalPort = ConnectionData.LogicPort.Netv21Bridge } };
            bool completed = false;
            probe.BrowseCompleted += (s, e) => completed = true;
            var idPayload = Encoding.ASCII.GetBytes("MCR42\0\0A").Concat(new byte[] { 1, 0 }).ToArray();
            var idReply = new NETv2Msg(new NETv2Msg.Hdr(0, 254, 1, (byte)idPayload.Length, 0x40), NETv2Msg.Cmd.ID, idPayload);

            var frame = NETv21Msg.Create(NETv21Msg.Group.Net, NETv21Msg.Command.Net_Bridge, 254, idReply.Data).Data;

            Assert.True(probe.MainProcessor.HandleRxMsg(NETv21Msg.CreateFromStream(frame, frame.Length)));

            Assert.True(completed);
            Assert.Equal(WDevice.Device.MCR42, probe.DeviceModel);
        }

        [Fact]
        public void NetProductName_GivesModel_UnlessTheModelIsAvoided()
        {
            var searcher = new DeviceSearcher();
            Assert.Equal(WDevice.Device.MTK952B, searcher.GetNetDevice("MTK952A"));
            Assert.Equal(WDevice.Device.DC, searcher.GetNetDevice("MRK98"));

            searcher.DevicesToAvoid = new System.Collections.Generic.List<WDevice.Device> { WDevice.Device.MTK952B };
            Assert.Equal(WDevice.Device.DC, searcher.GetNetDevice("MTK952A"));
            Assert.Equal(WDevice.Device.MRK980, searcher.GetNetDevice("MRK980"));
        }
    }
}
