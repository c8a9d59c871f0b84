/*
 * Builds and parses frames of 7 to 64 bytes: a five-byte header (source, destination, token,
 * payload length, status), one command byte, up to 57 payload bytes and a trailing XOR checksum.
 * Outgoing frames come from Create, which stamps each one from a static token counter shared by
 * every message, unless tokens are frozen. Incoming bytes go through CreateFromStream, which
 * checks the length first and then the header size and checksum, and returns null on any mismatch.
 * IsRelatedTo pairs a reply with its request by token, and the status byte yields the response
 * code and the ack and event flags. SubCommand takes the first payload byte for commands that
 * carry one, and GetActionDescr turns the command and sub-command pair into a readable label.
 */
namespace Norberio.Protocol
{
    /// <summary>
    /// One frame. Data holds every byte of the frame in wire order, and Payload holds a copy of the
    /// bytes between the command byte and the checksum.
    /// </summary>
    public class NETv2Msg : NetMsg
    {
        /// <summary>
        /// Command byte values. They are written to the frame through a byte cast, so every value
        /// must fit in 0 to 255. Members without an explicit value continue from the previous one.
        /// Codes 0x09 to 0x0B and 0x13 to 0x1F have no member.
        /// </summary>
        public enum Cmd
        {
            OPEN = 0x00,
            CLOSE,
            ID,
            SERIAL,
            WHO,
            PASSWD,
            APPVER,
            BOOTVER,
            ECHO,
            STATUS_EXT = 0x0C,
            STATUS,
            EVENTS,
            ERRORS,
            BOOTLOADER,
            NET,
            BLINK,
            /// <summary>
            /// FIRST_APP_CODE and NAME are both 0x20. The enum treats them as the same value, so
            /// code that tests one also matches the other.
            /// </summary>
            FIRST_APP_CODE = 0x20,
            NAME = 0x20,
            /// <summary>
            /// Each of these three lines holds an implicit member and an explicit alias.
            /// AUDIOMATRIX follows NAME and becomes 0x21, and ABIAS_SI is set to that same 0x21.
            /// The next member then counts on from the alias, so TUNECHANNEL is 0x22 and
            /// TUNEFREQUENCY is 0x23.
            /// </summary>
            AUDIOMATRIX, ABIAS_SI = 0x21,
            TUNECHANNEL, TEMP_SI = 0x22,
            TUNEFREQUENCY, AUTOSTATUS_SI = 0x23,
            /// <summary>
            /// Counting on from AUTOSTATUS_SI, CONFIG is 0x24. Each following member adds one,
            /// which puts LINK at 0x55, ANTENNA at 0x5D, PANEL_CFG at 0x63 and DATA at 0x6F.
            /// </summary>
            CONFIG,
            MEMCHANNEL,
            MEMGROUP,
            DISPLAY,
            LOCK,
            DETECTOR,
            OUTPUT,
            MESSAGE,
            NRSYSTEM,
            SCAN,
            SQUELCH,
            TEMP,
            RXCONFIG,
            RXPWR,
            COM_LEVEL,
            LINE_LEVEL,
            HPCONFIG,
            SIG_INVERSION,
            LINE_MODE,
            AES3_LEVEL,
            CAL_TONE,
            PRESET,
            FREQ_DIV,
            DISPLAY_OFF_TIMEOUT,
            CURRENT,
            LED_MODE,
            RF_PWR,
            READ_PWR,
            MODE,
            INT_GEN,
            AUDIO_SRC,
            INPUT_LEVEL,
            V_MONITOR,
            IP,
            PILOT_TONE,
            EQ,
            PWR_LIMIT,
            VOL_BOOST,
            MIX,
            OUT_MODE,
            BALANCE,
            OUT_LOAD,
            MONO_CONFIG,
            CLONE,
            SCAN_DATA,
            HEAD_JACK,
            MASTER_SLAVE,
            EXT_ATT_MEAS,
            TUNE_ATT,
            LINK,
            OPT_CON,
            DATE_TIME,
            WORK_TIME,
            SAVE_PARAM,
            EV_MEM,
            CH_MEM2,
            AUTOSTATUS,
            ANTENNA,
            PWR_ON_STARTUP,
            HW_OPT,
            FAN_MOD,
            PWR,
            IEM_IFB_PARAM,
            PANEL_CFG,
            SYNC,
            ACT_CODE,
            BASE,
            PWR_SUPPLY,
            FILTER,
            BATTERY,
            RF_SETTINGS,
            DATA_LIST,
            AUDIO,
            ALARM,
            POWER_MODULE,
            DATA,
            /// <summary>
            /// Preset parameter lock flags and the full equalizer read of the MTK952 settings pages;
            /// no unit of this version sends them (layout not in the code: the next free codes).
            /// </summary>
            PresetParametersLocked,
            RSP_READ_ALL_EQ,
            /// <summary>
            /// INTERDATA restarts the numbering at 0xFC, so DEBUG is 0xFD. No member uses the codes
            /// between RSP_READ_ALL_EQ (0x71) and 0xFC.
            /// </summary>
            INTERDATA = 0xFC,
            DEBUG,
        }

        /// <summary>
        /// Sub-command values are the first payload byte and only have meaning together with a
        /// Command. Each group restarts at 0, so many members share a value. A switch may only hold
        /// sub-commands of one command, because two cases with the same value would not compile.
        /// </summary>
        public enum SubCmd
        {
            /// <summary>
            /// UNDEF is what SubCommand returns when a message has no sub-command byte. A payload
            /// whose first byte really is 0xFF reads the same way.
            /// </summary>
            UNDEF = 0xFF,

            BL_RESET = 0,
            BL_MICRO,
            BL_ERASE,
            BL_READ,
            BL_WRITE,

            NET_STATUS = 0,
            NET_RESET,
            NET_ASSIGN,
            NET_QUERY,
            NET_BUILD,
            NET_TIMEOUT,
            NET_RAW,

            BLINK_PERIOD = 0,
            BLINK_ACTIVATE,
            
            MODE_SELECT = 0,
            MODE_MEM,
            MODE_ENUM,
            MODE_CTRL,
            MODE_RX_ENUM,
            MODE_RX_SELECT,

