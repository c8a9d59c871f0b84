/*
 * Tests Brarolio.Core pieces directly, with no device behind them. ByteStuffingFramer is checked
 * for escaping control bytes, resynchronising after a broken frame and dropping a frame that
 * overruns its size limit while logging it. DataList is loaded from XML and checked for the
 * addresses, ranges and access it gives each parameter, and for payload updates. A
 * CommunicationManager subclass captures TransmitMessage to show that queued messages needing no
 * reply all go out in order.
 */
using Brarolio.Core.Communication.Framing;
using Brarolio.Core.Communication.Physical;
using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.DataList;
using Brarolio.Core.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SelvaVio.Tests
{
    public class BrarolioCoreTests
    {
        private static ByteStuffingFramer NewFramer(ILogger logger, int maxDataSize = 64)
        {
            // The framer is given a logger, the largest decoded data size and a factory that wraps
            // decoded bytes in a Message.
            return new ByteStuffingFramer(logger, maxDataSize, (data, size) => Message.Create(data, size));
        }

        [Fact]
        public void FramerStuffsControlBytesAndDecodesThemBack()
        {
            var framer = NewFramer(new DataLogger());
            var payload = new byte[] { 0x01, 0xC0, 0x7D, 0xC1, 0x02 };

            var encoded = framer.Encode(Message.Create(payload, payload.Length));
            // 0xC0 opens and 0xC1 closes the frame. Each control byte inside the data becomes 0x7D
            // followed by the byte XOR 0x20: 0xC0 gives 0x7D,0xE0, 0x7D gives 0x7D,0x5D and 0xC1
            // gives 0x7D,0xE1.
            Assert.Equal(new byte[] { 0xC0, 0x01, 0x7D, 0xE0, 0x7D, 0x5D, 0x7D, 0xE1, 0x02, 0xC1 }, encoded.Data);

            int start = 0;
            var decoded = framer.Decode(encoded.Data, encoded.Data.Length, ref start);
            Assert.Equal(payload, decoded.Data);
            // start is advanced past the whole frame, ready for the next Decode call on the same
            // buffer.
            Assert.Equal(encoded.Data.Length, start);
        }

        [Fact]
        public void FramerDropsBrokenFrameAndResynchronizesOnNextBof()
        {
            var framer = NewFramer(new DataLogger());
            // Noise, then a frame whose EOF was lost, then a whole frame.
            var stream = new byte[] { 0x55, 0xC0, 0x01, 0x02, 0xC0, 0x03, 0x7D, 0xE0, 0xC1, 0x99 };

            int start = 0;
            var decoded = framer.Decode(stream, stream.Length, ref start);
            // Walking the stream: 0x55 is skipped, the frame 0x01,0x02 is dropped when a second
            // 0xC0 arrives before an EOF, and the new frame gives 0x03 plus 0x7D,0xE0 unescaped to
            // 0xC0. It ends at the 0xC1, index 8, so start becomes 9.
            Assert.Equal(new byte[] { 0x03, 0xC0 }, decoded.Data);
            Assert.Equal(9, start);
            // Only 0x99 is left, and with no BOF after it Decode gives null.
            Assert.Null(framer.Decode(stream, stream.Length, ref start));
        }

        [Fact]
        public void FramerOverrunDropsFrameAndLogsCritical()
        {
            var logger = new DataLogger();
            logger.AddDomain("Comm");
            var logs = new List<LogEvent>();
            logger.NewLog += (s, e) => logs.Add(e.LogEvent);
            var framer = NewFramer(logger, maxDataSize: 2);
            var stream = new byte[] { 0xC0, 0x01, 0x02, 0x03, 0xC1, 0xC0, 0x04, 0xC1 };

            int start = 0;
            var decoded = framer.Decode(stream, stream.Length, ref start);

            // The limit is 2 bytes, so the first frame, with three data bytes, is dropped with one
            // critical log, and the following frame 0x04 is returned.
            Assert.Equal(new byte[] { 0x04 }, decoded.Data);
            var log = Assert.Single(logs);
            Assert.Equal(Level.Critical, log.Level);
            Assert.Contains("Buffer overrun", log.Message);
        }

        private const string DataListXml = @"<data_list xml_ver=""1.2"">
  <configuration>
    <address index_bits=""16"" param_id_bits=""12"" domain_id_bits=""4"" />
    <target customer=""Test"" device=""Rx"">
      <communication><serial baud_rate=""115200"" /></communication>
      <protocol name=""netv21""><configuration address=""5"" /></protocol>
    </target>
  </configuration>
  <enums>
    <enum id=""1"" name=""Mode"" data_size=""uint8"">
      <item value=""0"" name=""Off"" />
      <item value=""1"" name=""On"" display=""Enabled"" />
    </enum>
  </enums>
  <domains>
    <domain id=""1"" name=""Main"">
      <group base_id=""10"" name=""Rf"">
        <parameter name=""Gain"" type=""uint8"" access=""rw"" unit=""dB"" max=""30"" />
        <parameter name=""Mode"" type=""enum"" access=""r"" enum_name=""Mode"" />
        <parameter id=""20"" name=""Label"" type=""string"" access=""w"" length=""8"" index=""2"" />
        <parameter name=""Level"" type=""float32"" access=""ro"" resolution=""0.1"" min=""-10"" max=""10"" />
      </group>
    </domain>
  </domains>
</data_list>";

        [Fact]
        public void DataListXmlIsReadIntoAddressedParameters()
        {
            var dataList = new DataList(new DataLogger());
            dataList.LoadFromXml(new MemoryStream(Encoding.UTF8.GetBytes(DataListXml)));

            Assert.True(dataList.IsLoaded);
            Assert.Equal("1.2", dataList.XmlVersion);
            Assert.Equal(115200, dataList.Configuration.Target.Communication.SerialCommunication.Baudrate);
            var domain = Assert.Single(dataList.Domains).Value;
            // The domain's address is taken from the protocol configuration address, 5, not from
            // the domain id 1.
            Assert.Equal(5, domain.Address);

            // Ids run on from base_id; an explicit id restarts the run; an indexed parameter
            // gives one entry per element.
            var byName = domain.Parameters.Values.ToDictionary(p => p.Name);
            // Label has index="2", so it gives two entries, Label[0] and Label[1].
            Assert.Equal(new[] { "Gain", "Label[0]", "Label[1]", "Level", "Mode" }, byName.Keys.OrderBy(k => k));
            // Address = domain << 28 | id << 16 | index, after the 4, 12 and 16 bits in the
            // configuration. Gain is base_id 10, giving 0x100A0000; Mode runs on to 11, giving
            // 0x100B0000; Label's explicit id 20 = 0x14 with index 1 gives 0x10140001; Level runs
            // on from 20 to 21 = 0x15.
            Assert.Equal(0x100A0000u, byName["Gain"].Address);
            Assert.Equal(0x100B0000u, byName["Mode"].Address);
            Assert.Equal(0x10140001u, byName["Label[1]"].Address);
            Assert.Equal(1, byName["Label[1]"].Index);
            Assert.Equal(0x10150000u, byName["Level"].Address);

            var gain = (NumericParameter)byName["Gain"];
            Assert.Equal(Access.RW, gain.Access);
            // Gain has no default in the XML, so its DefaultValue is "0".
            Assert.Equal("0", gain.DefaultValue);
            Assert.Equal(30, gain.PhysicalRange.Maximum);
            Assert.Equal("Enabled", ((EnumParameter)byName["Mode"]).Enum.Values[1].Display);
            // The physical maximum 10 divided by the resolution 0.1 gives the communication
            // maximum of 100.
            Assert.Equal(100, ((NumericParameter)byName["Level"]).CommunicationRange.Maximum);
            // Label is write-only (access="w"), so it is not readable.
            Assert.False(byName["Label[0]"].IsReadable);

            // A reply payload (address, then value) updates the addressed parameter and notifies.
            var changed = new List<string>();
            gain.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The payload is the 4-byte little-endian address of Gain followed by its uint8 value,
            // 12; the 0 passed next is the offset where the address starts.
            var payload = BitConverter.GetBytes(0x100A0000u).Concat(new byte[] { 12 }).ToArray();
            Assert.Same(gain, dataList.Data_SetFromPayload(payload, 0));
            Assert.Equal(12, gain.NumericValue);
            Assert.Contains("NumericValue", changed);
        }

        /// <summary>
        /// A link that keeps what it transmits; nothing goes on a wire.
        /// </summary>
        private class CapturingLink : CommunicationManager
        {
            public readonly List<Message> Sent = new List<Message>();

            public CapturingLink() : base(new DataLogger()) { }

            protected override void TransmitMessage(Message message)
            {
                // Locked both here and in the test, because the test polls Sent while messages are
                // still being transmitted after SendMessage has returned.
                lock (Sent) Sent.Add(message);
                // Calls the base implementation so the manager's own transmit handling still runs.
                base.TransmitMessage(message);
            }
        }

        [Fact]
        public void LinkSendsEveryQueuedMessageThatNeedsNoReply()
        {
            var link = new CapturingLink();
            link.Open();

            link.SendMessage(Message.Create(new byte[] { 1 }, 1));
            link.SendMessage(Message.Create(new byte[] { 2 }, 1));
            link.SendMessage(Message.Create(new byte[] { 3 }, 1));
            // Waits up to 2000 ms for all three messages; a timeout is not asserted here, but the
            // order check below then fails.
            SpinWait.SpinUntil(() => { lock (link.Sent) return link.Sent.Count == 3; }, 2000);

            // Close runs on a task with a 2000 ms limit, so a Close that hangs fails the test
            // instead of blocking it.
            Assert.True(Task.Run(() => link.Close()).Wait(2000));
            // The messages go out in the order they were queued.
            Assert.Equal(new byte[] { 1, 2, 3 }, link.Sent.Select(m => m.Data[0]));
        }
    }
}
