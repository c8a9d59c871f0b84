/*
 * Checks the SPL22xx processor against hand-built NETv21 replies. It covers status decoding and
 * the antenna colours derived from it, and power-line discovery, where a device list leads to
 * device-info reads and then to xFA devices. It also covers the error raised for bad device info,
 * the encoding of settings writes and the embedded data list. Each test gets a fresh unit whose
 * processor sender captures what is sent.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.SPL22xx;
using Xunit;

namespace SelvaVio.Tests
{
    public class SPL22xxTests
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
                // The captured message is rebuilt from the sent bytes, so Header and Payload
                // reflect what was actually sent.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        private static NETv21Msg Reply(NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            // Same layout as the other NETv21 reply helpers: 254 at byte 3, group, command and
            // payload length at bytes 6 to 8, and the payload from byte 10.
            var data = new byte[10 + payload.Length];
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        private static (SPL22xx, Proc, CapturingTransport) NewUnit()
        {
            var unit = new SPL22xx();
            var proc = (Proc)unit.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (unit, proc, transport);
        }

        [Fact]
        public void StatusDecodesFlagsLedsAndRfAndReadsPendingErrors()
        {
            var (_, proc, transport) = NewUnit();

            // locked, errors pending; 1A bias voltage alarm, 1A bias current low; input 1A;
            // input 1B, bias 1A; LEDs lock green, 1A red; RF A -10, RF B 5
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Status,
                0x06, 0x88, 0x80, 0x09, 0x09, 0x00, 0x00, 0x00, 0xF6, 0x05)));

            Assert.True(proc.Status.Locked);
            // Pending errors do not count as pending events, so EventsPending stays false.
            Assert.False(proc.Status.EventsPending);
            Assert.True(proc.Status.AlarmVBias[0]);
            Assert.True(proc.Status.AlarmIBiasLow[0]);
            Assert.True(proc.Status.In[0]);
            Assert.True(proc.Status.In[1]);
            Assert.True(proc.Status.Bias[0]);
            Assert.Equal(LedColor.Green, proc.Status.Leds.Lock);
            Assert.Equal(LedColor.Red, proc.Status.Leds.Ant1A);
            // 0xF6 read as a signed byte is -10.
            Assert.Equal(-10, proc.Status.RfA);
            Assert.Equal(5, proc.Status.RfB);
            // A bias voltage alarm wins over a low current; input without bias is blue.
            Assert.Equal(LedColor.Red, proc.GetAntennaColor(AntennaId.Ant1A));
            Assert.Equal(LedColor.Blue, proc.GetAntennaColor(AntennaId.Ant1B));
            // Ant2A has no input, bias or alarm set, so it stays Off.
            Assert.Equal(LedColor.Off, proc.GetAntennaColor(AntennaId.Ant2A));

            // The pending errors make the processor send one System_Error read, and nothing else.
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.System, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.System_Error, sent.Header.Command);
        }

        [Fact]
        public void DeviceListReadsEachDeviceInfoAndInfoAddsOneXfaPerBusId()
        {
            var (unit, proc, transport) = NewUnit();

            // The payload holds one count per input: 2, 0, 1, 0 makes 3 devices, two on input 0
            // and one on input 2.
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Plm, NETv21Msg.Command.Plm_GetDevices, 2, 0, 1, 0)));

            Assert.Equal(3, proc.PowerLineDeviceCount);
            Assert.All(transport.Sent, m => Assert.Equal((byte)NETv21Msg.Command.Plm_DeviceInfo, m.Header.Command));
            // One Plm_DeviceInfo request per device, with input then index as payload: 0,0 and 0,1
            // for input 0, then 2,0.
            Assert.Equal(new[] { "0,0", "0,1", "2,0" }, transport.Sent.Select(m => $"{m.Payload[0]},{m.Payload[1]}"));

            // input 2, index 0, diversity 1, an xFA, bus id 0x12345678 (little endian); twice
            var info = Reply(NETv21Msg.Group.Plm, NETv21Msg.Command.Plm_DeviceInfo, 2, 0, 1, (byte)PLDevice.Type.LFA, 0x78, 0x56, 0x34, 0x12);
            Assert.True(proc.HandleRxMsg(info));
            // The same bus id twice still yields one xFA, so a repeated info reply adds no second
            // device.
            Assert.True(proc.HandleRxMsg(info));

            var dev = Assert.IsType<SeldeVo.xFA.xFA>(Assert.Single(unit.ConnectedDeviceList));
            Assert.Equal(0x12345678u, dev.BusID);
            // The device's channel is the input number from the info payload.
            Assert.Equal(2, dev.Channel);
            // The processor files the same instance under its input in PowerLineDevices.
            Assert.Same(dev, Assert.Single(proc.PowerLineDevices[2]));
        }

        [Fact]
        public void UnknownPowerLineDeviceTypeIsReportedAsError()
        {
            var (unit, proc, _) = NewUnit();
            var errors = new List<Msg.ParseError>();
            proc.ErrorResponse += (s, e) => errors.Add(e.ParseError);

            // 0x7F is taken as a type byte no PLDevice type matches, so HandleRxMsg returns false.
            Assert.False(proc.HandleRxMsg(Reply(NETv21Msg.Group.Plm, NETv21Msg.Command.Plm_DeviceInfo, 0, 0, 0, 0x7F, 1, 0, 0, 0)));

            // The failure surfaces as exactly one ErrorResponse with ParseError.RAISED_EX, and no
            // device is added.
            Assert.Equal(Msg.ParseError.RAISED_EX, Assert.Single(errors));
            Assert.Empty(unit.ConnectedDeviceList);
        }

        [Fact]
        public void SettingsBecomeControlAndPlmMessages()
        {
            var (_, proc, transport) = NewUnit();

            proc.SendCmd_WriteAutoStatus(true, 500);
            proc.SendCmd_WritePlmDiscoveryMode(AntennaScanMode.Mode.TestSearchSignals);

            Assert.Equal(2, transport.Sent.Count);
            Assert.Equal((byte)NETv21Msg.Group.Control, transport.Sent[0].Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_Autostatus, transport.Sent[0].Header.Command);
            // Only the first PayloadSize bytes of Payload are compared.
            Assert.Equal(new byte[] { 1, 0xF4, 0x01 }, transport.Sent[0].Payload.Take(transport.Sent[0].PayloadSize));
            Assert.Equal((byte)NETv21Msg.Group.Plm, transport.Sent[1].Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Plm_DiscoveryMode, transport.Sent[1].Header.Command);
            // TestSearchSignals goes out as the single byte 1.
            Assert.Equal(new byte[] { 1 }, transport.Sent[1].Payload.Take(transport.Sent[1].PayloadSize));

            // Enabling without a period is refused before anything is sent.
            Assert.Throws<InvalidParamException>(() => proc.SendCmd_WriteAutoStatus(true, 0));
            // The count is still 2, so the refused call queued nothing.
            Assert.Equal(2, transport.Sent.Count);
        }

        [Fact]
        public void EmbeddedDataListIsLoadedAndADataReplySetsTheSupplyVoltage()
        {
            var (_, proc, _) = NewUnit();

            // The data list comes with the processor, so parameters exist before any reply
            // arrives.
            Assert.IsType<SeldeVo.DataList.StringParameter>(proc.Parameters[DataId.UserBasic.DEVICE_NAME]);
            Assert.True(proc.Parameters.ContainsKey(DataId.UserBasic.LOCK));

            // VOL_12V: domain 0, id 0x040A, no index; 12000 mV
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0x00, 0x00, 0x0A, 0x04, 0xE0, 0x2E)));

            // The address bytes 0x0A, 0x04 read low first give 0x040A, and the value bytes 0xE0,
            // 0x2E give 0x2EE0 = 12000.
            Assert.Equal(12000, ((SeldeVo.DataList.IntParameter)proc.Parameters[DataId.UserBasic.VOL_12V]).Value);
        }
    }
}