            INPUT_LEVEL_MOD_GAIN = 0,
            INPUT_LEVEL_DSP_ANALOG,
            INPUT_LEVEL_DSP_DIGITAL,
            INPUT_LEVEL_LINKED,

            EQ_BAND = 0,
            EQ_BYPASS,

            LoadLock = 0, // sub-command of PresetParametersLocked (layout not in the code)

            PWR_LIMIT_SELECT = 0,
            PWR_LIMIT_NAME,
            PWR_LIMIT_DATA,
            PWR_LIMIT_STA,

            OPT_CON_READ_FACTORY = 0,
            OPT_CON_USER,
            OPT_CON_SEL,
            OPT_CON_CONNECTION,
            OPT_CON_CONNECTOR_DESCR,
            OPT_CON_COMPONENT,

            NRSYSTEM_ENUM = 0,
            NRSYSTEM_PARAM,
            NRSYSTEM_SELECT,
            NRSYSTEM_CONFIG,

            HPCONFIG_VOL = 0,
            HPCONFIG_RX_SEL,
            HPCONFIG_SIG_SEL,
            HPCONFIG_BAL,
            HPCONFIG_RX_MIX,

            PRESET_SAVE = 0,
            PRESET_LOAD,
            PRESET_NAME,
            PRESET_ENUM,
            PRESET_RESTORE_FACTORY,
            PRESET_MEM,
            PRESET_VALID,

            EV_MEM_READ = 0,
            EV_MEM_ERASE,

            LINK_STATUS = 0,
            LINK_ACTIVATE,
            LINK_MODE,
            LINK_FILTER,
            LINK_GAIN,
            LINK_BP_FREQ,
            LINK_BOOST,
            LINK_FAILSAFE,
            LINK_OPT_PWR_CORR,
            LINK_EXT_FIL_ATT,
            LINK_BP_INFO,
            LINK_GAIN_MODE,
            LINK_GAIN_RANGE,
            LINK_LASER_CAL_DATA,
            LINK_OPT_PWR_CAL,
            LINK_MAIN_WL,
            LINK__EXT_FIL_FIX_INFO,
            LINK__EXT_FIL_TUN_BW,

            CH_MEM2_NAME = 0,
            CH_MEM2_CH_MODE_SEL,
           
            ANTENNA_MATRIX = 0,
            ANTENNA_ON,
            ANTENNA_DIV,
            ANTENNA_BOOST,
            ANTENNA_ATT,
            ANTENNA_CTRL,
            ANTENNA_BOOST_DIAG,
            ANTENNA_MATRIX_GAIN,
            ANTENNA_SCAN,
            ANTENNA_SCAN_CLEAR,
            ANTENNA_SCAN_INFO,
            ANTENNA_PLD_INFO, 
            ANTENNA_SCAN_RUN_INFO,
            ANTENNA_SCAN_MODE,
            // layout not in the code: the MAT2xx antenna sub-commands below follow ANTENNA_SCAN_MODE
            ANTENNA_NAME,
            ANTENNA_ON_AFTER_PWR_ON,
            ANTENNA_DIAG,
            ANTENNA_GAIN_LIMITS,
            ANTENNA_GAIN_A,

            /// <summary>
            /// Each of these three commands has a single sub-command, value 0, and GetActionDescr
            /// tests it with an equality check instead of a switch.
            /// </summary>
            FAN_MOD_CONN = 0,
            PWR_SET_ENUM = 0,
            OP_MODE = 0,

            PANEL_CFG_QUICK_MENU = 0,
            PANEL_CFG_TOP_FEED_SEL_OUT,
            PANEL_CFG_LED_BRIGHTNESS,
            PANEL_CFG_DPY_DIR,
            PANEL_CFG_TOP_LED,
            PANEL_CFG_VOL_LOCK,
            PANEL_CFG_QUICK_MENU2,
            PANEL_CFG_SHOW_VOL,
            PANEL_CFG_VOL_LOCK_MODE,
            PANEL_CFG_MENU_TYPE,

            SYNC_PARAM = 0,
            SYNC_SAVE,

            ACT_CODE_SET = 0,
            ACT_CODE_GET_TEMP_TOKEN, 
            ACT_CODE_SET_PKT, 
            ACT_CODE_SET_PKT_LAST,
            
            BASE_ID = 0,
            BASE_WARNING,
            BASE_OUT_CFG,
            
            PWR_SUPPLY_ENUM = 0,
            PWR_SUPPLY_TH,
            PWR_SUPPLY_SHARE,
            PWR_SUPPLY_SRC,

            BATTERY_MVOLT = 0,
            BATTERY_CHARGE,
            BATTERY_TYPE,
            BATTERY_TX_BATT_DEC_EN,

            RF_SETTINGS_PILOT_SQUELCH = 0,
            RF_SETTINGS_IF,
            RF_SETTINGS_OP_MODE,
            RF_SETTINGS_TUNING_BANDS,
            RF_SETTINGS_PWR_PROFILE,
            RF_SETTINGS_TUNE_STEP_SEL,

            AUDIO_OUT_GAIN = 0,
            AUDIO_TSQ_DELAY,
            AUDIO_WORD_CLK,
            AUDIO_MONO_OUT,

            ALARM_ENABLE = 0,

            POWER_MODULE_ENABLED = 0,
            POWER_MODULE_DATA,

