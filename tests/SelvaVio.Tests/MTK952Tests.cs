/*
 * Drives the MTK952 FSProc with NETv2 replies and checks the decoded config, the user tune step,
 * transmitter gains and mode, and a range-checked gain write. A last test checks EqFilter
 * magnitude curves directly. Reply addresses each message to 254 and takes the source as an
 * argument: source 0 is about the device and source 1 is about TX1. Unlike the NETv2.1 tests,
 * multi-byte fields in these replies are big-endian. Test order matters inside the first test: the
 * tune-step reply relies on the PLL step decoded from the earlier config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MTK952;
using Xunit;

namespace SelvaVio.Tests
{
    public class MTK952Tests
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
                // Rebuilds the message from its raw bytes so asserts read the fields parsed from
                // what was sent.
                Sent.Add(new NETv2Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv2Msg Reply(byte source, NETv2Msg.Cmd cmd, params byte[] payload)
        {
            // The header carries the source, destination 254 and the payload length; the command
            // and payload are passed apart from the header.
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        private static (MTK952, FSProc, CapturingTransport) NewDevice()
        {
            var device = new MTK952();
            var proc = (FSProc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (device, proc, transport);
        }

        [Fact]
        public void Mtk982ConfigAndUserTuneStep_AreDecodedAndAStepChangeRereadsTheConfig()
        {
            var (device, proc, transport) = NewDevice();

            // ID: model, option, HW class, HW revision
            var id = Encoding.ASCII.GetBytes("MTK982\0").Concat(new byte[] { (byte)'A', 1, 2 }).ToArray();
            // The model string ends in a NUL and is followed by option 'A' and the two hardware
            // bytes. Its model becomes MTK982 even though the object was built as an MTK952.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.ID, id)));
            Assert.Equal(WDevice.Device.MTK982, device.DeviceModel);

            // HW type, boards 0x0002 (board 400), out, 40 groups, 60 channels, PLL step 25000 Hz,
            // one band 470.000-790.000 MHz
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.CONFIG,
                3, 0x00, 0x02, 2, 40, 60, 0x61, 0xA8, 1, 0x1C, 0x03, 0xA1, 0x80, 0x2F, 0x16, 0x71, 0x80)));

            // After the MTK982 ID reply, the config is decoded as an MTK982Config.
            var config = Assert.IsType<MTK982Config>(proc.DeviceConfig);
            // The band bytes are read big-endian: 0x1C03A180 is 470000000 and 0x2F167180 is
            // 790000000.
            Assert.Equal(470000000, config.Ranges.Single().Min);
            Assert.Equal(790000000, config.Ranges.Single().Max);
            // 470000000 Hz divided by 1,000,000 gives 470 MHz.
            Assert.Equal(470, config.MinFreqMHz);
            // 0x61,0xA8 read big-endian is 0x61A8, which is 25000.
            Assert.Equal(25000, config.PllStepHz);
            Assert.Equal(40, config.ChMemGroups);
            // A board mask of 0x0002 marks board 400 as present and leaves board 300 absent.
            Assert.True(config.Boards.Options[(int)MTK982Config.Board.BoardId.Board400].IsPresent);
            Assert.False(config.Boards.Options[(int)MTK982Config.Board.BoardId.Board300].IsPresent);

            // no step selected: the one of the PLL is taken and nothing is read again
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.RF_SETTINGS, (byte)NETv2Msg.SubCmd.RF_SETTINGS_TUNE_STEP_SEL, 0)));
            // A selection of 0 means none is chosen, so the 25000 Hz PLL step from the config is
            // used.
            Assert.Equal(FrequencyStep.Step_25000, proc.UserFrequencyStep.FrequencyStepSelection);
            // When the step matches the PLL step, the config is not requested again.
            Assert.Empty(transport.Sent);

            // a step other than the PLL's reads the config again
            Assert.True(proc.HandleRxMsg(Reply(0, NETv2Msg.Cmd.RF_SETTINGS, (byte)NETv2Msg.SubCmd.RF_SETTINGS_TUNE_STEP_SEL, (byte)FrequencyStep.Step_12500)));
            Assert.Equal(12500, proc.UserFrequencyStep.FrequencyStepHz);
            // 12500 differs from the 25000 Hz PLL step, so exactly one CONFIG request goes out.
            Assert.Equal(NETv2Msg.Cmd.CONFIG, Assert.Single(transport.Sent).Command);
        }

        [Fact]
        public void TransmitterReplies_SetGainsAndMode()
        {
            var (device, proc, _) = NewDevice();
            var tx = device.GetTransmitter(FSProc.TX.TX1);

            // modulation gain 14, range 0..30, 0 dB at 10
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.INPUT_LEVEL, (byte)NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN, 0, 14, 0, 0, 0, 30, 0, 10)));
            // analog right gain -3, value only
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.INPUT_LEVEL, (byte)NETv2Msg.SubCmd.INPUT_LEVEL_DSP_ANALOG, 1, 0xFF, 0xFD)));
            // selected mode ENS (mono)
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.MODE, (byte)NETv2Msg.SubCmd.MODE_SELECT, (byte)SeldeVo.MTK952.Mode.Mode.CodeId.ENS)));

            // The gain reply holds four big-endian 16-bit values, 14, 0, 30 and 10, for Value,
            // Min, Max and Offset0DB. The analog reply names channel 1 (Right) with 0xFF,0xFD,
            // which is -3 as a signed 16-bit value.
            var gain = tx.Audio.ModulationGain;
            Assert.Equal(new[] { 14, 0, 30, 10 }, new[] { gain.Value, gain.Min, gain.Max, gain.Offset0DB });
            Assert.Equal(-3, tx.Audio.Analog[(int)RfTx.AudioSettings.Ch.Right].Value);
            Assert.Equal(SeldeVo.MTK952.Mode.Mode.CodeId.ENS, tx.SelectedMode);
            // ENS is the mono mode, so IsSelectedModeMono follows from the selected code.
            Assert.True(tx.IsSelectedModeMono);
        }

        [Fact]
        public void ModulationGainWrite_IsRoundedAndCheckedAgainstTheReportedRange()
        {
            var (device, proc, transport) = NewDevice();
            var tx = device.GetTransmitter(FSProc.TX.TX1);
            // Reports the 0..30 range first so that the write can be checked against it.
            Assert.True(proc.HandleRxMsg(Reply(1, NETv2Msg.Cmd.INPUT_LEVEL, (byte)NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN, 0, 14, 0, 0, 0, 30, 0, 10)));

            // 12.4 is rounded to 12, while 31 is above the reported Max of 30 and throws before
            // anything is sent.
            tx.SendCmd_WriteInputLevelModGain(12.4);
            Assert.Throws<InvalidParamException>(() => tx.SendCmd_WriteInputLevelModGain(31));

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.INPUT_LEVEL, sent.Command);
            Assert.Equal(1, sent.Header.Dest);
            // The frame goes to address 1 (TX1) with the subcommand followed by 12 as a big-endian
            // 16-bit value.
            Assert.Equal(new byte[] { (byte)NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN, 0, 12 }, sent.Payload);
        }

        [Fact]
        public void EqFilter_GivesTheBandGainsAndTheFilterSlopes()
        {
            double[] freqs = { 20, 1500, 20000 };
            double[] db = new double[3];

            // Arguments are sample rate, frequencies, output, first index and count. A peak of 6
            // dB at 1500 Hz gives 6 dB there and about 0 dB at 20 Hz.
            EqFilter.PeakingEQ(48000, 1500, 1, 6).CalcMagnitude(freqs, 48000, ref db, 0, 3);
            Assert.Equal(6, db[1], 2);
            Assert.InRange(db[0], -0.1, 0.1);

            // A slope of 0, as the screen passes, still gives the full shelf gain.
            EqFilter.LowShelf(48000, 160, 0, -12).CalcMagnitude(freqs, 48000, ref db, 0, 3);
            // The low shelf at 160 Hz applies its full -12 dB at 20 Hz and leaves 20 kHz flat.
            Assert.Equal(-12, db[0], 0);
            Assert.InRange(db[2], -0.1, 0.1);

            EqFilter.HighShelf(48000, 5000, 0, 9).CalcMagnitude(freqs, 48000, ref db, 0, 3);
            Assert.InRange(db[0], -0.1, 0.1);
            // The high shelf mirrors the low one: 20 Hz stays flat and 20 kHz gets the full 9 dB.
            Assert.Equal(9, db[2], 0);

            // Cut-off at Q = 1/sqrt(2) lies 3 dB down; only points from start are written.
            double[] cut = { 100, 1000, 10000 };
            double[] hp = { 99, 99, 99 };
            // With start 1 and count 2 only hp[1] and hp[2] are written, so hp[0] keeps 99.
            EqFilter.HighPassFilter(48000, 1000, (float)Math.Sqrt(0.5)).CalcMagnitude(cut, 48000, ref hp, 1, 2);
            Assert.Equal(99, hp[0]);
            // A Q of 1/√2 puts the cut-off at 20·log10(1/√2) ≈ -3.01 dB.
            Assert.Equal(-3.01, hp[1], 1);
            Assert.InRange(hp[2], -0.1, 0.1);

            EqFilter.LowPassFilter(48000, 1000, 1).CalcMagnitude(cut, 48000, ref hp, 0, 3);
            // A decade above a 1 kHz cut-off, this low pass is more than 35 dB down.
            Assert.True(hp[2] < -35);
        }
    }
}
