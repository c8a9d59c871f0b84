/*
 * Tests the MRK16 processor's handling of the extended system status, power-line device reports,
 * remote scans and its DataList of user, antenna and audio parameters. NewDevice keeps the MRK16
 * as well as its processor, because antennas found on the power line are added to the device's own
 * list. Replies are raw NETv2.1 frames, and the tests check outgoing frames by group, command and
 * payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MRK16;
using Xunit;

namespace SelvaVio.Tests
{
    public class MRK16Tests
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

        private static NETv21Msg Reply(NETv21Msg.Group group, NETv21Msg.Command command, params byte[] payload)
        {
            // Ten header bytes with the group, command and payload length at 6, 7 and 8; the
            // payload starts at byte 10.
            var data = new byte[10 + payload.Length];
            data[3] = 254;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        private static (MRK16, Proc, CapturingTransport) NewDevice()
        {
            var device = new MRK16();
            // The processor is cast to Proc for Status, Receiver, Antennas and the parameter
            // tables.
            var proc = (Proc)device.MainProcessor;
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (device, proc, transport);
        }

        [Fact]
        public void StatusAndAntennaDevicesAreDecoded()
        {
            var (device, proc, transport) = NewDevice();

            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext,
                // locked, errors pending, RF 1A overload (low byte first); LED on green
                0x1A, 0, 0, 0, 0x02, 0, 0, 0,
                // RF levels -40, -128, 5, -1
                0xD8, 0x80, 0x05, 0xFF,
                // slot 1: RX1 TSQ and main on, RX1 LED red; slots 2-4 idle
                0x03, 0x01, 0, 0, 0, 0, 0, 0,
                // slot 1 extended: RX1 analog and Dante out, sub-carrier 5
                0x2D, 0, 0, 0)));

            // The first status word's low byte 0x1A holds the flags named in the comment, and RF
            // 1B overload stays clear.
            Assert.True(proc.Status.Locked);
            Assert.True(proc.Status.RF1AOverload);
            Assert.False(proc.Status.RF1BOverload);
            Assert.Equal(LedColor.Green, proc.Status.Leds.LedOn);
            // The RF level bytes are signed: 0xD8 is -40, 0x80 is -128 and 0xFF is -1.
            Assert.Equal(new[] { -40, -128, 5, -1 }, proc.Status.RfLevels);
            // Mcr54Status[0] is slot 1, and its per-receiver arrays use index 0 for RX1.
            var slot1 = proc.Status.Mcr54Status[0];
            Assert.True(slot1.TsqActive[0] && slot1.MainIsOn[0]);
            Assert.Equal(LedColor.Red, slot1.RxLeds[0]);
            Assert.True(slot1.AnalogOutActive[0] && slot1.DanteOutActive[0]);
            Assert.Equal(5, slot1.SubCarrier[0]);
            var read = Assert.Single(transport.Sent);
            // Errors pending in the status makes the processor send exactly one System_Error read.
            Assert.Equal((byte)NETv21Msg.Command.System_Error, read.Header.Command);

            // an antenna found on input 2A of the power line becomes a device of this master
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Plm, NETv21Msg.Command.Plm_DeviceInfo,
                2, 0, 1, (byte)PLDevice.Type.HA, 0x78, 0x56, 0x34, 0x12)));
            // Input 2, type HA and the bus ID bytes 0x78, 0x56, 0x34, 0x12 read low byte first
            // become an xFA antenna with BusID 0x12345678, added to the MRK16's
            // ConnectedDeviceList.
            var antenna = Assert.IsType<SeldeVo.xFA.xFA>(Assert.Single(device.ConnectedDeviceList));
            Assert.Equal(2, antenna.Channel);
            Assert.Equal(0x12345678u, antenna.BusID);
            // Input number 2 is shown as 2A.
            Assert.Equal("2A", proc.GetInputName(antenna.Channel));
        }

        [Fact]
        public void RemoteScanRunsWithTheWideFilterOnly()
        {
            var (device, proc, transport) = NewDevice();
            var receiver = proc.Receiver;

            // A narrow filter throws; Assert.Throws requires exactly the Exception type, and no
            // frame goes out.
            Assert.Throws<Exception>(() => receiver.SendCmd_StartRemoteScan(470000000, 800000000, 25000, 100, ScanFilterBw.Narrow));
            Assert.Empty(transport.Sent);

            // Without a filter argument the call is accepted, but the requested 25000 Hz step is
            // not what gets sent.
            receiver.SendCmd_StartRemoteScan(470000000, 800000000, 25000, 100);
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_ScanStart, sent.Header.Command);
            // start, stop, the fixed 50 kHz step, then the timeout, low byte first
            Assert.Equal(BitConverter.GetBytes(470000000).Concat(BitConverter.GetBytes(800000000))
                .Concat(BitConverter.GetBytes(50000)).Concat(new byte[] { 100, 0 }), sent.Payload);

            // Handling the echoed ScanStart marks the scan as running and stores the 50 kHz step.
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Control, NETv21Msg.Command.Control_ScanStart, sent.Payload)));
            Assert.True(receiver.IsScanRunning);
            Assert.Equal(50000, receiver.RemoteScanData.StepHz);

            List<EvalScanData> data = null;
            // Scan points arrive as a list through MultipleFreqScanData; the handler keeps the
            // last list.
            receiver.MultipleFreqScanData += (s, e) => data = e.ScanData;
            // The single point is 606125000 as four bytes followed by the level bytes 40 and 0,
            // which the test expects as RssiA 10 and RssiB -10.
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.Control, NETv21Msg.Command.Control_SaData,
                BitConverter.GetBytes(606125000).Concat(new byte[] { 40, 0 }).ToArray())));
            var point = Assert.Single(data);
            Assert.Equal(606125000, point.FreqHz);
            Assert.Equal(10, point.RssiA);
            Assert.Equal(-10, point.RssiB);
        }

        [Fact]
        public void ExpansionBoardIdIsDecodedFromItsParameter()
        {
            var (device, proc, transport) = NewDevice();
            var exp2Id = new Brarolio.Core.DataList.BinaryParameter(10);
            // A 10-byte binary parameter is placed under EXP2_ID so that AuxBoardId reads from it.
            proc.UserParameters[(uint)DataId.UserBasic.UserId.EXP2_ID] = exp2Id;

            // model "EXP2OA" padded with a NUL, option 'B', class 1, revision 3
            exp2Id.SetFromPayload(System.Text.Encoding.ASCII.GetBytes("EXP2OA\0B").Concat(new byte[] { 1, 3 }).ToArray(), 0);

            // The model text ends at the NUL, the option is byte 7 and the revision is byte 9.
            var id = proc.AuxBoardId;
            Assert.Equal("EXP2OA", id.Model);
            Assert.Equal('B', id.Option);
            Assert.Equal(3, id.HWRev);
        }

        [Fact]
        public void EmbeddedDataListIsLoadedAndADataReplySwitchesAnAntennaOn()
        {
            var (_, proc, _) = NewDevice();

            // These keys exist before any reply arrives, so the DataList is in place as soon as
            // the device is built.
            Assert.True(proc.UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.DEVICE_NAME));
            Assert.True(proc.Antennas[1].UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.ANTENNA_ON));
            // AudioParameters[3] holds the RX_4 entries, so the index counts receivers from 0.
            Assert.True(proc.AudioParameters[3].ContainsKey((uint)DataId.UserBasic.UserId.RX_4_PTT_DIG_OUT));

            // ANTENNA_ON of antenna 2: domain 0, id 0x101, index 1; on
            Assert.True(proc.HandleRxMsg(Reply(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0x01, 0x00, 0x01, 0x01, 1)));

            // Index 1 in the id selects Antennas[1], and only that antenna turns on.
            Assert.True(proc.Antennas[1].IsOn);
            Assert.False(proc.Antennas[0].IsOn);
        }
    }
}
