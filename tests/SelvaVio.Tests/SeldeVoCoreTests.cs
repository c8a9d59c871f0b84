using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Norberio.Physical;
using Norberio.Protocol;
using DeviceStandIn;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MCR42;
using Xunit;
using ProtocolType = Norberio.Protocol.ProtocolType;

namespace SelvaVio.Tests
{
    public class WDeviceTests
    {
        /// <summary>
        /// Address given to TestProc. The disconnect test also expects it as the CLOSE destination
        /// and uses it in its reply header.
        /// </summary>
        private const byte DeviceAd = 7;

        /// <summary>
        /// Smallest device: a connection device whose processor speaks NETv2 to address DeviceAd.
        /// </summary>
        private class TestProc : Processor
        {
            public TestProc(WDevice device)
                : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { DeviceAd }, null, WDevice.Endianness.Big, WDevice.Device.MRK980)
            {
            }

            public override Sender Sender
            {
                // Wraps whatever sender is assigned in a NETv2 command sender for the first (only)
                // address, using the processor's endianness.
                set { _sender = new NetV2CmdSender(value, _ad[0], _endianness); }
            }
        }

        private class TestDevice : ConnectionDevice
        {
            public TestDevice()
            {
                _mainProc = new TestProc(this);
                // Called only after _mainProc is assigned.
                InitMainProcessor();
            }
        }

        /// <summary>
        /// Matching is not by prefix: "MRK98" gives Unknown while "MRK980" gives MRK980. "MTK952A"
        /// maps to MTK952B, and null gives Unknown.
        /// </summary>
        [Theory]
        [InlineData("MCR54-D", WDevice.Device.MCR54_Dual)]
        [InlineData("SPLxx", WDevice.Device.SPL2216)]
        [InlineData("PFL-x", WDevice.Device.PFLX)]
        [InlineData("BFLT2", WDevice.Device.BFLTX2)]
        [InlineData("MTK952A", WDevice.Device.MTK952B)]
        [InlineData("MRK980", WDevice.Device.MRK980)]
        [InlineData("MRK98", WDevice.Device.Unknown)]
        [InlineData(null, WDevice.Device.Unknown)]
        public void ProductNameFromNetworkModuleGivesModel(string product, WDevice.Device model)
        {
            Assert.Equal(model, WDevice.GetDeviceModelFromName(product));
        }

        [Fact]
        public void DisconnectOfOpenedSession_SendsClose_AndDropsPortOnAnswer()
        {
            // Port 0 lets the OS pick a free port, which is then read back for the connection
            // data.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = new TestDevice();
            try
            {
                var closed = new ManualResetEventSlim();
                device.ConnectionClosed += (s, e) => closed.Set();
                var connData = new ConnectionData
                {
                    LogicalPort = ConnectionData.LogicPort.Ethernet,
                    PhysicalPort = ConnectionData.PhyPort.Ethernet,
                    AppProtocol = ConnectionData.ApplicationProtocol.NETv2,
                    TransProtocol = ConnectionData.TransportProtocol.NETV2
                };
                connData.Eth.RemoteIP = IPAddress.Loopback;
                connData.Eth.IpPort = ((IPEndPoint)listener.LocalEndpoint).Port;

                Assert.True(device.Connect(connData));
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // Bounds the reads so a missing CLOSE fails the test rather than blocking it.
                    stream.ReadTimeout = 5000;
                    // Marks the session opened, the case this test covers. With it set, Disconnect
                    // is expected to send a CLOSE rather than only drop the port.
                    device.MainProcessor.IsCommunicationOpened = true;

                    device.Disconnect();

                    var buf = new byte[256];
                    int n = stream.Read(buf, 0, buf.Length);
                    int idx = 0;
                    var close = (NETv2Msg)new NETv2Pkt(ProtocolType.NETv2).Decode(buf, n, ref idx);
                    Assert.Equal(NETv2Msg.Cmd.CLOSE, close.Command);
                    Assert.Equal(DeviceAd, close.Header.Dest);
                    // The port stays open after the CLOSE goes out, until the answer arrives.
                    Assert.True(device.IsPortOpened);

                    // Echoes the token from the decoded CLOSE in the reply header.
                    var answer = new NETv2Msg(new NETv2Msg.Hdr(DeviceAd, 254, close.Header.Token, 0, 0x40), NETv2Msg.Cmd.CLOSE, null);
                    var pkt = NETv2Pkt.Encode(answer, ProtocolType.NETv2);
                    stream.Write(pkt.Data, 0, pkt.Size);

                    // Only the reply should complete the disconnect, raising ConnectionClosed and
                    // then leaving both device and port closed.
                    Assert.True(closed.Wait(5000));
                    Assert.False(device.IsOpened);
                    Assert.False(device.IsPortOpened);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A read of a group's header alone ends on the header reply, and reports the read done.
        /// </summary>
        [Fact]
        public void ChannelMemoryReadEndingOnGroupHeader_ReportsReadDone()
        {
            using (var standIn = new StandIn("MCR42", 0, null))
            {
                var device = DeviceStandInTests.ConnectMcr42(standIn);
                try
                {
                    var proc = (TIProc)device.MainProcessor;
                    // Polls until the processor holds its channel-memory manager and validation
                    // data, before any read is started.
                    DeviceStandInTests.WaitFor(() => proc.ChMemMgr != null && proc.ChMemValidationData != null);
                    var read = new ManualResetEventSlim();
                    proc.RdDone += (s, e) => read.Set();

                    Assert.True(proc.ReadChMem(1, 1, 0, 0, false));

                    Assert.True(read.Wait(10000));
                    // After RdDone the processor must no longer report itself running.
                    Assert.False(proc.Running);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        }

        /// <summary>
        /// Validated with hideFreq, a channel off the PLL step keeps its frequency and is hidden.
        /// </summary>
        [Fact]
        public void ChannelOffThePllStep_ValidatedWithHideFreq_KeepsItsFrequency()
        {
            var chMem = new ChMem(1, 1);
            var channel = chMem.Groups[0].Channels[0];
            channel.Freq = 500010000;

            // 500010000 Hz lies in 470–600 MHz, but (500010000 − 470000000) / 25000 = 1200.4, so
            // it is 10 kHz off the step. The last argument is hideFreq.
            Assert.True(chMem.Validate(470000000f, 600000000f, 25000, false, true));

            Assert.Equal(500010000, channel.Freq);
            Assert.True(channel.IsHidden);
        }

        /// <summary>
        /// A device's error list, as the grid describes it: each code by its own text.
        /// </summary>
        [Fact]
        public void ErrorCodesFromPayloadAreDescribedByTheirOwnText()
        {
            var errors = new Errors();
            // The bytes 68, 178 and 179 are 0x44, 0xB2 and 0xB3, which show up as the bracketed
            // hex prefixes below.
            errors.SetFromPayload(new byte[] { 68, 178, 179 }, 0);

            Assert.Equal(new[]
            {
                "[44] - Master/Slave board: input RF frequency out of range.",
                "[B2] - RX board EEPROM TEST_RX not valid.",
                "[B3] - RX board EEPROM TEST_RX not calibrated."
            }, errors.Codes.Select(c => Errors.GetErrorDescr(c)));
        }
    }
}
