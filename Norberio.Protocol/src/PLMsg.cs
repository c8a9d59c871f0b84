/*
 * Unwraps a message carried inside the payload of a NETv2Msg or NETv21Msg into a PLMsg and decodes
 * the header fields of that inner message. CreateFromNetv2 reads a channel byte, an index byte, a
 * command byte and a status byte from the outer payload. It then works out how many payload bytes
 * follow and builds Header, Payload and Data, where Data is the 12 header bytes from Hdr.GetBytes
 * followed by the payload. ResponseCode, IsCmdAck and IsEvent split the Status byte, and
 * SubCommand reads the first payload byte. GetResponseDescr and GetActionDescr turn codes and
 * commands into text, and GetActionDescr lets a sender that implements IMsgDescription rewrite its
 * result.
 */
using System;
using System.Text;

namespace Norberio.Protocol
{
    /// <summary>
    /// Header and Payload have private setters, so only code in this class, which here means
    /// CreateFromNetv2, fills them in.
    /// </summary>
    public class PLMsg : Msg
    {
        private static PLMsg CreateFromStream(byte[] stream, int length)
        {
            return null;
        }

        /// <summary>
        /// payload construye
        /// </summary>
        public static PLMsg CreateFromNetv2(NetMsg netv2, out byte ch, out byte index)
        {
            // Returns null, with ch and index set to 0, when the outer payload is null or too
            // short; otherwise it returns a message, with ch and index taken from the outer
            // payload.
            PLMsg msg = new PLMsg();
            int length = 0;
            byte iPayload = 0;
            byte size = 0;
            // The two outer formats differ in where the inner data starts: NETv2Msg payloads have
            // one leading byte that is skipped, and NETv21Msg payloads start at offset 0. The
            // outer header Size is used below as a byte count measured from the start of the outer
            // payload.
            if (netv2 is NETv2Msg)
            {
                iPayload = 1;
                size = ((NETv2Msg)netv2).Header.Size;
            }
            else if (netv2 is NETv21Msg)
            {
                iPayload = 0;
                size = (byte)((NETv21Msg)netv2).Header.Size;

            }
            else
            {
                // For any other NetMsg type, offset and size stay 0 if execution continues past
                // the assertion.
                Common.DebugAssert.Assert(false, "Unknown NETv2 protocol.");
            }
                      
            // Four bytes must follow the offset, namely channel, index, command and status, in
            // that order; iPayload advances past each one and ends at offset + 4.
            if (netv2.Payload != null && netv2.Payload.Length >= iPayload + 4)
            {
                //UC paquet
                ch = netv2.Payload[iPayload++];
                //UC paquet
                index = netv2.Payload[iPayload++];

                //UC paquet
                msg.Header = new PLMsg.Hdr();
                //UC paquet
                msg.Header.Command = (PLMsg.Cmd)netv2.Payload[iPayload++];
                //UC paquet
                msg.Header.Status = netv2.Payload[iPayload++];                

                // Only an OK outer response carries inner payload bytes; any other code yields a
                // header-only message with Size 0.
                if (netv2.ResponseCode == NetMsg.RespCode.OK)
                {
                    // The payload length is the outer size minus the bytes already consumed,
                    // clamped to 0 and to what the array holds. Example: a NETv2Msg with
                    // Header.Size 10 and a 12-byte payload gives iPayload 5, remaining 5 and
                    // available 7, so Size becomes 5. With Header.Size 3, remaining would be -2
                    // and becomes 0.
                    int remaining = size - iPayload;
                    int available = netv2.Payload.Length - iPayload;
                    if (remaining < 0)
                    {
                        remaining = 0;
                    }
                    if (remaining > available)
                    {
                        remaining = available;
                    }
                    if (remaining > byte.MaxValue)
                    {
                        remaining = byte.MaxValue;
                    }
                    msg.Header.Size = (byte)remaining;
                }
                else
                {
                    msg.Header.Size = 0;
                }

                // Payload stays null when Size is 0, and PayloadSize and SubCommand treat that as
                // empty.
                if (msg.Header.Size > 0)
                {
                    msg.Payload = new byte[msg.Header.Size];
                    Array.Copy(netv2.Payload, iPayload, msg.Payload, 0, msg.Header.Size);
                    length = msg.Payload.Length;
                }

                //Adds message header to stream
                msg.Data = new byte[Hdr.SIZE + length];
                // Data holds the serialized header first and the payload after it, so its length
                // is Hdr.SIZE plus Header.Size.
                Array.Copy(msg.Header.GetBytes(), 0, msg.Data, 0, Hdr.SIZE);

                //Adds message payload to stream                
                if (length > 0)
                {
                    Array.Copy(msg.Payload, 0, msg.Data, Hdr.SIZE, msg.Payload.Length);
                }
                return msg;
            }
            else
            {
                ch = 0;
                index = 0;
                return null;
            }
        }

