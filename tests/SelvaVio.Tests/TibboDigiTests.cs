/*
 * Drives TibboMgr and DigiMgr against loopback UDP sockets bound to the ports the managers send
 * to. Each test reads the request a manager sends, checks its bytes, and answers. It then waits up
 * to five seconds on a ManualResetEventSlim that the manager's event handler sets. Tibbo traffic
 * is ASCII: a response code letter followed by text. Digi traffic is binary: a preamble, a 16-bit
 * code, a 16-bit length and a payload. Every manager is disconnected in a finally block, so a
 * failed assertion does not leave a port bound for the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Norberio.Digi;
using Norberio.Physical.Net;
using Norberio.Protocol;
using Norberio.Tibbo;
using Xunit;

namespace SelvaVio.Tests
{
    /// <summary>
    /// Tibbo and Digi modules stood in by UDP sockets on 127.0.0.1.
    /// </summary>
    public class TibboDigiTests
    {
        private const int DIGI_PORT = 2362;
        /// <summary>
        /// DigiMgr receives on this local port, and Reply sends every Digi answer to it.
        /// </summary>
        private const int DIGI_LOCAL_PORT = 65533;

        public TibboDigiTests()
        {
            // GroupAddress is static, so setting it here changes it for every DigiMgr in the
            // process. xUnit builds a new instance of this class for each test, so the setting is
            // repeated before every test.
            DigiMgr.GroupAddress = "127.0.0.1";
        }

        private static UdpClient StandIn(int port)
        {
            var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            // Without this limit a Receive call that never gets a request would block the test
            // forever. With it, the call throws after five seconds.
            client.Client.ReceiveTimeout = 5000;
            return client;
        }

        private static string ReceiveText(UdpClient device, ref IPEndPoint from)
        {
            // Receive fills from with the sender's endpoint, which the next SendText uses to reach
            // the manager's socket.
            return Encoding.ASCII.GetString(device.Receive(ref from));
        }

        private static void SendText(UdpClient device, string text, IPEndPoint to)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            device.Send(data, data.Length, to);
        }

        // ---- Tibbo ----

        [Fact]
        public void Tibbo_Search_EchoReplyBecomesFoundDevice()
        {
            using (var device = StandIn(TibboMgr.UDP_REMOTE_PORT))
            {
                var mgr = new TibboMgr();
                NetDeviceFound found = null;
                var got = new ManualResetEventSlim();
                // The handler runs on the manager's receive side, not the test thread, so the
                // result is passed back through found and the event.
                mgr.DeviceFoundEvent += (s, e) => { found = e.Device; got.Set(); };
                try
                {
                    mgr.Search(5.0, IPAddress.Loopback, IPAddress.Loopback);
                    IPEndPoint from = null;
                    // A search sends two datagrams, "W" and then "X", and this order is asserted.
                    Assert.Equal("W", ReceiveText(device, ref from));
                    Assert.Equal("X", ReceiveText(device, ref from));

                    // MAC / port / flags (U = net programming, C at 4 = IP connected) / - / IP / device name
                    SendText(device, "A0.36.119.1.2.3/1001/NU--C/-/127.0.0.9/Rack1  ", from);

                    Assert.True(got.Wait(5000));
                    // The leading "A" of the reply is the response code and is not part of the
                    // MAC.
                    Assert.Equal("0.36.119.1.2.3", found.MAC);
                    Assert.Equal(1001, found.Port);
                    // The trailing spaces after "Rack1" are not kept in Product.
                    Assert.Equal("Rack1", found.Product);
                    Assert.True(found.IsConnected);
                    Assert.Equal(NetDeviceFound.NetDeviceType.Tibbo, found.EthDeviceType);
                    Assert.True(mgr.FoundDevices.ContainsKey(IPAddress.Loopback));
                    Assert.True(mgr.Data.IsNetProgrammingRunning);
                }
                finally
                {
                    // Disconnect runs even when an assertion fails, so the manager releases its
                    // sockets.
                    mgr.Disconnect();
                }
            }
        }

        [Fact]
        public void Tibbo_LoginThenReadIp_UpdatesDataAndRaisesDataChanged()
        {
            using (var device = StandIn(TibboMgr.UDP_REMOTE_PORT))
            {
                var mgr = new TibboMgr();
                var connected = new ManualResetEventSlim();
                var changed = new ManualResetEventSlim();
                TibboMgr.DataChangedEventArgs args = null;
                // ConnectionChanged is checked against IsConnectd, so only a change to the
                // connected state sets the event.
                mgr.ConnectionChanged += (s, e) => { if (mgr.IsConnectd) connected.Set(); };
                mgr.DataChanged += (s, e) => { args = e; changed.Set(); };
                try
                {
                    mgr.Connect(IPAddress.Loopback, IPAddress.Loopback);
                    IPEndPoint from = null;
                    // Connect sends "L", and the "A" answer completes the login.
                    Assert.Equal("L", ReceiveText(device, ref from));
                    SendText(device, "A", from);
                    Assert.True(connected.Wait(5000));

                    mgr.SendCmd_ReadIp();
                    Assert.Equal("GIP", ReceiveText(device, ref from));
                    // After the "A" code, the rest of the answer is parsed as the IP address
                    // stored in Data.IP.
                    SendText(device, "A127.0.0.5", from);

                    Assert.True(changed.Wait(5000));
                    Assert.Equal(TibboTxMsg.Cmd.GET_SETTINGS, args.Cmd);
                    Assert.Equal(TibboTxMsg.SettingsID.IP, args.SettingsID);
                    Assert.Equal(IPAddress.Parse("127.0.0.5"), mgr.Data.IP);
                }
                finally
                {
                    mgr.Disconnect();
                }
            }
        }

        [Fact]
        public void Tibbo_ErrorReplyRaisesErrorRespAndStaysDisconnected()
        {
            using (var device = StandIn(TibboMgr.UDP_REMOTE_PORT))
            {
                var mgr = new TibboMgr();
                var got = new ManualResetEventSlim();
                TibboMgr.ErrorRespEventArgs args = null;
                mgr.ErrorResp += (s, e) => { args = e; got.Set(); };
                try
                {
                    mgr.Connect(IPAddress.Loopback, IPAddress.Loopback);
                    IPEndPoint from = null;
                    Assert.Equal("L", ReceiveText(device, ref from));
                    // "C" is answered in place of "A" and is read as an error response.
                    SendText(device, "C", from);

                    Assert.True(got.Wait(5000));
                    Assert.Equal(TibboTxMsg.Cmd.LOGIN, args.TxMSg.CmdCode);
                    Assert.Equal(TibboRxMsg.RespCode.Error, args.RxMg.ResponseCode);
                    // The login failed, so the manager must not report itself connected.
                    Assert.False(mgr.IsConnectd);
                }
                finally
                {
                    mgr.Disconnect();
                }
            }
        }

        [Fact]
        public void Tibbo_EmptyReplyReadsErrorTextsFromResources()
        {
            // A UdpMsg with no data has nothing to parse, so both properties throw with their
            // fixed messages.
            var msg = new TibboRxMsg(new UdpMsg());
            Assert.Equal("Command data is null.", Assert.Throws<Exception>(() => msg.ResponseCode).Message);
            Assert.Equal("Parameter data is null.", Assert.Throws<Exception>(() => msg.Parameters).Message);
        }

        [Fact]
        public void Tibbo_WritePort_RejectsReservedPortBeforeConnectionCheck()
        {
            var mgr = new TibboMgr();
            // 32767 is rejected by the range rule. That rule runs before the connection check,
            // which is why this message appears and not the one below.
            Assert.Equal("Invalid port number.", Assert.Throws<Exception>(() => mgr.SendCmd_WritePort(32767)).Message);
            // A valid port passes the range rule and stops at the connection check.
            Assert.Equal("No connection active.", Assert.Throws<Exception>(() => mgr.SendCmd_WritePort(1001)).Message);
        }

        [Fact]
        public void Tibbo_IsFwUpgradeRequired_ByFamily()
        {
            // Each family has its own threshold: ds4 versions below 4.42 and V3 versions below
            // 3.72 need an upgrade.
            Assert.True(TibboMgr.IsFwUpgradeRequired("ds4.41"));
            Assert.False(TibboMgr.IsFwUpgradeRequired("ds4.42"));
            Assert.True(TibboMgr.IsFwUpgradeRequired("V3.71"));
            Assert.False(TibboMgr.IsFwUpgradeRequired("V3.72"));
        }

        // ---- Digi ----

        private static byte[] DigiReply(int code, params (int op, byte[] val)[] items)
        {
            // Each item is one opcode byte, one length byte and the value. A value longer than 255
            // bytes would have its length byte truncated.
            var payload = new List<byte>();
            foreach (var item in items)
            {
                payload.Add((byte)item.op);
                payload.Add((byte)item.val.Length);
                payload.AddRange(item.val);
            }
            var data = new List<byte>(Encoding.ASCII.GetBytes("DIGI"));
            // The code and the payload length are each written as two bytes, high byte first. For
            // example, code 4 with the item (0x0a, {'0'}) gives DIGI 00 04 00 03 0A 01 30.
            data.AddRange(new[] { (byte)(code >> 8), (byte)code, (byte)(payload.Count >> 8), (byte)payload.Count });
            data.AddRange(payload);
            return data.ToArray();
        }

        private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

        /// <summary>
        /// The reply goes from a second socket: DigiMgr's send socket shares its local port with the
        /// receive socket and is connected to the device port, so on Linux a reply from that port
        /// would reach the send socket, which never reads.
        /// </summary>
        private static void Reply(byte[] data)
        {
            // Port 0 lets the system pick a free local port for this short-lived socket.
            using (var replier = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                replier.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, DIGI_LOCAL_PORT));
            }
        }

        [Fact]
        public void Digi_Search_SendsConfReqAndParsesCompleteReplyOnly()
        {
            using (var device = StandIn(DIGI_PORT))
            {
                var mgr = new DigiMgr();
                var found = new List<NetDeviceFound>();
                var got = new ManualResetEventSlim();
                mgr.DeviceFoundEvent += (s, e) => { lock (found) found.Add(e.Device); got.Set(); };
                try
                {
                    mgr.Search(5000, IPAddress.Loopback);
                    IPEndPoint from = null;
                    byte[] req = device.Receive(ref from);
                    // The request is the "DIGI" preamble, code 1, payload length 6, and six 0xFF
                    // bytes.
                    Assert.Equal(new byte[] { 0x44, 0x49, 0x47, 0x49, 0, 1, 0, 6, 255, 255, 255, 255, 255, 255 }, req);

                    var mac = (1, new byte[] { 0, 64, 157, 1, 2, 3 });
                    var name = (4, Ascii("SPL"));
                    var ip = (2, new byte[] { 127, 0, 0, 9 });
                    var mask = (3, new byte[] { 255, 0, 0, 0 });
                    var gw = (0x0b, new byte[] { 127, 0, 0, 1 });
                    var hw = (0x0d, Ascii("fw1.2"));
                    var dhcp = (0x10, Ascii("1"));

                    // The first answer has the wrong preamble and the second has no DHCP item.
                    // Neither may produce a found device, so only the third may be reported.
                    Reply(Ascii("DIGX\0\u0002\0\0"));                          // wrong preamble
                    Reply(DigiReply(0x0002, mac, name, ip, mask, gw, hw));        // no DHCP item
                    Reply(DigiReply(0x0002, mac, name, ip, mask, gw, hw, dhcp));

                    Assert.True(got.Wait(5000));
                    // This pause gives a late event from the first two answers time to arrive
                    // before Assert.Single counts the devices.
                    Thread.Sleep(200);
                    // The handler adds to found from another thread, so the list is read under the
                    // same lock.
                    lock (found)
                    {
                        var dev = Assert.Single(found);
                        Assert.Equal(IPAddress.Parse("127.0.0.9"), dev.IP);
                        Assert.Equal(IPAddress.Parse("255.0.0.0"), dev.NetMask);
                        Assert.Equal(IPAddress.Parse("127.0.0.1"), dev.DefGateway);
                        // The MAC is shown as its six bytes in decimal, separated by dots.
                        Assert.Equal("0.64.157.1.2.3", dev.MAC);
                        Assert.Equal("SPL", dev.Product);
                        Assert.Equal("fw1.2", dev.Fw);
                        Assert.True(dev.Dhcp);
                        Assert.Equal(NetDeviceFound.NetDeviceType.Digi, dev.EthDeviceType);
                    }
                }
                finally
                {
                    mgr.Disconnect();
                }
            }
        }

        [Fact]
        public void Digi_ChangeIP_SendsAddressesMacAndPassword_AndReportsResult()
        {
            using (var device = StandIn(DIGI_PORT))
            {
                var mgr = new DigiMgr();
                var got = new ManualResetEventSlim();
                DigiMgr.DataChangedEventArgs args = null;
                mgr.DataChanged += (s, e) => { args = e; got.Set(); };
                try
                {
                    mgr.ChangeIP(IPAddress.Loopback, IPAddress.Parse("127.0.0.20"), IPAddress.Parse("255.255.255.0"),
                        IPAddress.Parse("127.0.0.1"), "0.64.157.1.2.3", "abc");
                    IPEndPoint from = null;
                    byte[] req = device.Receive(ref from);
                    // The payload length is 22: 4 bytes of new IP, 4 of mask, 4 of gateway, 6 of
                    // MAC, then the password as a length byte 3 followed by its three characters.
                    Assert.Equal(new byte[] { 0x44, 0x49, 0x47, 0x49, 0, 3, 0, 22,
                        127, 0, 0, 20, 255, 255, 255, 0, 127, 0, 0, 1, 0, 64, 157, 1, 2, 3,
                        3, (byte)'a', (byte)'b', (byte)'c' }, req);

                    // Code 4 answers the SET_ADDR request. Its one item holds the result text "0",
                    // read back through OpCode.RESULT.
                    Reply(DigiReply(0x0004, (0x0a, new byte[] { (byte)'0' })));

                    Assert.True(got.Wait(5000));
                    Assert.Equal(DigiRxMsg.Code.SET_ADDR, args.Cmd);
                    Assert.Equal("0", args.Parameters[DigiRxMsg.OpCode.RESULT]);
                }
                finally
                {
                    mgr.Disconnect();
                }
            }
        }

        [Fact]
        public void Digi_Reboot_SendsMacAndPassword_AndReportsResult()
        {
            using (var device = StandIn(DIGI_PORT))
            {
                var mgr = new DigiMgr();
                var got = new ManualResetEventSlim();
                DigiMgr.DataChangedEventArgs args = null;
                mgr.DataChanged += (s, e) => { args = e; got.Set(); };
                try
                {
                    mgr.Reboot(IPAddress.Loopback, "0.64.157.1.2.3", "abc");
                    IPEndPoint from = null;
                    byte[] req = device.Receive(ref from);
                    // Code 5 with a payload of 10 bytes: the six MAC bytes, the password length 3,
                    // and the password.
                    Assert.Equal(new byte[] { 0x44, 0x49, 0x47, 0x49, 0, 5, 0, 10,
                        0, 64, 157, 1, 2, 3, 3, (byte)'a', (byte)'b', (byte)'c' }, req);

                    // Code 6 answers the reboot request and is reported as REBOOT.
                    Reply(DigiReply(0x0006, (0x0a, new byte[] { (byte)'0' })));

                    Assert.True(got.Wait(5000));
                    Assert.Equal(DigiRxMsg.Code.REBOOT, args.Cmd);
                }
                finally
                {
                    mgr.Disconnect();
                }
            }
        }
    }
}
