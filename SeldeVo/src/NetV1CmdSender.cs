/*
 * Builds NETv1 command frames and hands them to the base sender. Each public SendCmd_ method picks
 * a command code and packs its arguments into a byte payload. It then goes through SendNetV1,
 * which wraps the payload with NETv1Msg.Create and calls the inherited Send. Debug and calibration
 * commands go through SendDebug instead, which puts the sub-command ahead of the data under the
 * DEBUG command. Text and 32-bit values are packed with the inherited Append helpers, which
 * advance a shared index through a buffer sized exactly for the fields. The methods only send;
 * none returns a reply.
 */
using System;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo
{
    /// <summary>
    /// NETv1 commands: one command byte and its payload. Frames go to the application, or to the
    /// bootloader for the *_Bootloader commands; DEBUG commands carry a sub-command as byte 0.
    /// </summary>
    public class NetV1CmdSender : AppMsgSender
    {
        /// <summary>
        /// Endianness defaults to little and is handed to the base along with the transport sender.
        /// </summary>
        public NetV1CmdSender(Sender sender, WDevice.Endianness endianness = WDevice.Endianness.Little)
            : base(sender, endianness)
        {
        }

        #region Helpers
        /// <summary>
        /// Every command except SendCmd_ReadSerial goes out here with Send's default priority.
        /// destApp false is used only by the bootloader variants and SendCmd_ResetExecApp.
        /// </summary>
        private void SendNetV1(NETv1Msg.Cmd cmd, byte[] payload = null, bool destApp = true)
        {
            Send(NETv1Msg.Create(cmd, payload, destApp));
        }

        private void SendDebug(NETv1Msg.SubCmd subCmd, params byte[] data)
        {
            // Example: SendCmd_WriteSubCarrierModulationPot(5) gives the payload {sub-command, 5};
            // with no data the payload is the sub-command byte alone.
            byte[] payload = new byte[1 + data.Length];
            payload[0] = (byte)subCmd;
            Array.Copy(data, 0, payload, 1, data.Length);
            SendNetV1(NETv1Msg.Cmd.DEBUG, payload);
        }

        private static byte ToByte(bool value)
        {
            // Flags travel as 1 for true and 0 for false.
            return (byte)(value ? 1 : 0);
        }

        /// <summary>
        /// One byte per character, or no payload for an empty text.
        /// </summary>
        private byte[] TextPayload(string text, params byte[] prefix)
        {
            int index = 0;
            // Sized for the prefix plus one byte per character of text, with a null text counting
            // as length 0; AppendString gets the room left after the prefix as its limit.
            byte[] payload = new byte[prefix.Length + (text?.Length ?? 0)];
            AppendBuffer(payload, ref index, prefix);
            AppendString(payload, ref index, text, payload.Length - prefix.Length);
            // Only a call with no prefix and empty or null text gets null. Any prefix keeps a
            // payload, e.g. name "AB" for preset 3 gives three bytes: 3 followed by the two
            // characters.
            return payload.Length == 0 ? null : payload;
        }

        private byte[] Int32Payload(int value, params byte[] prefix)
        {
            int index = 0;
            // Prefix bytes first, then the four bytes of value, e.g. three prefix bytes give a
            // 7-byte payload.
            byte[] payload = new byte[prefix.Length + sizeof(int)];
            AppendBuffer(payload, ref index, prefix);
            AppendInt32(payload, ref index, value);
            return payload;
        }
        #endregion

        #region Application and bootloader access
        /// <summary>
        /// An empty or null password makes TextPayload return null, so OPEN is passed a null
        /// payload.
        /// </summary>
        public override void SendCmd_Open(string psw) => SendNetV1(NETv1Msg.Cmd.OPEN, TextPayload(psw));

        public void SendCmd_Open_Bootloader(string psw) => SendNetV1(NETv1Msg.Cmd.OPEN, TextPayload(psw), false);

        public override void SendCmd_Close() => SendNetV1(NETv1Msg.Cmd.CLOSE);

        public void SendCmd_Close_Bootloader() => SendNetV1(NETv1Msg.Cmd.CLOSE, null, false);

        public override void SendCmd_ReadID() => SendNetV1(NETv1Msg.Cmd.ID_RD);

        public void SendCmd_ReadID_Bootloader() => SendNetV1(NETv1Msg.Cmd.ID_RD, null, false);

        public void SendCmd_WriteID(byte[] id) => SendNetV1(NETv1Msg.Cmd.ID_WR, id);

        /// <summary>
        /// Unlike the other commands this one takes a transmit priority, Medium unless the caller
        /// gives another, and builds its message without going through SendNetV1.
        /// </summary>
        public override void SendCmd_ReadSerial(CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium)
        {
            Send(NETv1Msg.Create(NETv1Msg.Cmd.SERIAL_RD, null), priority);
        }

        public override void SendCmd_Echo(byte[] data) => SendNetV1(NETv1Msg.Cmd.ECHO, data);

        public void SendCmd_Echo_Bootloader(byte[] data) => SendNetV1(NETv1Msg.Cmd.ECHO, data, false);

        /// <summary>
        /// The application restarts into the bootloader; the bootloader restarts the application.
        /// </summary>
        public void SendCmd_ResetExecBootloader() => SendNetV1(NETv1Msg.Cmd.RESET_EXEC_BL);

        /// <summary>
        /// Goes to the bootloader although its name has no _Bootloader suffix.
        /// </summary>
        public void SendCmd_ResetExecApp() => SendNetV1(NETv1Msg.Cmd.RESET_EXEC_APP, null, false);

        public void SendCmd_ReadRange() => SendNetV1(NETv1Msg.Cmd.RANGE_RD);

        public void SendCmd_ReadStatus() => SendNetV1(NETv1Msg.Cmd.STATUS_RD);

        public void SendCmd_ReadStep() => SendNetV1(NETv1Msg.Cmd.STEP_RD);

        /// <summary>
        /// 16-bit address and 8-bit size.
        /// </summary>
        public void SendCmd_ReadReadFlash(int ad, int size)
        {
            int index = 0;
            byte[] payload = new byte[sizeof(ushort) + 1];
            // Only the low 16 bits of ad and the low 8 bits of size are sent, so an address of
            // 0x12345 goes out as 0x2345.
            AppendUInt16(payload, ref index, (ushort)ad);
            AppendUInt8(payload, ref index, (byte)size);
            SendNetV1(NETv1Msg.Cmd.FLASH_RD, payload);
        }
        #endregion

        #region Presets
        public void SendCmd_ReadPresetNum() => SendNetV1(NETv1Msg.Cmd.PRESET_NUM);

        /// <summary>
        /// Byte casts here and below keep only the low 8 bits, so index 256 goes out as 0.
        /// </summary>
        public void SendCmd_ReadPresetName(int index) => SendNetV1(NETv1Msg.Cmd.PRESET_NAME_RD, new byte[] { (byte)index });

        public void SendCmd_WritePresetName(int index, string name) => SendNetV1(NETv1Msg.Cmd.PRESET_NAME_WR, TextPayload(name, (byte)index));

        public void SendCmd_ReadPresetData(int index) => SendNetV1(NETv1Msg.Cmd.PRESET_DATA_RD, new byte[] { (byte)index });

        public void SendCmd_WritePresetData(int index, byte[] data)
        {
            // The preset index leads the data, e.g. index 2 with 3 data bytes gives a 4-byte
            // payload.
            byte[] payload = new byte[1 + data.Length];
            payload[0] = (byte)index;
            Array.Copy(data, 0, payload, 1, data.Length);
            SendNetV1(NETv1Msg.Cmd.PRESET_DATA_WR, payload);
        }

        public void SendCmd_WriteLoadPreset(int index) => SendNetV1(NETv1Msg.Cmd.PRESET_LOAD_WR, new byte[] { (byte)index });
        #endregion

        #region Channel memory and tuning
        public void SendCmd_ReadChMemInfo() => SendNetV1(NETv1Msg.Cmd.CH_MEM_INFO_RD);

        public void SendCmd_ReadChMemFlags(int group, int channel) => SendNetV1(NETv1Msg.Cmd.CH_MEM_CH_FLAGS_RD, new byte[] { (byte)group, (byte)channel });

        public void SendCmd_ReadChMemGroupHeader(int gr) => SendNetV1(NETv1Msg.Cmd.CH_MEM_GR_NAME_EXT_RD, new byte[] { (byte)gr });

        /// <summary>
        /// Group, flags (bit 0 set = visible, bit 1 set = unlocked) and the name.
        /// </summary>
        public void SendCmd_WriteChMemGroupHeader(int gr, bool locked, bool hidden, string name)
        {
            // Example: locked and not hidden gives 0x1; neither gives 0x3; both gives 0.
            byte flags = (byte)((hidden ? 0 : 0x1) | (locked ? 0 : 0x2));
            // Group and flags ride as the TextPayload prefix, so the name starts at byte 2.
            SendNetV1(NETv1Msg.Cmd.CH_MEM_GR_NAME_EXT_WR, TextPayload(name, (byte)gr, flags));
        }

        public void SendCmd_ReadChMemFreq(int gr, int ch) => SendNetV1(NETv1Msg.Cmd.CH_MEM_CH_FREQ_EXT_RD, new byte[] { (byte)gr, (byte)ch });

        /// <summary>
        /// Group, channel, flags and the 32-bit frequency as given by the caller.
        /// </summary>
        public void SendCmd_WriteChMemFreq(int gr, int ch, byte flags, int freq) => SendNetV1(NETv1Msg.Cmd.CH_MEM_CH_FREQ_EXT_WR, Int32Payload(freq, (byte)gr, (byte)ch, flags));

        public void SendCmd_Read6ChMemFreq(int gr, int ch) => SendNetV1(NETv1Msg.Cmd.CH_MEM_CH_FREQ_6_RD, new byte[] { (byte)gr, (byte)ch });

        public void SendCmd_ReadTunedChannel() => SendNetV1(NETv1Msg.Cmd.TUNED_CH_RD);

        /// <summary>
        /// Sends group and channel bytes, where SendCmd_WriteTunedFrequency below sends a 32-bit
        /// frequency instead.
        /// </summary>
        public void SendCmd_WriteTunedChannel(int group, int channel) => SendNetV1(NETv1Msg.Cmd.TUNED_CH_WR, new byte[] { (byte)group, (byte)channel });

        public void SendCmd_ReadTunedFrequency() => SendNetV1(NETv1Msg.Cmd.TUNED_FREQ_RD);

        /// <summary>
        /// The whole payload is the 32-bit frequency, with no group or channel prefix.
        /// </summary>
        public void SendCmd_WriteTunedFrequency(int frequency) => SendNetV1(NETv1Msg.Cmd.TUNED_FREQ_WR, Int32Payload(frequency));
        #endregion

        #region Audio, names and settings
        public void SendCmd_ReadAudioExtended() => SendNetV1(NETv1Msg.Cmd.AUDIO_EXT_RD);

        /// <summary>
        /// Gain, filter and the flags; the longer overloads append limiter, narrow modulation
        /// bandwidth and low-pass filter in that order.
        /// </summary>
        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc)
            => SendNetV1(NETv1Msg.Cmd.AUDIO_EXT_WR, new byte[] { (byte)gain, (byte)filter, ToByte(gainInLevel), ToByte(compEnc) });

        /// <summary>
        /// Each longer overload repeats the shorter payload and adds one byte, so the payload grows
        /// from 4 to 7 bytes across the four forms.
        /// </summary>
        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc, bool limiter)
            => SendNetV1(NETv1Msg.Cmd.AUDIO_EXT_WR, new byte[] { (byte)gain, (byte)filter, ToByte(gainInLevel), ToByte(compEnc), ToByte(limiter) });

        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc, bool limiter, bool narrow)
            => SendNetV1(NETv1Msg.Cmd.AUDIO_EXT_WR, new byte[] { (byte)gain, (byte)filter, ToByte(gainInLevel), ToByte(compEnc), ToByte(limiter), ToByte(narrow) });

        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc, bool limiter, bool narrow, int lpFilter)
            => SendNetV1(NETv1Msg.Cmd.AUDIO_EXT_WR, new byte[] { (byte)gain, (byte)filter, ToByte(gainInLevel), ToByte(compEnc), ToByte(limiter), ToByte(narrow), (byte)lpFilter });

        public void SendCmd_ReadMic() => SendNetV1(NETv1Msg.Cmd.MIC_RD);

        /// <summary>
        /// Mode, phase flag and ptt, one byte each.
        /// </summary>
        public void SendCmd_WriteMic(int mode, bool phaseInverted, int ptt) => SendNetV1(NETv1Msg.Cmd.MIC_WR, new byte[] { (byte)mode, ToByte(phaseInverted), (byte)ptt });

        public void SendCmd_ReadReceiverName() => SendNetV1(NETv1Msg.Cmd.RX_NAME_RD);

        public void SendCmd_WriteReceiverName(string name) => SendNetV1(NETv1Msg.Cmd.RX_NAME_WR, TextPayload(name));

        public void SendCmd_ReadTransmitterName() => SendNetV1(NETv1Msg.Cmd.TX_NAME_RD);

        public void SendCmd_WriteTransmitterName(string name) => SendNetV1(NETv1Msg.Cmd.TX_NAME_WR, TextPayload(name));

        public void SendCmd_ReadRfPowerIndex() => SendNetV1(NETv1Msg.Cmd.RF_POWER_RD);

        public void SendCmd_WriteRfPowerIndex(int index) => SendNetV1(NETv1Msg.Cmd.RF_POWER_WR, new byte[] { (byte)index });

        public void SendCmd_ReadRfPowerTableSize() => SendNetV1(NETv1Msg.Cmd.RF_POWER_TAB_SIZE);

        public void SendCmd_ReadRfPowerTable(int index) => SendNetV1(NETv1Msg.Cmd.RF_POWER_TAB, new byte[] { (byte)index });

        public void SendCmd_ReadRfPowerProfileTableSize() => SendNetV1(NETv1Msg.Cmd.RF_POWER_PROFILE_TAB_SIZE);

        public void SendCmd_ReadRfPowerProfileTable(int index) => SendNetV1(NETv1Msg.Cmd.RF_POWER_PROFILE_TAB, new byte[] { (byte)index });

        public void SendCmd_ReadBattery() => SendNetV1(NETv1Msg.Cmd.BATTERY_RD);

        public void SendCmd_WriteBattery(int type) => SendNetV1(NETv1Msg.Cmd.BATTERY_WR, new byte[] { (byte)type });

        public void SendCmd_ReadBatteryMode() => SendNetV1(NETv1Msg.Cmd.BATTERY_MODE_RD);

        public void SendCmd_WriteBatteryMode(int value) => SendNetV1(NETv1Msg.Cmd.BATTERY_MODE_WR, new byte[] { (byte)value });

        public void SendCmd_ReadLed() => SendNetV1(NETv1Msg.Cmd.LED_MODE_RD);

        /// <summary>
        /// Intensity comes before mode in the payload.
        /// </summary>
        public void SendCmd_WriteLed(int intensity, int mode) => SendNetV1(NETv1Msg.Cmd.LED_MODE_WR, new byte[] { (byte)intensity, (byte)mode });

        public void SendCmd_ReadLock() => SendNetV1(NETv1Msg.Cmd.LOCK_RD);

        /// <summary>
        /// Base and extended lock bytes, then the locked and the hidden group maps.
        /// </summary>
        public void SendCmd_WriteLock(int baseLock, int extendedLock, byte[] lockedGroups, byte[] hiddenGroups)
        {
            int index = 0;
            // Two fixed bytes plus both maps, e.g. 4-byte maps give a 10-byte payload; the maps go
            // in whole, at whatever length the caller gives.
            byte[] payload = new byte[2 + lockedGroups.Length + hiddenGroups.Length];
            AppendUInt8(payload, ref index, (byte)baseLock);
            AppendUInt8(payload, ref index, (byte)extendedLock);
            AppendBuffer(payload, ref index, lockedGroups);
            AppendBuffer(payload, ref index, hiddenGroups);
            SendNetV1(NETv1Msg.Cmd.LOCK_WR, payload);
        }

        public void SendCmd_ReadHidden() => SendNetV1(NETv1Msg.Cmd.HIDDEN_RD);

        public void SendCmd_WriteHidden(int baseHidden, int extendedHidden) => SendNetV1(NETv1Msg.Cmd.HIDDEN_WR, new byte[] { (byte)baseHidden, (byte)extendedHidden });
        #endregion

        #region Debug and calibration
        /// <summary>
        /// Reading sales options is a plain command, while writing one goes through the DEBUG
        /// sub-command below.
        /// </summary>
        public void SendCmd_ReadSalesOptions(int index) => SendNetV1(NETv1Msg.Cmd.SALES_OPT, new byte[] { (byte)index });

        /// <summary>
        /// The index is the TextPayload prefix, so the data is never null and the payload is
        /// sub-command, index, then the option text.
        /// </summary>
        public void SendCmd_WriteSelesOption(int index, string option) => SendDebug(NETv1Msg.SubCmd.DEBUG_SALES_OPT_WR, TextPayload(option, (byte)index));

        public void SendCmd_ReadRfCalibrationLimit() => SendDebug(NETv1Msg.SubCmd.DEBUG_RF_CAL_LIMIT_RD);

        /// <summary>
        /// With no argument the payload is the sub-command alone; the overload below adds one byte.
        /// </summary>
        public void SendCmd_ReadModulationIndex() => SendDebug(NETv1Msg.SubCmd.DEBUG_MOD_INDEX_RD);

        public void SendCmd_ReadModulationIndex(byte value) => SendDebug(NETv1Msg.SubCmd.DEBUG_MOD_INDEX_RD, value);

        public void SendCmd_ReadModulationCalTable() => SendDebug(NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_CAL_TAB_RD);

        /// <summary>
        /// The table bytes follow the sub-command unchanged.
        /// </summary>
        public void SendCmd_WriteModulationCalTable(byte[] values) => SendDebug(NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_CAL_TAB_WR, values);

        public void SendCmd_ReadSubCarrierModulationPot() => SendDebug(NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_POT_RD);

        public void SendCmd_WriteSubCarrierModulationPot(byte value) => SendDebug(NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_POT_WR, value);

        public void SendCmd_ReadTxSubCarrierMode() => SendDebug(NETv1Msg.SubCmd.DEBUG_TX_SUB_CARRIER_MODE_RD);

        public void SendCmd_WriteTxSubCarrierMode(byte value) => SendDebug(NETv1Msg.SubCmd.DEBUG_TX_SUB_CARRIER_MODE_WR, value);

        public void SendCmd_WriteTunedFreqHiCurrent(int freqKHz)
        {
            int index = 0;
            // The kHz value is packed first so SendDebug can place it after the sub-command,
            // giving a 5-byte payload.
            byte[] data = new byte[sizeof(int)];
            AppendInt32(data, ref index, freqKHz);
            SendDebug(NETv1Msg.SubCmd.DEBUG_TUNE_FREQ_HI_CURR_WR, data);
        }

        public void SendCmd_ReadNbWbCalibration() => SendDebug(NETv1Msg.SubCmd.DEBUG_NB_WB_CAL_RD);

        /// <summary>
        /// The payload is the sub-command and one flag byte, 1 when narrow is true.
        /// </summary>
        public void SendCmd_WriteNbWbCalibration(bool narrow) => SendDebug(NETv1Msg.SubCmd.DEBUG_NB_WB_CAL_WR, ToByte(narrow));
        #endregion
    }
}