        public PLMsg.Hdr Header { get; private set; }

        public byte[] Payload { get; private set; }

        /// <summary>
        /// Several SubCmd members share a numeric value (BL__RESET, NET__BUILD, DEBUG__ID and
        /// DATA_LIST__VER are all 0), so the returned value only has meaning together with
        /// Header.Command. A missing or empty payload gives UNDEF.
        /// </summary>
        public PLMsg.SubCmd SubCommand
        {
            get
            {
                if(Payload != null && Payload.Length > 0)
                {
                    return (PLMsg.SubCmd)Payload[0];
                }
                return PLMsg.SubCmd.UNDEF;
            }
        }        

        /// <summary>
        /// Adds 14 to the header's Size, which is not the same as Data's length of Hdr.SIZE plus
        /// payload. For example, Header.Size 5 gives 19 here, while Data has 17 bytes.
        /// </summary>
        public override int Size
        {
            get { return 13 + Header.Size + 1; }
        }

        public int PayloadSize
        {
            get
            {
                if (Payload != null) return Payload.Length;
                return 0;
            }
        }

        /// <summary>
        /// Code return by msg ack command. 
        /// </summary>
        /// <remarks>Only for ACK messages.</remarks>
        public RespCode ResponseCode
        {
            // Status packs three fields: bits 0–5 hold the response code, bit 6 (0x40) marks an
            // ACK and bit 7 (0x80) marks an event. Example: Status 0xC7 makes IsEvent and IsCmdAck
            // true and gives ResponseCode 7, NOT_SUPPORTED.
            get { return (PLMsg.RespCode)(Header.Status & Hdr.RESP_CODE_MASK); }
        }

        /// <summary>
        /// Gets whether this messagew is an ACK msg or not.
        /// </summary>
        public bool IsCmdAck
        {
            get { return ((Header.Status & 0x40) != 0); }
        }

        /// <summary>
        /// Gets whether this messagew is an event msg or not.
        /// </summary>
        public bool IsEvent
        {
            get { return ((Header.Status & 0x80) != 0); }
        }

        /// <summary>
        /// Returns the repsonse code description of the message.
        /// </summary>
        /// <param name="code">Response code. The value is not checked, the calle must be sure is valid.</param>
        /// <returns>Human readable description of the code.</returns>
        public static string GetResponseDescr(byte code)
        {
            // The byte is cast without a range check, so any value above 16 falls through to the
            // default text. For NOT_SUPPORTED the code itself is formatted into the text, giving
            // "Command [07] not supported."
            switch ((RespCode)code)
            {
                case RespCode.OK:
                    return "Command executed.";
                case RespCode.NET_ERROR:
                    return "Net error.";
                case RespCode.NET_BUSY:
                    return "Net busy.";
                case RespCode.INVALID_SIZE:
                    return "Invalid message size.";
                case RespCode.WRONG_SIZE:
                    return "Invalid payload message size.";
                case RespCode.INVALID_CRC:
                    return "Invalid checksum.";
                case RespCode.UNKNOWN_CMD:
                    return "Unknown command by device.";
                case RespCode.NOT_SUPPORTED:
                    return String.Format("Command [{0:X2}] not supported.", code);
                case RespCode.INVALID_PARAM:
                    return "Invalid parameter.";
                case RespCode.CLOSED:
                    return "Communication closed.";
                case RespCode.ERROR_EXEC:
                    return "Error executing command.";
                case RespCode.BUSY:
                    return "Device busy.";
                case RespCode.DEV_NOT_PRESENT:
                    return "Device not preset (address error).";
                case RespCode.TIMEOUT:
                    return "Communication timeout.";
                case RespCode.EXC_NOT_ALLOWED:
                    return "Command execution not allowed.";
                case RespCode.WRONG_MSG_SIZE:
                    return "Communication closed.";
                case RespCode.PARAM_LOCKED:
                    return "Parameter locked.";
                default:
                    return "Unknown error.";
            }
        }

