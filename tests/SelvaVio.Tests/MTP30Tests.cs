/*
 * Tests the MTP30 processor over NETv1: the open sequence a password browse starts, and how a
 * NACKed reply is reported. The fake transport records each message together with its priority, so
 * the test can check the serial read is queued high. Reply prefixes the command byte with 'M' and
 * parses the result with CreateFromStream.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using Xunit;

namespace SelvaVio.Tests
{
    public class MTP30Tests
    {
        /// <summary>
        /// Keeps what the processor sends, with its priority; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            /// <summary>
            /// Keeps the message object as sent, paired with the priority it was queued at.
            /// </summary>
            public readonly List<(NETv1Msg Msg, CommMgr.TxPriorityLevel Priority)> Sent = new List<(NETv1Msg, CommMgr.TxPriorityLevel)>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                Sent.Add(((NETv1Msg)msg, priority));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv1Msg Reply(NETv1Msg.Cmd cmd, params byte[] payload)
        {
            byte[] data = new byte[] { (byte)'M', (byte)cmd }.Concat(payload).ToArray();
            return NETv1Msg.CreateFromStream(data, data.Length);
        }

        [Fact]
        public void IdReplyOfABrowseOpensWithPasswordAndReadsSerialFirst()
        {
            var device = new SeldeVo.MTP30.MTP30();
            var proc = device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            // A full browse starts by sending an ID read.
            proc.Browse(WDevice.BrowsingMode.Full, "MTP30_PW");
            Assert.Equal(NETv1Msg.Cmd.ID_RD, transport.Sent[0].Msg.Header.Command);

            // model "MTP30", option 'A', hardware revision "02", version 1.2.3
            byte[] id = Encoding.ASCII.GetBytes("MTP30  A02").Concat(new byte[] { 1, 2, 3, 0 }).ToArray();
            // The ID is the model padded to seven characters, option 'A', hardware revision "02",
            // then the version bytes. The model is read back without its padding.
            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.ID_RD, id)));

            Assert.Equal("MTP30", proc.DeviceData.ID.Model);
            Assert.Equal(2, proc.DeviceData.ID.HWRev);
            // Handling the ID reply sends OPEN with the password bytes before SERIAL_RD, so the
            // order of Sent[1] and Sent[2] matters.
            Assert.Equal(NETv1Msg.Cmd.OPEN, transport.Sent[1].Msg.Header.Command);
            Assert.Equal(Encoding.ASCII.GetBytes("MTP30_PW"), transport.Sent[1].Msg.Payload);
            Assert.Equal(NETv1Msg.Cmd.SERIAL_RD, transport.Sent[2].Msg.Header.Command);
            Assert.Equal(CommMgr.TxPriorityLevel.High, transport.Sent[2].Priority);
        }

        [Fact]
        public void NackedReplyIsReportedAndDoesNotOpenTheSession()
        {
            var device = new SeldeVo.MTP30.MTP30();
            var proc = device.MainProcessor;
            Msg.ErrorMsgEventArgs error = null;
            proc.ErrorResponse += (s, e) => error = e;

            // A NACK status is the only payload. No sender is attached, so this test relies on
            // nothing being sent.
            proc.HandleRxMsg(Reply(NETv1Msg.Cmd.OPEN, (byte)NETv1Msg.MsgStatus.NACK));

            Assert.NotNull(error);
            // The error is raised through ErrorResponse and the session stays closed.
            Assert.False(proc.IsCommunicationOpened);
        }
    }
}
