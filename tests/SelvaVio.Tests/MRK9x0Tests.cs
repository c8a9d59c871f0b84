/*
 * Tests the MRK9x0 family with NETv2 replies built in memory: the SI processor, the Rack browse
 * and a module's CONFIG decoding. Reply sends from the SI address; From takes any source and is
 * used for address 0 and for module addresses. Sent messages are captured rather than transmitted,
 * so the browse can be followed step by step. The WHO reply makes the rack ask for the SI device
 * list. The AUTOSTATUS_SI reply adds one module per listed address and sends each of them an ID
 * read. RackBuilt fires only once every module has answered its WHO.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MRK9x0;
using Xunit;

namespace SelvaVio.Tests
{
    public class MRK9x0Tests
    {
        /// <summary>
        /// Address of the SI in every SI test; Reply uses it as source, and SiProc sends to it.
        /// </summary>
        private const byte SiAd = 0x05;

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

        private static NETv2Msg Reply(NETv2Msg.Cmd cmd, params byte[] payload)
        {
            return From(SiAd, cmd, payload);
        }

        private static NETv2Msg From(byte source, NETv2Msg.Cmd cmd, params byte[] payload)
        {
            return new NETv2Msg(new NETv2Msg.Hdr(source, 254, 0, (byte)payload.Length, 0x40), cmd, payload);
        }

        private static SiProc CreateSiProc(CapturingTransport transport)
        {
            // The SiProc is built directly at SiAd for a MrkSiT device, outside any Rack.
            var proc = new SiProc(new WDevice(), SiAd, WDevice.Device.MrkSiT);
            proc.Sender = new Sender(transport);
            return proc;
        }

        [Fact]
        public void SiStatusRepliesAreDecoded_AndBoosterSettingIsSent()
        {
            var transport = new CapturingTransport();
            var proc = CreateSiProc(transport);

            // low nibble booster A: on, ok, current ok; high nibble booster B: on, ok
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.ABIAS_SI, 0x5D)));
            Assert.True(proc.Abias.BoosterA.CurrentOk);
            Assert.False(proc.Abias.BoosterA.BoosterOnFromRemote);
            Assert.True(proc.Abias.BoosterB.BoosterOk);
            Assert.False(proc.Abias.BoosterB.CurrentOk);

            // -5 degrees, fan 1 in error, fan 2 running
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.TEMP_SI, 0xFB, 0x06)));
            Assert.Equal(-5, proc.Temp.Temperature);
            Assert.True(proc.Temp.Fan1Error);
            Assert.True(proc.Temp.Fan2Active);

            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.AUTOSTATUS_SI, 3, 4, 9)));
            // The AUTOSTATUS_SI payload is the list of device addresses, kept in order.
            Assert.Equal(new byte[] { 3, 4, 9 }, proc.RealTimeDevices.ToArray());

            // Booster A on and booster B off go out as bytes 1 and 0 to the SI address.
            proc.SendCmd_WriteAbias(true, false);

            var sent = Assert.Single(transport.Sent);
            Assert.Equal(NETv2Msg.Cmd.ABIAS_SI, sent.Command);
            Assert.Equal(SiAd, sent.Header.Dest);
            Assert.Equal(new byte[] { 1, 0 }, sent.Payload);
        }

        [Fact]
        public void NameReplyOfTheSiFillsName()
        {
            var transport = new CapturingTransport();
            var proc = CreateSiProc(transport);

            proc.SendCmd_ReadName();
            Assert.Equal(NETv2Msg.Cmd.NAME, Assert.Single(transport.Sent).Command);

            // The trailing zero bytes end the name, which leaves "RACK 1".
            Assert.True(proc.HandleRxMsg(Reply(NETv2Msg.Cmd.NAME, (byte)'R', (byte)'A', (byte)'C', (byte)'K', (byte)' ', (byte)'1', 0, 0)));
            Assert.Equal("RACK 1", proc.Name.Value);
        }

        [Fact]
        public void RackBrowsesTheModulesOfTheSiDeviceList_ThenRaisesRackBuilt()
        {
            var transport = new CapturingTransport();
            var rack = new Rack();
            rack.MainProcessor.Sender = new Sender(transport);
            int built = 0;
            rack.RackBuilt += (s, e) => built++;

            rack.Browse(WDevice.BrowsingMode.CompleteReadOnly, "");
            // The WHO reply from address 0 makes the rack request the SI device list, so
            // AUTOSTATUS_SI is the last message sent.
            rack.MainProcessor.HandleRxMsg(From(0, NETv2Msg.Cmd.WHO, 1, 0));
            Assert.Equal(NETv2Msg.Cmd.AUTOSTATUS_SI, transport.Sent.Last().Command);

            // Two addresses yield two modules, and each is sent an ID read at its address; the
            // filter leaves out reads to address 0.
            rack.MainProcessor.HandleRxMsg(From(0, NETv2Msg.Cmd.AUTOSTATUS_SI, 3, 9));

            Assert.Equal(2, rack.Devices.Count);
            Assert.Equal(new byte[] { 3, 9 }, transport.Sent.Where(m => m.Command == NETv2Msg.Cmd.ID && m.Header.Dest != 0).Select(m => m.Header.Dest));
            // RackBuilt must wait until every module has answered.
            Assert.Equal(0, built);

            foreach (MRK9x0 module in rack.Devices)
            {
                // Each module answers WHO from its first address; the second answer completes the
                // browse.
                module.MainProcessor.HandleRxMsg(From(module.MainProcessor.Adresses[0], NETv2Msg.Cmd.WHO, 2, 0));
            }

            Assert.Equal(1, built);
            Assert.True(rack.BrowseData.Browsed);
            var second = (MRK9x0)rack.Devices[1];
            // The module keeps a reference to the rack that created it.
            Assert.Same(rack, second.Rack);
            // the second receiver of the module at 9 answers at 10: squelch index 4 is 9 dBuV
            Assert.True(second.MainProcessor.HandleRxMsg(From(10, NETv2Msg.Cmd.SQUELCH, 4)));
            Assert.Equal(9, second.GetReceiver(FSProc.RX.Rx2).SquelchLevel);
        }

        [Fact]
        public void ShortTemperatureReplyIsReportedAndLeavesValues()
        {
            var proc = CreateSiProc(new CapturingTransport());
            Msg.ErrorMsgEventArgs error = null;
            proc.ErrorResponse += (s, e) => error = e;
            // A valid two-byte reply first sets 30 degrees and fan 1 active.
            proc.HandleRxMsg(Reply(NETv2Msg.Cmd.TEMP_SI, 0x1E, 0x01));

            // The one-byte reply is reported through ErrorResponse as WRONG_PAYLOAD_SIZE, and the
            // values from the earlier reply stay.
            proc.HandleRxMsg(Reply(NETv2Msg.Cmd.TEMP_SI, 0x20));

            Assert.NotNull(error);
            Assert.Equal(Msg.ParseError.WRONG_PAYLOAD_SIZE, error.ParseError);
            Assert.Equal(30, proc.Temp.Temperature);
            Assert.True(proc.Temp.Fan1Active);
        }

        [Fact]
        public void ModuleConfigReplyGivesRangeChMemSizeAndOutputs()
        {
            // A module at address 3 of a new rack; the CONFIG below comes from source 3.
            var module = new MRK9x0(new Rack(), 3);
            var proc = (FSProc)module.MainProcessor;

            // 470..865 MHz, 25 kHz step, 20 groups of 32 channels; COM XLR, AES and the +6 dB level offset
            Assert.True(proc.HandleRxMsg(From(3, NETv2Msg.Cmd.CONFIG, 0xD6, 0x01, 0x61, 0x03, 0xA8, 0x61, 20, 32, 0x34)));

            Assert.Equal(470, proc.Config.MinFreqMHz);
            Assert.Equal(865, proc.Config.MaxFreqMHz);
            Assert.Equal(25000, proc.Config.PllStepHz);
            Assert.Equal(20, proc.Config.ChMemGroups);
            Assert.Equal(32, proc.Config.ChMemChannels);
            Assert.False(proc.Config.ComOutTrafo);
            Assert.True(proc.Config.ComOutXLRPresent);
            Assert.False(proc.Config.GPIOutPresent);
            Assert.True(proc.Config.AESOutPresent);
            Assert.True(proc.AddOutLevelOffset);
            // ChMemValidationData takes its maximum from the configured 865 MHz, expressed in Hz.
            Assert.Equal(865000000, proc.ChMemValidationData.MaxFreqHz);
        }
    }
}