        public static string GetActionDescr(object sender, Msg msg, string origdescr = "")
        {
            // Because the exact types are compared, a subclass of PLMsg is also rejected.
            if ((msg == null) || (msg.GetType() != typeof(PLMsg)))
            {
                return "Description not supported";
            }

            PLMsg pl = (PLMsg)msg;
            // The hex fallback joins the command and subcommand as two-digit values, e.g. "
            // (0EFF)" for BL with no payload. It survives only for commands that the switch below
            // does not name, such as GAIN, BL, SAVE or DATA_LIST.
            string result = String.Format(" ({0:X2}{1:X2})", (ushort)pl.Header.Command, (ushort)pl.SubCommand);

            switch (pl.Header.Command)
            {
                case PLMsg.Cmd.OPEN: result = "Open"; break;
                case PLMsg.Cmd.CLOSE: result = "Close"; break;
                case PLMsg.Cmd.ID: result = "ID"; break;
                case PLMsg.Cmd.SERIAL: result = "Serial"; break;
                case PLMsg.Cmd.WHO: result = "Who"; break;
                case PLMsg.Cmd.APPVER: result = "Application version"; break;
                case PLMsg.Cmd.BOOTVER: result = "Bootloader version"; break;
                case PLMsg.Cmd.STATUS: result = "Status"; break;
                case PLMsg.Cmd.EVENTS: result = "Events"; break;
                case PLMsg.Cmd.ERRORS: result = "Errors"; break;
                case PLMsg.Cmd.NET: result = "Net"; break;
                case PLMsg.Cmd.NAME: result = "Name"; break;
                case PLMsg.Cmd.DISPLAY: result = "Display"; break;
                case PLMsg.Cmd.DEBUG: result = "Debug"; break;
            }

            // A sender that implements IMsgDescription receives the text chosen so far, and its
            // return value replaces that text.
            if (sender != null && sender is IMsgDescription)
            {
                result = ((IMsgDescription)sender).GetActionDescr(msg, result);
            }
            return result;
        }

        #region Types and constants

        #region Commands

        /// <summary>
        /// Each value is the single command byte read from the inner payload and written at header
        /// offset 11, so values must stay within 0–255.
        /// </summary>
        public enum Cmd : int
        {
            OPEN = 0x0,
            CLOSE = 0x1,
            ID = 0x2,
            SERIAL = 0x3,
            WHO = 0x4,
            APPVER = 0x5,
            BOOTVER = 0x6,
            STATUS = 0x7,
            EVENTS = 0x8,
            ERRORS = 0x9,
            NAME = 0xA,
            GAIN = 0xB,
            DISPLAY = 0xC,
            PARAM_INFO = 0xD,
            BL = 0xE,
            NET = 0xF,
            DEBUG = 0x10,
            SAVE = 0x11,
            VIN = 0x12,
            TEMP = 0x13,
            BLINK = 0x14,
            TUNABLE_FILTER_FREQ = 0x15,
            FIXED_FILTER_FREQ = 0x16,
            FILTER_TYPE = 0x17,
            BOOST_EN = 0x18,
            REMOTE_EN = 0x19,
            LED_EN = 0x1A,
            DATA_LIST = 0x1B,       // UC paquet
        }

