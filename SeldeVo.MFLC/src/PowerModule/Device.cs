/*
 * Tracks one power module on the NETv2 bus. Browse queues reads for identity, versions, status,
 * three user settings and finally config, and HandleRxMsg decodes each reply from this module's
 * address into the matching cached object. Replies not decoded here fall through to the base
 * Channel, and every claimed reply raises OnDataChanged with its command and sub-command bytes.
 * Browse sets the shared Browsing and Browsed flags, and the config reply clears Browsing and sets
 * Browsed. Write commands go straight to the same sender with no state check.
 */
using Norberio.Protocol;

namespace SeldeVo.MFLC.PowerModule
{
    /// <summary>
    /// Power Module channel.
    /// </summary>
    public class Device : Channel
    {
        /// <summary>
        /// Each access casts the base sender, so any sender of another type in the base field makes
        /// every SendCmd call throw InvalidCastException.
        /// </summary>
        protected new NetV2CmdSender _sender { get => (NetV2CmdSender)base._sender; set => base._sender = value; }

        #region === DEVICE DATA ================================================

        public ID ID { get; private set; }

        public Serial Serial { get; private set; }

        public Config Config { get; private set; }

        public Version App { get; private set; }

        public Version Bootloader { get; private set; }

        public Status Status { get; private set; }

        public UserSettings UserSettings { get; private set; }

        /// <summary>
        /// Any CONFIG reply sets Browsed, even one that no Browse call requested.
        /// </summary>
        public bool Browsed { get; private set; }
        public bool Browsing { get; private set; }

        #endregion

        /// <summary>
        /// App and Bootloader stay null until their version replies arrive.
        /// </summary>
        public Device(byte ad, WDevice.Endianness endianness) : base(ad, endianness)
        {
            ID = new ID();
            Serial = new Serial();
            Config = new Config(_endianness);
            Status = new Status(_endianness);
            UserSettings = new UserSettings(_endianness);
        }

        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            // The as cast gives null for any other message type, and the next line then throws
            // NullReferenceException.
            NETv2Msg nMsg = msg as NETv2Msg;

            if (nMsg.Header.Source == Address)
            {
                // Every message from this address is claimed, including error responses, which go
                // to OnErrorResponse without being decoded.
                handled = true;

                if (nMsg.ResponseCode == NetMsg.RespCode.OK)
                {
                    switch (nMsg.Command)
                    {
                        case NETv2Msg.Cmd.ID:
                            ID.SetFromNetv2Payload(nMsg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.SERIAL:
                            Serial.SetFromPayload(nMsg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.CONFIG:
                            Config.SetFromPayload(nMsg.Payload, 0);
                            // The config reply marks the end of browsing because Browse requests
                            // it last.
                            Browsing = false;
                            Browsed = true;
                            break;

                        case NETv2Msg.Cmd.APPVER:
                            // Each version reply replaces the previous Version object rather than
                            // updating it.
                            App = Version.CreateFromPayload(false, nMsg.Payload, 0, WDevice.Device.POW_MOD_RX, true);
                            break;

                        case NETv2Msg.Cmd.BOOTVER:
                            Bootloader = Bootloader = new Version(true, nMsg.Payload, 0, WDevice.Device.POW_MOD_RX);
                            break;

                        case NETv2Msg.Cmd.STATUS:
                            Status.SetFromPayload(nMsg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.POWER_MODULE:
                            // Only read replies update the settings; the parameter id starts at
                            // payload byte 1.
                            if (nMsg.SubCommand == NETv2Msg.SubCmd.POWER_MODULE_DATA)
                               UserSettings.SetFromPayload(nMsg.Payload, 1);
                            break;

                        default:
                            handled = false;
                            break;
                    }

                    // If the base Channel also declines the command, the message is returned
                    // unclaimed and no change event is raised.
                    if (!handled)
                        handled = base.HandleRxMsg(nMsg);

                    if (handled)
                        OnDataChanged((byte)nMsg.Command, (byte)nMsg.SubCommand);
                }
                else
                    OnErrorResponse(nMsg, Msg.ParseError.NONE, null);
            }

            return handled;
        }

        /// <summary>
        /// ReadConfig is sent last, so Browsed turns true only after the earlier requests have been
        /// queued. This assumes the replies come back in the order the requests were sent.
        /// </summary>
        internal void Browse()
        {
            // Both flags are reset before any request is queued, so a Browsed value left over from
            // an earlier browse is not seen while this one runs.
            Browsing = true;
            Browsed = false;

            SendCmd_ReadID();
            SendCmd_ReadSerial();
            SendCmd_ReadAppVer();
            SendCmd_ReadBlVer();
            SendCmd_ReadStatus();
            // The user settings are queued ahead of the config read, so their replies also arrive
            // before Browsed turns true.
            BrowseUserSettings();
            SendCmd_ReadConfig();
        }

        internal void BrowseUserSettings()
        {
            // Each parameter needs its own request, and each reply is decoded by the
            // POWER_MODULE_DATA case.
            SendCmd_ReadPowerModuleData(UserSettings.Param.ExtOutSel);
            SendCmd_ReadPowerModuleData(UserSettings.Param.LeadOutSel);
            SendCmd_ReadPowerModuleData(UserSettings.Param.ShareLithium);
        }

        #region === SEND CMD ===================================================

        public void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }

        public void SendCmd_ReadSerial()
        {
            // Serial is requested at Low priority, unlike the High priority status read below.
            _sender.SendCmd_ReadSerial(Norberio.Physical.CommMgr.TxPriorityLevel.Low);
        }

        public void SendCmd_ReadConfig()
        {
            _sender.SendCmd_ReadConfig();
        }

        public void SendCmd_ReadAppVer()
        {
            _sender.SendCmd_ReadAppVer();
        }

        public void SendCmd_ReadBlVer()
        {
            _sender.SendCmd_ReadBlVer();
        }

        public void SendCmd_ReadStatus()
        {
            _sender.SendCmd_ReadStatus(Norberio.Physical.CommMgr.TxPriorityLevel.High);
        }

        public void SendCmd_ReadPowerModuleData(UserSettings.Param param)
        {
            // The enum value is sent as the numeric parameter id.
            _sender.SendCmd_ReadPowerModuleData((int)param);
        }

        public void SendCmd_WritePowerModuleData(UserSettings.Param param, int value)
        {
            // Nothing here updates the cached UserSettings; they change only when a
            // POWER_MODULE_DATA reply is decoded, so a read is needed to see the new value.
            _sender.SendCmd_WritePowerModuleData((int)param, value);
        }

        public void SendCmd_WritePowerModuleData(UserSettings.Param param, bool value)
        {
            // The boolean is sent as 1 or 0.
            _sender.SendCmd_WritePowerModuleData((int)param, value ? 1 : 0);
        }

        public void SendCmd_SaveParam()
        {
            // No case in HandleRxMsg decodes a SAVE_PARAM reply, so it is left to the base
            // Channel.
            _sender.SendCmd_SaveParam();
        }

        #endregion
    }
}
