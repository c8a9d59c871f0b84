/*
 * Runs the Norberio transports over real TCP sockets. Each test starts a TcpListener on a free
 * loopback port, opens a transport or bridge against it and accepts the connection. It then plays
 * the device by reading what the transport writes and writing replies back. Sent bytes are
 * compared with what the packet encoders produce for the same message. Received replies are looked
 * for in the transport's priority queues, and every wait on the socket or the queues is bounded by
 * a timeout.
 */
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// The transports of Norberio.Transport against a TCP listener on 127.0.0.1 that plays the
    /// device.
    /// </summary>
    public class NetTransportTests
    {
        private static ConnectionData EthConnData(TcpListener listener, ConnectionData.ApplicationProtocol appProtocol)
        {
            // Both the logical and physical port are Ethernet; the remote end is the listener on
            // loopback.
            var cd = new ConnectionData { LogicalPort = ConnectionData.LogicPort.Ethernet, PhysicalPort = ConnectionData.PhyPort.Ethernet, AppProtocol = appProtocol };
            cd.Eth.RemoteIP = IPAddress.Loopback;
            // The listener was started on port 0, so the operating system picked the port and it
            // has to be read back from LocalEndpoint.
            cd.Eth.IpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            return cd;
        }

        /// <summary>
        /// Two queues indexed by MsgQueue.PriorityLevel; the High and Medium slots read below must
        /// fall within these two entries.
        /// </summary>
        private static MsgQueue[] Queues() => new[] { new MsgQueue(), new MsgQueue() };

        private static byte[] Read(NetworkStream stream, int count)
        {
            var data = new List<byte>();
            var buf = new byte[256];
            // A read waiting longer than 5 seconds throws IOException, so a transport that never
            // writes fails the test instead of hanging it.
            stream.ReadTimeout = 5000;
            while (data.Count < count)
            {
                // Never asks for more than is still missing, so bytes beyond the expected frame
                // are left unread.
                int n = stream.Read(buf, 0, Math.Min(buf.Length, count - data.Count));
                // A closed connection returns 0; the loop stops and the short array fails the
                // caller's comparison.
                if (n <= 0) break;
                data.AddRange(buf.Take(n));
            }
            return data.ToArray();
        }

        private static Msg WaitGet(MsgQueue queue)
        {
            // Polls every 10 ms for up to 500 tries, about 5 seconds, and returns null on timeout
            // so the caller's IsType assertion fails.
            for (int i = 0; i < 500; i++)
            {
                Msg msg = queue.Get();
                if (msg != null) return msg;
                Thread.Sleep(10);
            }
            return null;
        }

        [Fact]
        public void NETv2_OverEthernet_SendsStuffedPacket_AndQueuesAnswerAndEvent()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var transport = new NETv2(EthConnData(listener, ConnectionData.ApplicationProtocol.NETv2), ConnectionData.ApplicationProtocol.NETv2) { RxMsgQueue = Queues() };
            try
            {
                var rx = new ManualResetEventSlim();
                // RxMsg serves only as a signal that something arrived; the messages themselves
                // are taken from the queues.
                transport.RxMsg += (s, e) => rx.Set();
                Assert.True(transport.Open());
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // 0xC0 in the payload must go out escaped.
                    var request = NETv2Msg.Create(NETv2Msg.Cmd.NAME, 3, new byte[] { 0xC0, 0x01 });
                    new Sender(transport).Send(request);

                    // The expected bytes come from encoding the same message data with NETv2Pkt,
                    // so the test checks that the transport frames with that encoder rather than
                    // fixing a byte layout here.
                    var expected = NETv2Pkt.Encode(request.Data, ProtocolType.NETv2);
                    Assert.Equal(expected.Data.Take(expected.Size).ToArray(), Read(stream, expected.Size));
                    // A 0x7D in the encoded packet shows the 0xC0 payload byte was escaped.
                    Assert.Contains((byte)0x7D, expected.Data.Take(expected.Size));

                    // An event and the answer in one TCP chunk.
                    var evt = NETv2Pkt.Encode(new NETv2Msg(new NETv2Msg.Hdr(3, 254, 0, 0, 0x80), NETv2Msg.Cmd.STATUS, null), ProtocolType.NETv2);
                    var answer = NETv2Pkt.Encode(new NETv2Msg(new NETv2Msg.Hdr(3, 254, request.Header.Token, 1, 0x40), NETv2Msg.Cmd.NAME, new byte[] { 0x41 }), ProtocolType.NETv2);
                    // Both encoded packets are written together, so the transport has to split one
                    // read into two messages.
                    var chunk = evt.Data.Take(evt.Size).Concat(answer.Data.Take(answer.Size)).ToArray();
                    stream.Write(chunk, 0, chunk.Length);

                    Assert.True(rx.Wait(5000));
                    // The answer, matching the request's token, lands in the High queue, while the
                    // event goes to the Medium queue.
                    var reply = Assert.IsType<NETv2Msg>(WaitGet(transport.RxMsgQueue[(int)MsgQueue.PriorityLevel.High]));
                    Assert.Equal(request.Header.Token, reply.Header.Token);
                    Assert.Equal(new byte[] { 0x41 }, reply.Payload);
                    var ev = Assert.IsType<NETv2Msg>(WaitGet(transport.RxMsgQueue[(int)MsgQueue.PriorityLevel.Medium]));
                    Assert.Equal(NETv2Msg.Cmd.STATUS, ev.Command);
                }
            }
            finally
            {
                // Runs even after a failed assertion, so the socket is not left open across tests.
                transport.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void MRKOld_OverEthernet_SendsFrameAsIs_AndQueuesAnswer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var transport = new MRKOld(EthConnData(listener, ConnectionData.ApplicationProtocol.OldMRK)) { RxMsgQueue = Queues() };
            try
            {
                Assert.True(transport.Open());
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    new Sender(transport).Send(MRKOldMsg.Create(0x31, MRKOldMsg.Cmd.NAME_RD, null));
                    // 0x31 is the address passed to Create and the frame ends on 0x04; no packet
                    // encoding or escaping is added.
                    Assert.Equal(new byte[] { 0x31, 0x4E, 0x04 }, Read(stream, 3));

                    // The answer arrives split over two reads.
                    stream.Write(new byte[] { 0x31, 0x4E, (byte)'A' }, 0, 3);
                    stream.Flush();
                    Thread.Sleep(100);
                    stream.Write(new byte[] { (byte)'B', 0x04 }, 0, 2);

                    var reply = Assert.IsType<MRKOldMsg>(WaitGet(transport.RxMsgQueue[(int)MsgQueue.PriorityLevel.High]));
                    Assert.True(reply.IsResponse);
                    Assert.Equal(MRKOldMsg.Cmd.NAME_RD, reply.Header.Command);
                    // The payload is only the bytes between the command byte and the closing 0x04.
                    Assert.Equal(new byte[] { (byte)'A', (byte)'B' }, reply.Payload);
                }
            }
            finally
            {
                transport.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void Netv21Bridge_WrapsInNetBridgeCommand_DecoderUnwrapsAnswer_LinkStaysOpen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var connData = EthConnData(listener, ConnectionData.ApplicationProtocol.NETv2);
            // The test builds and opens the Ethernet link itself; the bridge is handed the open
            // link and sends through it.
            var link = new EthCommMgr(connData.Eth.RemoteIP, connData.Eth.LocalIP, connData.Eth.IpPort, EthCommMgr.IpProtocol.Tcp);
            try
            {
                Assert.True(link.Open());
                var bridge = new Netv21Bridge(connData, link);
                Assert.True(bridge.Open());
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var request = NETv2Msg.Create(NETv2Msg.Cmd.SERIAL, 7, null);
                    new Sender(bridge).Send(request);

                    // The bridge wraps the NETv2 frame in a NETv21 message, so the test decodes
                    // what arrives with a NETv21 decoder.
                    var decoder = new NETv2Pkt(ProtocolType.NETv21);
                    var buf = new byte[512];
                    stream.ReadTimeout = 5000;
                    NETv21Msg wrapper = null;
                    while (wrapper == null)
                    {
                        int n = stream.Read(buf, 0, buf.Length);
                        Assert.True(n > 0);
                        int idx = 0;
                        // Decode advances idx through the bytes read; a new chunk is read until
                        // one whole NETv21 message has been decoded.
                        while (wrapper == null && idx < n)
                            wrapper = decoder.Decode(buf, n, ref idx) as NETv21Msg;
                    }
                    Assert.Equal((byte)NETv21Msg.Group.Net, wrapper.Header.Group);
                    Assert.Equal((byte)NETv21Msg.Command.Net_Bridge, wrapper.Header.Command);
                    // The wrapper's payload is the plain NETv2 message bytes, request.Data.
                    Assert.Equal(request.Data, wrapper.Payload);

                    // The bridge device's answer: the same header with the ack flag, carrying the
                    // far device's NETv2 answer.
                    var inner = new NETv2Msg(new NETv2Msg.Hdr(7, 254, request.Header.Token, 0, 0x40), NETv2Msg.Cmd.SERIAL, null).Data;
                    // The answer reuses the wrapper's header bytes, then sets byte 5 to the ack
                    // flag, byte 8 to the inner length and byte 9 to 0, and appends the inner
                    // NETv2 answer as payload.
                    var answer = new byte[NETv21Header.SIZE + inner.Length];
                    Array.Copy(wrapper.Data, answer, NETv21Header.SIZE);
                    answer[5] = 0x40;
                    answer[8] = (byte)inner.Length;
                    answer[9] = 0;
                    Array.Copy(inner, 0, answer, NETv21Header.SIZE, inner.Length);
                    // Extract returns the NETv2 message carried inside a Net_Bridge answer; its
                    // token matches the request's.
                    var reply = Assert.IsType<NETv2Msg>(new Netv21BridgeDecoder().Extract(NETv21Msg.CreateFromStream(answer, answer.Length)));
                    Assert.Equal(request.Header.Token, reply.Header.Token);
                    // Any other NETv21 answer is no bridged frame.
                    answer[7] = (byte)NETv21Msg.Command.Net_Bridge_Enable;
                    Assert.Null(new Netv21BridgeDecoder().Extract(NETv21Msg.CreateFromStream(answer, answer.Length)));

                    // Closing the bridge leaves the link it was given open; the link is closed by
                    // the test in the finally block.
                    bridge.Close();
                    Assert.True(link.IsOpen);
                }
            }
            finally
            {
                link.Close();
                listener.Stop();
            }
        }
    }
}
