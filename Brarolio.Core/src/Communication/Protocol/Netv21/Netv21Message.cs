/*
 * Builds and parses Netv21 frames: a 10-byte Header followed by an optional payload, both held in
 * the inherited Data buffer. Outgoing frames come from Create or CreateEventAck. These fill a
 * Header and pass it to the private constructor, which writes header and payload into Data; the
 * checksum byte at Data[0] is then set if the protocol byte asks for XOR. Incoming bytes go
 * through CreateFromStream, which rejects bad lengths, parses with the receiving constructor and
 * keeps the message only if IsValid agrees on size and checksum. Both builders share a static
 * token counter, and a static group/command table feeds GetMessageDescription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarolio.Core.Diagnostic;

namespace Brarolio.Core.Communication.Protocol.Netv21
{
    /// <summary>
    /// The Header object and the bytes in Data describe the same frame, so any header field changed
    /// after construction must also be written into Data, as the checksum assignments in the
    /// builders do.
    /// </summary>
    public class Netv21Message : Message
    {
        /// <summary>
        /// Maximum size of packet.
        /// </summary>
        public const int MAX_SIZE = 16 * 1024;

        /// <summary>
        /// Response codes for network protocol commands.
        /// </summary>
        public enum RespCode
        {
            /// <summary>
            /// ResponseCode reads these values from the low six bits of Header.Status, so member
            /// order fixes the wire numbers: OK is 0, NET_ERROR 1, and so on up to PARAM_LOCKED at
            /// 16.
            /// </summary>
            OK = 0,
            NET_ERROR,
            NET_BUSY,
            INVALID_SIZE,
            WRONG_SIZE,
            INVALID_CRC,
            UNKNOWN_CMD,
            NOT_SUPPORTED,
            INVALID_PARAM,
            CLOSED,
            ERROR_EXEC,
            BUSY,
            INVALID_AD,
            TIMEOUT,
            EXEC_NOT_ALLOWED,
            WRONG_MSG_SIZE,
            PARAM_LOCKED,
        }

        #region Implementation
        /// <summary>
        /// Network transport layer message header.
        /// </summary>
        public Header Header
        {
            get; private set;
        }

        /// <summary>
        /// Message data
        /// </summary>
        public byte[] Payload
        {
            // Filled only by the receiving constructor, and only when the header declares a
            // payload that fits; messages built for sending keep it null and carry their bytes in
            // Data alone.
            get; protected set;
        }

        /// <summary>
        /// Supplement to PC source address.
        /// </summary>
        public static byte PC_AD = 0xFE;

        /// <summary>
        /// Private constructor. Only network message can construct object with this network protocol header.
        /// </summary>
        /// <param name="header">Network header.</param>
        /// <param name="data">Command data.</param>
        private Netv21Message(Header header, byte[] data)
        {
            // A non-empty payload overrides the Size the caller put in the header, and the cast
            // keeps only the low 16 bits, so lengths must stay below 65536 to be recorded
            // correctly; null or empty data leaves Size as given, which both builders set to 0.
            if (data != null && data.Length != 0)
            {
                header.Size = (ushort)data.Length;
            }

            this.Header = header;
            // Size must be final before this line because it sets the buffer length, for example
            // 10 + 4 = 14 bytes for a four-byte payload.
            this.Data = new byte[Header.SIZE + header.Size];

            // GetBytes runs after Size was set above, so bytes 8 and 9 of the frame carry the
            // payload length.
            Array.Copy(header.GetBytes(), 0, Data, 0, Header.SIZE);

            if (header.Size > 0)
            {
                Array.Copy(data, 0, Data, Header.SIZE, data.Length);
            }
        }

        /// <summary>
        /// Creates network message from data received.
        /// </summary>
        /// <param name="data"></param>
        public Netv21Message(byte[] data, int length)
        {
            // The assert looks at the buffer's length; the length argument itself is screened by
            // CreateFromStream before it calls here.
            DebugAssert.Assert(data.Length >= Header.SIZE, "Invalid Metv2.1 message length");

            this.Data = new byte[length];
            // Only the first length bytes are copied, so Data is exactly the received frame even
            // when the buffer is larger, and the Header is parsed from this copy.
            Array.Copy(data, 0, Data, 0, length);
            Header = new Header(Data);

            // A 14-byte frame must declare Size 4; IsValid applies the same rule again and rejects
            // the message if it fails.
            DebugAssert.Assert(length - Header.SIZE == Header.Size, "Invalid Metv2.1 message size");

            // The second bound keeps the copy inside the received bytes; when it fails, or Size is
            // 0, Payload stays null.
            if (Header.Size > 0 && Header.Size <= length - Header.SIZE)
            {
                Payload = new byte[Header.Size];
                Array.Copy(data, Header.SIZE, Payload, 0, Header.Size);
            }
        }
        /// <summary>
        /// Message token.
        /// </summary>
        protected static byte _token = 0;

        /// <summary>
        /// Creates network message.
        /// </summary>
        /// <param name="group">Message group.</param>
        /// <param name="command">Message command.</param>
        /// <param name="destination">Message destination address.</param>
        /// <param name="payload">Message data.</param>
        /// <param name="timeout">Wait for response timeout.</param>
        /// <param name="attempts">Wait for response attempts.</param>
        /// <returns></returns>
        public static Netv21Message Create(Group group, Command command, byte destination, byte[] payload, int timeout = 1000, int attempts = 1)
        {
            // Fields not set here, Status among them, keep their default 0, so the frame goes out
            // with the status bits of a plain command.
            Header header = new Header();
            header.Protocol = 0; // No acknowledgement, only one message at time, no encryption and no checksum
            header.Source = Netv21Message.PC_AD;
            header.Destination = destination;
            header.Group = group;
            header.Command = command;
            // Takes the current token and advances the static counter shared with CreateEventAck;
            // as a byte it goes from 255 back to 0 in the default unchecked context.
            header.Token = _token++;
            // Starting at 0 makes a null or empty payload yield a header-only frame; the
            // constructor replaces it for a non-empty payload.
            header.Size = 0;
            // Byte 0 is 0 while Data is serialized; any real checksum is written afterwards.
            header.Checksum = 0x00;

            Netv21Message message = new Netv21Message(header, payload);

            // Marks the message as expecting a reply and passes on the caller's timeout and
            // attempt count to the inherited settings.
            message.RxRequired = true;
            message.Timeout = timeout;
            message.Attempts = attempts;

            // Taken only when Protocol has the 0x40 bit set; with Protocol 0 as above, byte 0
            // stays 0.
            if (message.Header.ChecksumType == Header.ChecksumMode.Xor)
            {
                // The checksum covers Data from index 1, so it is computed once the whole frame is
                // in Data, then stored in both the Header object and Data[0] to keep them equal.
                message.Header.Checksum = message.Data[0] = message.ComputeChecksum();
            }

            return message;
        }

        /// <summary>
        /// Creates network event acknowledgement.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="command"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        public static Netv21Message CreateEventAck(Group group, Command command, byte destination)
        {
            Header header = new Header();
            header.Protocol = 0; // No acknowledgement, only one message at time, no encryption and no checksum
            header.Source = Netv21Message.PC_AD;
            header.Destination = destination;
            header.Group = group;
            header.Command = command;
            header.Token = _token++;
            // 0xC0 sets both the 0x40 and 0x80 bits, the event-acknowledge pattern; Type would
            // read this message as Response because it tests 0x40 first.
            header.Status = 0xC0;
            header.Size = 0;
            header.Checksum = 0x00;

            // With null data Size stays 0, so the frame is the 10-byte header only.
            Netv21Message message = new Netv21Message(header, null/*null data*/);

            // Acknowledgements expect no reply; Timeout and Attempts keep their inherited values.
            message.RxRequired = false;

            if (message.Header.ChecksumType == Header.ChecksumMode.Xor)
            {
                message.Header.Checksum = message.Data[0] = message.ComputeChecksum();
            }

            return message;
        }

        /// <summary>
        /// Creates network message from input data stream.
        /// </summary>
        /// <param name="stream">Input data stream.</param>
        /// <param name="length">Data stream length.</param>
        /// <returns>Valid network protocol message.(Null if invalid data stream.)</returns>
        public static Netv21Message CreateFromStream(byte[] stream, int length)
        {
            // Lengths of MAX_SIZE or more are refused, so the largest accepted frame is 16383
            // bytes.
            if (length >= Netv21Message.MAX_SIZE)
                return null;

            // Rejects a missing buffer, a length too short for the header and a length running
            // past the buffer, so the constructor below can copy without going out of range.
            if (stream == null || length < Header.SIZE || length > stream.Length)
                return null;

            Netv21Message message = new Netv21Message(stream, length);
            // Parsing alone does not prove the frame is whole; IsValid compares the declared size
            // with the bytes received and checks the XOR sum when the protocol byte asks for one.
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
        /// Calculates 8bit unsigned int xor sum of bytes without Checksum as first byte.
        /// </summary>
        /// <returns>Calculated 8bit unsigned int xor sum of bytes without Checksum as first byte.</returns>
        private byte ChecksumXor()
        {
            byte xor = 0x00;
            // Starts at index 1 so the checksum byte is left out; for bytes 0x40, 0xFE, 0x05 after
            // it, 0x40 ^ 0xFE = 0xBE, then 0xBE ^ 0x05 = 0xBB.
            for (int index = 1; index < Data.Length; index++)
            {
                xor ^= Data[index];
            }

            return xor;
        }

        /// <summary>
        /// Calculates checksum for network message.
        /// </summary>
        /// <returns>Checksum as byte (0 if no checksum is selected).</returns>
        private byte ComputeChecksum()
        {
            byte checksum = 0x00;
            // Without the 0x40 bit in Protocol the result is 0, the same value the builders leave
            // in byte 0.
            if (Header.ChecksumType == Header.ChecksumMode.Xor)
            {
                checksum = ChecksumXor();
            }

            return checksum;
        }

        /// <summary>
        /// Checks message size and checksum for validity.
        /// </summary>
        /// <returns>True if message is valid.</returns>
        private bool IsValid()
        {
            //Check size
            if (Data.Length != Header.SIZE + Header.Size || (Payload != null && Payload.Length != Header.Size))
            {
                // Reached when Data is not header plus declared size, for example 14 bytes with
                // Size 5, or when Payload has a different length than Size.
                return false;
            }
            else
            {
                // Frames without the XOR bit pass on size alone; otherwise the received byte 0
                // must equal the XOR of all later bytes.
                return (Header.ChecksumType == Header.ChecksumMode.None || Header.Checksum == ComputeChecksum());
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

            { Group.ChannelMemmory, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Channel memory read/write" },
                                {Command.System_Close, "Group memory read/write" },
                                {Command.System_Id, "Group/channels memory" },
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

            { Group.Plm, new Dictionary<Command, string>()
                            {
                                {Command.System_Open, "Power line device communication timeout set" },
                                {Command.System_Close, "Power line device communication" },
                                {Command.System_Id, "Power line device get devices" },
                                {Command.System_Serial, "Power line device start/stop discovery" },
                                {Command.System_ProdName, "Power line device discovery mode" },
                                {Command.System_Who, "Power line device discovery run info" },
                                {Command.System_Password, "Power line device info" },
                                {Command.System_AppVer, "Power line clear memory" },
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
        public Netv21Message.RespCode ResponseCode
        {
            // Keeps the low six bits of Status, leaving the top two for the message kind; Status
            // 0x43 gives 3, INVALID_SIZE.
            get { return (Netv21Message.RespCode)(Header.Status & Header.RESP_CODE_MASK); }
        }

        /// <summary>
        /// Get message type.
        /// </summary>
        public override MessageType Type
        {
            get
            {
                // 0x40 is tested first, so 0x40 and 0xC0 read as Response, 0x80 alone as Event,
                // and 0x00, a plain command, as Unknown.
                if ((this.Header.Status & 0x40) != 0)
                    return MessageType.Response;
                else if ((this.Header.Status & 0x80) != 0)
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
        public static string GetMessageDescription(Netv21Message message, string origdescr = "")
        {
            string descr = "?";
            if (message != null)
            {
                descr = string.Format("[{0}|{1}]: ", message.Header.Group, message.Header.Command);
                // A group or command missing from the table leaves the text ending after the
                // bracketed prefix and colon; only a null message gives "?".
                if (_commandsMnemonic.ContainsKey(message.Header.Group))
                {
                    if (_commandsMnemonic[message.Header.Group].ContainsKey(message.Header.Command))
                    {
                        // Non-System groups reuse the System_* Command members as keys, so the
                        // group decides which text a command value gets.
                        descr += _commandsMnemonic[message.Header.Group][message.Header.Command];
                    }
                }
            }

            return descr;
        }
    }
}
