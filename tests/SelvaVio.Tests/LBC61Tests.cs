using System;
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.LBC61;
using Xunit;

namespace SelvaVio.Tests
{
    public class LBC61Tests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv21Msg> Sent = new List<NETv21Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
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
        public void StatusIsDecodedAndPendingErrorsAreRead()
        {
            var device = new LBC61();
            var proc = (Proc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            var payload = new List<byte>();
            payload.AddRange(BitConverter.GetBytes(23.47f));
            // slot flags: 1 enumerated, 2 faulty
            payload.AddRange(new byte[] { 0x01, 0x02, 0x00, 0x00 });
            // per slot: charger state, led, battery mV (little endian)
            payload.AddRange(new byte[] { (byte)ChargerState.NormalCharging, (byte)LedColor.Green, 0x10, 0x0E });
            payload.AddRange(new byte[] { (byte)ChargerState.NtcFault, (byte)LedColor.Red, 0, 0 });
            payload.AddRange(new byte[] { 0, 0, 0, 0 });
            payload.AddRange(new byte[] { 0, 0, 0, 0 });
            // errors pending
            payload.Add(0x02);

            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Status, 0, payload.ToArray())));

            Assert.Equal(23.5, proc.Status.Temperature);
            Assert.True(proc.Status.SlotStatuses[0].Enumerated);
            Assert.True(proc.Status.SlotStatuses[1].Fault);
            Assert.Equal("Charging", proc.Status.SlotStatuses[0].ChargerStateDescription);
            Assert.Equal(3600, proc.Status.SlotStatuses[0].BatteryVoltage);
            Assert.Equal("NTC Failure", proc.Status.SlotStatuses[1].ChargerStateDescription);
            Assert.True(proc.Status.ErrorsPending);
            Assert.False(proc.Status.EventsPending);

            var sent = new NETv21Msg(Assert.Single(transport.Sent).Data, transport.Sent[0].Data.Length);
            Assert.Equal((byte)NETv21Msg.Group.System, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.System_Error, sent.Header.Command);
        }

        [Fact]
        public void EmbeddedDataListGivesParametersAndANameReplyBecomesTheUnitName()
        {
            var proc = (Proc)new LBC61().MainProcessor;

            Assert.True(proc.Parameters.ContainsKey((uint)DataId.UserBasic.UserId.STATIC_IP));

            // address: domain 0, id 0 (NAME), index 0; then the text, NUL padded
            var payload = new List<byte> { 0, 0, 0, 0 };
            payload.AddRange(System.Text.Encoding.ASCII.GetBytes("Charger A"));
            payload.AddRange(new byte[4]);
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0, payload.ToArray())));

            Assert.Equal("Charger A", proc.Name.Value);
        }

        [Fact]
        public void AutoStatusCannotBeEnabledWithoutPeriod()
        {
            var proc = (Proc)new LBC61().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);

            Assert.Throws<InvalidParamException>(() => proc.SendCmd_WriteAutoStatus(true));
            Assert.Empty(transport.Sent);
        }
    }
}
