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
        /// <summary>
        /// A device on 127.0.0.1 that answers every NETv2 request it gets: the ID names an MCR42,
        /// other requests get their own payload (or three version bytes) back.
        /// </summary>
        private static void ServeNetV2Device(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() =>
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        var decoder = new NETv2Pkt(ProtocolType.NETv2);
                        var buf = new byte[512];
                        try
                        {
                            int n;
                            while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                            {
                                int idx = 0;
                                while (idx < n)
                                {
                                    var request = decoder.Decode(buf, n, ref idx) as NETv2Msg;
                                    if (request == null)
                                        continue;
                                    byte[] payload;
                                    switch (request.Command)
                                    {
                                        case NETv2Msg.Cmd.ID:
                                            payload = Encoding.ASCII.GetBytes("MCR42\0\0A").Concat(new byte[] { 1, 0 }).ToArray();
                                            break;
                                        case NETv2Msg.Cmd.SERIAL:
                                            payload = Encoding.ASCII.GetBytes("0123456789");
                                            break;
                                        case NETv2Msg.Cmd.APPVER:
                                        case NETv2Msg.Cmd.BOOTVER:
                                            payload = new byte[] { 1, 2, 3 };
                                            break;
                                        default:
                                            payload = request.Payload ?? new byte[0];
                                            break;
                                    }
                                    var answer = new NETv2Msg(new NETv2Msg.Hdr(request.Header.Dest, request.Header.Source, request.Header.Token, (byte)payload.Length, 0x40), request.Command, payload);
                                    var pkt = NETv2Pkt.Encode(answer, ProtocolType.NETv2);
                                    stream.Write(pkt.Data, 0, pkt.Size);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // The searcher closed the link.
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        [Fact]
        public void EthSearchOnLoopback_ReportsBrowsedDeviceWithItsModel()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => ServeNetV2Device(listener)) { IsBackground = true }.Start();

            var searcher = new DeviceSearcher { LocalIP = IPAddress.Loopback };
            WDevice found = null;
            var ended = new AutoResetEvent(false);
            searcher.DeviceBrowsed += (s, e) => { found = e.Device; ended.Set(); };
            searcher.DiscoveryCompleted += (s, e) => ended.Set();
            try
            {
                // The probe gives the ID reply only a few hundred ms; a first run on a loaded
                // machine can miss that and complete empty, so one more search is allowed.
                for (int run = 0; run < 2 && found == null; run++)
                {
                    searcher.FindDevicesOnEthPort(IPAddress.Loopback, port);
                    Assert.True(ended.WaitOne(20000));
                }

                Assert.IsType<SeldeVo.MCR42.MCR42>(found);
                Assert.Equal(WDevice.Device.MCR42, found.DeviceModel);
                var connData = ((IDeviceConnection)found).ConnectionData;
                Assert.Equal(IPAddress.Loopback, connData.Eth.RemoteIP);
                Assert.Equal(port, connData.Eth.IpPort);
                Assert.False(((IDeviceConnection)found).IsPortOpened);
            }
            finally
            {
                searcher.Cancel();
                listener.Stop();
            }
        }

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
