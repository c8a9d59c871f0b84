/*
 * Drives the MTP40S and MTP30 main processors with no link at all. Each test swaps the processor's
 * sender for a capturing transport and calls a SendCmd or read method, then checks the bytes
 * queued. It then feeds replies, built as the serial link would deliver them, into HandleRxMsg.
 * Finally it checks the state the processor keeps and any follow-up commands it sends in response.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MtpMth;
using SeldeVo.MtpMth.Data;
using SeldeVo.MtpMth.MTP40S;
using Xunit;

namespace SelvaVio.Tests
{
    public class MtpMthTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv1Msg> Sent = new List<NETv1Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                // The cast means only NETv1 messages can reach this transport; any other message
                // throws InvalidCastException and fails the test.
                Sent.Add((NETv1Msg)msg);
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// Application reply as the serial link delivers it: 'M', command, payload.
        /// </summary>
        private static NETv1Msg Reply(NETv1Msg.Cmd cmd, params byte[] payload)
        {
            // The frame is the 'M' byte, the command byte and then the payload; e.g.
            // Reply(TUNED_CH_RD, 2, 5) gives 'M', that command's byte, 2, 5.
            byte[] data = new byte[] { (byte)'M', (byte)cmd }.Concat(payload).ToArray();
            return NETv1Msg.CreateFromStream(data, data.Length);
        }

        private static Proc Connect(MtpMthDevice device, CapturingTransport transport)
        {
            // The cast to Proc gives access to the SendCmd methods and decoded state; tests cast
            // further to AdvProc where they need its members.
            var proc = (Proc)device.MainProcessor;
            // Every later send of this processor goes through the wrapping Sender into
            // transport.Sent, in call order.
            proc.Sender = new Sender(transport);
            return proc;
        }

        [Fact]
        public void LedWriteIsAcknowledgedAndReadBack()
        {
            var transport = new CapturingTransport();
            var proc = Connect(new MTP40S(), transport);

            proc.SendCmd_WriteLed(8, SeldeVo.MtpMth.Data.LedMode.ModPeak);
            // Intensity 8 and mode byte 1 follow the 'M' byte and the command byte; the read-back
            // below shows that mode byte 1 maps to ModPeak.
            Assert.Equal(new byte[] { (byte)'M', 204, 8, 1 }, transport.Sent[0].Data);

            // An ACK to the write makes the processor read the LED settings back at once, so that
            // read is the second message sent.
            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.LED_MODE_WR, (byte)NETv1Msg.MsgStatus.ACK)));
            Assert.Equal(NETv1Msg.Cmd.LED_MODE_RD, transport.Sent[1].Header.Command);

            // The read reply carries intensity then mode, the same order as the write.
            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.LED_MODE_RD, 8, 1)));
            Assert.Equal(8, proc.LedSettings.Intensity);
            Assert.Equal((int)SeldeVo.MtpMth.Data.LedMode.ModPeak, proc.LedSettings.Mode);
        }

        [Fact]
        public void SalesOptionsAreReadOneByOneAndTellAJapaneseModel()
        {
            var transport = new CapturingTransport();
            var proc = (AdvProc)Connect(new MTP40S(), transport);

            proc.ReadAllSalesOptions();
            // One read per option index, seven in all; the last asks for index 6, which ends its
            // frame.
            Assert.Equal(7, transport.Sent.Count);
            Assert.Equal(new byte[] { (byte)'M', (byte)'b', 6 }, transport.Sent[6].Data);

            // The reply starts with the option index 0, followed by the option text "JP1", and
            // that option is what IsJapanModel reports on.
            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.SALES_OPT, 0, (byte)'J', (byte)'P', (byte)'1')));
            Assert.Equal("JP1", proc.SalesOptions.Options[0]);
            Assert.True(proc.IsJapanModel);
        }

        /// <summary>
        /// A NETv1 browse ends on the reply to the echo the processor queues last, after the unit's
        /// reads.
        /// </summary>
        [Fact]
        public void LightBrowse_EndsOnTheEchoQueuedLast()
        {
            var transport = new CapturingTransport();
            var proc = Connect(new MTP40S(), transport);
            bool completed = false;
            proc.BrowseCompleted += (s, e) => completed = true;

            proc.Browse(WDevice.BrowsingMode.LIGHT, "");
            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.OPEN, (byte)NETv1Msg.MsgStatus.ACK)));
            // The echo is the last message queued, so the browse is still open while its reply is
            // outstanding.
            Assert.Equal(NETv1Msg.Cmd.ECHO, transport.Sent.Last().Header.Command);
            Assert.False(completed);

            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.ECHO, 0x55)));
            Assert.True(completed);
        }

        [Fact]
        public void NackedWriteIsReportedAndNotReadBack()
        {
            var transport = new CapturingTransport();
            var proc = Connect(new SeldeVo.MtpMth.MTP30.MTP30(WDevice.Device.MTP30), transport);
            Msg.ErrorMsgEventArgs error = null;
            proc.ErrorResponse += (s, e) => error = e;

            // No write was sent first; a NACK reply alone is enough to raise ErrorResponse.
            proc.HandleRxMsg(Reply(NETv1Msg.Cmd.LED_MODE_WR, (byte)NETv1Msg.MsgStatus.NACK));

            Assert.NotNull(error);
            // Unlike the ACK case, no LED read-back is queued after a NACK.
            Assert.Empty(transport.Sent);
        }

        [Fact]
        public void TunedChannelReplyGivesGroupAndChannel()
        {
            var transport = new CapturingTransport();
            var proc = Connect(new MTP40S(), transport);

            // group 2, channel 5
            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.TUNED_CH_RD, 2, 5)));

            Assert.Equal(2, proc.Transmitter.TunedChannel.Group);
            Assert.Equal(5, proc.Transmitter.TunedChannel.Channel);
        }

        /// <summary>
        /// The MTP30's processor is no AdvProc: it has no menu locks, power table or presets.
        /// </summary>
        [Fact]
        public void Mtp30SettingsAreSavedAndLoadedBack()
        {
            var transport = new CapturingTransport();
            var device = new SeldeVo.MtpMth.MTP30.MTP30(WDevice.Device.MTP30);
            var proc = Connect(device, transport);
            // Gives the processor channel memory info (2, 4) before the settings are saved.
            Assert.True(proc.HandleRxMsg(Reply(NETv1Msg.Cmd.CH_MEM_INFO_RD, 2, 4)));
            string file = Path.GetTempFileName();
            try
            {
                device.SaveDeviceSettings(file);
                Assert.NotNull(System.Xml.Linq.XDocument.Load(file).Root.Element("UserSettings"));

                // Loading the file writes the settings back to the unit, and among the commands
                // sent is a tuned-channel write.
                device.LoadDeviceSettings(file);
                Assert.Contains(transport.Sent, m => m.Header.Command == NETv1Msg.Cmd.TUNED_CH_WR);
            }
            finally
            {
                // The temp file is deleted even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
