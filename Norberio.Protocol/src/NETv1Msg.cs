using System;
using System.Collections.Generic;

namespace Norberio.Protocol
{
    /// <summary>
    /// Message layout is a start byte, a command byte, then up to 64 payload bytes. A received
    /// reply may also end in one status byte, so it is at most 67 bytes.
    /// </summary>
    public class NETv1Msg : Msg
    {
        #region Sub-classes, Types

        /// <summary>
        /// Values are the ASCII control codes EOT, ACK and NAK, so a raw reply byte can be cast
        /// straight to this type.
        /// </summary>
        public enum MsgStatus
        {
            EOT = 0x04,
            ACK = 0x06,
            NACK = 0x15
        }

        /// <summary>
        /// Several names share one value: RANGE_RD and RESET_EXEC_APP ('R'), AUDIO_EXT_RD and READ
        /// ('D'), AUDIO_EXT_WR and WRITE (196), TUNED_CH_RD and CRC_RD ('C'). After a cast from a
        /// received byte they cannot be told apart. Every value must stay at or below 255, since it
        /// is sent as one byte.
        /// </summary>
        public enum Cmd
        {
            // AI-0xO POINTER SET COMMAND
            OPEN = 'o', // 111
            // AI-0xO POINTER CLOSE COMMAND
            CLOSE = 'c', // 99
            // AI-211 ID DATA READ COMMAND
            ID_RD = 'I', // 73
            // AI-212 ID DATA WRITE COMMAND NOT IMPLEMENTED
            ID_WR = 201,
            // AI-213 ID SERIAL DATA READ COMMAND
            SERIAL_RD = 'N', // 78
            // AI-215 RANGE DATA READ COMMAND
            RANGE_RD = 'R', // 82
            // AI-216 STATUS DATA READ COMMAND
            STATUS_RD = 'S', // 83
            // AI-217 STEP DATA READ COMMAND
            STEP_RD = 's', // 115
            // AI-218 RESET EXEC COMMAND (/BOOTLOAD)
            RESET_EXEC_BL = 'U', // 85
            // AI-218 RESET EXEC COMMAND (/APPLICATION)
            RESET_EXEC_APP = 'R', // 82
            // AI-218 SALES OPTIONS COMMAND NOT IMPLEMENTED
            SALES_OPT = 'b', // 98
            // AI-218 FLASH DATA READ COMMAND
            FLASH_RD = 'i', // 105
            // FLASH DATA WRITE COMMAND (read code + 0x80); 0xAA in the reply marks the write done
            FLASH_WRITE = 233,
            // AI-218 ECHO COMMAND
            ECHO = 255,

            // AI-311 PRESET NO READ COMMAND
            PRESET_NUM = '(', // 40
            // AI-312.1 PRESET NAME READ COMMAND
            PRESET_NAME_RD = '8', // 56
            // AI-312.2 PRESET NAME WRITE COMMAND NOT IMPLEMENTED
            PRESET_NAME_WR = 'H', // 72
            // AI-313.1 PRESET DATA READ COMMAND
            PRESET_DATA_RD = 'X', // 88
            // AI-313.2 PRESET DATA WRITE COMMAND NOT IMPLEMENTED
            PRESET_DATA_WR = 'h', // 104
            // AI-313.3 PRESET LOAD COMMAND NOT IMPLEMENTED
            PRESET_LOAD_WR = 'x', // 120

            // AI-411 CH-MEMORI INFORMATION READ COMMAND
            CH_MEM_INFO_RD = 'n', // 110
            // AI-414.1 CHANNEL FLAGS (TX_LOCK_CH/TX_MIDIUM_CH/TX_SPAN_CH) 
            // AND TUNED_GROUP/CH_INDEX/SUB_CH (RX) READ COMMAND
            CH_MEM_CH_FLAGS_RD = ',', // 44