            DEBUG_ID = 0,
            DEBUG_SERIAL,
            DEBUG_CONFIG,
            DEBUG_PLL,
            DEBUG_RF_FILTER_FREQ,
            DEBUG_RF_FILTER_MEM,
            DEBUG_RF_FILTER_CTRL,
            DEBUG_RSSI_MEM,
            DEBUG_RSSI_CAL,
            DEBUG_DEV_MEM,
            DEBUG_DEV_CAL,
            DEBUG_NR_ENABLED,
            DEBUG_RSSI_DBUV,
            DEBUG_CODEC_GAIN_MEM,
            DEBUG_CODEC_GAIN_CTRL,
            /// <summary>
            /// Setting 16 leaves 15 unassigned, because DEBUG_CODEC_GAIN_CTRL is 14. The group then
            /// counts up to DEBUG_DIVERSITY_CTRL at 23.
            /// </summary>
            DEBUG_HW_PORTS = 16,
            DEBUG_DSP_CMD,
            DEBUG_ADC,
            DEBUG_READ_RSSI_ADC,
            DEBUG_SWITCH_TO_DD_PROTOCOL,
            DEBUG_TICK,
            DEBUG_COPY_AREA_HEADER,
            DEBUG_DIVERSITY_CTRL,
            /// <summary>
            /// The numbering jumps from 23 to 33 here. It runs up to DEBUG_MAX_POT_CAL_MEM at 49,
            /// and the last member is set to 0x57 (87).
            /// </summary>
            DEBUG_VIDEO_MEM_DATA = 33,
            DEBUG_CAL_ADC_VBAT,
            DEBUG_ANTENNA_SUGGESTION_DATA,
            DEBUG_RESET_ERRORS,
            DEBUG_CAL_PWR_TX,
            DEBUG_CAL_PWR_RFL,
            DEBUG_RF_PWR_MEM,
            DEBUG_RF_PWR_FREQ_MEM,
            DEBUG_FILTER_OUT_EN_FREQ_MEM,
            DEBUG_CAL_PWR_TX_MEM,
            DEBUG_CAL_PWR_RFL_MEM,
            DEBUG_OUT_PROT,
            DEBUG_RF_ATT,
            DEBUG_SET_MI,
            DEBUG_MODE,
            DEBUG_MAX_POT_CAL,
            DEBUG_MAX_POT_CAL_MEM,
            DEBUG_ENABLE_GET_ETH_SETTINGS = 0x57,

        }

        /// <summary>
        /// Largest frame in bytes. The same value is the bit-6 mask in IsCmdAck, and MAX_SIZE - 58
        /// gives the payload offset 6 in both constructors. Changing it therefore moves those two
        /// as well.
        /// </summary>
        public const int MAX_SIZE = 64;
        /// <summary>
        /// Frame length with an empty payload: five header bytes, one command byte and one checksum
        /// byte. Any frame is this value plus Header.Size long.
        /// </summary>
        public const int NO_DATA_SIZE = 7;

        /// <summary>
        /// 64 - 7: the most payload bytes that still keep a frame within MAX_SIZE. IsValid rejects
        /// any header that claims more.
        /// </summary>
        const int MAX_PAYLOAD_SIZE = 57;

        /// <summary>
        /// Source byte that Create writes while tokens are frozen. Unfrozen frames carry 254
        /// instead.
        /// </summary>
        const byte PC_SRC_AD_TOKEN_FREEZED = 0;

        /// <summary>
        /// A static flag shared by every message, read only by Create. While it is true, each
        /// created frame gets source 0 and token 0, and the counter is reset to 0. When it is set
        /// back to false, the next frame therefore carries token 1.
        /// </summary>
        public static bool TokenFrezeed { get; set; }

        /// <summary>
        /// The five header bytes in frame order: source, destination, token, payload length,
        /// status. The properties are set only by the constructor, so a header cannot change once
        /// it exists.
        /// </summary>
        public class Hdr
        {
            public const int SIZE = 5;
            /// <summary>
            /// Keeps the low six bits of Status, which ResponseCode reads as the response code.
            /// Bits 6 and 7 are left for IsCmdAck and IsEvent.
            /// </summary>
            internal const int RESP_CODE_MASK = 63;

            public byte Source { get; private set; }
            public byte Dest { get; private set; }
            public byte Token { get; private set; }
            /// <summary>
            /// Counts only the payload bytes. The whole frame is NO_DATA_SIZE + Size bytes long.
            /// </summary>
            public byte Size { get; private set; }
            public byte Status { get; private set; }

            public Hdr(byte src, byte dest, byte token, byte size, byte status)
            {
                this.Source = src;
                this.Dest = dest;
                this.Token = token;
                this.Size = size;
                this.Status = status;
            }
        }

        public Hdr Header { get; private set; }
        public Cmd Command { get; private set; }

        /// <summary>
        /// The counter starts at 0 and Create increments before use. The first unfrozen frame
        /// therefore carries token 1.
        /// </summary>
        static NETv2Msg()
        {
            _token = 0;
            TokenFrezeed = false;
        }

        /// <summary>
        /// Builds the outgoing bytes from a header. Header must be assigned before Checksum runs,
        /// because Checksum gets its length from Size, which reads Header.Size. When payload is not
        /// null it must hold at least header.Size bytes. When it is null, the payload slots stay
        /// zero and Payload is left unset.
        /// </summary>
        public NETv2Msg(Hdr header, Cmd cmd, byte[] payload)
        {
            // For example, a 3-byte payload gives 7 + 3 = 10 bytes.
            int arraySize = NO_DATA_SIZE + header.Size;

            Data = new byte[arraySize];

            Header = header;
            Data[0] = header.Source;
            Data[1] = header.Dest;
            Data[2] = header.Token;
            Data[3] = header.Size;
            Data[4] = header.Status;

            Command = cmd;
            // NO_DATA_SIZE - 2 is offset 5: the command byte sits right after the five header
            // bytes.
            Data[NO_DATA_SIZE - 2] = (byte)Command;

            if (payload != null)
            {
                Payload = new byte[Header.Size];
                for (int nb = 0; nb < Header.Size; nb++)
                {
                    // MAX_SIZE - 58 is 6, the first byte after the command. The same byte is
                    // written both to the frame and to the separate Payload copy.
                    this.Payload[nb] = this.Data[MAX_SIZE - 58 + nb] = payload[nb];
                }
            }
           
            // Index 6 + Size is the last byte, the same index as Size - 1. Checksum XORs only the
            // bytes before it, so the checksum slot itself, still zero at this point, is never
            // included.
            Data[6 + Header.Size] = this.Checksum();
        }

