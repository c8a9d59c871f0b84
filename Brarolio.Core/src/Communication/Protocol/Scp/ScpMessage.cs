/*
 * Builds and parses SCP frames: an 8-byte header whose first byte is the checksum, followed by an
 * optional payload, all kept in the inherited Data buffer. Create and CreateEventAck fill a Header
 * and let the private constructor write header and payload into Data. They then always compute the
 * additive checksum and store it in both the Header and Data[0]. CreateFromStream screens the
 * length, parses with the receiving constructor and returns the message only when IsValid confirms
 * size and checksum. The builders share one static token counter, and GetMessageDescription reads
 * a static group/command table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarolio.Core.Diagnostic;

namespace Brarolio.Core.Communication.Protocol.Scp
{
    /// <summary>
    /// The 8-byte header length appears as a literal throughout; the constructors, CreateFromStream
    /// and IsValid must all agree on it.
    /// </summary>
    public class ScpMessage : Message
    {
        /// <summary>
        /// Maximum size of packet.
        /// </summary>
        public const int MAX_SIZE = 16 * 1024;

        /// <summary>
        /// Response codes for SCP commands.
        /// </summary>
        public enum RespCode
        {
            /// <summary>
            /// ResponseCode reads the low five bits of Status into these values, so member order
            /// sets the wire numbers: OK 0, OK_PENDING 1, up to BUSY at 8.
            /// </summary>
            OK = 0,
            OK_PENDING,
            UNKNOWN,
            INVALID_DST,
            OPEN_REQ,
            PSW_REQ,
            INVALID_PARARAM,
            ERROR_EXEC,
            BUSY,
        }

        #region Implementation
        /// <summary>
        /// SCP message header.
        /// </summary>
        public Header Header { get; private set; }

        /// <summary>
        /// Message payload
        /// </summary>
        public byte[] Payload { get; protected set; }

        /// <summary>
        /// Supplement to PC source address.
        /// </summary>
        protected const byte PC_AD = 0xFE;

        /// <summary>
        /// Private constructor. Only SCP message can construct object with this protocol header.
        /// </summary>
        /// <param name="header">Network header.</param>
        /// <param name="data">Command data.</param>
        private ScpMessage(Header header, byte[] data)
        {
            // A non-empty payload sets the header's Size, cast to 16 bits; null or empty data
            // leaves the Size the caller set, 0 in both builders.
            if (data != null && data.Length != 0)
            {
                header.Size = (ushort)data.Length;
            }

            this.Header = header;
            // Size is final here and fixes the buffer: a 5-byte payload gives 8 + 5 = 13 bytes.
            this.Data = new byte[8 + header.Size];

            // Header bytes are taken after Size was set, so the written frame records the payload
            // length; the payload follows at offset 8.
            Array.Copy(header.GetBytes(), 0, Data, 0, 8);

            if (header.Size > 0)
            {
                Array.Copy(data, 0, Data, 8, data.Length);
            }
        }

        /// <summary>
        /// Creates network message from data received.
        /// </summary>
        /// <param name="data"></param>
        public ScpMessage(byte[] data, int length)
        {
            // Checks the buffer length; the length argument itself is screened in
            // CreateFromStream.
            DebugAssert.Assert(data.Length >= 8, "Invalid Metv2.1 message length");

            this.Data = new byte[length];
            // Data keeps exactly the first length bytes, and the Header is parsed from that copy.
            Array.Copy(data, 0, Data, 0, length);
            Header = new Header(Data);

            // A 13-byte frame must declare Size 5; IsValid applies the same rule and rejects the
            // message otherwise.
            DebugAssert.Assert(length - 8 == Header.Size, "Invalid Metv2.1 message size");

            // Payload is filled only for a positive Size that fits in the received bytes;
            // otherwise it stays null.
            if (Header.Size > 0 && Header.Size <= length - 8)
            {
                Payload = new byte[Header.Size];
                Array.Copy(data, 8, Payload, 0, Header.Size);
            }
        }
        /// <summary>
        /// Message token.
        /// </summary>
        protected static byte _token = 0;

        /// <summary>
        /// Creates SCP message.
        /// </summary>
        /// <param name="group">Message group.</param>
        /// <param name="command">Message command.</param>
        /// <param name="destination">Message destination address.</param>
        /// <param name="payload">Message data.</param>
        /// <param name="timeout">Wait for response timeout.</param>
        /// <param name="attempts">Wait for response attempts.</param>
        /// <returns></returns>
        public static ScpMessage Create(Group group, Command command, byte destination, byte[] payload, int timeout = 1000, int attempts = 1)
        {
            Header header = new Header();
            // Status and any other field not set here keep their default 0; no protocol byte is
            // set and the checksum is always computed.
            header.Source = PC_AD;
            header.Destination = destination;
            header.Group = group;
            header.Command = command;
            // Advances this class's own static counter, shared with CreateEventAck and separate
            // from the one in Netv21Message; it wraps from 255 to 0 in the default unchecked
            // context.
            header.Token = _token++;
            header.Size = 0;
            // Byte 0 is 0 while Data is built and is replaced by the computed checksum below.
            header.Checksum = 0x00;

            ScpMessage message = new ScpMessage(header, payload);

            // Marks the message as expecting a reply and passes on the caller's timeout and
            // attempt count.
            message.RxRequired = true;
            message.Timeout = timeout;
            message.Attempts = attempts;

            // Computed only after Data holds the whole frame, and written to both the Header
            // object and Data[0] so they stay equal.
            message.Header.Checksum = message.Data[0] = message.Checksum();

            return message;
        }

        /// <summary>
        /// Creates event acknowledgement.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="command"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        public static ScpMessage CreateEventAck(Group group, Command command, byte destination)
        {
            Header header = new Header();
            header.Source = PC_AD;
            header.Destination = destination;
            header.Group = group;
            header.Command = command;
            header.Token = _token++;
            // 0x60 sets both the 0x40 and 0x20 bits; Type tests 0x40 first, so this message would
            // report Response.
            header.Status = 0x60;
            header.Size = 0;
            header.Checksum = 0x00;

            // No payload, so the frame is the 8-byte header alone.
            ScpMessage message = new ScpMessage(header, null/*null data*/);

            // Sent without waiting for a reply; Timeout and Attempts keep their inherited values.
            message.RxRequired = false;

            message.Header.Checksum = message.Data[0] = message.Checksum();

            return message;
        }

        /// <summary>
        /// Creates SCP message from input data stream.
        /// </summary>
        /// <param name="stream">Input data stream.</param>
        /// <param name="length">Data stream length.</param>
        /// <returns>Valid network protocol message.(Null if invalid data stream.)</returns>
        public static ScpMessage CreateFromStream(byte[] stream, int length)
        {
            // Lengths of 16384 or more are refused.
            if (length >= ScpMessage.MAX_SIZE)
                return null;

            // Also refuses a missing buffer, a frame shorter than the 8-byte header and a length
            // past the buffer's end, which keeps the constructor's copies in range.
            if (stream == null || length < 8 || length > stream.Length)
                return null;

            ScpMessage message = new ScpMessage(stream, length);
            // IsValid checks declared size against the received bytes and recomputes the checksum.
            if (message.IsValid())
            {
                return message;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Calculates 8bit unsigned int sum of bytes without Checksum as first byte.
        /// </summary>
        /// <returns>Calculated 8bit unsigned int sum of bytes without Checksum as first byte.</returns>
        private byte ChecksumSum()
        {
            byte sum = 0;
            // Starts at index 1 so the checksum byte is left out, and stops before Size.
            for (int index = 1; index < Size; index++)
            {
                // Byte addition wraps modulo 256: 0xF0 + 0x20 gives 0x10.
                sum += Data[index];
            }

            return sum;
        }

        /// <summary>
        /// Calculates checksum for message.
        /// </summary>
        /// <returns>Checksum as byte.</returns>
        private byte Checksum()
        {
            // SCP frames always carry this additive sum; there is no checksum mode to test.
            return ChecksumSum();
        }

        /// <summary>
        /// Checks message size and checksum for validity.
        /// </summary>
        /// <returns>True if message is valid.</returns>
        private bool IsValid()
        {
            //Check size
            if (Data.Length != 8 + Header.Size || (Payload != null && Payload.Length != Header.Size))
            {
                // Reached when Data is not 8 bytes plus the declared Size, or when Payload has
                // another length.
                return false;
            }
            else
            {
                // The checksum is compared for every frame; no mode skips it.
                return (Header.Checksum == Checksum());
            }
        }

        /// <summary>
        /// List of commands definitions by group.
        /// </summary>
        private static Dictionary<Group, Dictionary<Command, string>> _commandsMnemonic = new Dictionary<Group, Dictionary<Command, string>>()
        {
            { Group.System, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Communication open" },
                                {Command.System_Close, "Communication close" },
                                {Command.System_Id, "Device ID" },
                                {Command.System_Serial, "Device Serial" },
                                {Command.System_ProdName, "Device product name" },
                                {Command.System_Who, "Device running mode [Who]" },
                                {Command.System_Password, "Access password" },
                                {Command.System_AppVer, "Application version" },
                                {Command.System_BootVer, "Bootloader version" },
                                {Command.System_Echo, "Device echo" },
                                {Command.System_Status, "Read status" },
                                {Command.System_Status_Ext, "Read status extended" },
                                {Command.System_Error, "Read errors" },
                                {Command.System_Event, "Read events" },
                                {Command.System_Reset, "Device reset" },
                                {Command.System_Config, "Device configuration" },
                            }
            },

            { Group.Bootloader, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Memory read" },
                                {Command.System_Close, "Memory erase" },
                                {Command.System_Id, "Memory write" },
                            }
            },

            { Group.Control, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Autostatus" },
                                {Command.System_Close, "Blink" },
                                {Command.System_Id, "Save" },
                                {Command.System_Serial, "Save all" },
                                {Command.System_ProdName, "Frequency scan start" },
                                {Command.System_Who, "Frequency scan stop" },
                                {Command.System_AppVer, "Activation code" },
                                {Command.System_BootVer, "Tuned channel" },
                                {Command.System_Echo, "Group scan star" },
                            }
            },

            {Group.Prs, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Preset enumeration" },
                                {Command.System_Close, "Get preset information" },
                                {Command.System_Id, "Save preset" },
                                {Command.System_Serial, "Load preset" },
                                {Command.System_ProdName, "Set/get preset name" },
                                {Command.System_Who, "Clear preset" },
                                {Command.System_Password, "Restore factory settings" },
                                {Command.System_AppVer, "Clear all presets" },
                            }
            },

            {Group.Net, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Net timeout" },
                                {Command.System_Close, "Net retries" },
                                {Command.System_Id, "Net bridge" },
                            }
            },

            {Group.DataList, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Data list: version" },
                                {Command.System_Close, "Data list: read/write data" },
                            }
            },
        };

        #endregion

        /// <summary>
        /// Gets response code from the message.
        /// </summary>
        public ScpMessage.RespCode ResponseCode
        {
            // Keeps the low five bits of Status, leaving 0x20 and 0x40 to Type; Status 0x48 gives
            // 8, BUSY.
            get { return (ScpMessage.RespCode)(Header.Status & 0x1F); }
        }
        /// <summary>
        /// Get message type.
        /// </summary>
        public override MessageType Type
        {
            get
            {
                // 0x40 is tested first, so 0x40 and 0x60 read as Response, 0x20 alone as Event,
                // and 0x00 as Unknown.
                if ((this.Header.Status & 0x40) != 0)
                    return MessageType.Response;
                else if ((this.Header.Status & 0x20) != 0)
                    return MessageType.Event;
                else
                    return MessageType.Unknown;
            }
        }

        /// <summary>
        /// Gets message description.
        /// </summary>
        /// <param name="message">Message to use  for composing description.</param>
        /// <param name="origdescr">Optional original description.(If was provided by messaget sender.)</param>
        /// <returns>Message description if known, "?" otherwise.</returns>
        public static string GetMessageDescription(ScpMessage message, string origdescr = "")
        {
            // Only a null message yields "?".
            string descr = "?";
            if (message != null)
            {
                descr = string.Format("[{0}|{1}]: ", message.Header.Group, message.Header.Command);
                // This table has no ChannelMemmory or Plm entries, so those groups, like any
                // command not listed, leave the text ending after the bracketed prefix and colon.
                if (_commandsMnemonic.ContainsKey(message.Header.Group))
                {
                    if (_commandsMnemonic[message.Header.Group].ContainsKey(message.Header.Command))
                    {
                        // Every group reuses the System_* Command members as keys, so the group
                        // decides which text a command value gets.
                        descr += _commandsMnemonic[message.Header.Group][message.Header.Command];
                    }
                }
            }

            return descr;
        }
    }
}
