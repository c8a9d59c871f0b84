using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MCR42;
using Xunit;

namespace SelvaVio.Tests
{
    /// <summary>
    /// Each test builds a fresh MCR42 and feeds its TIProc hand-built NETv2 replies, checking the
    /// decoded state and the commands sent.
    /// </summary>
    public class MCR42Tests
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
            // The payload length goes into one header byte, so a payload over 255 bytes would
            // wrap.
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        private static (MCR42, TIProc, CapturingTransport) NewDevice()
        {
            var device = new MCR42();
            var proc = (TIProc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (device, proc, transport);
        }

        [Fact]
        public void ExtendedStatusHoldsTheUnitAndBothReceivers()
        {
            var (device, proc, transport) = NewDevice();

            // RSSI bytes are signed: 0xC4 is -60 and 0xBA is -70. RX2's 24 FE B4 is 0x24FEB4 =
            // 2424500, and times 250 Hz that gives 606125000.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.STATUS_EXT,
                // unit: errors pending
                0x04,
                // RX1: PLL locked, RSSI -60/-70, A active, line on, TSQ detected, battery valid at
                // level 5, RMS 0x3FFF and peak 0x7FFF (high byte first)
                0x04, 0xC4, 0xBA, 0x25, 0x52, 0x3F, 0xFF, 0x7F, 0xFF,
                // RX2: events pending, scan data at 606.125 MHz (250 Hz units, high byte first)
                0x31, 0xB0, 0xA6, 0x24, 0xFE, 0xB4)));

            Assert.True(proc.Status.ErrorsPending);
            var rx1 = device.GetReceiver(TIProc.RX.Rx1).Status;
            Assert.Equal(-60, rx1.Common.RssiA);
            Assert.True(rx1.NoScan.LineOn);
            Assert.True(rx1.NoScan.TsqDetected);
            Assert.Equal(75, rx1.NoScan.BatteryPercentage);
            // 16383 is half of 32767, so RMS reads 70 when the full-scale peak reads 141.
            Assert.Equal(70, rx1.NoScan.DevRmsPerc);
            Assert.Equal(141, rx1.NoScan.DevPeakPerc);
            var rx2 = device.GetReceiver(TIProc.RX.Rx2).Status;
            Assert.True(rx2.Common.ScanData);
            Assert.Equal(606125000, rx2.Scan.Freq);

            // RX2 events are read from its address, the unit errors from the unit
            Assert.Equal(new[] { (NETv2Msg.Cmd.EVENTS, (byte)1), (NETv2Msg.Cmd.ERRORS, (byte)0) },
                transport.Sent.Select(m => (m.Command, m.Header.Dest)).ToArray());
        }

        [Fact]
        public void LineOutLevelFollowsTheLineMode()
        {
            var (device, proc, transport) = NewDevice();
            var rx = device.GetReceiver(TIProc.RX.Rx2);

            // Line mode is 0. Line-level writes for Rx2 go to address 1 with the level as a single
            // byte.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.LINE_MODE, 0)));
            rx.SendCmd_WriteLineLevel(6);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.LINE_LEVEL, sent.Command);
            Assert.Equal(1, sent.Header.Dest);
            Assert.Equal(new byte[] { 6 }, sent.Payload);

            // in AES3 mode the line level is refused and the AES3 level is taken
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.LINE_MODE, 1)));
            Assert.Throws<InvalidParamException>(() => rx.SendCmd_WriteLineLevel(6));
            rx.SendCmd_WriteAes3Level(-10);
            // -10 as a signed byte is 0xF6.
            Assert.Equal(new byte[] { 0xF6 }, transport.Sent.Last().Payload);
            Assert.Equal(NETv2Msg.Cmd.AES3_LEVEL, transport.Sent.Last().Command);
        }

        [Fact]
        public void MicRangeNeedsHardwareRevision21()
        {
            var (device, proc, transport) = NewDevice();
            // Line mode is set first so that the refusal below comes from the MIC range check, not
            // from AES3 mode.
            proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.LINE_MODE, 0));

            // -20 lies in the MIC range. No ID reply has given hardware revision 2.1, so it is
            // refused and nothing is sent.
            var ex = Assert.Throws<InvalidParamException>(() => device.GetReceiver(TIProc.RX.Rx1).SendCmd_WriteLineLevel(-20));
            Assert.Equal("MIC range not supported", ex.Message);
            Assert.Empty(transport.Sent);
        }

        [Fact]
        public void Mcr4206Id_IsASupportedModel()
        {
            var (device, proc, transport) = NewDevice();
            var errors = new List<Msg.ParseError>();
            // Any parse error raised while the ID reply is handled is collected here. The test
            // requires none.
            proc.ErrorResponse += (s, e) => errors.Add(e.ParseError);

            // model (7 characters), option, hardware class and revision, region
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.ID, System.Text.Encoding.ASCII.GetBytes("MCR4206A\u0001\u0001Eu"))));
            Assert.Equal(SeldeVo.WDevice.Device.MCR4206, device.DeviceModel);
            Assert.Empty(errors);
        }
    }
}
