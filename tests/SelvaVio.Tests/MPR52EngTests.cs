/*
 * Drives the MPR52Eng main processor, which handles a unit and two receivers, with NETv2 replies
 * and captured commands. In these tests, address 0 is the unit and addresses 1 and 2 are receivers
 * 0 and 1, both for reply sources and for command destinations. Most tests follow a
 * write-then-echo loop. A SendCmd method builds the payload, the test feeds that same payload back
 * as a reply, and then it checks the stored value. The last test goes through the plug-in manager
 * to show that starting a remote scan over Ethernet also turns auto status on.
 */
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.ScanControl;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR52EngTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            /// <summary>
            /// Every message passed to Send, in call order, so tests can check the count, command,
            /// destination and payload.
            /// </summary>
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
            // The source becomes the header's first field, so a reply can appear to come from the
            // unit (0) or from a receiver (1).
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        private static (TIProc, CapturingTransport) NewProc()
        {
            // The processor is cast to TIProc for Receivers and the unit's SendCmd methods; Sender
            // is set before any call so nothing is lost.
            var proc = (TIProc)new MPR52Eng().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (proc, transport);
        }

        [Fact]
        public void DeviceStatusHoldsBothReceivers()
        {
            var (proc, transport) = NewProc();
            var scanned = 0;
            // Counts the ScanData events raised by the first receiver; the status below should
            // raise exactly one.
            proc.Receivers[0].ScanData += (s, e) => scanned++;

            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.STATUS,
                // RX1: scan running with scan data, RSSI -80, 606.125 MHz in 250 Hz units
                0x34, 0xB0, 0x24, 0xFE, 0xB4,
                // RX2: PLL locked, RSSI -60, tone squelch detected and cal tone on, RMS 8192,
                // peak 18880, battery level 3, heartbeat
                0x04, 0xC4, 0x60, 0x20, 0x00, 0x49, 0xC0, 3, 0)));

            var rx1 = proc.Receivers[0];
            Assert.True(rx1.IsScanRunning);
            // Bytes 0x24, 0xFE, 0xB4 read high byte first give 2424500, and 2424500 times 250 Hz
            // is 606125000 Hz.
            Assert.Equal(606125000, rx1.Status.Scan.Freq);
            Assert.Equal(1, scanned);
            // While RX1 scans, EvalScanData gets RssiA of -80 from RX1's byte 0xB0, and RssiB of
            // -60, which matches RX2's byte 0xC4 in the same frame.
            Assert.Equal(-80, rx1.EvalScanData.RssiA);
            Assert.Equal(-60, rx1.EvalScanData.RssiB);

            var rx2 = proc.Receivers[1].Status;
            Assert.True(rx2.Common.PllLocked);
            Assert.Equal(-60, rx2.Common.Rssi);
            Assert.True(rx2.NoScan.TsqDetected);
            Assert.True(rx2.NoScan.CalToneOn);
            // The RMS value 0x2000 and the peak 0x49C0 arrive high byte first; the test expects
            // them shown as 59 and 96.
            Assert.Equal(59, rx2.NoScan.AudioDevLevel);
            Assert.Equal(96, rx2.NoScan.AudioDevPeak);
            Assert.Equal(50, rx2.NoScan.TrasmitterBatteryPercentage);

            // the cal tone of RX2 went on: its settings are read again from its address
            var read = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.CAL_TONE, read.Command);
            // Address 2 is the second receiver, just as the first receiver is addressed as 1.
            Assert.Equal(2, read.Header.Dest);
        }

        [Fact]
        public void DigitalLineGainIsSentAndReadBack()
        {
            var (proc, transport) = NewProc();
            var rx = proc.Receivers[0];

            // The command goes to receiver 0 at address 1, and -12 is the last payload byte, 0xF4
            // in two's complement.
            rx.SendCmd_WriteOutGain(OutSel.Line, LineMode.Mode.DIG_LINE_MODE, -12);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.AUDIO, sent.Command);
            Assert.Equal(1, sent.Header.Dest);
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.AUDIO_OUT_GAIN, 0, 1, 0xF4 }, sent.Payload);

            // Echoing the sent payload from source 1 stores the level in OutLineDigLevel, which
            // closes the write-then-read loop.
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.AUDIO, sent.Payload)));
            Assert.Equal(-12, rx.OutLineDigLevel.Level);
        }

        [Fact]
        public void AnalogLineGainBetweenTheTwoRangesIsRefused()
        {
            var (proc, transport) = NewProc();

            // -8 lies between the two analog line ranges, so the method throws before anything
            // reaches the sender.
            Assert.Throws<InvalidParamException>(() => proc.Receivers[0].SendCmd_WriteOutGain(OutSel.Line, LineMode.Mode.ANALOG_LINE_MODE, -8));
            Assert.Empty(transport.Sent);
        }

        [Fact]
        public void DiversityModeIsReadFromTheUnit()
        {
            var (proc, transport) = NewProc();

            proc.SendCmd_ReadDivOpMode();

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.RF_SETTINGS, sent.Command);
            Assert.Equal(0, sent.Header.Dest);
            // A read goes to the unit at address 0 with only the sub-command; the reply adds one
            // mode byte.
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.RF_SETTINGS_OP_MODE }, sent.Payload);

            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.RF_SETTINGS, (byte)NETv2Msg.SubCmd.RF_SETTINGS_OP_MODE, 2)));
            // Mode byte 2 maps to Stereo_via_link_cable.
            Assert.Equal(SeldeVo.DivOpMode.Mode.Stereo_via_link_cable, proc.DivOpMode.Value);
        }

        [Fact]
        public void DiversityModeIsWrittenToTheUnit()
        {
            var (proc, transport) = NewProc();

            proc.SendCmd_WriteDivOpMode(SeldeVo.DivOpMode.Mode.Stereo);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.RF_SETTINGS, sent.Command);
            Assert.Equal(0, sent.Header.Dest);
            // A write appends the mode byte after the sub-command, 1 for Stereo.
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.RF_SETTINGS_OP_MODE, 1 }, sent.Payload);

            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.RF_SETTINGS, sent.Payload)));
            Assert.Equal(SeldeVo.DivOpMode.Mode.Stereo, proc.DivOpMode.Value);
        }

        [Fact]
        public void HeadphoneVolumeIsSentAndReadBack()
        {
            var (proc, transport) = NewProc();

            proc.SendCmd_WriteHpConfigVol(-20);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.HPCONFIG, sent.Command);
            // -20 is sent after the HPCONFIG_VOL sub-command as the signed byte 0xEC.
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.HPCONFIG_VOL, 0xEC }, sent.Payload);

            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.HPCONFIG, sent.Payload)));
            Assert.Equal(-20, proc.HpVolume.Level);
        }

        [Fact]
        public void DisplayIsSentAndReadBack()
        {
            var (proc, transport) = NewProc();

            proc.SendCmd_WriteDisplay(30, 3);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.DISPLAY, sent.Command);
            // The arguments are timeout then contrast, but the payload puts the contrast first:
            // {3, 30}.
            Assert.Equal(new byte[] { 3, 30 }, sent.Payload);

            // The echoed two bytes are split back into Contrast 3 and LowTimeout 30.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.DISPLAY, sent.Payload)));
            Assert.Equal(3, proc.Display.Contrast);
            Assert.Equal(30, proc.Display.LowTimeout);
        }

        [Fact]
        public void ShortDisplayReplyIsReportedNotThrown()
        {
            var (proc, _) = NewProc();
            var errors = new List<Msg.ParseError>();
            proc.ErrorResponse += (s, e) => errors.Add(e.ParseError);

            // A DISPLAY reply with one byte is one short, yet HandleRxMsg still returns true.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.DISPLAY, 3)));

            // Exactly one error is raised for the short reply, and it reports the size.
            Assert.Equal(new[] { Msg.ParseError.WRONG_PAYLOAD_SIZE }, errors.ToArray());
        }

        [Fact]
        public void ActivationCodeIsSentAsGiven()
        {
            var (proc, transport) = NewProc();

            proc.SendCmd_WriteActCodeSet(new byte[] { 0x12, 0x34, 0xAB });

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.ACT_CODE, sent.Command);
            Assert.Equal(0, sent.Header.Dest);
            // The code bytes follow the ACT_CODE_SET sub-command unchanged and in their given
            // order.
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.ACT_CODE_SET, 0x12, 0x34, 0xAB }, sent.Payload);
        }

        /// <summary>
        /// Over Ethernet the unit sends no status unless auto status is on: the scan window's start
        /// through the MPR52Eng scan plug-in switches it on besides the scan command.
        /// </summary>
        [Fact]
        public void ScanStartOverEthernet_SwitchesAutoStatusOn()
        {
            // Setting Ethernet as the logical port is what makes the scan start add the auto
            // status command.
            var device = new MPR52Eng { ConnectionData = new ConnectionData { LogicalPort = ConnectionData.LogicPort.Ethernet } };
            var transport = new CapturingTransport();
            device.MainProcessor.Sender = new Sender(transport);
            // The plug-in is looked up by device type and cast to PluginScanBase to reach
            // CreateRemoteScan.
            var plugin = (PluginScanBase)PluginMgr.GetScanControlInterface(WDevice.Device.MPR52Eng);
            // The scan spans 470 to 790 MHz in Hz. The last argument runs each dispatched action
            // at once, so Start's sends are done before the assertions.
            RemoteScan scan = plugin.CreateRemoteScan(device, 470000000, 790000000, action => action());
            scan.SelectAll(true);

            scan.Start();

            Assert.Contains(transport.Sent, sent => sent.Command == NETv2Msg.Cmd.SCAN);
            // Turning auto status on shows up as an AUTOSTATUS command whose first payload byte is
            // 1.
            Assert.Contains(transport.Sent, sent => sent.Command == NETv2Msg.Cmd.AUTOSTATUS && sent.Payload[0] == 1);
        }
    }
}
