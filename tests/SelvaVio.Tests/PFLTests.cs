/*
 * Feeds NETv21 replies into the PFLT main processor and checks both what it decodes and what it
 * sends back in return. A capturing sender stands in for the link. Reply builds a raw frame, so a
 * test can also alter header bytes, as the refused-command case does with the status byte.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.PFL;
using Xunit;

namespace SelvaVio.Tests
{
    public class PFLTests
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
                // The captured message is rebuilt from the sent bytes and their length, so its
                // Header and Payload are read from what was actually sent.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv21Msg Reply(NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            // Ten header bytes, then the payload: byte 3 is 254, byte 6 the group, byte 7 the
            // command and byte 8 the payload length; byte 5 stays 0 unless a test sets it, as the
            // refused reply does.
            var data = new byte[10 + payload.Length];
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        private static (PFL, Proc, CapturingTransport) NewDevice()
        {
            var device = new PFL(WDevice.Device.PFLT);
            var proc = (Proc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (device, proc, transport);
        }

        [Fact]
        public void RepliesAreDecodedAndPowerOnReadsTheStatusAgain()
        {
            var (device, proc, transport) = NewDevice();

            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_AppVer, 1, 4, 2, 0)));
            // The four payload bytes map in order to the parts of 1.4.2-rc0.
            Assert.Equal("1.4.2-rc0", device.ProductVer.ToString());

            // auto status on, every 500 ms (low byte first)
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Control, NETv21Msg.Command.Control_Autostatus, 1, 0xF4, 0x01)));
            Assert.True(proc.AutoStatus.Enabled);
            Assert.Equal(500, proc.AutoStatus.Period);

            // the who reply reaches the node: the bootloader is running
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Who, 0, 0x02)));
            Assert.True(proc.IsBootloaderRunning);
            // A who reply triggers no further command.
            Assert.Empty(transport.Sent);

            // Event code 3 is recorded as PWR_ON and makes the processor read the extended status
            // again, the only message sent.
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Event, 3)));
            Assert.Contains(Events.Code.PWR_ON, proc.Events.Codes);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.System, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.System_Status_Ext, sent.Header.Command);
        }

        [Fact]
        public void AutoStatusIsWrittenOnlyWithAPeriod()
        {
            var (device, proc, transport) = NewDevice();

            // Enabling auto status without a period throws before anything is queued.
            Assert.Throws<InvalidParamException>(() => proc.SendCmd_WriteAutoStatus(true));
            Assert.Empty(transport.Sent);

            proc.SendCmd_WriteAutoStatus(true, 500);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_Autostatus, sent.Header.Command);
            // Enable byte 1, then 500 as 0xF4, 0x01, the same layout the autostatus reply uses.
            Assert.Equal(new byte[] { 1, 0xF4, 0x01 }, sent.Payload);

            // a refused command nobody expects is reported
            var errors = 0;
            proc.ErrorResponse += (s, e) => errors++;
            var refused = Reply(NETv21Msg.Group.Prs, NETv21Msg.Command.Prs_Load);
            // Byte 5 set to 2 marks the reply as refused; no Prs_Load command was sent that would
            // expect it.
            refused.Data[5] = 2;
            // The message passed here is built from the changed bytes; HandleRxMsg returns false
            // for it and raises ErrorResponse once.
            Assert.False(proc.HandleRxMsg(new NETv21Msg(refused.Data, refused.Data.Length)));
            Assert.Equal(1, errors);
        }
    }
}