        /// <summary>
        /// All values fit within the six bits kept by RESP_CODE_MASK.
        /// </summary>
        public enum RespCode : int
        {
            OK = 0,
            NET_ERROR = 1,
            NET_BUSY = 2,
            INVALID_SIZE = 3,
            WRONG_SIZE = 4,
            INVALID_CRC = 5,
            UNKNOWN_CMD = 6,
            NOT_SUPPORTED = 7,
            INVALID_PARAM = 8,
            CLOSED = 9,
            ERROR_EXEC = 10,
            BUSY = 11,
            DEV_NOT_PRESENT = 12,
            TIMEOUT = 13,
            EXC_NOT_ALLOWED = 14,
            WRONG_MSG_SIZE = 15,
            PARAM_LOCKED = 16,
        }

        /// <summary>
        /// Values are scoped per command and repeat across groups. UNDEF also results when the
        /// first payload byte is 0xFF, so that byte cannot be told apart from an absent payload.
        /// </summary>
        public enum SubCmd : int
        {
            UNDEF = 0xFF,   //No subcommand
            // BL
            BL__RESET   = 0x00,
            BL__MICRO   = 0x01,
            BL__ERASE   = 0x02,
            BL__READ    = 0x03,
            BL__WRITE   = 0x04,
            BL__CRC     = 0x05,
            // Net
            NET__BUILD  = 0x00,
            NET__RESET  = 0x01,
            // Debug
            DEBUG__ID = 0x00,
            DEBUG__SERIAL = 0x01,
            DEBUG__GAIN_MEM = 0x02,
            DEBUG__GAIN_CTRL = 0x03,
            DATA_LIST__VER = 0, //UC paquet
            DATA_LIST__DATA = 1, //UC paquet
            DATA_LIST__VIEW = 2, //UC paquet
            DATA_LIST__INFO = 3, //UC paquet
            DATA_LIST__INFO_RANGE = 4, //UC paquet
        }
        #endregion

        /// <summary>
        /// The internal constructor limits creation to this assembly. Checksum, Src and Dst have
        /// private setters that nothing in Hdr calls, so GetBytes writes them as 0.
        /// </summary>
        public class Hdr
        {
            internal Hdr() { }

            public byte[] GetBytes()
            {
                // Layout: byte 0 is the checksum, 1–4 Src, 5–8 Dst, 9 Size, 10 Status and 11 the
                // low byte of Command, which is 12 bytes to match SIZE. BitConverter writes Src
                // and Dst in the machine's byte order, and SubCommand is not serialized.
                byte[] result = new byte[SIZE];
                result[0] = Checksum;
                byte[] auxArray = System.BitConverter.GetBytes(Src);
                Array.Copy(auxArray, 0, result, 1, auxArray.Length);
                auxArray = System.BitConverter.GetBytes(Dst);
                Array.Copy(auxArray, 0, result, 5, auxArray.Length);
                result[9] = Size;
                result[10] = Status;
                result[11] = (byte)Command;

                return result;
            }

            // Header size
            internal const int SIZE = 12;

            /// <summary>
            ///  Header Checksum
            /// </summary>
            public byte Checksum
            {
                get;
                private set;
            }

            /// <summary>
            /// Src
            /// </summary>
            public uint Src
            {
                get;
                private set;
            }

            /// <summary>
            /// Dst
            /// </summary>
            public uint Dst
            {
                get;
                private set;
            }

            /// <summary>
            /// Size
            /// </summary>
            public byte Size
            {
                get;
                internal set;
            }

            /// <summary>
            /// Status
            /// </summary>
            public byte Status
            {
                get;
                internal set;
            }

            /// <summary>
            /// Command
            /// </summary>
            public Cmd Command
            {
                get;
                internal set;
            }

            /// <summary>
            /// SubCmd
            /// </summary>
            public SubCmd SubCommand
            {
                get;
                internal set;
            }

            /// <summary>
            /// Keeps the low six bits of Status, because the two upper bits are the ACK and event
            /// flags.
            /// </summary>
            internal const int RESP_CODE_MASK = 0x3F;
        }
        #endregion
    }

}
