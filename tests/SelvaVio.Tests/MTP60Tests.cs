/*
 * Tests the MTP60 processor with hand-built NETv2.1 replies. It checks the extended status
 * decoding and the error read that follows, the embedded data list with a frequency write-back
 * into the transmitter, and which refusals raise ErrorResponse. Reply here also sets the status
 * byte, so refused replies can be built. Only the first test attaches a sender; the others send
 * nothing.
 */
using System.Collections.Generic;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MTP60;
using Xunit;

namespace SelvaVio.Tests
{
    public class MTP60Tests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv21Msg> Sent = new List<NETv21Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                // Stores the message object itself, not a rebuilt copy, which is why the test
                // rebuilds it from its bytes before reading the header.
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
            // The layout is the same as in the other NETv2.1 tests, plus the status byte at offset
            // 5 that these tests use for refusals.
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
        public void ExtendedStatusFillsMainAndTransmitterStatusAndReadsErrors()
        {
            var device = new MTP60();
            var proc = (Proc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            // main status: locked, errors pending; reserved; LEDs. Then transmitter: PLL locked, on air
            var payload = new byte[] { 0x0A, 0x00, 0x21, 0x03, 0x05, 0x00 };
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext, 0, payload)));

            // 0x0A is expected to set locked and errors-pending while leaving events-pending
            // clear.
            Assert.True(proc.Status.Locked);
            Assert.True(proc.Status.ErrorsPending);
            Assert.False(proc.Status.EventsPending);
            Assert.True(proc.Transmitter.Status.PllLocked);
            Assert.True(proc.Transmitter.Status.IsOnAir);
            Assert.False(proc.Transmitter.Status.IsBusy);

            // Pending errors make the processor send exactly one System_Error read.
            var sent = new NETv21Msg(Assert.Single(transport.Sent).Data, transport.Sent[0].Data.Length);
            Assert.Equal((byte)NETv21Msg.Group.System, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.System_Error, sent.Header.Command);
        }

        [Fact]
        public void EmbeddedDataListGivesParametersAndAFrequencyReplyRetunesTheTransmitter()
        {
            var proc = (Proc)new MTP60().MainProcessor;
            int changes = 0;
            // Counts change events so the test can check that the frequency reply raises at least
            // one.
            proc.Transmitter.TunedChannelParameterChanged += (s, e) => changes++;

            // PWR_PROFILE is present with no reply handled, so it comes from the embedded data
            // list.
            Assert.True(proc.Parameters.ContainsKey((uint)ReqID.PWR_PROFILE));

            // address: domain 0, id 3 (TUNED_CHANNEL_FREQ_HZ), index 0; then 606.5 MHz in Hz, little endian
            var payload = new List<byte> { 0, 0, 3, 0 };
            // The four bytes of 606500000 follow the address, little-endian on little-endian
            // hosts.
            payload.AddRange(System.BitConverter.GetBytes(606500000u));
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0, payload.ToArray())));

            Assert.Equal(606500000, proc.Transmitter.TunedChannel.FreqHz);
            // The retune must raise TunedChannelParameterChanged at least once.
            Assert.True(changes > 0);
        }

        [Fact]
        public void RefusedSessionCommandIsSilentButOtherRefusalsAreReported()
        {
            var proc = (Proc)new MTP60().MainProcessor;
            var errors = new List<Msg.ErrorMsgEventArgs>();
            proc.ErrorResponse += (s, e) => errors.Add(e);

            // status 0x07: a negative response code
            Assert.False(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Who, 0x07)));
            // A System_Who refused with 0x07 returns false but raises no ErrorResponse.
            Assert.Empty(errors);

            Assert.False(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_AppVer, 0x07)));
            // The same status on System_AppVer is reported once, as UNHANDLED_CMD.
            Assert.Equal(Msg.ParseError.UNHANDLED_CMD, Assert.Single(errors).ParseError);
        }
    }
}