            // AI-414.2 CHANNEL FLAGS (TX_LOCK_CH/TX_MIDIUM_CH/TX_SPAN_CH) 
            // AND TUNED_GROUP/CH_INDEX/SUB_CH (RX)  WRITE COMMAND NOT IMPLEMENTED
            CH_MEM_CH_FLAGS_WR = '.', // 46
            // AI-415.1 GROUP NAME_EXT READ COMMAND FREQ-GROUP
            CH_MEM_GR_NAME_EXT_RD = '0', // 48
            // AI-415.2 GROUP NAME_EXT WRITE COMMAND NOT IMPLEMENTED - FREQ-GROUP
            CH_MEM_GR_NAME_EXT_WR = '1', // 49
            // AI-414.1 CHANNEL NAME_EXT READ COMMAND FREQ-GROUP
            CH_MEM_CH_FREQ_EXT_RD = '2', // 50
            // AI-416.2 CHANNEL NAME_EXT WRITE COMMAND NOT IMPLEMENTED - FREQ-GROUP
            CH_MEM_CH_FREQ_EXT_WR = '3', // 51
            // AI-417.1 GROUP CH FREQUENCY 6BIT READ COMMAND
            CH_MEM_CH_FREQ_6_RD = '4', // 52
            // AI-5XX.1 RESERVE AUDIO ELEMENT READ COMMAND
            // AI-540.1 AUDIO READ / WRITE COMMAND
            AUDIO_RD = 'A', // 65
            /// <summary>
            /// Many write codes are the read code plus 0x80, e.g. 'A' 65 + 128 = 193.
            /// </summary>
            AUDIO_WR = 193,
            // AI-5XX.1 RESERVE AUDIO ELEMENT READ COMMAND
            // AI-545.1 AUDIO READ EXTENSION COMMAND++
            AUDIO_EXT_RD = 'D', // 68
            AUDIO_EXT_WR = 196,
            // AI-7XX.1 MIC GAIN READ / WRITE COMMAND
            MIC_RD = 'M', // 77
            MIC_WR = 205,
            // AI-620.1 TUNED CHANNEL READ / WRITE COMMAND
            TUNED_CH_RD = 'C',
            TUNED_CH_WR = 195,
            // AI-621.1 TUNED FREQ READ / WRITE COMMAND
            // NOTE: COMMAND CODE IS 70H/198D ON PDF,

            // BUT THE FOLLOWING IS THE REAL COMMAND CODE.
            TUNED_FREQ_RD = 'F',
            TUNED_FREQ_WR = 198,

            // AI-622.1 RX NAME READ COMMAND
            RX_NAME_RD = 'J',
            // AI-622.2 RX NAME WRITE COMMAND
            RX_NAME_WR = 'K',
            // AI-623.1 TX NAME READ COMMAND
            TX_NAME_RD = 'e',
            // AI-623.2 TX NAME WRITE COMMAND
            TX_NAME_WR = 'f',
            // AI-713.1 RF_POWER READ COMMAND
            RF_POWER_RD = 'P',
            // AI-713.2 RF_POWER WRITE COMMAND
            RF_POWER_WR = 208,
            // AI-705.1 RF_POWER PFOFILE TAB SIZE READ COMMAND
            RF_POWER_PROFILE_TAB_SIZE = 'Q',
            // AI-710.1 RF_POWER PFOFILE TAB READ COMMAND
            RF_POWER_PROFILE_TAB = 'V',
            // AI-704.1 RF_POWER TAB SIZE READ COMMAND
            RF_POWER_TAB_SIZE = 'W',
            // AI-709.1 RF_POWER TAB READ COMMAND
            RF_POWER_TAB = 'T',
            // AI-813 BATTERY READ COMMAND
            BATTERY_RD = 'B',
            // AI-814 BATTERY WRITE COMMAND
            BATTERY_WR = 194,
            // AI-816 BATTERY MODE READ COMMAND
            BATTERY_MODE_RD = '`',
            // AI-817 BATTERY MODE WRITE COMMAND
            BATTERY_MODE_WR = 224,
            // AI-830 LED MODE READ COMMAND
            LED_MODE_RD = 'L',
            // AI-831 LED MODE WRITE COMMAND
            LED_MODE_WR = 204,
            // AI-832 LOCK MODE READ COMMAND
            LOCK_RD = 'k',
            // AI-833 LOCK MODE WRITE COMMAND
            LOCK_WR = 219,
            // AI-CDM-20L/40L/AI-110 HIDDEN MODE READ COMMAND
            HIDDEN_RD = 209,
            // AI-CDM-20L/40L/AI-110 HIDDEN MODE WRITE COMMAND
            HIDDEN_WR = 211,
            // AI-EXT-1 ERASE COMMAND
            ERASE = 'E', // 69
                         // AI-EXT-2 READ COMMAND
            READ = 'D', // 68
                        // AI-EXT-3 WRITE COMMAND
            WRITE = 196,
            // AI-EXT-4 CRC READ COMMAND
            CRC_RD = 'C', // 67
                          // AI-EXT-5 DEBUG
            DEBUG = 'd',
        }