        /// <summary>
        /// Copies the first length bytes of data without checking them. It reads indexes 0 to 5 for
        /// the header and command, so callers must pass at least six bytes. CreateFromStream is the
        /// path that also bounds the length and checks size and checksum.
        /// </summary>
        public NETv2Msg(byte[] data, int length)
        {
            Data = new byte[length];
            for (int nb = 0; nb < length; nb++)
            {
                Data[nb] = data[nb];
            }

            Header = new Hdr(Data[0], Data[1], Data[2], Data[3], Data[4]);
            // Any byte is accepted here, even one that matches no Cmd member. GetActionDescr then
            // shows it in the hex fallback form.
            Command = (Cmd)Data[NO_DATA_SIZE - 2];

            // The payload is extracted when the buffer reaches at least the last payload byte,
            // even if the checksum byte is missing. For example, with Size 2 a buffer of 8 bytes
            // is enough, while 7 bytes leaves Payload null.
            if (length >= (Header.Size + NO_DATA_SIZE - 1))
            {
                Payload = new byte[Header.Size];
                for (int nb = 0; nb < Header.Size; nb++)
                {
                    Payload[nb] = Data[MAX_SIZE - 58 + nb];
                }
            }
        }

        /// <summary>
        /// Builds an outgoing frame and uses up one value of the shared token counter. Unfrozen
        /// calls send source 254 with tokens 1, 2, 3 and so on. Because the counter is passed
        /// straight as a byte, the 256th call wraps it to 0. A null payload gives Size 0 and a
        /// 7-byte frame.
        /// </summary>
        public static NETv2Msg Create(Cmd cmd, byte dest, byte[] payload)
        {
            Hdr hdr = null;
            byte Source;
            // While frozen, source 0 and token 0 are sent on every call, and the counter is reset
            // as well.
            if (NETv2Msg.TokenFrezeed)
            {
                Source = PC_SRC_AD_TOKEN_FREEZED;
                _token = 0;
            }
            else
            {
                Source = 254;
                _token++;
            }
            // The payload length is stored in one header byte. Together with Size it sets both the
            // frame length and where the checksum goes.
            if (payload != null)
            {
                hdr = new Hdr(Source, dest, _token, (byte)payload.Length, 0);
            }
            else
            {
                hdr = new Hdr(Source, dest, _token, 0, 0);
            }
            // Example: the first unfrozen Create(Cmd.ID, 1, null) yields FE 01 01 00 00 02 FC. The
            // last byte is the XOR of the six bytes before it.
            return new NETv2Msg(hdr, cmd, payload);
        }

        public static NETv2Msg CreateFromStream(byte[] stream, int length)
        {
            // Only 7 to 64 bytes are accepted. Seven is the smallest frame (empty payload). The
            // constructor reads Data[0] to Data[5] without bounds checks, so this guard is what
            // keeps short input from throwing.
            if (length > MAX_SIZE || length < NO_DATA_SIZE)
            {
                return null;
            }
            // At this point the constructor has only copied bytes. IsValid then decides whether
            // the declared size matches the actual length and whether the checksum agrees.
            NETv2Msg msg = new NETv2Msg(stream, length);
            if (msg.IsValid())
            {
                return msg;
            }
            // A bad size or a bad checksum both give null, the same result as a bad length.
            // Callers cannot tell these cases apart.
            return null;
        }

        /// <summary>
        /// XOR of every frame byte except the last, using the length derived from the header.
        /// Example: FE^01^01^00^00^02 = FC. The result depends on Size, not on Data.Length, so the
        /// two must agree before this runs.
        /// </summary>
        private byte Checksum()
        {
            byte crc = 0;
            int length = Size - 1;
            for (int nb = 0; nb < length; nb++)
            {
                crc = (byte)(crc ^ Data[nb]);
            }
            return crc;
        }

        /// <summary>
        /// Returns true only when the header's payload length is at most 57, the buffer is exactly
        /// that length plus 7, and the last byte equals the XOR of the rest.
        /// </summary>
        private bool IsValid()
        {
            // This test must come first. If the buffer were shorter than the declared frame,
            // Checksum would read past the end of Data, and the || short-circuit stops that from
            // happening.
            if (Header.Size > MAX_PAYLOAD_SIZE || Data.Length != (Header.Size + NO_DATA_SIZE))
            {
                return false;
            }
            return (Data[Header.Size + NO_DATA_SIZE - 1] == Checksum());
        }

        /// <summary>
        /// Pairs a reply with this message. The other message's raw bytes are decoded again as a
        /// NETv2 frame, even if it already is one. Only the tokens are compared, not source,
        /// destination or command. While tokens are frozen every frame carries 0, so any valid
        /// frame matches.
        /// </summary>
        public override bool IsRelatedTo(Msg msg)
        {
            int index = 0;
            NETv2Pkt protocol = new NETv2Pkt(ProtocolType.NETv2, -1);
            // Decode starts at offset 0. The as cast turns any result that is not a NETv2Msg into
            // null.
            NETv2Msg msgit = protocol.Decode(msg.Data, msg.Size, ref index) as NETv2Msg;
            if (msgit != null && msgit.IsValid())
            {
                return (Header.Token == msgit.Header.Token);
            }
            // Used when the bytes do not decode to a NETv2 frame or fail IsValid.
            return base.IsRelatedTo(msg);
        }

