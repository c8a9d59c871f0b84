/*
 * Checks the RPU500 processor, which talks to two units over one link: the transmitter at device
 * address 0 and the receiver at address 1. Replies update the unit whose address sent them, and
 * commands for a unit go out to that unit's address. Config and DataList replies fill device-wide
 * data such as the frequency ranges and the power table.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.RPU500;
using Xunit;

namespace SelvaVio.Tests
{
    public class RPU500Tests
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
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// A positive reply from the given device address (0 transmitter, 1 receiver) to the PC.
        /// </summary>
        private static NETv21Msg Reply(byte source, NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            var data = new byte[10 + payload.Length];
            // Byte 2 is the source address and byte 3 the destination, 254 for the PC.
            data[2] = source;
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        private static (Proc, CapturingTransport) NewProc()
        {
            // Rpu500 takes no constructor argument; its main processor is cast to Proc for its
            // units and decoded state.
            var proc = (Proc)new Rpu500().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void ExtendedStatusFillsTransmitterAndReceiverOnceConfigReportsRxBoard()
        {
            var (proc, _) = NewProc();

            // 1 tx, 1 rx, 2 groups of 3 channels, 25 kHz step, one band 470..790 MHz
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config,
                1, 1, 2, 3, 0xA8, 0x61, 1, 0xD6, 0x01, 0x16, 0x03)));
            // The step bytes 0xA8, 0x61 give 0x61A8 = 25000 Hz, and the band limits 0x01D6 = 470
            // and 0x0316 = 790 are in MHz, all read low byte first.
            Assert.True(proc.Config.IsRxBoardPresent);
            // The band maximum is held in Hz: 790 MHz is 790000000.
            Assert.Equal(790000000, proc.Config.Ranges.Single().Max);

            // main (leds), tx (on air, 50 mW forward, swr 1.5), rx (on, rssi -20)
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext,
                0, 0, 0x09, 0,
                0x08, 0x02, 50, 0, 0, 0, 150, 0,
                0x01, 0, 0xEC, 77)));

            // In the payload, the tx forward power bytes 50, 0 are read low first, and its SWR
            // bytes 150, 0 give 150 / 100 = 1.5. In the rx part, 0xEC read as a signed byte is
            // -20.
            Assert.Equal(LedColor.Red, proc.Status.LedOn);
            Assert.Equal(LedColor.Green, proc.Status.LedOnAir);
            Assert.True(proc.Transmitter.Status.IsOnAir);
            Assert.Equal(2, proc.Transmitter.Status.SubCarrierIndex);
            Assert.Equal(50, proc.Transmitter.Status.PowerForward);
            Assert.Equal(1.5f, proc.Transmitter.Status.SWR);
            Assert.True(proc.Receiver.Status.RxOn);
            Assert.Equal(-20, proc.Receiver.Status.Rssi);
            Assert.Equal(77, proc.Receiver.Status.LinkQuality);
        }

        [Fact]
        public void ReceiverStatusFromItsAddressReadsItsPendingErrors()
        {
            var (proc, transport) = NewProc();

            // rx status with errors pending, sent by address 1
            Assert.True(proc.HandleRxMsg(Reply(1, NETv21Msg.Group.System, NETv21Msg.Command.System_Status, 0x11, 0, 0xEC, 77)));

            // The status came from address 1, so only the receiver gets the pending-errors flag
            // and the main status is left as it was.
            Assert.True(proc.Receiver.Status.ErrorsPending);
            Assert.False(proc.Status.ErrorsPending);
            // The pending errors are read with one System_Error command, addressed back to unit 1,
            // which reported them.
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Command.System_Error, sent.Header.Command);
            Assert.Equal(1, sent.Header.Destination);
        }

        [Fact]
        public void TuningEachUnitGoesToItsAddress()
        {
            var (proc, transport) = NewProc();

            proc.Transmitter.SendCmd_WriteTuneCh(2, 5);
            proc.Receiver.SendCmd_WriteTuneCh(3, 7);

            // The transmitter's write goes to address 0 and the receiver's to address 1, in call
            // order.
            Assert.Equal(new byte[] { 0, 1 }, transport.Sent.Select(m => m.Header.Destination).ToArray());
            Assert.All(transport.Sent, m => Assert.Equal((byte)NETv21Msg.Command.Control_TunedCh, m.Header.Command));
            // The payload is the group and then the channel, exactly as passed.
            Assert.Equal(new byte[] { 2, 5 }, transport.Sent[0].Payload);
            Assert.Equal(new byte[] { 3, 7 }, transport.Sent[1].Payload);
        }

        [Fact]
        public void EmbeddedDataListGivesTheParameters_AndAPowerTableReplyFillsThePowerTable()
        {
            var (proc, _) = NewProc();
            // These lookups need no reply, because the data list comes with the processor.
            Assert.True(proc.Parameters.ContainsKey(DataId.UserBasic.RX_PWR_ON));
            Assert.True(proc.DataList.Domains[DataId.Config.DOMAIN_ID].Parameters.ContainsKey(DataId.Config.POWER_TABLE));

            // address: domain 10, id 2 (power table); then 8 powers in mW: 10, 50, 0, 100, 0, 0, 0, 250
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data,
                0, 0, 0x02, 0xA0, 10, 0, 50, 0, 0, 0, 100, 0, 0, 0, 0, 0, 0, 0, 250, 0)));

            // The address bytes 0x02, 0xA0 read low first give 0xA002: domain 10 in the top four
            // bits and id 2 below. Eight two-byte values follow, low byte first, so 250, 0 gives
            // 250 mW.
            Assert.Equal(new[] { 10, 50, 0, 100, 0, 0, 0, 250 }, proc.PowerTable.Data.ToArray());
        }
    }
}