        // AI-EXT-5.1
        public enum SubCmd
        {
            /// <summary>
            /// SubCommand returns this for any non-DEBUG message and for a DEBUG message with an
            /// empty payload.
            /// </summary>
            UNDEF = 0xFF,
            DEBUG_RF_CAL_LIMIT_RD = 25,
            DEBUG_MOD_INDEX_RD = 0x02,//2
            /// <summary>
            /// Write sub-commands are the read code with bit 0x80 set, e.g. 0x02 | 0x80 = 0x82. The
            /// decimal ones follow the same rule, e.g. 30 + 128 = 158.
            /// </summary>
            DEBUG_MOD_INDEX_WR = 0x82,//130
            DEBUG_SUB_CARRIER_MOD_CAL_TAB_RD = 0x03,//3
            DEBUG_SUB_CARRIER_MOD_CAL_TAB_WR = 0x83,//131
            DEBUG_SUB_CARRIER_MOD_POT_RD = 4,
            DEBUG_SUB_CARRIER_MOD_POT_WR = 132,
            DEBUG_TX_SUB_CARRIER_MODE_RD = 0x09,//9
            DEBUG_TX_SUB_CARRIER_MODE_WR = 0x89,//137
            DEBUG_TUNE_FREQ_HI_CURR_RD = 30,
            DEBUG_TUNE_FREQ_HI_CURR_WR = 158,
            DEBUG_NB_WB_CAL_RD = 47,
            DEBUG_NB_WB_CAL_WR = 175,
            DEBUG_SALES_OPT_RD = 40,
            DEBUG_SALES_OPT_WR = 168
        } 

        // Message header sub class. Contains protocol details.
        public class Hdr
        {
            // Serial port messages are NOT packetted so headers are always the same.
            public const int SIZE = 2;

            // If start = 'Receiver bootloader' then start = 'B' else start = 'M'
            public const byte APP_START_BYTE = (byte)'M';
            public const byte BL_START_BYTE = (byte)'B';

            /// <summary>
            /// Sent as Data[0]; selects the application ('M') or the bootloader ('B').
            /// </summary>
            public byte Start { get; private set; }
            public Cmd Command { get; private set; }

            public Hdr(Cmd cmd, bool destApp = true)
            {
                Start = destApp ? APP_START_BYTE : BL_START_BYTE;
                this.Command = cmd;
            }

            /// <summary>
            /// Used when rebuilding from received bytes; the start byte is kept as received and not
            /// checked.
            /// </summary>
            public Hdr(byte start, Cmd cmd)
            {
                Start = start;
                this.Command = cmd;
            }
        }

        #endregion

        #region Member variables

        // Protocol controlled max payload size
        public const int MAX_PAYLOAD_SIZE = 64;

        // List containing every read only command
        private static List<Cmd> _rdCmd;

        #endregion
        #region Properties

        // Don't make Header setter public, implies bad design
        public Hdr Header { get; private set; }
        // Don't make Payload setter public, implies bad design
        public byte[] Payload { get; private set; }
        /// <summary>
        /// Set only by the reconstructive constructor; messages built for sending leave it at its
        /// default.
        /// </summary>
        public MsgStatus Status { get; private set; }