        /// <summary>
        /// Turns the command and sub-command pair into a short label. Only an object whose exact
        /// type is NETv2Msg gets one; a subclass also gets the unsupported text. A case that
        /// matches replaces the label completely. Otherwise it stays as hex codes. If sender
        /// implements IMsgDescription, it receives that label and has the final say.
        /// </summary>
        public static string GetActionDescr(object sender, Msg msg, string origdescr = "")
        {
            if (msg == null || !(msg.GetType() == typeof(NETv2Msg)))
            {
                return "Description not supported";
            }
            NETv2Msg msgit = (NETv2Msg)msg;
            // Fallback label: a leading space, then two hex digits of command and two of
            // sub-command in parentheses. For example, LINK (0x55) with payload byte 0x14, which
            // LINK's sub-cases do not list, stays " (5514)". A command that carries no sub-command
            // shows FF in the last two digits.
            string descr = string.Format(" ({0:X2}{1:X2})", (ushort)msgit.Command, (ushort)msgit.SubCommand);
            switch (msgit.Command)
            {
                case Cmd.OPEN:
                    descr = "Open";
                    break;
                case Cmd.CLOSE:
                    descr = "Close";
                    break;
                case Cmd.ID:
                    descr = "ID";
                    break;
                case Cmd.SERIAL:
                    descr = "Serial";
                    break;
                case Cmd.WHO:
                    descr = "Who";
                    break;
                case Cmd.PASSWD:
                    descr = "Password";
                    break;
                case Cmd.APPVER:
                    descr = "Application version";
                    break;
                case Cmd.BOOTVER:
                    descr = "Bootloader version";
                    break;
                case Cmd.ECHO:
                    descr = "Echo";
                    break;
                case Cmd.STATUS_EXT:
                    descr = "Status extended";
                    break;
                case Cmd.STATUS:
                    descr = "Status";
                    break;
                case Cmd.EVENTS:
                    descr = "Events";
                    break;
                case Cmd.ERRORS:
                    descr = "Errors";
                    break;
                case Cmd.BOOTLOADER:
                    // Sub-command values not listed inside a command's inner switch leave the hex
                    // fallback unchanged. This applies here and in every nested switch below.
                    switch (msgit.SubCommand)
                    {
                        case SubCmd.BL_RESET:
                            descr = "Bootloader reset";
                            break;
                        case SubCmd.BL_MICRO:
                            descr = "Bootloader micro";
                            break;
                        case SubCmd.BL_ERASE:
                            descr = "Bootloader erase";
                            break;
                        case SubCmd.BL_READ:
                            descr = "Bootloader read";
                            break;
                        case SubCmd.BL_WRITE:
                            descr = "Bootloader write";
                            break;
                    }
                    break;
                case Cmd.NET:
                    switch (msgit.SubCommand)
                    {
                        case SubCmd.NET_STATUS:
                            descr = "Net status";
                            break;
                        case SubCmd.NET_RESET:
                            descr = "Net reset";
                            break;
                        case SubCmd.NET_ASSIGN:
                            descr = "Net assign";
                            break;
                        case SubCmd.NET_QUERY:
                            descr = "Net query";
                            break;
                        case SubCmd.NET_BUILD:
                            descr = "Net build";
                            break;
                        case SubCmd.NET_TIMEOUT:
                            descr = "Net timeout";
                            break;
                        case SubCmd.NET_RAW:
                            descr = "Net raw";
                            break;
                    }
                    break;
                // This single case also covers NAME, since both are 0x20.
                case Cmd.FIRST_APP_CODE: descr = "Name"; break;
                // The shared values mean a frame with ABIAS_SI reads as "Audio matrix", TEMP_SI as
                // "Group channel" and AUTOSTATUS_SI as "Frequency".
                case Cmd.AUDIOMATRIX: descr = "Audio matrix"; break;
                case Cmd.TUNECHANNEL: descr = "Group channel"; break;
                case Cmd.TUNEFREQUENCY: descr = "Frequency"; break;
                case Cmd.CONFIG: descr = "Configuration"; break;
                case Cmd.MEMCHANNEL: descr = "Table channel"; break;
                case Cmd.MEMGROUP: descr = "Table group"; break;
                case Cmd.DISPLAY: descr = "Display"; break;
                case Cmd.LOCK: descr = "Lock"; break;
                case Cmd.DETECTOR: descr = "Detector"; break;
                case Cmd.OUTPUT: descr = "Output"; break;
                case Cmd.MESSAGE: descr = "Message"; break;
                case Cmd.NRSYSTEM:
                    switch (msgit.SubCommand)
                    {
                        case SubCmd.NRSYSTEM_ENUM:
                            descr = "Noise reduction enum";
                            break;
                        case SubCmd.NRSYSTEM_PARAM:
                            descr = "Noise reduction param";
                            break;
                        case SubCmd.NRSYSTEM_SELECT:
                            descr = "Noise reduction select";
                            break;
                        case SubCmd.NRSYSTEM_CONFIG:
                            descr = "Noise reduction configuration";
                            break;
                    }
                    break;
                case Cmd.SCAN: descr = "Scan"; break;
                case Cmd.SQUELCH:descr = "Squelch"; break;
                case Cmd.TEMP: descr = "Temperature"; break;
                case Cmd.RXCONFIG: descr = "Receiver config"; break;
                case Cmd.RXPWR: descr = "Receiver power"; break;
                case Cmd.COM_LEVEL: descr = "Com level"; break;
                case Cmd.LINE_LEVEL: descr = "Line level"; break;

                case Cmd.HPCONFIG:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.HPCONFIG_VOL:
                                descr = "Headphone volume";
                                break;
                            case SubCmd.HPCONFIG_RX_SEL:
                                descr = "Headphone rx selection";
                                break;
                            case SubCmd.HPCONFIG_SIG_SEL:
                                descr = "Headphone signal selection";
                                break;
                            case SubCmd.HPCONFIG_BAL:
                                descr = "Headphone rx balance";
                                break;
                            case SubCmd.HPCONFIG_RX_MIX:
                                descr = "Headphone rx mix";
                                break;
                        }
                    }
                    break;

                case Cmd.SIG_INVERSION: descr = "Signal inversion"; break;
                case Cmd.LINE_MODE: descr = "Line mode"; break;
                case Cmd.AES3_LEVEL: descr = "Aes3 level";  break;
                case Cmd.CAL_TONE: descr = "Calibration tone"; break;

                case Cmd.PRESET:
                    {
                        // PRESET_VALID has no case here, so it shows as " (3906)".
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.PRESET_SAVE:
                                descr = "Preset save";
                                break;
                            case SubCmd.PRESET_LOAD:
                                descr = "Preset load";
                                break;
                            case SubCmd.PRESET_NAME:
                                descr = "Preset name";
                                break;
                            case SubCmd.PRESET_ENUM:
                                descr = "Preset enumeration";
                                break;
                            case SubCmd.PRESET_RESTORE_FACTORY:
                                descr = "Preset restore";
                                break;
                            case SubCmd.PRESET_MEM:
                                descr = "Preset memory";
                                break;
                        }
                    }
                    break;

