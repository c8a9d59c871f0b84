// Stand-in written for the WpfSelvaVio project: a SeldeVo device played in software, because no test or
// run here has the hardware. It listens on 127.0.0.1 only and reads and answers NETv2 frames with the
// project's own message classes (Norberio.Protocol); README.md says how to start it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Norberio.Protocol;
using ProtocolType = Norberio.Protocol.ProtocolType;

namespace DeviceStandIn
{
    /// <summary>
    /// One device on 127.0.0.1: every TCP connection is a link to the same device. Each frame received
    /// is decoded with NETv2Pkt, answered by the device model and the answer framed with NETv2Pkt; a
    /// request the model doesn't understand gets no answer.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly IDeviceModel _device;
        private readonly TextWriter _log;
        private readonly List<TcpClient> _links = new List<TcpClient>();

        /// <summary>
        /// Starts listening on 127.0.0.1:port; port 0 takes a free one (see Port). The lines the
        /// stand-in prints go to log.
        /// </summary>
        public StandIn(string model, int port, TextWriter log)
        {
            _log = TextWriter.Synchronized(log ?? TextWriter.Null);
            if (string.Equals(model, Mcr42.Model, StringComparison.OrdinalIgnoreCase))
                _device = new Mcr42(_log);
            else if (string.Equals(model, Mtk952.Model, StringComparison.OrdinalIgnoreCase))
                _device = new Mtk952(_log);
            else
                throw new ArgumentException($"The stand-in plays no model '{model}' (only {Mcr42.Model}, {Mtk952.Model}).");
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _log.WriteLine($"DeviceStandIn: {model.ToUpperInvariant()} listening on 127.0.0.1:{Port}");
            new Thread(AcceptLinks) { IsBackground = true, Name = "DeviceStandIn accept" }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void AcceptLinks()
        {
            while (true)
            {
                TcpClient link;
                try { link = _listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                lock (_links) _links.Add(link);
                new Thread(() => Serve(link)) { IsBackground = true, Name = "DeviceStandIn link" }.Start();
            }
        }

        private void Serve(TcpClient link)
        {
            // One decoder per link: it keeps a frame split across reads.
            var decoder = new NETv2Pkt(ProtocolType.NETv2);
            var buffer = new byte[256];
            try
            {
                var stream = link.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    int index = 0;
                    while (index < n)
                    {
                        var answer = decoder.Decode(buffer, n, ref index) is NETv2Msg request ? _device.Answer(request) : null;
                        if (answer == null)
                            continue;
                        var pkt = NETv2Pkt.Encode(answer, ProtocolType.NETv2);
                        stream.Write(pkt.Data, 0, pkt.Size);
                    }
                }
            }
            catch (IOException)
            {
                // The program dropped the link.
            }
            catch (ObjectDisposedException)
            {
                // The stand-in is stopping.
            }
            finally
            {
                lock (_links) _links.Remove(link);
                link.Close();
                _device.LinkClosed();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_links)
            {
                foreach (var link in _links)
                    link.Close();
            }
        }
    }
}
