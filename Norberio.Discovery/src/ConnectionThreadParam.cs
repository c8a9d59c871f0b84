/*
 * Bundles a device connection, its connection data, a sender and a bridge device into one object.
 */
using SeldeVo;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace Norberio.Discovery
{
    internal class ConnectionThreadParam
    {
        internal IDeviceConnection Device;
        internal ConnectionData ConnectionData;
        internal Sender Sender;
        internal WDevice Bridge;

    }
}
