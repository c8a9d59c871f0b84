/*
 * Tests the BBOX3 main processor, an FSProc, by feeding it hand-built reply frames through
 * HandleRxMsg and keeping its outgoing frames in a capturing transport wrapped by Sender. One test
 * decodes a firmware version reply and then checks that a Who request is addressed to device 0.
 * The other checks that a reply with a nonzero status fails, raises ErrorResponse and leaves
 * ProductVer unset.
 */
using System.Collections.Generic;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.BBOX3;
using Xunit;

namespace SelvaVio.Tests
{
    public class BBOX3Tests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            /// <summary>
            /// Holds each frame in the order Send is called, so a test can read transport.Sent[0]
            /// as the first command.
            /// </summary>
            public readonly List<NETv21Msg> Sent = new List<NETv21Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                // The cast expects every message sent to be a NETv21Msg; any other Msg type would
                // throw InvalidCastException here.
                Sent.Add((NETv21Msg)msg);
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// A reply frame from device address 0 to the PC, with the given status byte.
        /// </summary>
        private static NETv21Msg Reply(NETv21Msg.Group group, NETv21Msg.Command command, byte status, params byte[] payload)
        {
            // Ten header bytes, then the payload from offset 10; bytes 0, 1, 4 and 9 stay zero.
            // For example, a payload of 2,4,1,3 gives a 14-byte frame with byte 8 set to 4.
            var data = new byte[10 + payload.Length];
            data[2] = 0;
            data[3] = 254;
            data[5] = status;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        [Fact]
        public void FirmwareVersionReplyIsDecodedAndWhoIsAsked()
        {
            var device = new BBOX3();
            var proc = (FSProc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            // The payload bytes 2,4,1,3 come out in order as Major, Minor, Build and Rc.
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_AppVer, 0, 2, 4, 1, 3)));
            Assert.Equal(2, device.ProductVer.Major);
            Assert.Equal(4, device.ProductVer.Minor);
            Assert.Equal(1, device.ProductVer.Build);
            Assert.Equal(3, device.ProductVer.Rc);

            proc.SendCmd_ReadWho();
            // Rebuilds the frame from its raw bytes, so the header fields are checked as parsed
            // from what was sent.
            var sent = new NETv21Msg(transport.Sent[0].Data, transport.Sent[0].Data.Length);
            Assert.Equal((byte)NETv21Msg.Group.System, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.System_Who, sent.Header.Command);
            // Destination 0 is the same device address the reply frames come from.
            Assert.Equal(0, sent.Header.Destination);
        }

        [Fact]
        public void NegativeReplyOutsideFirmwareUpdateIsReported()
        {
            var proc = (FSProc)new BBOX3().MainProcessor;
            Msg.ErrorMsgEventArgs error = null;
            proc.ErrorResponse += (s, e) => error = e;

            // status 0x07: a negative response code
            Assert.False(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_AppVer, 0x07, 2, 4, 1, 3)));
            Assert.Equal(Msg.ParseError.UNHANDLED_CMD, error.ParseError);
            // ProductVer stays null because the rejected reply's payload is not decoded.
            Assert.Null(proc.Parent.ProductVer);
        }
    }
}