        public int PayloadSize
        {
            get
            {
                if (Payload != null)
                {
                    return Payload.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        // AI-EXT-5.1
        public SubCmd SubCommand
        {
            // The sub-command is the first payload byte, and only for DEBUG messages.
            get
            {
                SubCmd subCmd = SubCmd.UNDEF;
                if (Header.Command == Cmd.DEBUG)
                {
                    if (PayloadSize > 0)
                    {
                        subCmd = (SubCmd)Payload[0];
                    }
                }
                else
                {
                    subCmd = SubCmd.UNDEF;
                }
                return subCmd;
            }
        }

        #endregion

        #region Construction and buld members

        /// <summary>
        /// Membership decides, in the reconstructive constructor, whether a reply's last byte is
        /// read as its status. Because of shared enum values, listing RANGE_RD also covers
        /// RESET_EXEC_APP, AUDIO_EXT_RD covers READ and TUNED_CH_RD
        /// covers CRC_RD.
        /// </summary>
        static NETv1Msg()
        {
            _rdCmd = new List<Cmd>() { Cmd.ID_RD, Cmd.SERIAL_RD,
                Cmd.RANGE_RD, Cmd.STATUS_RD, Cmd.STEP_RD, Cmd.FLASH_RD,
                Cmd.PRESET_NUM, Cmd.PRESET_NAME_RD, Cmd.PRESET_DATA_RD,
                Cmd.CH_MEM_INFO_RD,Cmd.CH_MEM_CH_FLAGS_RD, Cmd.CH_MEM_GR_NAME_EXT_RD,
                Cmd.CH_MEM_CH_FREQ_EXT_RD, Cmd.CH_MEM_CH_FREQ_6_RD, Cmd.AUDIO_RD,
                Cmd.AUDIO_EXT_RD, Cmd.MIC_RD, Cmd.TUNED_CH_RD,
                Cmd.TUNED_FREQ_RD, Cmd.RX_NAME_RD, Cmd.TX_NAME_RD,
                Cmd.RF_POWER_RD, Cmd.BATTERY_RD, Cmd.BATTERY_MODE_RD,
                Cmd.LED_MODE_RD, Cmd.LOCK_RD, Cmd.HIDDEN_RD, Cmd.SALES_OPT,
                Cmd.RF_POWER_TAB_SIZE, Cmd.RF_POWER_TAB, Cmd.RF_POWER_PROFILE_TAB_SIZE,
                Cmd.RF_POWER_PROFILE_TAB, Cmd.ECHO, Cmd.AUDIO_EXT_RD, Cmd.DEBUG };
        }

        // Construction from header and optionally payload
        // NOTE All build methods (eg CreateMsg) should indirectly use this ctor
        public NETv1Msg(Hdr header, byte[] payload, MsgStatus status)
        {
            int msgSize = Hdr.SIZE;
            if (payload != null)
            {
                // Only the payload is limited; a 64-byte payload gives a 66-byte message.
                if (payload.Length <= MAX_PAYLOAD_SIZE)
                {
                    msgSize += payload.Length;
                }
                else
                {
                    throw new System.Exception("Payload excedes max length.");
                }
            }
            Data = new byte[msgSize];
            Header = header;
            Data[0] = header.Start;
            Data[1] = (byte)(Header.Command);
            if (payload != null)
            {
                int payloadSize = payload.Length;
                // Copied, so later changes to the caller's array reach neither Data nor Payload.
                Payload = new byte[payloadSize];
                for (int i = 0; i < payloadSize; i++)
                {
                    Payload[i] = Data[Hdr.SIZE + i] = payload[i];
                }       
            }
        }

        // Reconstructive ctor (eg a message from a receiver)
        // Reconstructor should indirectly use this ctor
        public NETv1Msg(byte[] data, int length)
        {
            // length must be at least Hdr.SIZE and no more than data.Length, or the indexing
            // throws.
            Data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                Data[i] = data[i];
            }
            // Any byte casts to Cmd, including values with no named member.
            Header = new Hdr(Data[0], (Cmd)Data[1]);
            if (length > Hdr.SIZE)
            {
                // A trailing status byte, if any, stays in Payload as its last element.
                int payloadSize = length - Hdr.SIZE;
                Payload = new byte[payloadSize];
                for (int i = 0; i < payloadSize; i++)
                {
                    Payload[i] = Data[Hdr.SIZE + i];
                }
            }
            // Read commands are taken as acknowledged without looking at the bytes. Otherwise the
            // last byte is cast to MsgStatus and may not be a named member; for a 2-byte reply it
            // is the command byte.
            if (_rdCmd.Contains(Header.Command)) Status = MsgStatus.ACK;
            else Status = (MsgStatus)Data[length - 1];
        }

        // Simple factory from members
        public static NETv1Msg Create(Cmd cmd, byte[] payload, bool destApp = true)
        {
            return new NETv1Msg(new Hdr(cmd,destApp), payload, MsgStatus.EOT);
        }

        // Simple factory based on raw stream reconstruction
        public static NETv1Msg CreateFromStream(byte[] stream, int length)
        {
            // 2 header bytes + 64 payload + 1 status = 67; anything longer returns null instead of
            // throwing. No lower limit is checked here.
            if (length > (Hdr.SIZE + MAX_PAYLOAD_SIZE + sizeof(byte))) return null;
            return new NETv1Msg(stream, length);
        }

        #endregion
       
        #region General static helper methods

        /// <summary>
        /// Takes the raw status byte; any byte other than 0x04, 0x06 or 0x15 gives "Unknown.".
        /// </summary>
        public static string GetResponseDescr(byte code)
        {
            string desc;
            switch ((MsgStatus)code)
            {
                case MsgStatus.ACK:
                    desc = "Command acknowledged.";
                    break;
                case MsgStatus.NACK:
                    desc = "Command not acknowledged.";
                    break;
                case MsgStatus.EOT:
                    desc = "End of transmission.";
                    break;
                default:
                    desc = "Unknown.";
                    break;
            }
            return desc;
        }
        public static string GetActionDescr(Object sender, Msg msg, string origdescr = "")
        {
            string descr = "Description not supported";

            // Exact type match: an instance of a class derived from NETv1Msg gets the default
            // text.
            if (msg == null || msg.GetType() != typeof(NETv1Msg))
                return descr;

            NETv1Msg NETv1Msg = (NETv1Msg)msg;

            // Fallback text for commands the switch does not name: command and sub-command in hex.
            // DEBUG 'd' with sub-command 0x02 gives " (6402)"; AUDIO_RD gives " (41FF)", since
            // non-DEBUG sub-commands are UNDEF.
            descr = string.Format(" ({0:X2}{1:X2})",
                (ushort)(NETv1Msg.Header.Command),
                (ushort)(NETv1Msg.SubCommand));

            switch (NETv1Msg.Header.Command)
            {
                // A case can name only one member of each shared value, e.g. RANGE_RD or
                // RESET_EXEC_APP, not both.
                case Cmd.RESET_EXEC_BL:
                    descr = "Reset";
                    break;
                case Cmd.OPEN:
                    descr = "Open";
                    break;
                case Cmd.CLOSE:
                    descr = "Close";
                    break;
                case Cmd.ID_RD:
                    descr = "ID read";
                    break;
                case Cmd.SERIAL_RD:
                    descr = "Serial read";
                    break;
                case Cmd.CH_MEM_INFO_RD:
                    descr = "ChMem Info";
                    break;
            }

            // A sender implementing IMsgDescription receives the text built so far and has the
            // final word.
            if (sender != null &&
                sender is IMsgDescription)
            {
                descr = ((IMsgDescription)sender).GetActionDescr(msg, descr);
            }
            return descr;
        }

        #endregion
    }
}