                case Cmd.FREQ_DIV: descr = "Frequency diversity"; break;
                case Cmd.DISPLAY_OFF_TIMEOUT: descr = "Display timeout"; break;
                case Cmd.CURRENT: descr = "Current"; break;
                case Cmd.LED_MODE: descr = "Led mode"; break;
                case Cmd.RF_PWR: descr = "Rf power"; break;
                case Cmd.READ_PWR: descr = "Power read"; break;

                case Cmd.MODE:
                    {
                        // Only the first three MODE sub-commands have text. MODE_CTRL and the two
                        // receiver ones fall back to hex.
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.MODE_SELECT:
                                descr = "Mode select";
                                break;
                            case SubCmd.MODE_MEM:
                                descr = "Mode memorization";
                                break;
                            case SubCmd.MODE_ENUM:
                                descr = "Mode enumeration";
                                break;
                        }
                    }
                    break;

                case Cmd.INT_GEN: descr = "Internal generation"; break;
                case Cmd.AUDIO_SRC: descr = "Audio source"; break;

                case Cmd.INPUT_LEVEL:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.INPUT_LEVEL_MOD_GAIN:
                                descr = "Input level mode gain";
                                break;
                            case SubCmd.INPUT_LEVEL_DSP_ANALOG:
                                descr = "Input level DSP analog";
                                break;
                            case SubCmd.INPUT_LEVEL_DSP_DIGITAL:
                                descr = "Input level DSP digital";
                                break;
                            case SubCmd.INPUT_LEVEL_LINKED:
                                descr = "Input level linked";
                                break;
                        }
                    }
                    break;

                case Cmd.V_MONITOR: descr = "Voltage monitor";  break;
                case Cmd.IP: descr = "IP address"; break;
                case Cmd.PILOT_TONE: descr = "Pilot tone"; break;
                case Cmd.EQ:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.EQ_BAND:
                                descr = "Equalizer band";
                                break;
                            case SubCmd.EQ_BYPASS:
                                descr = "Equalizer bypass";
                                break;
                        }
                    }
                    break;

                case Cmd.PWR_LIMIT:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.PWR_LIMIT_SELECT:
                                descr = "Power limit selection";
                                break;
                            case SubCmd.PWR_LIMIT_NAME:
                                descr = "Power limit name";
                                break;
                            case SubCmd.PWR_LIMIT_DATA:
                                descr = "Power limit data";
                                break;
                            case SubCmd.PWR_LIMIT_STA:
                                descr = "Power limit get STA info";
                                break;
                        }
                    }
                    break;
                case Cmd.VOL_BOOST: descr = "Volume boost"; break;
                case Cmd.MIX: descr = "Mix mode"; break;
                case Cmd.OUT_MODE: descr = "Out mode"; break;
                case Cmd.BALANCE: descr = "Balance"; break;
                case Cmd.OUT_LOAD: descr = "Output load"; break;
                case Cmd.MONO_CONFIG: descr = "Mono configuration"; break;
                case Cmd.CLONE: descr = "Clone"; break;
                case Cmd.SCAN_DATA: descr = "Scan data"; break;
                case Cmd.HEAD_JACK: descr = "Headphone jack"; break;
                case Cmd.MASTER_SLAVE: descr = "Master slave"; break;
                case Cmd.EXT_ATT_MEAS: descr = "External attenuation measure"; break;
                case Cmd.TUNE_ATT: descr = "???????????"; break;

                case Cmd.LINK:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.LINK_STATUS:
                                descr = "Link status";
                                break;
                            case SubCmd.LINK_ACTIVATE:
                                descr = "Link activate";
                                break;
                            case SubCmd.LINK_MODE:
                                descr = "Link mode";
                                break;
                            case SubCmd.LINK_FILTER:
                                descr = "Link filter";
                                break;
                            case SubCmd.LINK_GAIN:
                                descr = "Link gain";
                                break;
                            case SubCmd.LINK_BP_FREQ:
                                descr = "Link bandpass frequency";
                                break;
                            case SubCmd.LINK_BOOST:
                                descr = "Link boost";
                                break;
                            case SubCmd.LINK_FAILSAFE:
                                descr = "Link failsafe";
                                break;
                            case SubCmd.LINK_OPT_PWR_CORR:
                                descr = "Link optical power correction";
                                break;
                            case SubCmd.LINK_EXT_FIL_ATT:
                                descr = "Link filter attenuation";
                                break;
                            case SubCmd.LINK_BP_INFO:
                                descr = "Link bandpass info";
                                break;
                            case SubCmd.LINK_GAIN_MODE:
                                descr = "Link gain mode";
                                break;
                            case SubCmd.LINK_GAIN_RANGE:
                                descr = "Link gain range";
                                break;
                            case SubCmd.LINK_LASER_CAL_DATA:
                                descr = "Link laser calibration data";
                                break;
                            case SubCmd.LINK_OPT_PWR_CAL:
                                descr = "Link optical power calibration";
                                break;
                            case SubCmd.LINK_MAIN_WL:
                                descr = "Link optical main wavelength";
                                break;
                            case SubCmd.LINK__EXT_FIL_FIX_INFO:
                                descr = "External filter information";
                                break;
                            case SubCmd.LINK__EXT_FIL_TUN_BW:
                                descr = "External filter tunable bandwidth";
                                break;
                        }
                    }
                    break;

                case Cmd.OPT_CON:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.OPT_CON_READ_FACTORY:
                                descr = "Optical connection read factory";
                                break;
                            case SubCmd.OPT_CON_USER:
                                descr = "Optical connection user";
                                break;
                            case SubCmd.OPT_CON_SEL:
                                descr = "Optical connection selection";
                                break;
                            case SubCmd.OPT_CON_CONNECTION:
                                descr = "Optical connection";
                                break;
                            case SubCmd.OPT_CON_CONNECTOR_DESCR:
                                descr = "Optical connection description";
                                break;
                            case SubCmd.OPT_CON_COMPONENT:
                                descr = "Optical connection component";
                                break;
                        }
                    }
                    break;

                case Cmd.DATE_TIME: descr = "Date time"; break;
                case Cmd.WORK_TIME: descr = "Work time"; break;
                case Cmd.SAVE_PARAM: descr = "Save parameter"; break;
                case Cmd.EV_MEM:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.EV_MEM_READ:
                                descr = "Event memory read";
                                break;
                            case SubCmd.EV_MEM_ERASE:
                                descr = "Event memory erase";
                                break;
                        }
                    }
                    break;

                case Cmd.CH_MEM2:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.CH_MEM2_NAME:
                                descr = "Channel name";
                                break;
                            case SubCmd.CH_MEM2_CH_MODE_SEL:
                                descr = "Channel mode selection";
                                break;
                        }
                    }
                    break;

                case Cmd.AUTOSTATUS: descr = "Autostatus"; break;

                case Cmd.ANTENNA:
                    {
                        // Cases cover values 0 to 13. The antenna sub-commands numbered 14 to 18
                        // keep the hex fallback.
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.ANTENNA_MATRIX:
                                descr = "Antenna matrix";
                                break;
                            case SubCmd.ANTENNA_ON:
                                descr = "Antenna on";
                                break;
                            case SubCmd.ANTENNA_DIV:
                                descr = "Antenna diversity";
                                break;
                            case SubCmd.ANTENNA_BOOST:
                                descr = "Antenna boost";
                                break;
                            case SubCmd.ANTENNA_ATT:
                                descr = "Antenna attenuation";
                                break;
                            case SubCmd.ANTENNA_CTRL:
                                descr = "Antenna control";
                                break;
                            case SubCmd.ANTENNA_BOOST_DIAG:
                                descr = "Antenna boost diagnostic";
                                break;
                            case SubCmd.ANTENNA_MATRIX_GAIN:
                                descr = "Antenna matrix gain";
                                break;
                            case SubCmd.ANTENNA_SCAN:
                                descr = "Antenna scan execution";
                                break;
                            case SubCmd.ANTENNA_SCAN_CLEAR:
                                descr = "Antenna scan clear";
                                break;
                            case SubCmd.ANTENNA_SCAN_INFO:
                                descr = "Antenna scan result info";
                                break;
                            case SubCmd.ANTENNA_PLD_INFO:
                                descr = "Antenna power line device info";
                                break;
                            case SubCmd.ANTENNA_SCAN_RUN_INFO:
                                descr = "Antenna running scan info";
                                break;
                            case SubCmd.ANTENNA_SCAN_MODE:
                                descr = "Antenna scan mode";
                                break;
                        }
                    }
                    break;

                case Cmd.PWR_ON_STARTUP: descr = "Power on start"; break;
                case Cmd.HW_OPT: descr = "Hardware options"; break;

                case Cmd.FAN_MOD:
                    {
                        if (msgit.SubCommand == SubCmd.FAN_MOD_CONN)
                        {
                            descr = "Fan module";
                        }
                    }
                    break;

                case Cmd.PWR:
                    {
                        if (msgit.SubCommand == SubCmd.PWR_SET_ENUM)
                        {
                            descr = "Power profile enumeration";
                        }
                    }
                    break;

                case Cmd.IEM_IFB_PARAM:
                    {
                        if (msgit.SubCommand == SubCmd.OP_MODE)
                        {
                            descr = "IEM/IFB operative mode";
                        }
                    }
                    break;

                case Cmd.PANEL_CFG:
                    {
                        switch (msgit.SubCommand)
                        {
                            // Both quick-menu sub-commands get the same text. PANEL_CFG_MENU_TYPE
                            // has no case and shows as " (6309)".
                            case SubCmd.PANEL_CFG_QUICK_MENU:
                            case SubCmd.PANEL_CFG_QUICK_MENU2:
                                descr = "Panel quick menu mode selection";
                                break;
                            case SubCmd.PANEL_CFG_TOP_FEED_SEL_OUT:
                                descr = "Top feed out selection";
                                break;
                            case SubCmd.PANEL_CFG_LED_BRIGHTNESS:
                                descr = "Led brightness selection";
                                break;
                            case SubCmd.PANEL_CFG_DPY_DIR:
                                descr = "Display direction";
                                break;
                            case SubCmd.PANEL_CFG_TOP_LED:
                                descr = "TOP led configuration";
                                break;
                            case SubCmd.PANEL_CFG_VOL_LOCK:
                                descr = "Volume lock value";
                                break;
                            case SubCmd.PANEL_CFG_SHOW_VOL:
                                descr = "Show volume";
                                break;
                            case SubCmd.PANEL_CFG_VOL_LOCK_MODE:
                                descr = "Volume lock mode";
                                break;
                        }
                    }
                    break;

                case Cmd.SYNC: descr = "Sync"; break;

                case Cmd.ACT_CODE:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.ACT_CODE_SET:
                                descr = "Set Activation Code";
                                break;
                            case SubCmd.ACT_CODE_GET_TEMP_TOKEN:
                                descr = "Get temporary activation token";
                                break;
                            case SubCmd.ACT_CODE_SET_PKT:
                                descr = "Set Activation Code multi-packet";
                                break;
                            case SubCmd.ACT_CODE_SET_PKT_LAST:
                                descr = "Set Activation Code multi-packet (last)";
                                break;
                        }
                    }
                    break;

                case Cmd.BASE: descr = "Base"; break;
                case Cmd.PWR_SUPPLY: descr = "Pwr supply"; break;

                case Cmd.BATTERY:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.BATTERY_MVOLT:
                                descr = "Battery voltage";
                                break;
                            case SubCmd.BATTERY_CHARGE:
                                descr = "Battery charge remaining time";
                                break;
                            case SubCmd.BATTERY_TYPE:
                                descr = "Battery type";
                                break;
                            case SubCmd.BATTERY_TX_BATT_DEC_EN:
                                descr = "TX battery decode enable";
                                break;
                        }
                    }
                    break;

                case Cmd.RF_SETTINGS:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.RF_SETTINGS_PILOT_SQUELCH:
                                descr = "RF settings: pilot squelch";
                                break;
                            case SubCmd.RF_SETTINGS_IF:
                                descr = "RF settings: intermediate filter";
                                break;
                            case SubCmd.RF_SETTINGS_OP_MODE:
                                descr = "RF settings: diversity operative mode";
                                break;
                            case SubCmd.RF_SETTINGS_TUNING_BANDS:
                                descr = "RF settings: tuning bands";
                                break;
                            case SubCmd.RF_SETTINGS_PWR_PROFILE:
                                descr = "RF settings: get power profile data";
                                break;
                            case SubCmd.RF_SETTINGS_TUNE_STEP_SEL:
                                descr = "RF settings: user frequerncy tune step";
                                break;
                        }
                    }
                    break;

                case Cmd.DATA_LIST: descr = "Data list"; break;

                case Cmd.AUDIO:
                    {
                        // AUDIO_MONO_OUT has no case here, so it keeps the hex label " (6C03)".
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.AUDIO_OUT_GAIN:
                                descr = "Output gain";
                                break;
                            case SubCmd.AUDIO_TSQ_DELAY:
                                descr = "Tone squelch delay";
                                break;
                            case SubCmd.AUDIO_WORD_CLK:
                                descr = "Word clock";
                                break;
                        }
                    }
                    break;

                case Cmd.ALARM:
                    {
                        if (msgit.SubCommand == SubCmd.ALARM_ENABLE)
                        {
                            descr = "Alarm enable state";
                        }
                    }
                    break;

                case Cmd.POWER_MODULE:
                    {
                        switch (msgit.SubCommand)
                        {
                            case SubCmd.POWER_MODULE_ENABLED:
                                descr = "Power module control enabled";
                                break;
                            case SubCmd.POWER_MODULE_DATA:
                                descr = "Power module set/get data";
                                break;
                        }
                    }
                    break;

                case Cmd.INTERDATA: descr = "Interdata"; break;

                case Cmd.DEBUG: descr = "Debug"; break;
                // Commands with no case, such as BLINK, FILTER, DATA, RSP_READ_ALL_EQ or an
                // undefined byte, keep the hex fallback label.
                default:
                    break;
            }
            // The is test already fails on null. The override receives the label computed above
            // and can return its own text.
            if(sender != null && sender is IMsgDescription)
            {
                descr = (sender as IMsgDescription).GetActionDescr(msg, descr);
            }
            return descr;
        }

        /// <summary>
        /// First payload byte read as a sub-command, but only for the commands listed below. All
        /// other commands, and a listed command whose payload is null or empty, give UNDEF (0xFF).
        /// PresetParametersLocked is not in the list, so it reads UNDEF whatever its payload holds.
        /// </summary>
        public SubCmd SubCommand
        {
            get
            {
                SubCmd subCmd = NETv2Msg.SubCmd.UNDEF;

                switch(Command)
                {
                    case NETv2Msg.Cmd.BOOTLOADER:
                    case NETv2Msg.Cmd.NET:
                    case NETv2Msg.Cmd.BLINK:
                    case NETv2Msg.Cmd.NRSYSTEM:
                    case NETv2Msg.Cmd.HPCONFIG:
                    case NETv2Msg.Cmd.PRESET:
                    case NETv2Msg.Cmd.MODE:
                    case NETv2Msg.Cmd.INPUT_LEVEL:
                    case NETv2Msg.Cmd.EQ:
                    case NETv2Msg.Cmd.PWR_LIMIT:
                    case NETv2Msg.Cmd.LINK:
                    case NETv2Msg.Cmd.OPT_CON:
                    case NETv2Msg.Cmd.EV_MEM:
                    case NETv2Msg.Cmd.CH_MEM2:
                    case NETv2Msg.Cmd.ANTENNA:
                    case NETv2Msg.Cmd.FAN_MOD:
                    case NETv2Msg.Cmd.PWR:
                    case NETv2Msg.Cmd.IEM_IFB_PARAM:
                    case NETv2Msg.Cmd.PANEL_CFG:
                    case NETv2Msg.Cmd.SYNC:
                    case NETv2Msg.Cmd.ACT_CODE:
                    case NETv2Msg.Cmd.BASE:
                    case NETv2Msg.Cmd.PWR_SUPPLY:
                    case NETv2Msg.Cmd.BATTERY:
                    case NETv2Msg.Cmd.RF_SETTINGS:
                    case NETv2Msg.Cmd.AUDIO:
                    case NETv2Msg.Cmd.ALARM:
                    case NETv2Msg.Cmd.POWER_MODULE:
                    case NETv2Msg.Cmd.DEBUG:
                        // A payload of length 0 has no sub-command byte, so UNDEF stays.
                        if(Payload != null && Payload.Length > 0)
                        {
                            subCmd = (SubCmd)Payload[0];
                        }
                        break;
                    default:
                        break;
                }

                return subCmd;
            }
        }

        /// <summary>
        /// Whole frame length taken from the header, not from the buffer. For example, a 3-byte
        /// payload gives 10. Checksum and IsValid both rely on this value.
        /// </summary>
        public override int Size
        {
            get { return NO_DATA_SIZE + Header.Size; }
        }

        public override RespCode ResponseCode
        {
            // Low six bits of the status byte. For example, status 0xC5 gives response code 5.
            // Frames built by Create have status 0, so they read code 0.
            get { return (RespCode)(Header.Status & Hdr.RESP_CODE_MASK); }
        }

        public override bool IsCmdAck
        {
            // Bit 6 of the status byte, value 64, which is the same number as MAX_SIZE. Status
            // 0xC5 sets it, so that frame counts as an ack.
            get { return ((Header.Status & MAX_SIZE) != 0); }
        }

        public override bool IsEvent
        {
            // Bit 7 of the status byte. Status 0xC5 sets it as well, so a frame can be both an ack
            // and an event.
            get { return ((Header.Status & 128) != 0); }
        }

        public override byte Source
        {
            get { return (Header.Source); }
        }

        /// <summary>
        /// Hash of the command
        /// </summary>
        public override string CommandHash
        {
            // The command's decimal value, padded to at least two digits. ID (2) gives "02", LINK
            // (0x55) gives "85" and DEBUG (0xFD) gives "253". The sub-command is not included, so
            // all sub-commands of one command share a hash.
            get { return string.Format("{0:D02}", (int)Command); }
        }
    }
}
