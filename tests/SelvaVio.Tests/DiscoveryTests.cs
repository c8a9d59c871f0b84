using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Norberio.Digi;
using Norberio.Discovery;
using Norberio.Physical;
using Norberio.Physical.Net;
using Norberio.Protocol;
using Norberio.Tibbo;
using SeldeVo;
using Wpf_SelvaVio;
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
            // BrowseCompleted is checked right after HandleRxMsg with no wait, so the handler must
            // run during that call.
            bool completed = false;
            probe.BrowseCompleted += (s, e) => completed = true;
            var idPayload = Encoding.ASCII.GetBytes("MCR42\0\0A").Concat(new byte[] { 1, 0 }).ToArray();
            var idReply = new NETv2Msg(new NETv2Msg.Hdr(0, 254, 1, (byte)idPayload.Length, 0x40), NETv2Msg.Cmd.ID, idPayload);

            // The NETv2 ID reply's bytes become the payload of a NETv21 Net_Bridge frame, which is
            // then parsed back from its raw bytes, the same way a frame read from a stream would
            // be.
            var frame = NETv21Msg.Create(NETv21Msg.Group.Net, NETv21Msg.Command.Net_Bridge, 254, idReply.Data).Data;

            Assert.True(probe.MainProcessor.HandleRxMsg(NETv21Msg.CreateFromStream(frame, frame.Length)));

            Assert.True(completed);
            Assert.Equal(WDevice.Device.MCR42, probe.DeviceModel);
        }

        [Fact]
        public void ProbeBuiltAsNonNetwork_ConnectsOverTheNetwork_AndFindsTheModel()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var probe = new SearchingDevice(false);
                var browsed = new ManualResetEventSlim();
                probe.BrowseCompleted += (s, e) => browsed.Set();
                try
                {
                    Assert.True(probe.Connect(DeviceStandInTests.EthernetTo(standIn)));
                    probe.Browse(WDevice.BrowsingMode.CompleteReadOnly, "");
                    Assert.True(browsed.Wait(10000));
                    Assert.Equal(WDevice.Device.MCR42, probe.DeviceModel);
                }
                finally
                {
                    probe.Disconnect();
                }
            }
        }

        [Fact]
        public void NetProductName_GivesModel_UnlessTheModelIsAvoided()
        {
            var searcher = new DeviceSearcher();
            // Here MTK952A gives MTK952B, and a product with no model, MRK98, falls back to DC.
            Assert.Equal(WDevice.Device.MTK952B, searcher.GetNetDevice("MTK952A"));
            Assert.Equal(WDevice.Device.DC, searcher.GetNetDevice("MRK98"));

            // Assigning the list replaces the avoided models. With MTK952B avoided, MTK952A falls
            // back to DC, while a model not in the list (MRK980) still maps to itself.
            searcher.DevicesToAvoid = new System.Collections.Generic.List<WDevice.Device> { WDevice.Device.MTK952B };
            Assert.Equal(WDevice.Device.DC, searcher.GetNetDevice("MTK952A"));
            Assert.Equal(WDevice.Device.MRK980, searcher.GetNetDevice("MRK980"));
        }

        [Fact]
        public void SearchOnAPort_WhoseModelIsAvoided_Completes_WithoutInquiringIt()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var searcher = new DeviceSearcher { LocalIP = IPAddress.Loopback, DevicesToAvoid = new List<WDevice.Device> { WDevice.Device.MCR42 } };
                int browsed = 0;
                var completed = new ManualResetEventSlim();
                // Interlocked is used because DeviceBrowsed may be raised on a search thread. The
                // count must stay 0, since MCR42 is avoided.
                searcher.DeviceBrowsed += (s, e) => Interlocked.Increment(ref browsed);
                searcher.DiscoveryCompleted += (s, e) => completed.Set();
                try
                {
                    searcher.FindDevicesOnEthPort(IPAddress.Loopback, standIn.Port);

                    Assert.True(completed.Wait(10000));
                    Assert.Equal(0, browsed);
                }
                finally
                {
                    searcher.Cancel();
                }
            }
        }

        /// <summary>
        /// The program's broadcast search (DeviceSearcher as DevicesManager joins it) with the
        /// network modules' search address set to 127.0.0.1, against a stand-in playing the model;
        /// returns once the search completed, with the units found and the devices browsed.
        /// </summary>
        private static (List<NetDeviceFound> found, List<WDevice> browsed, int port) BroadcastSearch(string model)
        {
            // The previous addresses are saved so the finally block can restore them even when the
            // search or an assertion fails.
            string tibboAddress = TibboMgr.BroadcastAddress, digiAddress = DigiMgr.GroupAddress;
            TibboMgr.BroadcastAddress = DigiMgr.GroupAddress = "127.0.0.1";
            try
            {
                using (var standIn = new StandIn(model, 0, null))
                using (new NetModule(model, standIn.Port, null))
                {
                    var searcher = new DeviceSearcher { LocalIP = IPAddress.Loopback };
                    DeviceDiscovery.InquireNetDevices(searcher);
                    var found = new List<NetDeviceFound>();
                    var browsed = new List<WDevice>();
                    var completed = new ManualResetEventSlim();
                    // The handlers lock the lists because the events may fire on other threads
                    // while the test thread waits.
                    searcher.NetDeviceFound += (s, e) => { lock (found) found.Add(e.Device); };
                    searcher.DeviceBrowsed += (s, e) => { lock (browsed) browsed.Add(e.Device); };
                    searcher.DiscoveryCompleted += (s, e) => completed.Set();

                    searcher.SearchEthBroadcast(1000);

                    Assert.True(completed.Wait(10000));
                    return (found, browsed, standIn.Port);
                }
            }
            finally
            {
                TibboMgr.BroadcastAddress = tibboAddress;
                DigiMgr.GroupAddress = digiAddress;
            }
        }

        [Fact]
        public void BroadcastSearch_FindsTheStandIn_AndLeavesAProductWithNoModelUninquired()
        {
            var (found, browsed, port) = BroadcastSearch("MCR42");

            NetDeviceFound unit = Assert.Single(found);
            Assert.Equal("MCR42", unit.Product);
            Assert.Equal(IPAddress.Loopback, unit.IP);
            Assert.Equal(port, unit.Port);
            // GetNetDevice maps no product to the MCR42 (DC): the unit is not inquired.
            Assert.Empty(browsed);
        }

        [Fact]
        public void BroadcastSearch_FindsAnMtk952StandIn_AndBrowsesItOnItsPort()
        {
            var (found, browsed, port) = BroadcastSearch("MTK952_PLUS");

            // For the model MTK952_PLUS, the module reports the product MTK952A.
            Assert.Equal("MTK952A", Assert.Single(found).Product);
            var device = Assert.IsType<SeldeVo.MTK952.MTK952>(Assert.Single(browsed));
            Assert.Equal(WDevice.Device.MTK952_PLUS, device.DeviceModel);
            Assert.Equal(port, device.ConnectionData.Eth.IpPort);
            Assert.Equal(IPAddress.Loopback, device.ConnectionData.Eth.RemoteIP);
        }

        [Fact]
        public void AfterTheNetworkSearch_SerialPortsThenUpk300sAreSearched_ThenTheCompositeStageOnce_WhereTheyCantRun()
        {
            string tibboAddress = TibboMgr.BroadcastAddress, digiAddress = DigiMgr.GroupAddress;
            TibboMgr.BroadcastAddress = DigiMgr.GroupAddress = "127.0.0.1";
            try
            {
                // Joined as DevicesManager joins it; under Mono neither WMI nor the Silabs library is there.
                var searcher = new DeviceSearcher { LocalIP = IPAddress.Loopback };
                int compositeStages = 0;
                // The first delegate returns true only until the composite stage has run once, and
                // the second counts each run of that stage.
                DeviceDiscovery.SearchSerialAndUsbAfterNet(searcher, () => compositeStages == 0, () => { compositeStages++; return Task.CompletedTask; });

                searcher.SearchEthBroadcast(500);

                DeviceStandInTests.WaitFor(() => compositeStages > 0);
                // The 200 ms pause gives a second composite run time to happen, so the assertion
                // on a count of 1 can catch it.
                Thread.Sleep(200);
                Assert.Equal(1, compositeStages);
                // SearchMode ending at Upk300 shows the serial search ran first and the UPK300
                // search after it.
                Assert.Equal(SearchMode.Upk300, searcher.SearchMode);
                // Not running: the next timer tick can search again.
                Assert.False(searcher.IsRunning);
            }
            finally
            {
                TibboMgr.BroadcastAddress = tibboAddress;
                DigiMgr.GroupAddress = digiAddress;
            }
        }

        private static T OnSocket<T>(T device, int port) where T : WDevice
        {
            // ConnectionData is set through IDeviceConnection, and the same device is returned so
            // it can be built and placed on a socket in one expression.
            var connData = new ConnectionData { LogicalPort = ConnectionData.LogicPort.Ethernet, PhysicalPort = ConnectionData.PhyPort.Ethernet };
            connData.Eth.RemoteIP = IPAddress.Parse("127.0.0.1");
            connData.Eth.IpPort = port;
            ((IDeviceConnection)device).ConnectionData = connData;
            return device;
        }

        [Fact]
        public async Task CompositeCheck_JoinsEachChildUnitToItsParentOnce()
        {
            // Socket ids only: nothing is opened on these ports.
            var lbc61 = OnSocket(new SeldeVo.LBC61.LBC61(), 40100);
            // Ports 40101 and 40103, one and three above the LBC61's 40100, are expected to get
            // PortIndex 0 and 2. Port 40110 is expected to stay without a parent.
            var first = OnSocket(new SeldeVo.MTP61.MTP61(), 40101);
            var third = OnSocket(new SeldeVo.MTP61.MTP61(), 40103);
            var stranger = OnSocket(new SeldeVo.MTP61.MTP61(), 40110);
            // The first child comes before its parent in the array, so the join must not depend on
            // the parent being listed first.
            var devices = new WDevice[] { first, lbc61, third, stranger };

            await DeviceDiscovery.RegisterCompositeDevicesAsync(devices);
            // A second call on the same devices must add no duplicate children, which is why the
            // assertion below expects exactly two.
            await DeviceDiscovery.RegisterCompositeDevicesAsync(devices);

            // The children are ordered by PortIndex before comparing, so the assertion does not
            // depend on the order in which they were added.
            Assert.Equal(new object[] { first, third }, lbc61.Children.Cast<object>().OrderBy(c => ((SeldeVo.MTP61.MTP61)c).PortIndex));
            Assert.Equal(0, first.PortIndex);
            Assert.Equal(2, third.PortIndex);
            Assert.Null(stranger.ParentDevice);
        }
    }
}
