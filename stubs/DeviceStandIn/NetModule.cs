// Stand-in written for the WpfSelvaVio project: the network module a SeldeVo unit sits behind, played in
// software because no test or run here has the hardware. It answers the discovery request of the Tibbo
// (040) and Digi (009) modules on 127.0.0.1 only, for the model and TCP port the stand-in plays; README.md
// says how to point the program's search at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Answers the network modules' search on 127.0.0.1 with the product string and TCP port of the
    /// played unit, as TibboMgr and DigiMgr read a module's answer. Tibbo: the echo ("X") on UDP 65535
    /// gets "A" MAC/port/flags/-/IP/product. Digi: the configuration request on UDP 2362 gets the
    /// configuration reply (MAC, IP, mask, gateway, name = product, hardware name, DHCP); a Digi answer
    /// carries no port and DigiMgr connects a found unit on TCP 2101, so it is given only when the unit
    /// listens there. Answers go from a socket of their own: the program's send socket shares its port
    /// with its receive socket and is connected to the module port, so an answer from the module port
    /// would reach the send socket, which never reads. A module port another program holds is left
    /// unanswered (the line printed says so).
    /// </summary>
    public sealed class NetModule : IDisposable
    {
        /// <summary>
        /// The product string a played model's module reports: the one DeviceSearcher.GetNetDevice
        /// maps to the model the program inquires (an MTK952_PLUS names itself MTK952A). A model not
        /// listed reports its own name; GetNetDevice maps no product to the MCR42, so the program finds
        /// that unit but inquires nothing.
        /// </summary>
        public static readonly Dictionary<string, string> Products = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "MTK952_PLUS", "MTK952A" },
        };

        public const int TibboPort = 65535;
        public const int DigiPort = 2362;
        public const int DigiUnitPort = 2101;

        private const byte TibboEcho = (byte)'X';
        private const byte TibboOk = (byte)'A';
        private const int DigiConfReq = 0x0001;
        private const int DigiConfReply = 0x0002;
        private const byte DigiMac = 0x01, DigiIp = 0x02, DigiMask = 0x03, DigiName = 0x04, DigiGateway = 0x0b, DigiHwName = 0x0d, DigiDhcp = 0x10;

        private readonly string _product;
        private readonly int _unitPort;
        private readonly byte[] _mac;
        private readonly TextWriter _log;
        private readonly List<UdpClient> _listeners = new List<UdpClient>();

        public NetModule(string model, int unitPort, TextWriter log)
        {
            _product = Products.TryGetValue(model, out string product) ? product : model.ToUpperInvariant();
            _unitPort = unitPort;
            // The stand-in's own choice: a MAC that differs per unit port.
            _mac = new byte[] { 0, 0x24, 0x77, 0, (byte)(unitPort >> 8), (byte)unitPort };
            _log = TextWriter.Synchronized(log ?? TextWriter.Null);
            Listen("Tibbo", TibboPort, AnswerTibbo);
            if (unitPort == DigiUnitPort)
                Listen("Digi", DigiPort, AnswerDigi);
        }

        public string Product => _product;

        private void Listen(string module, int port, Func<byte[], byte[]> answer)
        {
            UdpClient listener;
            try
            {
                listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch (SocketException ex)
            {
                _log.WriteLine($"DeviceStandIn: {module} search on 127.0.0.1:{port} not answered ({ex.SocketErrorCode})");
                return;
            }
            lock (_listeners) _listeners.Add(listener);
            _log.WriteLine($"DeviceStandIn: answers the {module} search on 127.0.0.1:{port} as {_product}");
            new Thread(() => Serve(listener, answer)) { IsBackground = true, Name = "DeviceStandIn " + module }.Start();
        }

        private static void Serve(UdpClient listener, Func<byte[], byte[]> answer)
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply = answer(listener.Receive(ref from));
                    if (reply == null)
                        continue;
                    using (var replier = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                        replier.Send(reply, reply.Length, from);
                }
            }
            catch (SocketException)
            {
                // Stopped, or the program's port went away.
            }
            catch (ObjectDisposedException)
            {
                // The stand-in is stopping.
            }
        }

        private string MacText => string.Join(".", _mac.Select(b => b.ToString()));

        /// <summary>
        /// Flags as TibboMgr reads them: L first (net loader), U second (net programming), C fifth (a
        /// host connected); the unit reports none of them.
        /// </summary>
        private byte[] AnswerTibbo(byte[] request)
        {
            if (request.Length != 1 || request[0] != TibboEcho)
                return null;
            return Encoding.ASCII.GetBytes($"{(char)TibboOk}{MacText}/{_unitPort}/N----/-/127.0.0.1/{_product}");
        }

        private byte[] AnswerDigi(byte[] request)
        {
            // "DIGI", command and payload length high byte first, then the MAC asked for (all 0xFF: any).
            if (request.Length != 14 || Encoding.ASCII.GetString(request, 0, 4) != "DIGI" || (request[4] << 8 | request[5]) != DigiConfReq)
                return null;
            byte[] asked = request.Skip(8).ToArray();
            if (!asked.All(b => b == 0xFF) && !asked.SequenceEqual(_mac))
                return null;
            var payload = new List<byte>();
            void Item(byte op, byte[] value)
            {
                payload.Add(op);
                payload.Add((byte)value.Length);
                payload.AddRange(value);
            }
            Item(DigiMac, _mac);
            Item(DigiIp, IPAddress.Loopback.GetAddressBytes());
            Item(DigiMask, new byte[] { 255, 0, 0, 0 });
            Item(DigiName, Encoding.ASCII.GetBytes(_product));
            Item(DigiGateway, IPAddress.Loopback.GetAddressBytes());
            Item(DigiHwName, Encoding.ASCII.GetBytes("DeviceStandIn"));
            Item(DigiDhcp, Encoding.ASCII.GetBytes("0"));
            var reply = new List<byte>(Encoding.ASCII.GetBytes("DIGI"))
            {
                (byte)(DigiConfReply >> 8), (byte)DigiConfReply, (byte)(payload.Count >> 8), (byte)payload.Count
            };
            reply.AddRange(payload);
            return reply.ToArray();
        }

        public void Dispose()
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                    listener.Close();
            }
        }
    }
}
