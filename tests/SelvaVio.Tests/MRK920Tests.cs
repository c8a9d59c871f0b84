/*
 * Tests the MRK920 concentrator and its Rx receivers using the older MRK frame of address,
 * command, ASCII payload and an EOT byte. Browsing begins with a status reply, stops receiver
 * autostatus and reads the configuration. From the config's receiver mask it creates an Rx at 0x30
 * plus each present receiver's number, and browses each at its own address before the
 * concentrator's ID read. The Rx tests build a receiver directly with an MRKOldCmdSender bound to
 * its address, then check reads, writes and reply parsing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MRK920;
using Xunit;

namespace SelvaVio.Tests
{
    public class MRK920Tests
    {
        /// <summary>
        /// Keeps what the processors send; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<MRKOldMsg> Sent = new List<MRKOldMsg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                Sent.Add((MRKOldMsg)msg);
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.None;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// A reply frame: address, command, payload, EOT.
        /// </summary>
        private static MRKOldMsg Reply(byte ad, MRKOldMsg.Cmd cmd, byte[] payload)
        {
            var data = new List<byte> { ad, (byte)cmd };
            data.AddRange(payload);
            data.Add((byte)MRKOldMsg.MsgStatus.EOT);
            // The length is the whole frame, EOT included.
            return new MRKOldMsg(data.ToArray(), data.Count);
        }

        private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

        [Fact]
        public void BrowseBuildsReceiversFromConfigAndRoutesTheirReplies()
        {
            var device = new MRK920();
            var conc = (Concentrator)device.MainProcessor;
            var transport = new CapturingTransport();
            conc.Sender = new Sender(transport);

            // Browse sends its first request, and the status reply 0x00 lets it go on to stopping
            // autostatus and reading the config.
            conc.Browse(WDevice.BrowsingMode.NormalOperation, "");
            Assert.True(conc.HandleRxMsg(Reply(0x30, MRKOldMsg.Cmd.STATUS_RD, new byte[] { 0x00 })));
            // browsing stops the autostatus of all receivers before reading the configuration
            var run = transport.Sent.Single(m => m.Header.Command == MRKOldMsg.Cmd.RUN_RD);
            // One '0' for each of the eight receiver positions.
            Assert.Equal(Ascii("00000000"), run.Payload);
            Assert.Contains(transport.Sent, m => m.Header.Command == MRKOldMsg.Cmd.CONFIG_RD);

            // status, then receivers 1 and 3, ASM920 and no second audio module, RF 470-622, supply 1 only
            transport.Sent.Clear();
            // After the status byte the payload is ASCII, and its first eight characters are the
            // receiver mask with '1' at positions 1 and 3.
            var config = new byte[] { 0x00 }.Concat(Ascii("10100000" + "2F" + "27" + "0000" + "10")).ToArray();
            Assert.True(conc.HandleRxMsg(Reply(0x30, MRKOldMsg.Cmd.CONFIG_RD, config)));

            // Mask position 1 becomes Receivers[0] and position 3 becomes Receivers[2]; absent
            // positions stay null.
            Assert.NotNull(conc.Receivers[0]);
            Assert.Null(conc.Receivers[1]);
            Assert.NotNull(conc.Receivers[2]);
            // Each present receiver adds one channel memory processor, so there are two here.
            Assert.Equal(2, device.ListChMemProc.Count);
            Assert.Equal(Concentrator.ConfigData.Periph.ASM920, conc.Config.AudioPeripheral[0]);
            Assert.Equal(Concentrator.ConfigData.Periph.NotPresent, conc.Config.AudioPeripheral[1]);
            Assert.Equal(Concentrator.ConfigData.RFModul.RFI_470_622, conc.Config.RfiType);
            Assert.True(conc.Config.PwrSupply1Present);
            Assert.False(conc.Config.PwrSupply2Present);
            // each receiver is browsed at its own address; the concentrator's ID read comes last
            Assert.Contains(transport.Sent, m => m.Header.Ad == 0x31 && m.Header.Command == MRKOldMsg.Cmd.NAME_RD);
            Assert.Contains(transport.Sent, m => m.Header.Ad == 0x33 && m.Header.Command == MRKOldMsg.Cmd.ID_RD);
            // The concentrator's ID read at 0x30 is the last frame sent.
            Assert.Equal(0x30, transport.Sent.Last().Header.Ad);
            Assert.Equal(MRKOldMsg.Cmd.ID_RD, transport.Sent.Last().Header.Command);

            // The reply from 0x33 goes to Receivers[2], and the trailing space is trimmed from the
            // name.
            Assert.True(conc.HandleRxMsg(Reply(0x33, MRKOldMsg.Cmd.NAME_RD, Ascii("STAGE L "))));
            Assert.Equal("STAGE L", conc.Receivers[2].Name.Value);
            // Receiver 1 got no name reply, so its name stays empty.
            Assert.Equal("", conc.Receivers[0].Name.Value);
        }

        [Fact]
        public void ChannelMemoryRepliesAreMatchedToRequestsInOrder()
        {
            var device = new MRK920();
            var transport = new CapturingTransport();
            // A receiver at 0x31 with its own sender; no concentrator takes part.
            var rx = new Rx(device, 0x31) { AppMsgSender = new MRKOldCmdSender(new Sender(transport), 0x31, WDevice.Endianness.Little) };
            ActivityDoneEventArgs done = null;
            rx.RdDone += (s, e) => done = e;

            // group 16 is the first user group
            Assert.True(rx.ReadChMem(16, 1, 0, 2, false));
            // One request per channel: U, then two digits for the user group (00 for group 16),
            // then two digits for the channel.
            Assert.Equal(new[] { "U0000", "U0001" }, transport.Sent.Select(m => Encoding.ASCII.GetString(m.Payload)).ToArray());

            // A reply carries seven ASCII digits in kHz, so 0863125 is 863125000 Hz, and it fills
            // the first requested channel.
            rx.HandleRxMsg(Reply(0x31, MRKOldMsg.Cmd.WCH_RD, Ascii("0863125")));
            // RdDone waits for every requested channel, so it is still unset after one of the two
            // replies.
            Assert.Null(done);
            rx.HandleRxMsg(Reply(0x31, MRKOldMsg.Cmd.WCH_RD, Ascii("0470000")));

            Assert.Equal(ActivityResultCode.Success, done.Result);
            Assert.Equal(863125000, rx.ChMem.Groups[16].Channels[0].Freq);
            Assert.Equal(470000000, rx.ChMem.Groups[16].Channels[1].Freq);
        }

        [Fact]
        public void ShortReceiverReplyIsReportedAsSizeError()
        {
            var rx = new Rx(new MRK920(), 0x31);
            Msg.ErrorMsgEventArgs error = null;
            rx.ErrorResponse += (s, e) => error = e;

            // One character is shorter than a squelch reply, so ErrorResponse reports
            // WRONG_PAYLOAD_SIZE.
            rx.HandleRxMsg(Reply(0x31, MRKOldMsg.Cmd.SQUELCH_RD, Ascii("5")));

            Assert.Equal(Msg.ParseError.WRONG_PAYLOAD_SIZE, error.ParseError);
            // Squelch keeps its initial level of -1 when the reply is refused.
            Assert.Equal(-1, rx.Squelch.Level);
        }

        [Fact]
        public void ReceiverSettingsAreWrittenAndReadBack()
        {
            var transport = new CapturingTransport();
            var rx = new Rx(new MRK920(), 0x31) { AppMsgSender = new MRKOldCmdSender(new Sender(transport), 0x31, WDevice.Endianness.Little) };

            rx.SendCmd_WriteSquelch(5);
            rx.SendCmd_WriteTunedChannel(GrType.User, 3, 11);

            // Each write is followed by a read-back, and a channel write also reads the frequency.
            Assert.Equal(new[] { MRKOldMsg.Cmd.SQUELCH_WR, MRKOldMsg.Cmd.SQUELCH_RD, MRKOldMsg.Cmd.CH_WR, MRKOldMsg.Cmd.CH_RD, MRKOldMsg.Cmd.FREQ_RD },
                transport.Sent.Select(m => m.Header.Command).ToArray());
            // Squelch 5 goes out as the three characters 051.
            Assert.Equal("051", Encoding.ASCII.GetString(transport.Sent[0].Payload));
            // User group 3 and channel 11 become U, 03 and 11.
            Assert.Equal("U0311", Encoding.ASCII.GetString(transport.Sent[2].Payload));
        }
    }
}
