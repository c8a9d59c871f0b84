using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MFLC;
using Xunit;

namespace SelvaVio.Tests
{
    public class MFLCTests
    {
        /// <summary>
        /// Keeps what the processor sends; nothing goes on a wire.
        /// </summary>
        private class CapturingTransport : ISender
        {
            public readonly List<NETv2Msg> Sent = new List<NETv2Msg>();

            public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
            {
                var m = (NETv2Msg)msg;
                Sent.Add(new NETv2Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv2Msg Reply(byte source, NETv2Msg.Cmd cmd, params byte[] payload)
        {
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        /// <summary>
        /// A unit whose config reply made slot 1 an RX channel and slot 2 a TX channel with a
        /// band-pass filter module.
        /// </summary>
        private static (FSProc, CapturingTransport) NewConfiguredProc()
        {
            var proc = (FSProc)new MFLC().MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            // channel types, validated flags, band pass filter flags
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.CONFIG, 0, 1, 2, 2, 1, 1, 0, 0, 0, 1, 0, 0)));
            return (proc, transport);
        }

        /// <summary>
        /// The upgrade loads the file (a null memory map made it throw); the unit's map holds no
        /// flash area, so no record is written (README: which models the upgrade tool writes).
        /// </summary>
        [Fact]
        public void FirmwareUpgrade_LoadsTheFile_AndWritesNoRecordOutsideTheMemoryMap()
        {
            var (proc, transport) = NewConfiguredProc();
            transport.Sent.Clear();
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".hex");
            System.IO.File.WriteAllLines(file, new[] { DeviceStandInTests.HexRecord(0x8000, 0, new byte[] { 1, 2, 3, 4 }), DeviceStandInTests.HexRecord(0, 1, new byte[0]) });
            try
            {
                proc.FwUpdateManager.FwUpgrade(file, SeldeVo.FwUpgrade.Pkg.FileType.Hex, false, null, 0);

                Assert.Empty(transport.Sent);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void ConfigAndStatusReplies_BuildAndFillTheChannels()
        {
            var (proc, transport) = NewConfiguredProc();

            var rx = Assert.IsType<OptChRx>(proc.OpticalChannels[0]);
            var tx = Assert.IsType<OptChTx>(proc.OpticalChannels[1]);
            Assert.Null(proc.OpticalChannels[2]);
            Assert.Equal(1, proc.RxNum);
            Assert.Equal(1, proc.TxNum);
            Assert.True(tx.IsBPFilterPresent);
            Assert.Equal(6, tx.BandPassFilter.Address);

            var payload = new List<byte>();
            // main status: PRI present, nothing pending
            payload.AddRange(new byte[] { 0x40, 0x00, 0x00 });
            // RX (6 bytes before the extended RX status): on, RF -12.50 dBm, optical power lost,
            // optical power -3.50 dBm
            payload.AddRange(new byte[] { 0x01, 0x1E, 0xFB, 0x02, 0xA2, 0xFE });
            // TX (10 bytes): on, RF -5.00 dBm, booster alarm, booster 12.50 V / 300 mA
            payload.AddRange(new byte[] { 0x01, 0x0C, 0xFE, 0x01, 0x00, 0x00, 0xE2, 0x04, 0x2C, 0x01 });

            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.STATUS_EXT, payload.ToArray())));

            Assert.True(proc.Status.PRI);
            Assert.True(rx.Status.On);
            Assert.Equal(-12.5, rx.Status.RFLevel);
            var rxStatus = (OptChRx.RxStatus)rx.Status;
            Assert.True(rxStatus.OpticalPwrLostAlarm);
            Assert.Equal(-3.5, rxStatus.OpticalRxPower);
            var txStatus = (OptChTx.TxStatus)tx.Status;
            Assert.True(tx.Status.On);
            Assert.Equal(-5.0, tx.Status.RFLevel);
            Assert.True(txStatus.BoosterAlarm);
            Assert.Equal(12.5, txStatus.BoostVoltage);
            Assert.Equal(300, txStatus.BoostCurrent);
            Assert.Empty(transport.Sent);
        }

        [Fact]
        public void GainWrite_GoesToTheChannelAddress_InTenthsOfDb_OnlyWhenTheChannelIsOn()
        {
            var (proc, transport) = NewConfiguredProc();
            var tx = proc.OpticalChannels[1];

            // no status read yet: the channel counts as off
            Assert.Throws<Exception>(() => tx.SendCmd_LinkWriteGain(7.26));
            Assert.Empty(transport.Sent);

            Assert.True(proc.HandleRxMsg(Reply(2, NETv2Msg.Cmd.STATUS, 0x01, 0, 0, 0, 0, 0, 0, 0, 0, 0)));
            tx.SendCmd_LinkWriteGain(7.26);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(2, sent.Header.Dest);
            Assert.Equal(NETv2Msg.Cmd.LINK, sent.Command);
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.LINK_GAIN, 73, 0 }, sent.Payload);
        }

        [Fact]
        public void SupplyThresholds_AreReadWhenTheSupplyIsEnumerated_AndWrittenBackInRawSteps()
        {
            var (proc, transport) = NewConfiguredProc();

            // primary supply with two thresholds: both are read
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR_SUPPLY, (byte)NETv2Msg.SubCmd.PWR_SUPPLY_ENUM, 0, 2)));
            Assert.Equal(2, transport.Sent.Count);
            Assert.All(transport.Sent, m => Assert.Equal(NETv2Msg.Cmd.PWR_SUPPLY, m.Command));
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.PWR_SUPPLY_TH, 0, 1 }, transport.Sent[1].Payload);

            // threshold 1: set point 1150, min 1000, max 1500, in steps of 1/100
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.PWR_SUPPLY, (byte)NETv2Msg.SubCmd.PWR_SUPPLY_TH, 0,
                1, 0x7E, 0x04, 0xE8, 0x03, 0xDC, 0x05, 100, 0)));
            var th = proc.PwrSuppliesTh[0];
            Assert.Equal(11.5, th.Value[1]);
            Assert.Equal(10.0, th.Min);
            Assert.Equal(15.0, th.Max);

            transport.Sent.Clear();
            proc.SendCmd_WritePwrSupplyAlarmTh(PwrSupplySrc.Pri, 1, 12.0);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.PWR_SUPPLY_TH, 0, 1, 0xB0, 0x04 }, sent.Payload);

            // an unknown supply is refused before anything is sent
            Assert.ThrowsAny<Exception>(() => proc.SendCmd_WritePwrSupplyAlarmTh(PwrSupplySrc.Sec, 0, 12.0));
            Assert.Single(transport.Sent);
        }
    }
}
