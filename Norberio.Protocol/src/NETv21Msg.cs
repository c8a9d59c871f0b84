/*
 * Builds outgoing NETv21 messages and parses incoming ones. Each message is laid out in Data as a
 * 10-byte header followed by the payload. Create and CreateEvtAck fill a header with source 254
 * and the next token, let the private constructor copy header and payload into Data, and then
 * write the XOR checksum into byte 0. Received bytes, already unframed by NETv2Pkt.Decode, enter
 * through CreateFromStream, which parses the header, cuts out the payload and returns null unless
 * length, payload size and checksum agree. The header status byte supplies the response code and
 * the acknowledge and event flags, the token pairs a reply with its request in IsRelatedTo, and a
 * static table turns group and command into log text. CommandHash prints group and command in
 * decimal, so group 2 with command 14 gives "E-02.14".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norberio.Common;
using Norberio.Protocol;

namespace Norberio.Protocol
{
    /// <summary>
    /// Data holds the whole message, the 10 header bytes first and then the payload. Header is the
    /// header object the message was built from or parsed into. For received messages, Payload
    /// holds the bytes that follow the header.
    /// </summary>
    public class NETv21Msg : NetMsg
    {
        /// <summary>
        /// Limit in bytes for a received message. CreateFromStream refuses lengths equal to or
        /// above it, and NETv2Pkt sizes its NETv21 receive buffer to exactly this value.
        /// </summary>
        public const int MAX_SIZE = 16 * 1024;

        /// <summary>
        /// Assigned only in the constructors.
        /// </summary>
        public NETv21Header Header { get; private set; }

        /// <summary>
        /// Each value is the group byte written into the header. A command byte has a meaning only
        /// together with the group it is sent with.
        /// </summary>
        public enum Group
        {
            System = 0x0,
            Bootloader = 0x01,
            Control = 0x02,
            Plm = 0x03,
            Prs = 0x04,
            Net = 0x05,
            DataList = 0x40,
            ChannelMemory = 0x41,
            Netv2 = 0x42,
            Alarm = 0x43,
            Service = 0xFE,
            Invalid = 0xFF,
        };

        /// <summary>
        /// Every group numbers its commands from zero, so names from different groups share values:
        /// System_Open, Bootloader_Read, Control_Autostatus, Netv2_OPEN and Alarms_Ver are all 0.
        /// Within Netv2 some names also alias each other, such as Netv2_AUDIOMATRIX and
        /// Netv2_ABIAS_SI at 0x21. A command read from the wire is identified only by its value
        /// plus its group. A switch cannot list two names with the same value, and ToString on a
        /// shared value may return any of the matching names.
        /// </summary>
        public enum Command
        {
            //
            // System group related messages
            //
            System_Open = 0x00,
            System_Close = 0x01,
            System_Id = 0x02,
            System_Serial = 0x03,
            System_ProdName = 0x04,
            System_Who = 0x05,
            System_Password = 0x06,
            System_AppVer = 0x07,
            System_BootVer = 0x08,
            System_Echo = 0x09,
            System_Status = 0x0A,       //< Please refer to Netv2_STATUS
            System_Status_Ext = 0x0B,   //< Please refer to Netv2_STATUS_EXT
            System_Error = 0x0C,
            System_Event = 0x0D,
            System_Reset = 0x0E,
            System_Config = 0x0F,
            System_Log = 0x10,
            System_Console = 0x11,      //< Application console redirection
            System_SerialAux = 0x12,
            System_Ping = 0x13,         //< Ping command
            // ---------------------------------

            //
            // Bootloader related commands
            //
            Bootloader_Read = 0x00,
            Bootloader_Erase = 0x01,
            Bootloader_Write = 0x02,
            Bootloader_Exec = 0x03,
            Bootloader_UpdateSize = 0x04,
            // ---------------------------------

            //
            // Control group related messages
            //
            Control_Autostatus = 0x00,
            Control_Blink = 0x01,
            Control_Save = 0x02,
            Control_SaveAll = 0x03,
            Control_ScanStart = 0x04,
            Control_ScanStop = 0x05,
            Control_CalTone = 0x06,     //< use Netv2_CAL_TONE to get reply
            Control_ActCode = 0x07,     //< use Netv2_ACT_CODE to get reply
            Control_TunedCh = 0x08,     //< Use current protocol TUNECHANNEL code
            Control_ScanGrStart = 0x09,
            Control_RemoteSelCh = 0x0A, //< remote channel selection
            Control_RemoteDpy = 0x0B,   //< Tell device if its display is off or on
            Control_SaStart = 0x0C,     //< Start spectrum analyzer
            Control_SaStop = 0x0D,      //< Stop spectrum analyzer
            Control_SaData = 0x0E,      //< Get Spectrum analyzer data
            Control_RecEnable = 0x0F,   //< Enable rec output (only transmitter)
            Control_RfEnable = 0x10,    //< Enable rf output (only transmitter)
            Control_MuteEnable = 0x11,  //< Enable mute, only rx device
            Control_AvailableComp = 0x12,
            // ---------------------------------

            //
            // plm group messages
            //
            Plm_CommunicationTimeout = 0x00,
            Plm_Communication = 0x01,    //< initialize the power line communication up to a specified number of devices
            Plm_GetDevices = 0x02,
            Plm_Discovery = 0x03,
            Plm_DiscoveryMode = 0x04,
            Plm_DiscoveryInfo = 0x05,
            Plm_DeviceInfo = 0x06,
            Plm_ClearMemory = 0x07,  //< clear connected devices infos
            Plm_CommBegin = 0x08,  //< Enable or disable contant stream of PLM msgs, if disable app need to close communication with all devices manually
            Plm_CommEnd = 0x09,
            // ---------------------------------

            //
            // Preset managemenet
            //
            Prs_Enum = 0x00,
            Prs_GetInfo = 0x01,
            Prs_Save = 0x02,
            Prs_Load = 0x03,
            Prs_Name = 0x04,
            Prs_Clear = 0x05,
            Prs_Factory = 0x06,
            Prs_ClearAll = 0x07,  //< Clear all presets
            Prs_StoreAllPar = 0x08,
            Prs_Loaded = 0x09,
            // ---------------------------------

            //
            // Net configuration
            //
            Net_Timeout = 0x00,
            Net_Retries = 0x01,
            Net_Bridge = 0x02,
            Net_Bridge_Enable = 0x03,
            // ---------------------------------

            //
            // Data Listings
            //
            DataList_Ver = 0x00,
            DataList_Data = 0x01,
            // ---------------------------------

            //
            // Channel memory r/w commands
            //
            ChannelMemmory_Ch = 0x00,
            ChannelMemmory_Gr = 0x01,
            ChannelMemmory_Gr_Full = 0x02,
            ChannelMemory_Ch_Name = 0x03,
            ChannelMemory_Gr_Ch_Name = 0x04,
            // ---------------------------------

            //
            // Service group
            //
            Service_StartTest = 0x00,
            Service_StopTest = 0x01,
            Service_Event = 0x02,
            Service_Command = 0x03,
            // ---------------------------------

            //
            // Netv2 Messages
            //
            Netv2_OPEN = 0,
            Netv2_CLOSE = 1,

            Netv2_ID = 2,
            Netv2_SERIAL = 3,
            Netv2_WHO = 4,
            Netv2_PASSWD = 5,
            Netv2_APPVER = 6,
            Netv2_BOOTVER = 7,
            Netv2_ECHO = 8,
            Netv2_STATUS_EXT = 12,
            Netv2_STATUS = 13,
            Netv2_EVENTS = 14,
            Netv2_ERRORS = 15,
            Netv2_BOOTLOADER = 16,
            Netv2_NET = 17,
            Netv2_BLINK = 18,

            /// <summary>
            /// Has the same value as Netv2_NAME and marks the lowest of the application-level
            /// codes; the codes below it are generic device requests.
            /// </summary>
            Netv2_FIRST_APP_CODE = 0x20,
            Netv2_NAME = 0x20,             /*!<32 \brief Device name */
            Netv2_AUDIOMATRIX = 0x21,      /*!<33 \brief Audiomatrix */
            Netv2_ABIAS_SI = 0x21,
            Netv2_TUNECHANNEL = 0x22,      /*!<34 \brief Tune to channel */
            Netv2_TEMP_SI = 0x22,
            Netv2_TUNEFREQUENCY = 0x23,    /*!<35 \brief Tune to frequency */
            Netv2_AUTOSTATUS_SI = 0x23,    /*!<35 \brief Autostatus settings on SI protocol */
            Netv2_CONFIG = 0x24,           /*!<36 \brief Configuration */
            Netv2_MEMCHANNEL = 0x25,       /*!<37 \brief Channel in device memory */
            Netv2_MEMGROUP = 0x26,         /*!<38 \brief Group in device memory */
            Netv2_DISPLAY = 0x27,          /*!<39 \brief Display backlight */
            Netv2_LOCK = 0x28,             /*!<40 \brief Keypad lock */
            Netv2_DETECTOR = 0x29,         /*!<41 \brief Detector */
            Netv2_OUTPUT = 0x2A,           /*!<42 \brief Output */
            Netv2_MESSAGE = 0x2B,          /*!<43 \brief Message */
            Netv2_NRSYSTEM = 0x2C,
            Netv2_SCAN = 0x2D,            /*!<45 \brief Spectrum scan */
            Netv2_SQUELCH = 0x2E,          /*!<46 \brief Squelch config */
            Netv2_TEMP = 0x2F,             /*!<47 \brief Temperature */
            Netv2_RXCONFIG = 0x30,       /*!<48 \brief RX configuration */
            Netv2_RXPWR = 0x31,            /*!<49 \brief Received power level */
            Netv2_COM_LEVEL = 0x32,        /*!<50 \brief Com input/output level */
            Netv2_LINE_LEVEL = 0x33,       /*!<51 \brief Line input/output level */
            Netv2_HPCONFIG = 0x34,         /*!<52 \brief Headphone configuration */
            Netv2_SIG_INVERSION = 0x35,    /*!<53 \brief Signal inversion */
            Netv2_LINE_MODE = 0x36,        /*!<54 \brief Line struct CM*/
            Netv2_AES3_LEVEL = 0x37,       /*!<55 \brief AES3 output level */
            Netv2_CAL_TONE = 0x38,         /*!<56 \brief Calibration tone */
            Netv2_PRESET = 0x39,
            Netv2_FREQ_DIV = 0x3A,  //<58 \brief frequency division jumper settings
            Netv2_DISPLAY_OFF_TIMEOUT = 0x3B, /*!< 59 \brief display off timeout*/
            Netv2_CURRENT = 0x3C,          /*!<60 \brief Battery supply current (not used) */
            Netv2_LED_MODE = 0x3D,
            Netv2_RF_PWR = 0x3E,           /*!<62 \brief RF pwr for khz devices*/
            Netv2_READ_PWR = 0x3F,         /*!<63 \brief Read current RF power */
            Netv2_MODE = 0x40,             /*!<64 \brief Running mode */
            Netv2_INT_GEN = 0x41,          /*!<65 \brief Intermodulation generators */
            Netv2_AUDIO_SRC = 0x42,        /*!<66 \brief Audio source */
            Netv2_INPUT_LEVEL = 0x43,      /*!<67 \brief Input on mixer level */
            Netv2_V_MONITOR = 0x44,        /*!<68 \brief Voltage monitor */
            Netv2_IP = 0x45,
            Netv2_PILOT_TONE = 0x46,       /*!<70 \brief Pilot tone */
            Netv2_EQ = 0x47,
            Netv2_PWR_LIMIT = 0x48,        /*!<72 \brief RF power limit */
            Netv2_VOL_BOOST = 0x49,        /*!<73 \brief Monitored voltage boost */
            Netv2_HW_OPT = 0x5F,
            Netv2_MIX = 0x4A,              /*!<74 \brief Mix audio to data input */
            Netv2_OUT_MODE = 0x4B,         /*!<75 \brief Output transmitted to HP or LIN 75 */
            Netv2_PWR = 0x61,              /*!<97 \brief PUBLIC Power control - alone or group */
            Netv2_BALANCE = 0x4C,          /*!<76 \brief Strereo balance */
            Netv2_OUT_LOAD = 0x4D,         /*!<77 \brief Output loading */
            Netv2_MONO_CONFIG = 0x4E,      /*!<78 \brief Mono configuration */
            Netv2_PANEL_CFG = 0x63,
            Netv2_CLONE = 0x4F,            /*!<79 */
            Netv2_SYNC = 0x64,
            Netv2_SCAN_DATA = 0x50,        /*!<80 \brief Spectrum scan data */
            Netv2_ACT_CODE = 0x65,
            Netv2_HEAD_JACK = 0x51,        /*!<81 \brief Headphone emulator jack */
            Netv2_BASE = 0x66,
            Netv2_PWR_SUPPLY = 0x67,
            Netv2_MASTER_SLAVE = 0x52,     /*!<82 \brief Selects remote/local control */
            Netv2_FILTER = 0x68,
            Netv2_EXT_ATT_MEAS = 0x53,     /*!<83 \brief Measured external attenuator */
            Netv2_BATTERY = 0x69,
            Netv2_TUNE_ATT = 0x54,         /*!<84 \brief Tune attenuator */
            Netv2_RF_SETTINGS = 0x6A,
            Netv2_LINK = 0x55,             /*!<85 \brief Link flags */
            Netv2_DATA_LIST = 0x6B,
            Netv2_OPT_CON = 0x56,          /*!<86 \brief Option connected */
            Netv2_DATE_TIME = 0x57,        /*!<87 \brief Year/month/day-hour/min/sec */
            Netv2_WORK_TIME = 0x58,        /*!<88 \brief Device's work time */
            Netv2_SAVE_PARAM = 0x59,       /*!<89 \brief Save param */
            Netv2_AUDIO = 0x6C,            /*!<108 \brief Audio parameters flags */
            Netv2_EV_MEM = 0x5A,           /*!<90 \brief Event */
            Netv2_ALARM = 0x6D,
            Netv2_CH_MEM2 = 0x5B,          /*!<91 \brief Channel in device memory new edition */
            Netv2_AUTOSTATUS = 0x5C,       /*!<92 \brief Autostatus settings */
            Netv2_ANTENNA = 0x5D,          /*!<93 \brief Antennas status settings */
            Netv2_PWR_ON_STARTUP = 0x5E,
            Netv2_POWER_MODULE = 0x6E,
            Netv2_FAN_MOD = 0x60,          /*!<96 \brief Fan modification */
            Netv2_IEM_IFB_PARAM = 0x62,    /*!<98 \brief iem and ifb parameters*/
            /*===== Countinuous stream messages =====*/
            Netv2_INTERDATA = 0xFC,        /*!<252 \brief Interdata messages */
            Netv2_DEBUG = 0xFD,            /*!<253 \brief Debug */

            /// <summary>
            /// Alarm commands start again from zero, like those of every other group.
            /// </summary>
            Alarms_Ver = 0,
            Alarms_Table = 1,
            Alarms_State = 2,
            Alarms_Queue = 3,
            Alarms_Descr = 4,
            Alarms_Enable = 5,
            Alarms_Reset = 6,
            Alarms_StateSize = 7,
        };

        /// <summary>
        /// Log text used by GetActionDescr, looked up first by group and then by command value. The
        /// inner keys are written with System_* names, but only their numeric value counts. So
        /// System_Open stands for command 0 of the outer group and System_Close for command 1:
        /// under Group.Control, System_AppVer (7) is the entry for Control_ActCode (7). Groups or
        /// commands without an entry show only as their hex numbers. This class only reads the
        /// table.
        /// </summary>
        private static Dictionary<Group, Dictionary<Command, string>> _commandsMnemonic =
            new Dictionary<Group, Dictionary<Command, string>>()
            {
                {
                    Group.System,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open, "Communication open" },
                        { Command.System_Close, "Communication close" },
                        { Command.System_Id, "Device ID" },
                        { Command.System_Serial, "Device Serial" },
                        { Command.System_ProdName, "Device product name" },
                        { Command.System_Who, "Device running mode [Who]" },
                        { Command.System_Password, "Access password" },
                        { Command.System_AppVer, "Application version"},
                        { Command.System_BootVer, "Bootloader version" },
                        { Command.System_Echo, "Device echo" },
                        { Command.System_Status, "Read status" },
                        { Command.System_Status_Ext, "Read status extended"},
                        { Command.System_Error, "Read errors" },
                        { Command.System_Event, "Read events" },
                        { Command.System_Reset, "Device reset"},
                        { Command.System_Config, "Device configuration" },
                        { Command.System_Log, "Device log" },
                        { Command.System_Console, "Console"},
                        { Command.System_SerialAux, "Device Auxiliary Serial" },
                        { Command.System_Ping, "Ping" },
                    }
                },
                {
                    Group.Bootloader,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open, "Memory read" },
                        { Command.System_Close, "Memory erase" },
                        { Command.System_Id, "Memory write" },
                        { Command.System_Serial, "Memory opearion execution" },
                    }
                },
                {
                    Group.ChannelMemory,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open, "Channel memory read/write" },
                        { Command.System_Close, "Group memory read/write" },
                        { Command.System_Id,  "Full channels memory group read" },
                    }
                },
                {
                    Group.Control,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open,  "Autostatus" },
                        { Command.System_Close,  "Blink" },
                        { Command.System_Id,  "Save" },
                        { Command.System_Serial,  "Save all" },
                        { Command.System_ProdName,  "Frequency scan start" },
                        { Command.System_Who,  "Frequency scan stop" },
                        { Command.System_AppVer,  "Activation code" },
                        { Command.System_BootVer,  "Tuned channel" },
                        { Command.System_Echo,  "Group scan star" },
                    }
                },
                {
                    Group.Plm,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open,  "Power line device communication timeout set" },
                        { Command.System_Close,  "Power line device communication" },
                        { Command.System_Id,  "Power line device get devices" },
                        { Command.System_Serial,  "Power line device start/stop discovery" },
                        { Command.System_ProdName,  "Power line device discovery mode" },
                        { Command.System_Who,  "Power line device discovery run info" },
                        { Command.System_Password, "Power line device info" },
                        { Command.System_AppVer, "Power line clear memmory" },
                        { Command.System_BootVer, "Power line communication begin" },
                        { Command.System_Echo, "Power line communication end" },
                    }
                },
                {
                    Group.Prs,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open, "Preset enumeration" },
                        { Command.System_Close, "Get preset information" },
                        { Command.System_Id, "Save preset" },
                        { Command.System_Serial, "Load preset" },
                        { Command.System_ProdName, "Set/get preset name" },
                        { Command.System_Who, "Clear preset" },
                        { Command.System_Password, "Restore factory settings" },
                        { Command.System_AppVer, "Clear all presets" },
                    }
                },
                {
                    Group.Net,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open, "Net timeout" },
                        { Command.System_Close, "Net retries" },
                        { Command.System_Id, "Net bridge" },
                        { Command.System_Serial, "Net bridge enable" },
                    }
                },
                {
                    Group.DataList,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open, "Data list: version" },
                        { Command.System_Close, "Data list: read/write data" },
                    }
                },
                {
                    Group.Service,
                    new Dictionary<Command, string>()
                    {
                        { Command.System_Open, "Service: start test" },
                        { Command.System_Close, "Service: stop test" },
                        { Command.System_Id, "Service: event" },
                        { Command.System_Serial,  "Service: command" },
                    }
                },
            };

        //------------------------------------------------------------------------------------
        // Constructors
        //
        private NETv21Msg(NETv21Header header, byte[] data)
        {
            // A non-empty payload overrides whatever Size the caller put in the header. With null
            // or empty data the header keeps its own Size, which Create and CreateEvtAck set to 0.
            if((data != null) && (data.Length > 0))
            {
                header.Size = (ushort)data.Length;
            }
            
            Header = header;
            // The buffer holds exactly the 10 header bytes plus Size payload bytes, and only the
            // first 10 bytes of GetBytes() are copied.
            Data = new byte[10 + header.Size];
            Array.Copy(header.GetBytes(), 0, Data, 0, 10);

            // For the callers in this class, Size is positive only when it was taken from
            // data.Length above, so this copy fills exactly the space after the header.
            if (header.Size > 0)
            {
                Array.Copy(data, 0, Data, 10, data.Length);
            }
        }

        /// <summary>
        /// Parses a received message from the first length bytes of data. The bytes are copied, so
        /// the decoder can keep reusing its receive buffer after this returns.
        /// </summary>
        public NETv21Msg(byte[] data, int length)
        {
            Data = new byte[length];
            Array.Copy(data, 0, Data, 0, length);

            // The header is read from the start of Data; CreateFromStream guarantees at least 10
            // bytes before this constructor runs.
            Header = new NETv21Header(Data);

            if (Header.Size > 0)
            {
                // The payload is clipped to the bytes actually present. With Size 20 and length
                // 25, only 15 bytes follow the header, so Payload gets 15 bytes and IsValid later
                // rejects the message because 15 differs from 20. A negative remainder is clamped
                // to 0. When Size is 0, no Payload is assigned here.
                int available = Math.Max(0, Math.Min((int)Header.Size, length - 10));
                Payload = new byte[available];
                if (available > 0)
                {
                    Array.Copy(Data, 10, Payload, 0, available);
                }
            }
        }

        //------------------------------------------------------------------------------------
        // Create a new command request
        //
        public static NETv21Msg Create(Group group, Command command, byte destination, byte[] payload)
        {
            // Source 254 marks messages built on this side. Token takes the current _token value
            // and then advances it by one, so each later request gets the next value. IsRelatedTo
            // compares this token with the one in a decoded reply.
            NETv21Header header = new NETv21Header
            {
                Protocol = 0,
                Source = 254,
                Destination = destination,
                Group = (byte)group,
                Command = (byte)command,
                Token = _token++,
                Size = 0,
                Checksum = 0,
            };

            // Size and Checksum start at 0. The constructor sets Size from the payload, and the
            // checksum can only be computed once the whole buffer is filled.
            NETv21Msg msg = new NETv21Msg(header, payload);

            if (header.ChecksumType == NETv21Header.ChecksumMode.Xor)
            {
                // The XOR of every byte after byte 0 is written both to the header object and to
                // Data[0], the checksum slot. Byte 0 is outside the XOR, so storing the result
                // there does not change it. If bytes 1 to 3 are 0x01, 0x02 and 0x04 and nothing
                // follows, the checksum is 0x07.
                header.Checksum = msg.Data[0] = msg.Checksum();
            }

            return msg;
        }

        //------------------------------------------------------------------------------------
        // Create event ack message
        //
        public static NETv21Msg CreateEvtAck(Group group, Command command, byte destination)
        {
            // The status byte is read by ResponseCode, IsCmdAck and IsEvent: bits 0x3F hold the
            // response code, 0x40 marks a command acknowledge and 0x80 an event. 0xC0 therefore
            // sets both flags with response code 0. A status of 0x45 would read as an acknowledge
            // with code 5.
            NETv21Header header = new NETv21Header
            {
                Protocol = 0,
                Source = 254,
                Destination = destination,
                Group = (byte)group,
                Command = (byte)command,
                Token = _token++,
                Status = 0xC0,
                Size = 0,
                Checksum = 0,
            };

            // Carries no payload, so Size stays 0 and Data is only the 10 header bytes.
            NETv21Msg msg = new NETv21Msg(header, null) { ResponseRequired = false };

            if (header.ChecksumType == NETv21Header.ChecksumMode.Xor)
            {
                header.Checksum = msg.Data[0] = msg.Checksum();
            }

            return msg;
        }

        //------------------------------------------------------------------------------------
        // Create a new message from the stream
        //
        public static NETv21Msg CreateFromStream(byte[] stream, int length)
        {
            // Fewer than 10 bytes cannot hold the header, and lengths of MAX_SIZE or more are
            // refused as well. Either case, like a size or checksum mismatch below, yields null
            // rather than an exception.
            if((length < 10) || (length >= MAX_SIZE))
            {
                return null;
            }

            NETv21Msg msg = new NETv21Msg(stream, length);

            if(msg.IsValid())
            {
                return msg;
            }
            return null;
        }

        /// <summary>
        /// Covers every byte of Data from index 1 to the end. Any bytes received beyond the
        /// declared payload therefore also enter the checksum.
        /// </summary>
        private byte ChecksumXor()
        {
            byte checksum = 0;
            for (int i = 1; i < Data.Length; ++i)
            {
                checksum = (byte)(checksum ^ Data[i]);
            }

            return checksum;
        }

        /// <summary>
        /// Only Xor mode computes anything; every other mode gives 0. IsValid therefore expects a
        /// stored checksum of 0 for a mode that is neither None nor Xor.
        /// </summary>
        private byte Checksum()
        {
            byte checksum = 0;

            if (Header.ChecksumType == NETv21Header.ChecksumMode.Xor)
            {
                checksum = ChecksumXor();
            }

            return checksum;
        }

        /// <summary>
        /// Rejects a message whose received payload is shorter than the header's Size. When Size is
        /// 0 and no Payload was assigned, the size test is skipped. The checksum is compared in
        /// every mode except None.
        /// </summary>
        private bool IsValid()
        {
            if ((Payload != null) && (Payload.Length != Header.Size))
            {
                return false;
            }

            if (Header.ChecksumType != NETv21Header.ChecksumMode.None)
            {
                if (Header.Checksum != Checksum())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds log text such as "[02|04]: Frequency scan start" for group 0x02 and command 0x04.
        /// Group and command are printed as two hex digits, followed by the table text when one
        /// exists. A null msg gives "?", while a Msg that is not a NETv21Msg makes the cast throw.
        /// </summary>
        public static string GetActionDescr(object sender, Msg msg, string origdescr = "")
        {
            var netMsg = (NETv21Msg)msg;
            var actionText = "?";
            if (netMsg != null)
            {
                actionText = $"[{netMsg.Header.Group:X2}|{netMsg.Header.Command:X2}]: ";
                var group = (Group)netMsg.Header.Group;
                var command = (Command)netMsg.Header.Command;
                if (_commandsMnemonic.ContainsKey(group) && _commandsMnemonic[group].ContainsKey(command))
                {
                    actionText += _commandsMnemonic[group][command];
                }
            }
            return actionText;
        }

        //------------------------------------------------------------------------------------
        // NETv21 protocol specific implementation IsRelatedTo
        //
        public override bool IsRelatedTo(Msg msg)
        {
            // Runs msg.Data through a new NETv21 decoder, so a related message must hold a framed
            // packet that starts with WP_BOF. Using a fresh decoder for each call keeps state left
            // by other packets out of the result. A valid decoded message is related only when its
            // token equals this one's. Otherwise the decision falls to the base class.
            int start = 0;
            var @params = new Norberio.Protocol.NETv2Pkt(ProtocolType.NETv21);
            var decoded = @params.Decode(msg.Data, msg.Size, ref start);

            NETv21Msg that = decoded as NETv21Msg;
            if ((that != null) && (that.IsValid()))
            {
                return (Header.Token == that.Header.Token);
            }
            return base.IsRelatedTo(msg);
        }

        //------------------------------------------------------------------------------------
        // NETv21 protocol specific implementation of ResponseCode
        //
        public override RespCode ResponseCode { get { return (RespCode)(Header.Status & 0x3F); } }

        //------------------------------------------------------------------------------------
        // NETv21 protocol specific implementation of IsCmdAck
        //
        public override bool IsCmdAck { get { return ((Header.Status & 0x40) != 0); } }

        //------------------------------------------------------------------------------------
        // NETv21 protocol speicfic implementation of IsEvent
        //
        public override bool IsEvent { get { return ((Header.Status & 0x80) != 0); } }

        /// <summary>
        /// Messages built by Create and CreateEvtAck carry 254 here; received ones carry the
        /// sender's address from their header.
        /// </summary>
        public override byte Source
        {
            get
            {
                return Header.Source;
            }
        }

        /// <summary>
        ///     Gets the unique command hash identification.
        /// </summary>
        /// <value>The unique command hash.</value>
        public override string CommandHash => $"E-{Header.Group:D02}.{Header.Command:D02}";
    }
}
