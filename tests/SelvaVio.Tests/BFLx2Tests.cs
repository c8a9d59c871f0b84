/*
 * Tests the Proc of a BFLx2 TX unit against a small data list and hand-built NETv21 replies.
 * NewTxUnit gives each test a fresh unit, loads that list and routes outgoing frames into a
 * capturing transport. Most tests first deliver TxConfig through System_Config replies, since
 * links exist only after a config reply; further status, PLM device-info and data-list replies are
 * then read against those links. Commands the processor sends are checked in transport.Sent by
 * group, command, destination and payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.BFLx2;
using Xunit;

namespace SelvaVio.Tests
{
    public class BFLx2Tests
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
                // Rebuilds each frame from its bytes, so tests read the header and payload as
                // parsed from the raw data.
                Sent.Add(new NETv21Msg(m.Data, m.Data.Length));
            }

            public ConnectionData.TransportProtocol TransportProtocol => ConnectionData.TransportProtocol.NETV2;

            public ConnectionData.ApplicationProtocol AppProtocol { get; set; }
        }

        /// <summary>
        /// A user domain with the per-channel filter index of the TX role and one role-wide
        /// diagnostic, as the unit's data list names them.
        /// </summary>
        private const string DataListXml = @"<data_list xml_ver=""1.0"">
  <configuration>
    <address index_bits=""16"" param_id_bits=""12"" domain_id_bits=""4"" />
    <target customer=""Test"" device=""BFLx2"">
      <communication><serial baud_rate=""115200"" /></communication>
      <protocol name=""netv21""><configuration address=""0"" /></protocol>
    </target>
  </configuration>
  <domains>
    <domain id=""0"" name=""USER"">
      <group base_id=""300"" name=""TX"">
        <parameter name=""FILTER_IDX"" type=""uint8"" access=""rw"" index=""2"" />
      </group>
      <group base_id=""500"" name=""DIAGNOSTIC_TX"">
        <parameter name=""VIN"" type=""uint16"" access=""r"" />
      </group>
    </domain>
  </domains>
</data_list>";

        /// <summary>
        /// Same layout as the BBOX3 test helper, with the source address in byte 2, destination 254
        /// in byte 3, status, group, command and payload length in bytes 5 to 8, and the payload
        /// from offset 10.
        /// </summary>
        private static NETv21Msg Reply(byte source, NETv21Msg.Group group, NETv21Msg.Command command, byte status, params byte[] payload)
        {
            var data = new byte[10 + payload.Length];
            data[2] = source;
            data[3] = 254;
            data[5] = status;
            data[6] = (byte)group;
            data[7] = (byte)command;
            data[8] = (byte)payload.Length;
            payload.CopyTo(data, 10);
            return new NETv21Msg(data, data.Length);
        }

        /// <summary>
        /// TX unit with two links; each link has filters 470-608 and 606-790 MHz and an IFB
        /// filter, wavelength 1310 nm.
        /// </summary>
        private static readonly byte[] TxConfig = new byte[] { 0x01, 0x02, 0x01, 0x02 }
            .Concat(TxChannel).Concat(TxChannel).ToArray();

        /// <summary>
        /// A property, so it builds a fresh array on each use and TxConfig's initializer can
        /// concatenate it twice. The 25 after 0x02 equals the number of bytes that follow in the
        /// chunk, and 0x1E,0x05 read little-endian is 1310, the wavelength the summary names. Each
        /// filter entry is a byte followed by two little-endian 16-bit MHz limits, for example
        /// 0xD6,0x01 = 470 and 0x60,0x02 = 608 for the first filter, then 0x5E,0x02 = 606 and
        /// 0x16,0x03 = 790.
        /// </summary>
        private static byte[] TxChannel => new byte[]
        {
            0x02, 25, 0x1E, 0x05, 0x1E, 0x05, 0xD2, 0x04, 0xD2, 0x04, 2,
            0x03, 0xD6, 0x01, 0x60, 0x02,
            0x03, 0x5E, 0x02, 0x16, 0x03,
            0,
            0x13, 0xD6, 0x01, 0x16, 0x03
        };

        /// <summary>
        /// Loads the test data list, so the TX group's FILTER_IDX entries and diagnostic id 500
        /// exist, then sets Sender over the capturing transport so sent commands land in its Sent
        /// list.
        /// </summary>
        private static (BFLx2, Proc, CapturingTransport) NewTxUnit()
        {
            var unit = new BFLx2(WDevice.Device.BFLTX2);
            var proc = (Proc)unit.MainProcessor;
            proc.DataList.LoadFromXml(new MemoryStream(Encoding.UTF8.GetBytes(DataListXml)));
            var transport = new CapturingTransport();
            proc.Sender = new Sender(transport);
            return (unit, proc, transport);
        }

        [Fact]
        public void ConfigBuildsTxLinksAndFilterIndexSelectsTheRfBand()
        {
            var (_, proc, _) = NewTxUnit();

            // The first reply builds the links, the next binds them to their senders and filters.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, TxConfig)));
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, TxConfig)));

            Assert.Equal(RfType.TX, proc.Config.RfType);
            Assert.Equal(2, proc.OpticalChannels.Count);
            // One scan input index per link, and TxConfig holds two link chunks.
            Assert.Equal(new[] { 0, 1 }, proc.ScanInputIndexesList);
            Assert.True(proc.IsPowerLineSupported);
            Assert.True(proc.DiagnosticParameters.ContainsKey(500u));
            var link = Assert.IsType<TxOpticalChannel>(proc.OpticalChannels[1]);
            // The second link is labelled B, the first A.
            Assert.Equal("B", link.Label);
            Assert.Equal("1310 nm", link.WaveLength);

            // Filter index 1 of link B: address domain 0, id 300, index 1.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0, 0x01, 0x00, 0x2C, 0x01, 1)));

            // Filter index 1 picks the second filter of the link, 606-790 MHz, which is reported
            // in Hz. Its address bytes 0x01,0x00,0x2C,0x01 read little-endian as 0x012C0001, that
            // is domain 0 in the top 4 bits, id 300 (0x12C) in the next 12 and index 1 in the low
            // 16.
            Assert.Equal(606000000, link.RfBandMinimum);
            Assert.Equal(790000000, link.RfBandMaximum);
        }

        [Fact]
        public void ExtendedStatusGivesEachLinkItsChunkAndReadsPendingErrorsOfThatLink()
        {
            var (_, proc, transport) = NewTxUnit();
            proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, TxConfig));
            proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, TxConfig));
            // Clears what the two config replies caused, so the later Single check counts only
            // frames sent in answer to the status reply.
            transport.Sent.Clear();

            // group 1, links from offset 4; main status clear; link A errors pending, link on,
            // -12.5 dB, overload; link B link on, -30 dB
            var payload = new byte[] { 1, 4, 0, 0, 0, 0 }
                .Concat(new byte[] { 0x02, 7, 0x06, 0x00 }).Concat(BitConverter.GetBytes(-12.5f)).Concat(new byte[] { 1 })
                .Concat(new byte[] { 0x02, 7, 0x04, 0x00 }).Concat(BitConverter.GetBytes(-30f)).Concat(new byte[] { 0 })
                .ToArray();
            // Each link chunk is 0x02, a length of 7 and then seven bytes: two flag bytes, a
            // 4-byte float and an overload byte. Link A's flags 0x06 and link B's 0x04 differ only
            // in bit 0x02, the errors-pending bit, and both carry 0x04, link on.
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext, 0, payload)));

            var linkA = (TxOpticalChannel)proc.OpticalChannels[0];
            var linkB = (TxOpticalChannel)proc.OpticalChannels[1];
            Assert.True(linkA.Status.ErrorsPending);
            Assert.Equal(-12.5f, linkA.Status.RfDetectordB);
            Assert.True(linkA.Status.IsRfOverload);
            Assert.True(linkB.Status.LinkOn);
            Assert.False(linkB.Status.IsRfOverload);
            // The status reply causes exactly one frame, an error read for link A, the link with
            // errors pending.
            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Command.System_Error, sent.Header.Command);
            // Destination 1 rather than the main board's 0; the test ties it to link A.
            Assert.Equal(1, sent.Header.Destination);
        }

        [Fact]
        public void AntennaDeviceInfoAddsAnXfaAndAnUnknownTypeIsAPayloadError()
        {
            var (unit, proc, _) = NewTxUnit();
            proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, TxConfig));
            var errors = new List<Msg.ParseError>();
            proc.ErrorResponse += (s, e) => errors.Add(e.ParseError);

            // input 1, index 0, diversity 0, type HA, bus id 0x11223344
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.Plm, NETv21Msg.Command.Plm_DeviceInfo, 0, 1, 0, 0, (byte)PLDevice.Type.HA, 0x44, 0x33, 0x22, 0x11)));
            // Type All is not accepted as a device type, so the reply fails, raises ErrorResponse
            // with RAISED_EX and adds no device.
            Assert.False(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.Plm, NETv21Msg.Command.Plm_DeviceInfo, 0, 1, 1, 0, (byte)PLDevice.Type.All, 0, 0, 0, 0)));

            var antenna = Assert.IsType<SeldeVo.xFA.xFA>(Assert.Single(unit.ConnectedDeviceList));
            // The antenna's channel is the input byte, 1, of the accepted reply.
            Assert.Equal(1, antenna.Channel);
            Assert.Equal(0x11223344u, antenna.BusID);
            Assert.Equal(Msg.ParseError.RAISED_EX, Assert.Single(errors));
        }

        [Fact]
        public void AutoStatusSettingBecomesControlFrameOfTheMainBoard()
        {
            var (_, proc, transport) = NewTxUnit();

            // The payload is 1 for enabled, then the period as a little-endian 16-bit value: 500 =
            // 0x01F4 gives 0xF4,0x01.
            proc.SendCmd_WriteAutoStatus(true, 500);
            // Without a period the call throws, and no frame is sent; the Single check below
            // proves that.
            Assert.Throws<InvalidParamException>(() => proc.SendCmd_WriteAutoStatus(true));

            var sent = Assert.Single(transport.Sent);
            Assert.Equal((byte)NETv21Msg.Group.Control, sent.Header.Group);
            Assert.Equal((byte)NETv21Msg.Command.Control_Autostatus, sent.Header.Command);
            Assert.Equal(0, sent.Header.Destination);
            Assert.Equal(new byte[] { 1, 0xF4, 0x01 }, sent.Payload);
        }

        [Fact]
        public void EmbeddedDataListGivesBoardParametersAndAMacReplySetsTheMacAddress()
        {
            // No LoadFromXml here, so MAC_ADDR and the board parameters come from the unit's own
            // embedded data list.
            var unit = new BFLx2(WDevice.Device.BFLTX2);
            var proc = (Proc)unit.MainProcessor;
            proc.Sender = new Sender(new CapturingTransport());

            Assert.True(proc.UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.MAC_ADDR));

            // MAC_ADDR: domain 0, id 8, no index; twelve hex digits
            var mac = new byte[] { 0x00, 0x00, 0x08, 0x00 }.Concat(Encoding.ASCII.GetBytes("001a2b3c4d5e\0")).ToArray();
            Assert.True(proc.HandleRxMsg(Reply(0, NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data, 0, mac)));
            Assert.Equal("00-1A-2B-3C-4D-5E", proc.MacAddress);

            // The links come with the config; the main board diagnostics are there for the role.
            proc.HandleRxMsg(Reply(0, NETv21Msg.Group.System, NETv21Msg.Command.System_Config, 0, TxConfig));
            Assert.True(proc.DiagnosticParameters.ContainsKey((uint)DataId.UserBasic.UserId.VIN));
            Assert.True(proc.DiagnosticParameters.ContainsKey((uint)DataId.UserBasic.UserId.DIAGNO_TX_TEMP));
            Assert.True(proc.OpticalChannels[1].UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.MODE));
        }
    }
}
