using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MPA221;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPA221Tests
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

        private static NETv2Msg Reply(byte source, NETv2Msg.Cmd cmd, params byte[] payload)
        {
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        private static (MPA221, FSProc, CapturingTransport) NewDevice()
        {
            var device = new MPA221();
            var proc = (FSProc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (device, proc, transport);
        }

        [Fact]
        public void StatusOfTheSecondTransmitterIsDecodedAndFollowedUp()
        {
            var (device, proc, transport) = NewDevice();

            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.STATUS,
                // events pending, TX on, power reduced, frequency valid; slave meas. valid
                0xE5, 0x05,
                // transmitted 500, reflected 20, antenna 480, SWR 1.5 (high byte first)
                0x01, 0xF4, 0x00, 0x14, 0x01, 0xE0, 0x00, 0x96,
                // measured frequency 606.125 MHz in 250 Hz units
                0x24, 0xFE, 0xB4)));

            var status = device.GetTransmitter(FSProc.TX.TX2).Status;
            Assert.True(status.EventsPending);
            Assert.True(status.TxOn);
            Assert.Equal(RfTx.TxStatus.OutProtState.PwrReduced, status.OutProtection);
            Assert.Equal(RfTx.TxStatus.ValidFreqState.OK, status.ValidFreq);
            Assert.Equal(RfTx.TxStatus.SalveFreqMeasState.VALID_FREQ, status.SalveFreqMeas);
            Assert.Equal(500, status.TxPower);
            Assert.Equal(20, status.RflPower);
            Assert.Equal(1.5, status.SWR);
            Assert.Equal(606125000, status.FreqMeas.FreqHz);
            Assert.False(device.GetTransmitter(FSProc.TX.TX1).Status.TxOn);

            // TX switched on: its power is read again, then its pending events, from address 1
            Assert.Equal(new[] { (NETv2Msg.Cmd.RF_PWR, (byte)1), (NETv2Msg.Cmd.EVENTS, (byte)1) },
                transport.Sent.Select(m => (m.Command, m.Header.Dest)).ToArray());

            // a power-on event browses that transmitter again
            transport.Sent.Clear();
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.EVENTS, 3)));
            Assert.Contains(transport.Sent, m => m.Command == NETv2Msg.Cmd.NAME && m.Header.Dest == 1);
        }

        [Fact]
        public void PowerIsSetOnItsTransmitterWithinTheTableMaximum()
        {
            var (device, proc, transport) = NewDevice();
            var tx = device.GetTransmitter(FSProc.TX.TX1);
            Assert.Null(device.GetTransmitter((FSProc.TX)2));

            // power table 10, 50, 100 then the end of the table
            var table = new byte[1 + PwrTable.PAYLOAD_SIZE];
            table[2] = 10; table[4] = 50; table[6] = 100;
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR, table)));
            Assert.Equal(100, tx.MaxSettablePower);
            // one entry of the table changed
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR, 0, 2, 0x00, 0xFA)));
            Assert.Equal(250, tx.MaxSettablePower);

            tx.SendCmd_WriteRfPwr(250);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.RF_PWR, sent.Command);
            Assert.Equal(0, sent.Header.Dest);
            Assert.Equal(new byte[] { 0x00, 0xFA }, sent.Payload);

            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.RF_PWR, 0x00, 0xFA)));
            Assert.Equal(250, tx.RfTxPwr.Value);
            Assert.Equal(250, tx.PreviousRfPower);
        }
    }
}
