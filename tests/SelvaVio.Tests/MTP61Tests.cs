/*
 * Tests the MTP61 processor with hand-built NETv2.1 replies and a recording sender. It covers the
 * status LEDs and the error read they trigger, config bands given in MHz, a preset count that fans
 * out into info requests, the embedded data tables, and the auto-status control frame. Reply
 * leaves source byte 2 at 0 and addresses the PC with byte 3 set to 254. NewProc attaches the
 * sender before returning, so every send lands in the capture.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MTP61;
using Xunit;

namespace SelvaVio.Tests
{
    public class MTP61Tests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv21Msg> Sent = new List<NETv21Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                var m = (NETv21Msg)msg;
                // Rebuilds the frame from its raw bytes so the asserts read what was sent as
                // parsed.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// Bytes 6 to 8 hold group, command and payload length, with the payload from offset 10;
        /// the status byte stays 0.
        /// </summary>
        private static NETv21Msg Reply(NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            var data = new byte[10 + payload.Length];
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        private static (Proc, CapturingTransport) NewProc()
        {
            var proc = (Proc)new MTP61().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void ExtendedStatusFillsLedsAndTransmitterAndReadsPendingErrors()
        {
            var (proc, transport) = NewProc();

            // errors pending; audio led red, rf led green, rec led purple; tx on air, sub carrier 5
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext, 0x08, 0, 0x21, 0x04, 0x2C, 0)));

            // The first byte, 0x08, is expected to set errors-pending; the LED and transmitter
            // values follow the comment above.
            Assert.True(proc.Status.ErrorsPending);
            Assert.Equal(LedColor.RED, proc.Status.LedAudio);
            Assert.Equal(LedColor.GREEN, proc.Status.LedRf);
            Assert.Equal(LedColor.PURPLE, proc.Status.LedRec);
            Assert.True(proc.Transmitter.Status.IsOnAir);
            Assert.Equal(5, proc.Transmitter.Status.SubCarrierIndex);
            var sent = Assert.Single(transport.Sent);
            // Pending errors produce a single System_Error read, and nothing else is sent.
            Assert.Equal((byte)NETv21Msg.Command.System_Error, sent.Header.Command);
        }

        [Fact]
        public void ConfigWithFourByteBandsIsReadInMhz()
        {
            var (proc, _) = NewProc();

            // 1 tx, 0 rx, 2 groups of 3 channels, 25 kHz step, one band 470..790 MHz as 16-bit values
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Config,
                1, 0, 2, 3, 0xA8, 0x61, 0, 0, 1, 0xD6, 0x01, 0x16, 0x03)));

            // 0xA8,0x61,0,0 is 25000 as a little-endian 32-bit value. After the band count of 1,
            // 0xD6,0x01 is 470 and 0x16,0x03 is 790, each as a 16-bit MHz value multiplied by
            // 1,000,000 to give Hz.
            Assert.Equal(25000, proc.Config.PllStep);
            Assert.Equal(470000000, proc.Config.Ranges.Single().Min);
            Assert.Equal(790000000, proc.Config.Ranges.Single().Max);
            // The channel memory checks take their minimum from the decoded band.
            Assert.Equal(470000000, proc.ChMemValidationData.MinFreqHz);
        }

        [Fact]
        public void PresetCountReplyAsksInfoOfEachPreset()
        {
            var (proc, transport) = NewProc();

            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Prs, NETv21Msg.Command.Prs_Enum, 0, 2, 0, 3)));

            // For the counts 2 and 3 in the reply, five Prs_GetInfo requests are sent, the last
            // one carrying 1, 2.
            Assert.Equal(5, transport.Sent.Count);
            Assert.All(transport.Sent, m => Assert.Equal((byte)NETv21Msg.Command.Prs_GetInfo, m.Header.Command));
            Assert.Equal(new byte[] { 1, 2 }, transport.Sent[4].Payload);
        }

        [Fact]
        public void EmbeddedDataListGivesParametersAndADataReplySetsBatteryLevel()
        {
            var (proc, _) = NewProc();

            // The power table, power profiles and the 12-character name limit are all available
            // before any reply, coming from the embedded data.
            Assert.Equal(8, proc.PowerTable.Labels.Count);
            Assert.Equal(4, proc.PwrProfiles.Count);
            Assert.Equal(12, ((Brarolio.Core.DataList.StringParameter)proc.Transmitter.Parameters[(uint)DataId.UserBasic.NAME]).MaxLength);

            // address: domain 0, id 215 (BAT_LEVEL), index 0; then 80 %
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0, 0, 215, 0, 80)));

            // The address is 0,0 followed by id 215 as 215,0 little-endian, and the single value
            // byte 80 is read as 80.
            Assert.Equal(80, Brarolio.Core.DataList.ParameterExtension.GetDoubleValue(proc.Parameters[(uint)DataId.UserBasic.BAT_LEVEL]));
        }

        [Fact]
        public void AutoStatusSettingBecomesControlFrame()
        {
            var (proc, transport) = NewProc();

            // 500 ms is sent as 0x01F4 (500 = 0xF4 + 0x01 × 256). Enabling without a period
            // throws, and nothing is sent for that call.
            proc.SendCmd_WriteAutoStatus(true, 500);
            Assert.Throws<InvalidParamException>(() => proc.SendCmd_WriteAutoStatus(true));

            // Only the valid call produced a frame.
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_Autostatus, sent.Header.Command);
            // enabled, then 500 ms little endian
            Assert.Equal(new byte[] { 1, 0xF4, 0x01 }, sent.Payload);
        }
    }
}
