/*
 * Drives the MPA221 main processor only through HandleRxMsg with hand-built replies and through
 * its SendCmd methods, with a capturing sender in place of a transport. Each test builds a fresh
 * device from NewDevice, feeds replies whose first header byte is the source address, then checks
 * either the decoded state on the processor and its transmitters or the commands the processor
 * queued in reaction. Transmitter 1 answers at address 0 and transmitter 2 at address 1, and the
 * unit-wide measures tested here come from address 0.
 */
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
            /// <summary>
            /// Holds every message passed to Send in call order; tests clear it to look only at
            /// what a later step sends.
            /// </summary>
            public readonly List<NETv2Msg> Sent = new List<NETv2Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                // Stores the very instance the processor passed, without a copy; a message that is
                // not a NETv2Msg makes the cast throw InvalidCastException.
                Sent.Add((NETv2Msg)msg);
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// Builds a reply as if from a unit: the source byte goes first in the header, 254 is the
        /// destination, and the payload length is cast to byte, so payloads must stay below 256
        /// bytes.
        /// </summary>
        private static NETv2Msg Reply(byte source, NETv2Msg.Cmd cmd, params byte[] payload)
        {
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        /// <summary>
        /// The processor needs a Sender before any SendCmd or any reply that triggers follow-up
        /// reads; the device is returned too because transmitters and ProductVer are reached
        /// through it.
        /// </summary>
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

            // Source 1 routes this status to TX2. Words are big-endian: 0x01F4 = 500, 0x0014 = 20,
            // 0x01E0 = 480, and 0x0096 = 150 is read as SWR 1.5; the frequency bytes 0x24FEB4 =
            // 2424500 units × 250 Hz = 606125000 Hz.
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
            // Only the addressed transmitter changes; TX1 keeps its default off state.
            Assert.False(device.GetTransmitter(FSProc.TX.TX1).Status.TxOn);

            // TX switched on: its power is read again, then its pending events, from address 1
            Assert.Equal(new[] { (NETv2Msg.Cmd.RF_PWR, (byte)1), (NETv2Msg.Cmd.EVENTS, (byte)1) },
                transport.Sent.Select(m => (m.Command, m.Header.Dest)).ToArray());

            // a power-on event browses that transmitter again
            transport.Sent.Clear();
            // The event from address 1 makes the processor read that transmitter again, NAME among
            // other reads, so only containment is checked.
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.EVENTS, 3)));
            Assert.Contains(transport.Sent, m => m.Command == NETv2Msg.Cmd.NAME && m.Header.Dest == 1);
        }

        [Fact]
        public void PowerIsSetOnItsTransmitterWithinTheTableMaximum()
        {
            var (device, proc, transport) = NewDevice();
            var tx = device.GetTransmitter(FSProc.TX.TX1);
            // Only TX1 and TX2 exist; any other index yields null instead of throwing.
            Assert.Null(device.GetTransmitter((FSProc.TX)2));

            // power table 10, 50, 100 then the end of the table
            var table = new byte[1 + PwrTable.PAYLOAD_SIZE];
            // After a leading byte each level is a big-endian word, so bytes 2, 4 and 6 are the
            // low bytes of levels 10, 50 and 100; the zero words after them end the table.
            table[2] = 10; table[4] = 50; table[6] = 100;
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR, table)));
            // MaxSettablePower follows the largest level in the table.
            Assert.Equal(100, tx.MaxSettablePower);
            // one entry of the table changed
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR, 0, 2, 0x00, 0xFA)));
            Assert.Equal(250, tx.MaxSettablePower);

            // 250 equals the new maximum, so the write is accepted and goes to address 0, TX1's
            // address, as a big-endian word.
            tx.SendCmd_WriteRfPwr(250);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.RF_PWR, sent.Command);
            Assert.Equal(0, sent.Header.Dest);
            Assert.Equal(new byte[] { 0x00, 0xFA }, sent.Payload);

            // The RF_PWR reply echoing 0x00FA is what fills both RfTxPwr and PreviousRfPower with
            // 250.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.RF_PWR, 0x00, 0xFA)));
            Assert.Equal(250, tx.RfTxPwr.Value);
            Assert.Equal(250, tx.PreviousRfPower);
        }

        [Fact]
        public void TableEntryPastAShortTable_IsAdded_AndTheMaximumStaysTheLargestLevel()
        {
            var (device, proc, _) = NewDevice();
            var table = new byte[1 + PwrTable.PAYLOAD_SIZE];
            table[2] = 10; table[4] = 50; table[6] = 100;
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR, table)));

            // slot 5 set to 30, past the three levels the table holds
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR, 0, 5, 0x00, 0x1E)));

            // Slots 3 and 4 are filled with zeros so slot 5 can hold 30; since 30 is below 100 the
            // maximum stays 100.
            Assert.Equal(new[] { 10, 50, 100, 0, 0, 30 }, proc.PwrTable.Values);
            Assert.Equal(100, device.GetTransmitter(FSProc.TX.TX1).MaxSettablePower);
        }

        [Fact]
        public void UnitMeasuresAndSuppliesAreDecodedFromAddressZero()
        {
            var (device, proc, transport) = NewDevice();

            // The supply-source read carries only its subcommand as payload.
            proc.SendCmd_ReadPwrSupplySrc();
            var read = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.PWR_SUPPLY, read.Command);
            Assert.Equal(new[] { (byte)NETv2Msg.SubCmd.PWR_SUPPLY_SRC }, read.Payload);

            // primary supply only, in the PWR_SUPPLY source reply
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR_SUPPLY, (byte)NETv2Msg.SubCmd.PWR_SUPPLY_SRC, 0x01)));
            // Source byte 0x01 turns PRI on and leaves SEC off.
            Assert.True(proc.Status.PRI);
            Assert.False(proc.Status.SEC);

            // ext. DC pri 24 V, sec 0, 3.3 V, 5 V, 12.5 V, 12 V, 8 V, 8 V in mV, high byte first
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.V_MONITOR,
                0x5D, 0xC0, 0x00, 0x00, 0x0C, 0xE4, 0x13, 0x88, 0x30, 0xD4, 0x2E, 0xE0, 0x1F, 0x40, 0x1F, 0x40)));
            // Each voltage is a big-endian word in mV divided by 1000: 0x5DC0 = 24000 gives 24.0,
            // 0x0CE4 = 3300 gives 3.3, and the sixth word 0x2EE0 = 12000 gives P12F.
            Assert.Equal(24.0, proc.VoltMonitor.ExtDCPri);
            Assert.Equal(3.3, proc.VoltMonitor.P3v3);
            Assert.Equal(12.0, proc.VoltMonitor.P12F);

            // main current 800, then the drains 1A..4B
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.CURRENT,
                0x03, 0x20, 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 6, 0, 7, 0, 8)));
            // 0x0320 = 800 is the main current, then eight words 1 to 8 for drains 1A through 4B,
            // so DRAIN_3A is the fifth (5) and DRAIN_4B the eighth (8).
            Assert.Equal(800, proc.Currents.MainCurrent);
            Assert.Equal(5, proc.Currents.DRAIN_3A);
            Assert.Equal(8, proc.Currents.DRAIN_4B);

            // Temperatures are signed bytes: 0x2A = 42 for the micro, 0xFB = -5 for the RF
            // amplifier.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.TEMP, 0x2A, 0xFB)));
            Assert.Equal(42, proc.DeviceTemp.Micro);
            Assert.Equal(-5, proc.DeviceTemp.RfAmplifier);

            // main 1.2.0-rc3, application 2.5.1
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.APPVER, 1, 2, 0, 3, 2, 5, 1, 0)));
            // The first four bytes are the main version, which lands on the device's ProductVer;
            // the last four are the application version kept on the processor.
            Assert.Equal(2, proc.AppVersion.Major);
            Assert.Equal(5, proc.AppVersion.Minor);
            Assert.Equal(1, device.ProductVer.Major);

            // a measure of the wrong size is refused and not passed to the transmitter
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.TEMP, 0x2A)));
            // The one-byte TEMP reply still returns true, but it is not decoded, so the earlier 42
            // stays.
            Assert.Equal(42, proc.DeviceTemp.Micro);
        }

        [Fact]
        public void PowerLimitProfileIsReadRecordByRecord()
        {
            var (device, proc, transport) = NewDevice();

            // The name is padded with spaces to a fixed width; the stored profile name comes back
            // trimmed to EU.
            proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR_LIMIT, (byte)NETv2Msg.SubCmd.PWR_LIMIT_NAME, 0,
                (byte)'E', (byte)'U', (byte)' ', (byte)' ', 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20));
            // record 1 arrives first: 606 MHz, power 250 with the limited flag (bit 15) set
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR_LIMIT, (byte)NETv2Msg.SubCmd.PWR_LIMIT_DATA, 0, 1,
                0x24, 0x1E, 0xD3, 0x80, 0x80, 0xFA)));

            // Record index 1 arriving first grows Values to two entries, leaving entry 0 at power
            // 0. The four bytes 0x241ED380 are 606000000 Hz big-endian, and 0x80FA with bit 15
            // masked off is 250.
            var profile = Assert.Single(proc.PowerLinit.Profiles);
            Assert.Equal("EU", profile.Name);
            Assert.Equal(2, profile.Values.Count);
            Assert.Equal(606000000, profile.Values[1].FreqHz);
            Assert.Equal(250, profile.Values[1].Power);
            Assert.Equal(0, profile.Values[0].Power);
        }

        [Fact]
        public void DisplayAndPanelLockAreReadAndWrittenOnTheUnit()
        {
            var (device, proc, transport) = NewDevice();

            // The DISPLAY payload is timeout first, then contrast.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.DISPLAY, 30, 7)));
            Assert.Equal(30, proc.Display.Timeout);
            Assert.Equal(7, proc.Display.Contrast);
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.LOCK, 1)));
            Assert.True(proc.IsPanelLocked);

            // Writes keep the reply order, timeout 60 then contrast 15, and the lock flag false
            // goes out as the single byte 0.
            proc.SendCmd_WriteDisplay(60, 15);
            proc.SendCmd_WriteRemoteLock(false);
            Assert.Equal(new[] { NETv2Msg.Cmd.DISPLAY, NETv2Msg.Cmd.LOCK }, transport.Sent.Select(m => m.Command).ToArray());
            Assert.Equal(new byte[] { 60, 15 }, transport.Sent[0].Payload);
            Assert.Equal(new byte[] { 0 }, transport.Sent[1].Payload);
        }
    }
}
