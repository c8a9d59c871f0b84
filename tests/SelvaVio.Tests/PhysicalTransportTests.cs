/*
 * Exercises the link and transport layers against real loopback sockets. A TcpListener on an
 * OS-chosen port plays the peer, and either EthCommMgr or a small NETv2 transport built on
 * TransportBase connects to it. The helpers read raw bytes or decoded NETv2 frames from the
 * accepted stream with a read timeout, so a test that gets too little data fails instead of
 * hanging. The tests check transmit priority order, refused and peer-closed TCP links, UDP
 * receiving after an unanswered send, and the resend-then-timeout path of an unanswered message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using Xunit;
using ProtocolType = Norberio.Protocol.ProtocolType;

namespace SelvaVio.Tests
{
    public class PhysicalTransportTests
    {
        /// <summary>
        /// Test transport over TCP: NETv2 frames both ways, like the device transports.
        /// </summary>
        private class TcpNetv2Transport : TransportBase
        {
            /// <summary>
            /// One decoder instance is reused for every received chunk, while sending uses the
            /// static Encode.
            /// </summary>
            private readonly NETv2Pkt _pkt = new NETv2Pkt(ProtocolType.NETv2);

            public TcpNetv2Transport(ConnectionData connData) : base(connData.AppProtocol)
            {
                // _commMgr is assigned before InitCommMgr is called with the same connection data,
                // and the single receive queue is created last; HandleRxMsg always writes to
                // RxMsgQueue[0].
                _commMgr = new EthCommMgr(connData.Eth.RemoteIP, connData.Eth.LocalIP, connData.Eth.IpPort, EthCommMgr.IpProtocol.Tcp);
                InitCommMgr(connData);
                RxMsgQueue = new[] { new MsgQueue() };
            }

            protected override bool HandleRxMsg(Msg msg)
            {
                bool rx = false;
                int idx = 0;
                // Walks the chunk frame by frame: Decode moves idx past what it consumed and
                // returns null for bytes that form no whole message, and the loop ends only when
                // idx reaches msg.Size.
                while (idx < msg.Size)
                {
                    NetMsg netMsg = _pkt.Decode(msg.Data, msg.Size, ref idx);
                    if (netMsg != null)
                    {
                        rx = true;
                        // Any decoded frame is taken as the answer, whatever its token or command:
                        // the response timer is stopped, the message is queued, and the comm
                        // manager is told to continue sending.
                        StopTimer();
                        RxMsgQueue[0].Put(netMsg);
                        _commMgr.ContinueSend();
                    }
                }
                return rx;
            }

            public override void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                // Each message is encoded to a complete NETv2 packet and handed over at the
                // caller's priority; the cast means only NetMsg instances can be sent.
                _commMgr.SendMsg(NETv2Pkt.Encode((NetMsg)msg, ProtocolType.NETv2), priority);
            }
        }

        private static TcpListener StartListener()
        {
            // Port 0 lets the OS pick a free port, which PortOf reads back after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// Reads until at least count bytes have arrived or the peer closes, so it can return more
        /// than count (whole reads are appended) or fewer; a read that waits past timeoutMs throws
        /// IOException.
        /// </summary>
        private static byte[] ReadAtLeast(NetworkStream stream, int count, int timeoutMs = 5000)
        {
            var data = new List<byte>();
            var buf = new byte[256];
            stream.ReadTimeout = timeoutMs;
            while (data.Count < count)
            {
                int n = stream.Read(buf, 0, buf.Length);
                if (n <= 0) break;
                data.AddRange(buf.Take(n));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Stops once frames messages are decoded, or when the stream ends; decode results that are
        /// not NETv2Msg are dropped by the as cast.
        /// </summary>
        private static List<NETv2Msg> ReadFrames(NetworkStream stream, int frames, int timeoutMs = 5000)
        {
            var decoder = new NETv2Pkt(ProtocolType.NETv2);
            var result = new List<NETv2Msg>();
            var buf = new byte[256];
            stream.ReadTimeout = timeoutMs;
            while (result.Count < frames)
            {
                int n = stream.Read(buf, 0, buf.Length);
                if (n <= 0) break;
                // idx restarts at 0 for every read and only the first n bytes of buf are decoded,
                // so bytes left over from an earlier, longer read are never looked at.
                int idx = 0;
                while (idx < n)
                {
                    var msg = decoder.Decode(buf, n, ref idx) as NETv2Msg;
                    if (msg != null) result.Add(msg);
                }
            }
            return result;
        }

        private static ConnectionData TcpConnData(int port)
        {
            // Ethernet connection data for a NETv2 peer on loopback at the given port; RespTimeout
            // and LocalIP keep their defaults unless the caller sets them.
            var cd = new ConnectionData { LogicalPort = ConnectionData.LogicPort.Ethernet, PhysicalPort = ConnectionData.PhyPort.Ethernet };
            cd.Eth.RemoteIP = IPAddress.Loopback;
            cd.Eth.IpPort = port;
            cd.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
            cd.TransProtocol = ConnectionData.TransportProtocol.NETV2;
            return cd;
        }

        [Fact]
        public void CommMgr_HigherPriorityQueueIsSentFirst()
        {
            var listener = StartListener();
            // NoTxThread = true lets the test decide when each send happens: all three messages
            // are queued first, then TxNoThread drains them one call at a time.
            var comm = new EthCommMgr(IPAddress.Loopback, IPAddress.Any, PortOf(listener), EthCommMgr.IpProtocol.Tcp) { NoTxThread = true };
            try
            {
                Assert.True(comm.Open());
                using (var client = listener.AcceptTcpClient())
                {
                    // The listener never answers, so no message asks for a response.
                    Msg Make(byte b) => new PhyMsg(new[] { b }, 1) { ResponseRequired = false };
                    comm.SendMsg(Make((byte)'L'), CommMgr.TxPriorityLevel.Low);
                    comm.SendMsg(Make((byte)'M'), CommMgr.TxPriorityLevel.Medium);
                    comm.SendMsg(Make((byte)'H'), CommMgr.TxPriorityLevel.High);
                    // One TxNoThread call per queued message: queued Low, Medium, High, they must
                    // leave as High, Medium, Low, which reads as HML on the peer side.
                    for (int i = 0; i < 3; i++)
                        comm.TxNoThread();

                    Assert.Equal("HML", System.Text.Encoding.ASCII.GetString(ReadAtLeast(client.GetStream(), 3)));
                }
            }
            finally
            {
                comm.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void EthCommMgr_ConnectionRefused_OpenFails()
        {
            var listener = StartListener();
            int port = PortOf(listener);
            // Stopping the listener frees the port number just read, so the connect to it is
            // refused rather than accepted.
            listener.Stop();

            var comm = new EthCommMgr(IPAddress.Loopback, IPAddress.Any, port, EthCommMgr.IpProtocol.Tcp);
            try
            {
                Assert.False(comm.Open());
                Assert.False(comm.IsOpen);
            }
            finally
            {
                // Close runs even after the failed Open, so it must cope with a link that never
                // opened.
                comm.Close();
            }
        }

        [Fact]
        public void EthCommMgr_PeerClosesGracefully_LinkCloses()
        {
            var listener = StartListener();
            var comm = new EthCommMgr(IPAddress.Loopback, IPAddress.Any, PortOf(listener), EthCommMgr.IpProtocol.Tcp);
            try
            {
                var closed = new ManualResetEventSlim();
                // The handler is attached before Open so a close raised right after connecting is
                // not missed.
                comm.Closed += (s, e) => closed.Set();
                Assert.True(comm.Open());
                // The peer ends the connection with a FIN: the link's receive reads zero bytes.
                listener.AcceptTcpClient().Close();
                Assert.True(closed.Wait(5000));
                Assert.False(comm.IsOpen);
            }
            finally
            {
                comm.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void EthCommMgr_UdpSendUnanswered_ReceivingGoesOn()
        {
            // Binds a UDP socket to an OS-chosen loopback port and releases it at once; the number
            // is then only likely to stay free.
            int FreePort() { using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) return ((IPEndPoint)u.Client.LocalEndPoint).Port; }
            int remotePort = FreePort();
            // IpLocalPort is fixed up front so the peer below knows which port to send to.
            var comm = new EthCommMgr(IPAddress.Loopback, IPAddress.Loopback, remotePort, EthCommMgr.IpProtocol.Udp, true) { IpLocalPort = FreePort() };
            try
            {
                var received = new ManualResetEventSlim();
                comm.RxMsg += (s, e) => received.Set();
                Assert.True(comm.Open());
                // Nothing listens on the remote port yet: the send comes back as port unreachable,
                // which fails the pending receive.
                comm.SendNoQueue(new PhyMsg(new byte[] { 1 }, 1) { ResponseRequired = false });
                // The pause lets the unreachable report reach the pending receive before the peer
                // starts sending.
                Thread.Sleep(300);
                // The peer binds the remote port the manager sent to and sends one byte to the
                // manager's local port; RxMsg firing shows receiving went on after the earlier
                // error.
                using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, remotePort)))
                    peer.Send(new byte[] { 2 }, 1, new IPEndPoint(IPAddress.Loopback, comm.IpLocalPort));
                Assert.True(received.Wait(3000));
            }
            finally
            {
                comm.Close();
            }
        }

        [Fact]
        public void Transport_UnansweredMessage_IsSentMaxTriesThenTimesOut()
        {
            var listener = StartListener();
            var connData = TcpConnData(PortOf(listener));
            // A 150 ms response timeout keeps the retry cycle short; with MaxTries = 2 the test
            // expects exactly two copies on the wire, then one Timeout event.
            connData.RespTimeout = 150;
            var transport = new TcpNetv2Transport(connData);
            try
            {
                var timedOut = new ManualResetEventSlim();
                Msg timedOutMsg = null;
                transport.Timeout += (s, e) => { timedOutMsg = e.Message; timedOut.Set(); };
                Assert.True(transport.Open());
                transport.MaxTries = 2;
                using (var client = listener.AcceptTcpClient())
                {
                    // The listener reads but never answers, so the response timer runs out on
                    // every try.
                    new Sender(transport).Send(NETv2Msg.Create(NETv2Msg.Cmd.SERIAL, 1, null), CommMgr.TxPriorityLevel.High);

                    var frames = ReadFrames(client.GetStream(), 2);
                    Assert.Equal(2, frames.Count);
                    // Both copies carry the same token, so the second frame is a resend of the
                    // same message, not a new one.
                    Assert.Equal(frames[0].Header.Token, frames[1].Header.Token);

                    Assert.True(timedOut.Wait(5000));
                    Assert.NotNull(timedOutMsg);
                    // TimeoutCount is 1, not 2: one Timeout for the message after its two tries.
                    Assert.Equal(1, transport.TimeoutCount);
                    // No third copy after the timeout.
                    client.GetStream().ReadTimeout = 500;
                    // A read that waits past ReadTimeout throws IOException, so this asserts that
                    // nothing more arrived within 500 ms.
                    Assert.Throws<IOException>(() => client.GetStream().Read(new byte[16], 0, 16));
                }
            }
            finally
            {
                transport.Close();
                listener.Stop();
            }
        }
    }
}
