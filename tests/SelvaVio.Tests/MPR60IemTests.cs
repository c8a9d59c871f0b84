using SeldeVo;
using SeldeVo.MPR60Iem.Data;
using Xunit;

namespace SelvaVio.Tests
{
    public class MPR60IemTests
    {
        [Fact]
        public void ReceiverStatusIsDecoded()
        {
            var status = new RxStatus(WDevice.Endianness.Little);

            // events and errors pending; RSSI -60/-70; quality 200/100; receiver A and tone squelch;
            // RF LED green, audio LED blue, top LED red; deviation 26214 and 32767 (low byte first);
            // transmitter battery 3 (75 %)
            status.SetFromPayload(new byte[] { 0x0C, 0, 0xC4, 0xBA, 200, 100,
                0x09, 0, 0x32, 0x01, 0x66, 0x66, 0xFF, 0x7F, 3, 75 }, 0);

            Assert.True(status.Common.EventsPending);
            Assert.True(status.Common.ErrorsPending);
            Assert.False(status.Common.IsScanData);
            Assert.Equal(new[] { -60, -70 }, status.Common.Rssi);
            Assert.True(status.NoScan.RxA);
            Assert.True(status.NoScan.TsqActive);
            Assert.Equal(LedColor.Green, status.NoScan.LedOnRf);
            Assert.Equal(LedColor.Blue, status.NoScan.LedAudio);
            Assert.Equal(LedColor.Red, status.NoScan.LedTop);
            // full scale is 125 %
            Assert.Equal(100, status.NoScan.AudioDevLevel);
            Assert.Equal(125, status.NoScan.AudioDevPeak);
            Assert.Equal(75, status.NoScan.TransmitterBatteryPercentage);
        }

        [Fact]
        public void ConfigGivesEachBandInTenthsOfMHz()
        {
            var config = new Config(WDevice.Endianness.Little);

            // 4 groups, 16 channels, 25 kHz step, two bands of 8 bytes: 470.0-694.0 and 823.0-832.0 MHz
            config.SetFromPayload(new byte[] { 4, 16, 0xA8, 0x61, 0, 0, 2,
                0x5C, 0x12, 0x1C, 0x1B, 0, 0, 0, 0,
                0x26, 0x20, 0x80, 0x20, 0, 0, 0, 0 }, 0);

            Assert.Equal(16, config.ChNum);
            Assert.Equal(25000, config.PllStep);
            Assert.Equal(2, config.Ranges.Count);
            Assert.Equal(470000000, config.Ranges[0].Min);
            Assert.Equal(694000000, config.Ranges[0].Max);
            Assert.Equal(823000000, config.Ranges[1].Min);
            Assert.True(config.Ranges[1].IsFreqInRange(832000000));
        }
    }
}
