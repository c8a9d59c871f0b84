/*
 * Checks that an FRKv5 device adopts the model named in an incoming ID message rather than
 * reporting an identify error. The processor gets a sender over a transport that discards
 * everything. Parse errors are collected from ErrorResponse, and a hand-built ID reply is fed
 * straight into HandleRxMsg.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.FAN33;
using Xunit;

namespace SelvaVio.Tests
{
    public class FAN33Tests
    {
        /// <summary>
        /// Swallows what the processor sends; nothing goes on a wire.
        /// </summary>
        private class NullTransport : ISender
        {
            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        [Fact]
        public void Frkv5TakesAnFrkv6IdentityWithoutIdentifyError()
        {
            var device = new FRKv5();
            var proc = device.MainProcessor;
            proc.Sender = new Sender(new NullTransport());
            var errors = new List<Msg.ParseError>();
            // Any ErrorResponse raised while the ID is handled lands here, and the test expects
            // none.
            proc.ErrorResponse += (s, e) => errors.Add(e.ParseError);

            // ID: model, option, HW class, HW revision
            var id = Encoding.ASCII.GetBytes("FRKv6\0\0").Concat(new byte[] { (byte)'A', 1, 2 }).ToArray();
            // The payload is built above from the model text, its zero padding and three trailing
            // bytes. HandleRxMsg returning true means the message was accepted.
            Assert.True(proc.HandleRxMsg(new NETv2Msg(new NETv2Msg.Hdr(0, 254, 0, (byte)id.Length, 0x40), NETv2Msg.Cmd.ID, id)));

            // The model is taken from the message, so an FRKv5 instance now reports FRKv6.
            Assert.Equal(WDevice.Device.FRKv6, device.DeviceModel);
            Assert.Empty(errors);
        }
    }
}
