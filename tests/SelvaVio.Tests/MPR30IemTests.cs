/*
 * Checks that the MPR30Iem processor learns its channel-memory size from a CONFIG reply, reads a
 * group header and its channels one command each, and raises RdDone only when the last channel
 * reply arrives. A second test feeds a reply whose header status byte marks an error and checks
 * that it goes to ErrorResponse without being decoded.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MPR30Iem;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR30IemTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv2Msg> Sent = new List<NETv2Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                Sent.Add((NETv2Msg)msg);
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv2Msg Reply(NETv2Msg.Cmd cmd, params byte[] payload)
        {
            return new NETv2Msg(new NETv2Msg.Hdr(1, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        [Fact]
        public void ChannelMemoryIsReadAfterConfigGivesItsSize()
        {
            var device = new MPR30Iem();
            var proc = (TIProc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            // 1 receiver, 1 group of 2 channels
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.CONFIG, 1, 1, 2, 0)));
            // CONFIG payload 1, 1, 2, 0 gives one receiver and one group of two channels.
            Assert.Equal(1, proc.Config.RxNum);
            Assert.Equal(2, proc.Config.ChMemChannels);

            ActivityDoneEventArgs done = null;
            proc.RdDone += (s, e) => done = e;
            // The read queues all its commands at once: the group header, then one MEMCHANNEL per
            // channel whose payload is group then channel.
            Assert.True(proc.ReadChMem(0, 1, 0, 2, false));

            // group header, then one read per channel
            Assert.Equal(new[] { NETv2Msg.Cmd.MEMGROUP, NETv2Msg.Cmd.MEMCHANNEL, NETv2Msg.Cmd.MEMCHANNEL }, transport.Sent.Select(m => m.Command).ToArray());
            Assert.Equal(new byte[] { 0, 1 }, transport.Sent[2].Payload);

            var header = new byte[42];
            // The header's content is not checked here; its arrival moves the read on to the
            // channel replies.
            proc.HandleRxMsg(Reply(NETv2Msg.Cmd.MEMGROUP, header));
            // 470.125 MHz = 1880500 units of 250 Hz = 0x1CB1B4, low byte first
            proc.HandleRxMsg(Reply(NETv2Msg.Cmd.MEMCHANNEL, 0, 0, 1, 0xB4, 0xB1, 0x1C));
            // After the first of two channel replies the read is still open, so RdDone has not
            // fired.
            Assert.Null(done);
            proc.HandleRxMsg(Reply(NETv2Msg.Cmd.MEMCHANNEL, 0, 1, 1, 0xB4, 0xB1, 0x1C));

            Assert.NotNull(done);
            Assert.Equal(ActivityResultCode.Success, done.Result);
            // 0x1CB1B4 = 1880500 units × 250 Hz = 470125000 Hz, stored on channel 1 of group 0.
            Assert.Equal(470125000, proc.ChMem.Groups[0].Channels[1].Freq);
        }

        [Fact]
        public void ErrorReplyIsReportedAndNotDecoded()
        {
            var device = new MPR30Iem();
            var proc = (TIProc)device.MainProcessor;
            Msg.ErrorMsgEventArgs error = null;
            proc.ErrorResponse += (s, e) => error = e;

            // status 0x07: not supported
            var reply = new NETv2Msg(new NETv2Msg.Hdr(1, 254, 0, 4, 0x47), NETv2Msg.Cmd.CONFIG, new byte[] { 1, 1, 2, 0 });

            // Header byte 0x47 instead of 0x40 makes this an error reply: HandleRxMsg returns
            // false and Config stays null. No Sender is set because nothing is sent.
            Assert.False(proc.HandleRxMsg(reply));
            Assert.NotNull(error);
            Assert.Null(proc.Config);
        }
    }
}
