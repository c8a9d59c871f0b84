using System.Net;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("NetMgrTest")]
namespace Norberio.Protocol
{
    /// <summary>
    /// Generic message received from UDP connection.
    /// </summary>
    public class UdpMsg : Msg
    {
        /// <summary>
        /// IP source.
        /// </summary>
        public IPAddress IP { get; private set; }

        public UdpMsg() : base() { }

        /// <summary>
        /// Create the message.
        /// </summary>
        /// <param name="ip">Source IP address.</param>
        /// <param name="data">Message payload.</param>
        /// <param name="size">Message size.</param>
        public UdpMsg(IPAddress ip, byte[] data, int size) : base(data, size)
        {
            IP = ip;
        }
    }
}
