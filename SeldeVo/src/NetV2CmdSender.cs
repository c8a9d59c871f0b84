/*
 * Turns device requests into NETv2 command frames for the node address given at construction.
 * Every request passes through SendNetV2To, which picks plain NETv2 framing or NETv21 framing from
 * the constructor flag and hands the frame and a transmit priority to the inherited Send. Payloads
 * are built in arrays sized for their fields. The inherited Append helpers advance a shared index,
 * so fields must be appended in wire order. Frequencies pass through MHzToHz and AppendFreq24.
 * Most requests go out at Medium priority, channel memory at Low and the scan stop at High.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo
{
    /// <summary>
    /// NETv2 commands. Each command is the NETv2 command byte followed by its payload; commands
    /// with sub-commands (see NETv2Msg.SubCommand) carry the sub-command as payload byte 0.
    /// With netv2OverNetv21 the same command and payload travel in a NETv21 frame of group Netv2,
    /// whose command codes equal the NETv2 ones.
    /// </summary>
    public partial class NetV2CmdSender : AppMsgSender, IFwUpgrader
    {
        /// <summary>
        /// Channel and scan frequencies are 24-bit values in 250 Hz units (4000 per MHz), as
        /// TunedChannel and TunedFreq decode them.
        /// </summary>
        private const int FREQ_UNIT_HZ = 250;

        /// <summary>
        /// Node address that SendNetV2 puts on every frame. Only the overloads that take an address
        /// (ReadEvents, ReadErrors, SaveParam) reach another node, through SendNetV2To.
        /// </summary>
        private byte _ad;
        /// <summary>
        /// Set in the constructor. It decides the framing of every request, including those sent to
        /// another address.
        /// </summary>
        private bool _netv2OverNetv21;

        /// <summary>
        /// netv2OverNetv21 defaults to false, so plain NETv2 frames are sent unless the caller asks
        /// otherwise.
        /// </summary>
        public NetV2CmdSender(Sender sender, byte ad, WDevice.Endianness endianness, bool netv2OverNetv21 = false)
            : base(sender, endianness)
        {
            _ad = ad;
            _netv2OverNetv21 = netv2OverNetv21;
        }

        #region Helpers
        /// <summary>
        /// A null payload sends the command with no data, as most reads do. Callers that need a
        /// priority other than Medium must come through here, because SendSubCmd has no priority
        /// parameter.
        /// </summary>
        protected void SendNetV2(NETv2Msg.Cmd cmd, byte[] payload = null, CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium)
        {
            SendNetV2To(_ad, cmd, payload, priority);
        }

        protected void SendNetV2To(byte ad, NETv2Msg.Cmd cmd, byte[] payload, CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium)
        {
            // The command value is reused as the NETv21 command number. Address, payload and
            // priority are passed on unchanged in both branches.
            if (_netv2OverNetv21)
                Send(NETv21Msg.Create(NETv21Msg.Group.Netv2, (NETv21Msg.Command)cmd, ad, payload), priority);
            else
                Send(NETv2Msg.Create(cmd, ad, payload), priority);
        }

        /// <summary>
        /// Sends a command whose payload is the sub-command followed by the given bytes.
        /// </summary>
        protected void SendSubCmd(NETv2Msg.Cmd cmd, NETv2Msg.SubCmd subCmd, params byte[] data)
        {
            // The payload is one byte longer than data, with the sub-command at byte 0. For
            // example, VOL_LOCK with bytes a and b gives [sub, a, b]. With no extra arguments,
            // params yields an empty array, so only the sub-command byte is sent.
            byte[] payload = new byte[1 + data.Length];
            payload[0] = (byte)subCmd;
            Array.Copy(data, 0, payload, 1, data.Length);
            // Always goes out at Medium priority, since no priority is passed.
            SendNetV2(cmd, payload);
        }

        private static byte ToByte(bool value)
        {
            // Boolean fields built through this helper are 1 for true and 0 for false.
            return (byte)(value ? 1 : 0);
        }

        /// <summary>
        /// Writes a frequency in Hz as three bytes in 250 Hz units, in the device byte order. Only
        /// the low 24 bits of the scaled value are sent.
        /// </summary>
        private void AppendFreq24(byte[] payload, ref int index, int freqHz)
        {
            // Integer division drops any remainder below 250 Hz, so 470125100 Hz and 470125000 Hz
            // both give 1880500. Any non-negative int in Hz scales to at most 8589934, which fits
            // in 24 bits.
            int f = freqHz / FREQ_UNIT_HZ;
            if (_endianness == WDevice.Endianness.Little)
            {
                // Least significant byte first: 1880500 (0x1CB1B4) gives B4 B1 1C. The caller's
                // array needs three free bytes from index, and index advances by 3.
                payload[index++] = (byte)(f & 0xFF);
                payload[index++] = (byte)((f >> 8) & 0xFF);
                payload[index++] = (byte)((f >> 16) & 0xFF);
            }
            else
            {
                // Most significant byte first: 1880500 gives 1C B1 B4.
                payload[index++] = (byte)((f >> 16) & 0xFF);
                payload[index++] = (byte)((f >> 8) & 0xFF);
                payload[index++] = (byte)(f & 0xFF);
            }
        }

        /// <summary>
        /// The conversion to int truncates any fractional hertz toward zero. A result beyond the
        /// int range, above about 2147.48 MHz, makes the decimal-to-int conversion throw
        /// OverflowException before anything is sent.
        /// </summary>
        private static int MHzToHz(double freqMHz)
        {
            // Through decimal, so 470.125 MHz gives exactly 470125000 Hz.
            return (int)((decimal)freqMHz * 1000000m);
        }
        #endregion

        #region System
        public override void SendCmd_Open(string psw)
        {
            // A null or empty password sends OPEN with no payload. Otherwise the payload is as
            // long as the string, one byte per character.
            byte[] payload = null;
            if (!string.IsNullOrEmpty(psw))
            {
                payload = new byte[psw.Length];
                int index = 0;
                AppendString(payload, ref index, psw, psw.Length);
            }
            SendNetV2(NETv2Msg.Cmd.OPEN, payload);
        }

        public override void SendCmd_Close() => SendNetV2(NETv2Msg.Cmd.CLOSE);

        public override void SendCmd_ReadID() => SendNetV2(NETv2Msg.Cmd.ID);

        public override void SendCmd_ReadSerial(CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium) => SendNetV2(NETv2Msg.Cmd.SERIAL, null, priority);

        public virtual void SendCmd_ReadWho() => SendNetV2(NETv2Msg.Cmd.WHO);

        public override void SendCmd_ReadAppVer() => SendNetV2(NETv2Msg.Cmd.APPVER);

        public virtual void SendCmd_ReadBlVer() => SendNetV2(NETv2Msg.Cmd.BOOTVER);

        public override void SendCmd_Echo(byte[] data) => SendNetV2(NETv2Msg.Cmd.ECHO, data);

        public virtual void SendCmd_ReadStatus(CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium) => SendNetV2(NETv2Msg.Cmd.STATUS, null, priority);

        /// <summary>
        /// Unlike SendCmd_ReadStatus, this has no default priority, so every caller must choose
        /// one.
        /// </summary>
        public void SendCmd_ReadStatusEx(CommMgr.TxPriorityLevel priority) => SendNetV2(NETv2Msg.Cmd.STATUS_EXT, null, priority);

        public virtual void SendCmd_ReadEvents() => SendNetV2(NETv2Msg.Cmd.EVENTS);

        /// <summary>
        /// Reads the events of the node at the given address instead of this sender's address.
        /// </summary>
        public void SendCmd_ReadEvents(byte address) => SendNetV2To(address, NETv2Msg.Cmd.EVENTS, null);

        /// <summary>
        /// The parameterless form goes to this sender's node. The overload below targets another
        /// address with the same framing flag and Medium priority.
        /// </summary>
        public virtual void SendCmd_ReadErrors() => SendNetV2(NETv2Msg.Cmd.ERRORS);

        public void SendCmd_ReadErrors(byte address) => SendNetV2To(address, NETv2Msg.Cmd.ERRORS, null);

        public virtual void SendCmd_ReadConfig() => SendNetV2(NETv2Msg.Cmd.CONFIG);

        public void SendCmd_ReadBlinkActivate() => SendSubCmd(NETv2Msg.Cmd.BLINK, NETv2Msg.SubCmd.BLINK_ACTIVATE);

        /// <summary>
        /// The read sends BLINK_ACTIVATE alone; the write appends 1 or 0.
        /// </summary>
        public void SendCmd_WriteBlinkActivate(bool on) => SendSubCmd(NETv2Msg.Cmd.BLINK, NETv2Msg.SubCmd.BLINK_ACTIVATE, ToByte(on));

        /// <summary>
        /// Raw bytes for a node behind this one (power line devices), as sub-command NET_RAW.
        /// </summary>
        public virtual void SendCmd_NetRaw(byte[] payload, CommMgr.TxPriorityLevel priority)
        {
            // Builds the same [sub, bytes...] layout as SendSubCmd by hand, so that the caller's
            // priority can reach SendNetV2.
            byte[] data = new byte[1 + payload.Length];
            data[0] = (byte)NETv2Msg.SubCmd.NET_RAW;
            Array.Copy(payload, 0, data, 1, payload.Length);
            SendNetV2(NETv2Msg.Cmd.NET, data, priority);
        }

        /// <summary>
        /// Defaults to Medium, the priority SendSubCmd would also use.
        /// </summary>
        public virtual void SendCmd_NetRaw(byte[] payload) => SendCmd_NetRaw(payload, CommMgr.TxPriorityLevel.Medium);
        #endregion

        #region Bootloader
        /// <summary>
        /// Address and size, each 32-bit in the device byte order, after the sub-command.
        /// </summary>
        private byte[] BootloaderPayload(NETv2Msg.SubCmd subCmd, int ad, int size, byte[] buffer = null)
        {
            int index = 0;
            // Nine fixed bytes (sub-command, address, size) plus any buffer. A 256-byte write
            // gives 265 bytes; erase and read send just the 9.
            byte[] payload = new byte[1 + sizeof(int) * 2 + (buffer?.Length ?? 0)];
            AppendUInt8(payload, ref index, (byte)subCmd);
            AppendInt32(payload, ref index, ad);
            AppendInt32(payload, ref index, size);
            // Buffer bytes come last, straight after the size field.
            if (buffer != null)
                AppendBuffer(payload, ref index, buffer);
            return payload;
        }

        public virtual void SendCmd_Reset(bool launch_bl) => SendSubCmd(NETv2Msg.Cmd.BOOTLOADER, NETv2Msg.SubCmd.BL_RESET, ToByte(launch_bl));

        public virtual void SendCmd_EraseMemory(int ad, int size) => SendNetV2(NETv2Msg.Cmd.BOOTLOADER, BootloaderPayload(NETv2Msg.SubCmd.BL_ERASE, ad, size));

        /// <summary>
        /// The size field is taken from buffer.Length, so the declared size always matches the
        /// bytes appended.
        /// </summary>
        public virtual void SendCmd_WriteMemory(int ad, byte[] buffer) => SendNetV2(NETv2Msg.Cmd.BOOTLOADER, BootloaderPayload(NETv2Msg.SubCmd.BL_WRITE, ad, buffer.Length, buffer));

        public virtual void SendCmd_ReadMemory(int ad, int size) => SendNetV2(NETv2Msg.Cmd.BOOTLOADER, BootloaderPayload(NETv2Msg.SubCmd.BL_READ, ad, size));

        /// <summary>
        /// op is cast to a byte, so only its low 8 bits are sent.
        /// </summary>
        public virtual void SendCmd_BootloaderExecute(int op) => SendSubCmd(NETv2Msg.Cmd.BOOTLOADER, NETv2Msg.SubCmd.BL_MICRO, (byte)op);

        /// <summary>
        /// NETv2 has no update-size command; NETv21 senders override this.
        /// </summary>
        public virtual void SendCmd_UpdateSize(int size, byte area = 0)
        {
            // On a sender that does not override this, every call throws and nothing is sent.
            throw new NotImplementedException($"{nameof(SendCmd_UpdateSize)}: this method must be overridden in derived class.");
        }
        #endregion

        #region Names, tuning and channel memory
        public void SendCmd_ReadName() => SendNetV2(NETv2Msg.Cmd.NAME);

        /// <summary>
        /// The name is cut or padded with spaces to size bytes.
        /// </summary>
        public void SendCmd_WriteName(string name, int size)
        {
            int index = 0;
            // The payload is exactly size bytes whatever the name length, so size sets the width
            // of the field on the wire.
            byte[] payload = new byte[size];
            AppendString(payload, ref index, name, size);
            SendNetV2(NETv2Msg.Cmd.NAME, payload);
        }

        public virtual void SendCmd_ReadTuneCh() => SendNetV2(NETv2Msg.Cmd.TUNECHANNEL);

        /// <summary>
        /// Group, then channel, one byte each. Values above 255 keep only their low 8 bits.
        /// </summary>
        public virtual void SendCmd_WriteTuneCh(int gr, int ch) => SendNetV2(NETv2Msg.Cmd.TUNECHANNEL, new byte[] { (byte)gr, (byte)ch });

        public void SendCmd_ReadTuneFreq() => SendNetV2(NETv2Msg.Cmd.TUNEFREQUENCY);

        /// <summary>
        /// freq is in MHz.
        /// </summary>
        public void SendCmd_WriteTuneFreq(double freq)
        {
            int index = 0;
            // Three bytes from MHz: 470.125 becomes 470125000 Hz through MHzToHz, then 1880500
            // units through AppendFreq24.
            byte[] payload = new byte[3];
            AppendFreq24(payload, ref index, MHzToHz(freq));
            SendNetV2(NETv2Msg.Cmd.TUNEFREQUENCY, payload);
        }

        public virtual void SendCmd_ReadGrHeader(int gr) => SendNetV2(NETv2Msg.Cmd.MEMGROUP, new byte[] { (byte)gr });

        /// <summary>
        /// Group, flags, an 8-byte name padded with spaces and a 32-byte description padded with
        /// zeros. Flag bit 0 set means visible, bit 1 set means unlocked.
        /// </summary>
        public virtual void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            // Both checks run before the payload exists, so a name over 8 characters or a
            // description over 32 throws a plain Exception and nothing is sent.
            if (name.Length > 8)
                throw new Exception(string.Format("Group name length excedes {0} chars", 8));
            if (descr.Length > 32)
                throw new Exception(string.Format("Group description length excedes {0} chars", 32));

            // 42 bytes: group 1 + flags 1 + name 8 + description 32.
            byte[] payload = new byte[42];
            payload[0] = (byte)gr;
            // Flags are inverted from the arguments. Visible and unlocked (both false) gives 0x03,
            // locked only gives 0x01, and hidden and locked gives 0x00.
            payload[1] = (byte)((hidden ? 0 : 0x1) | (locked ? 0 : 0x2));
            int index = 2;
            AppendString(payload, ref index, name, 8);
            // Each character keeps only its low 8 bits. Bytes after a short description stay zero
            // because a new array starts zero-filled.
            for (int i = 0; i < descr.Length; i++)
                payload[10 + i] = (byte)descr[i];
            SendNetV2(NETv2Msg.Cmd.MEMGROUP, payload);
        }

        /// <summary>
        /// Low priority, matching SendCmd_WriteCh.
        /// </summary>
        public virtual void SendCmd_ReadCh(int gr, int ch) => SendNetV2(NETv2Msg.Cmd.MEMCHANNEL, new byte[] { (byte)gr, (byte)ch }, CommMgr.TxPriorityLevel.Low);

        /// <summary>
        /// Group, channel, the two low flag bits and the frequency (MHz) as 24 bits in 250 Hz
        /// units.
        /// </summary>
        public virtual void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            int index = 0;
            // Six bytes: group, channel, flags, then 3 frequency bytes.
            byte[] payload = new byte[6];
            AppendUInt8(payload, ref index, (byte)gr);
            AppendUInt8(payload, ref index, (byte)ch);
            // Only bits 0 and 1 survive, so flags 0x07 is sent as 0x03.
            AppendUInt8(payload, ref index, (byte)(flags & 0x3));
            AppendFreq24(payload, ref index, MHzToHz(freq));
            SendNetV2(NETv2Msg.Cmd.MEMCHANNEL, payload, CommMgr.TxPriorityLevel.Low);
        }
        #endregion

        #region Receiver audio and RF
        public void SendCmd_ReadTsq() => SendNetV2(NETv2Msg.Cmd.AUDIOMATRIX);

        /// <summary>
        /// Selects the tone squelch mode only; SendCmd_WriteTsqConfig writes the outputs too.
        /// </summary>
        public void SendCmd_WriteTsq(TsqConfig.Type type) => SendNetV2(NETv2Msg.Cmd.AUDIOMATRIX, new byte[] { (byte)type });

        public void SendCmd_WriteTsqConfig(TsqConfig config) => SendNetV2(NETv2Msg.Cmd.AUDIOMATRIX, config.GetBytes());

        public void SendCmd_ReadRssiDetector() => SendNetV2(NETv2Msg.Cmd.DETECTOR);

        public void SendCmd_WriteRssiDetector(byte detector) => SendNetV2(NETv2Msg.Cmd.DETECTOR, new byte[] { detector });

        public void SendCmd_ReadOutput() => SendNetV2(NETv2Msg.Cmd.OUTPUT);

        public void SendCmd_WriteOutput(bool calToneOnLine, bool calToneOnCom, byte outLevel) => SendNetV2(NETv2Msg.Cmd.OUTPUT, new byte[] { ToByte(calToneOnLine), ToByte(calToneOnCom), outLevel });

        public void SendCmd_ReadNrEnum() => SendSubCmd(NETv2Msg.Cmd.NRSYSTEM, NETv2Msg.SubCmd.NRSYSTEM_ENUM);

        public void SendCmd_ReadSelectedNr() => SendSubCmd(NETv2Msg.Cmd.NRSYSTEM, NETv2Msg.SubCmd.NRSYSTEM_SELECT);

        public void SendCmd_WriteSelectNr(NR nr) => SendSubCmd(NETv2Msg.Cmd.NRSYSTEM, NETv2Msg.SubCmd.NRSYSTEM_SELECT, (byte)nr);

        /// <summary>
        /// start, stop and step in Hz, sent as 24-bit values in 250 Hz units, then the 16-bit
        /// timeout; the layout RemoteScanData reads back for NETv2.
        /// </summary>
        public virtual void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout)
        {
            int index = 0;
            // Eleven bytes: three 3-byte frequencies, then the 16-bit timeout.
            byte[] payload = new byte[3 * 3 + sizeof(ushort)];
            // start, stop and step are already in Hz, unlike WriteTuneFreq and WriteCh, which take
            // MHz. A start of 470000000 Hz gives 1880000, and a 25 kHz step gives 100.
            AppendFreq24(payload, ref index, start);
            AppendFreq24(payload, ref index, stop);
            AppendFreq24(payload, ref index, step);
            // The ushort cast wraps timeouts above 65535, so 70000 is sent as 4464.
            AppendUInt16(payload, ref index, (ushort)timeout);
            SendNetV2(NETv2Msg.Cmd.SCAN, payload);
        }

        /// <summary>
        /// A scan with all settings zero stops the running one (a zero start means not running).
        /// </summary>
        public virtual void SendCmd_StopRemoteScan() => SendNetV2(NETv2Msg.Cmd.SCAN, new byte[3 * 3 + sizeof(ushort)], CommMgr.TxPriorityLevel.High);

        public void SendCmd_ReadSquelch() => SendNetV2(NETv2Msg.Cmd.SQUELCH);

        public void SendCmd_WriteSquelch(int index) => SendNetV2(NETv2Msg.Cmd.SQUELCH, new byte[] { (byte)index });

        public void SendCmd_ReadRxConfig() => SendNetV2(NETv2Msg.Cmd.RXCONFIG);

        public void SendCmd_ReadComLevel() => SendNetV2(NETv2Msg.Cmd.COM_LEVEL);

        /// <summary>
        /// Levels are signed bytes in dB.
        /// </summary>
        public void SendCmd_WriteComLevel(int dbu) => SendNetV2(NETv2Msg.Cmd.COM_LEVEL, new byte[] { (byte)(sbyte)dbu });

        public void SendCmd_ReadLineLevel() => SendNetV2(NETv2Msg.Cmd.LINE_LEVEL);

        /// <summary>
        /// Two's complement byte: -10 is sent as 0xF6. Values outside -128..127 keep only their low
        /// 8 bits, so 200 is sent as 0xC8.
        /// </summary>
        public void SendCmd_WriteLineLevel(int dBu) => SendNetV2(NETv2Msg.Cmd.LINE_LEVEL, new byte[] { (byte)(sbyte)dBu });

        public void SendCmd_ReadAes3Level() => SendNetV2(NETv2Msg.Cmd.AES3_LEVEL);

        /// <summary>
        /// Same signed-byte encoding as the COM and line levels, in dBFS.
        /// </summary>
        public void SendCmd_WriteAes3Level(int dbfs) => SendNetV2(NETv2Msg.Cmd.AES3_LEVEL, new byte[] { (byte)(sbyte)dbfs });

        public void SendCmd_ReadHpConfigVol() => SendSubCmd(NETv2Msg.Cmd.HPCONFIG, NETv2Msg.SubCmd.HPCONFIG_VOL);

        public void SendCmd_WriteHpConfigVol(int vol) => SendSubCmd(NETv2Msg.Cmd.HPCONFIG, NETv2Msg.SubCmd.HPCONFIG_VOL, (byte)vol);

        public void SendCmd_ReadHpConfigSigSel() => SendSubCmd(NETv2Msg.Cmd.HPCONFIG, NETv2Msg.SubCmd.HPCONFIG_SIG_SEL);

        public void SendCmd_WriteHpConfigSigSel(byte value) => SendSubCmd(NETv2Msg.Cmd.HPCONFIG, NETv2Msg.SubCmd.HPCONFIG_SIG_SEL, value);

        public void SendCmd_ReadSigInversion() => SendNetV2(NETv2Msg.Cmd.SIG_INVERSION);

        public void SendCmd_WriteSigInversion(bool invert) => SendNetV2(NETv2Msg.Cmd.SIG_INVERSION, new byte[] { ToByte(invert) });

        public void SendCmd_ReadLineMode() => SendNetV2(NETv2Msg.Cmd.LINE_MODE);

        public void SendCmd_WriteLineMode(byte mode) => SendNetV2(NETv2Msg.Cmd.LINE_MODE, new byte[] { mode });

        public virtual void SendCmd_ReadCalTone() => SendNetV2(NETv2Msg.Cmd.CAL_TONE);

        /// <summary>
        /// This overload sends one byte on CAL_TONE; the next sends three (active, mode, level).
        /// The payload length differs for the same command.
        /// </summary>
        public void SendCmd_WriteCalTone(byte mode) => SendNetV2(NETv2Msg.Cmd.CAL_TONE, new byte[] { mode });

        public void SendCmd_WriteCalTone(bool active, byte mode, byte level) => SendNetV2(NETv2Msg.Cmd.CAL_TONE, new byte[] { ToByte(active), mode, level });

        public void SendCmd_ReadFreqDiv() => SendNetV2(NETv2Msg.Cmd.FREQ_DIV);

        public void SendCmd_WriteFreqDiv(bool active) => SendNetV2(NETv2Msg.Cmd.FREQ_DIV, new byte[] { ToByte(active) });

        public void SendCmd_ReadPilotTone() => SendNetV2(NETv2Msg.Cmd.PILOT_TONE);

        public void SendCmd_WritePilotTone(bool enabled) => SendNetV2(NETv2Msg.Cmd.PILOT_TONE, new byte[] { ToByte(enabled) });

        /// <summary>
        /// device and outMode select the output. The write appends the signed gain after them.
        /// </summary>
        public void SendCmd_ReadOutGain(int device, int outMode) => SendSubCmd(NETv2Msg.Cmd.AUDIO, NETv2Msg.SubCmd.AUDIO_OUT_GAIN, (byte)device, (byte)outMode);

        /// <summary>
        /// The gain is a signed byte in dB.
        /// </summary>
        public void SendCmd_WriteOutGain(int device, int outMode, int value) => SendSubCmd(NETv2Msg.Cmd.AUDIO, NETv2Msg.SubCmd.AUDIO_OUT_GAIN, (byte)device, (byte)outMode, (byte)(sbyte)value);

        public void SendCmd_ReadTsqDelay() => SendSubCmd(NETv2Msg.Cmd.AUDIO, NETv2Msg.SubCmd.AUDIO_TSQ_DELAY);

        /// <summary>
        /// The delay is 16-bit, in ms.
        /// </summary>
        public void SendCmd_WriteTsqDelay(int value)
        {
            int index = 0;
            // Three bytes built by hand in the layout SendSubCmd would give. A delay above 65535
            // wraps in the ushort cast.
            byte[] payload = new byte[1 + sizeof(ushort)];
            AppendUInt8(payload, ref index, (byte)NETv2Msg.SubCmd.AUDIO_TSQ_DELAY);
            AppendUInt16(payload, ref index, (ushort)value);
            SendNetV2(NETv2Msg.Cmd.AUDIO, payload);
        }

        public void SendCmd_ReadRfSettingsIf() => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_IF);

        public void SendCmd_WriteRfSettingsIf(byte value) => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_IF, value);

        public void SendCmd_ReadRfSettingsPilotSquelch(byte mode) => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_PILOT_SQUELCH, mode);

        /// <summary>
        /// The mode selector, then 1 or 0.
        /// </summary>
        public void SendCmd_WriteRfSettingsPilotSquelch(byte mode, bool on) => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_PILOT_SQUELCH, mode, ToByte(on));

        public void SendCmd_ReadRfSettingsUserFreqTuneStep() => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_TUNE_STEP_SEL);

        public void SendCmd_ReadRfSettingsOpMode() => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_OP_MODE);

        public void SendCmd_WriteRfSettingsOpMode(byte mode) => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_OP_MODE, mode);

        public void SendCmd_WriteRfSettingsUserFreqTuneStep(byte value) => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_TUNE_STEP_SEL, value);

        public void SendCmd_ReadRfPowerProfile() => SendSubCmd(NETv2Msg.Cmd.RF_SETTINGS, NETv2Msg.SubCmd.RF_SETTINGS_PWR_PROFILE);

        public void SendCmd_ReadBatteryVolt() => SendSubCmd(NETv2Msg.Cmd.BATTERY, NETv2Msg.SubCmd.BATTERY_MVOLT);

        public void SendCmd_ReadBatteryCharge() => SendSubCmd(NETv2Msg.Cmd.BATTERY, NETv2Msg.SubCmd.BATTERY_CHARGE);

        public void SendCmd_ReadBatteryType() => SendSubCmd(NETv2Msg.Cmd.BATTERY, NETv2Msg.SubCmd.BATTERY_TYPE);

        public void SendCmd_ReadBatteryTxBattDecEn() => SendSubCmd(NETv2Msg.Cmd.BATTERY, NETv2Msg.SubCmd.BATTERY_TX_BATT_DEC_EN);

        public void SendCmd_WriteBatteryTxBattDecEn(bool enable) => SendSubCmd(NETv2Msg.Cmd.BATTERY, NETv2Msg.SubCmd.BATTERY_TX_BATT_DEC_EN, ToByte(enable));
        #endregion

        #region Receiver hub (SI)
        public void SendCmd_ReadAbias() => SendNetV2(NETv2Msg.Cmd.ABIAS_SI);

        /// <summary>
        /// Two bytes: boost A, then boost B, each 1 or 0.
        /// </summary>
        public void SendCmd_WriteAbias(bool enBoostA, bool enBoostB) => SendNetV2(NETv2Msg.Cmd.ABIAS_SI, new byte[] { ToByte(enBoostA), ToByte(enBoostB) });

        public void SendCmd_ReadTempSi() => SendNetV2(NETv2Msg.Cmd.TEMP_SI);

        public void SendCmd_ReadAutostatusSi() => SendNetV2(NETv2Msg.Cmd.AUTOSTATUS_SI);

        /// <summary>
        /// The addresses of the devices whose status is sent automatically.
        /// </summary>
        public void SendCmd_WriteAutostatusSi(List<byte> devices) => SendNetV2(NETv2Msg.Cmd.AUTOSTATUS_SI, devices.ToArray());
        #endregion

        #region Panel, display and device settings
        public void SendCmd_ReadDisplay() => SendNetV2(NETv2Msg.Cmd.DISPLAY);

        /// <summary>
        /// The two display bytes in the order the device's display data holds them.
        /// </summary>
        public void SendCmd_WriteDisplay(int timeout, int contrast) => SendNetV2(NETv2Msg.Cmd.DISPLAY, new byte[] { (byte)timeout, (byte)contrast });

        /// <summary>
        /// Same DISPLAY command and length as WriteDisplay, but here byte 0 is contrast and byte 1
        /// is backlight. The two methods place contrast in different positions.
        /// </summary>
        public void SendCmd_WriteDisplay2(int contrast, int backlight) => SendNetV2(NETv2Msg.Cmd.DISPLAY, new byte[] { (byte)contrast, (byte)backlight });

        public void SendCmd_ReadDisplayOffTimeout() => SendNetV2(NETv2Msg.Cmd.DISPLAY_OFF_TIMEOUT);

        public void SendCmd_WriteDisplayOffTimeout(int value) => SendNetV2(NETv2Msg.Cmd.DISPLAY_OFF_TIMEOUT, new byte[] { (byte)value });

        public void SendCmd_ReadRemoteLock() => SendNetV2(NETv2Msg.Cmd.LOCK);

        public void SendCmd_WriteRemoteLock(bool enabled) => SendNetV2(NETv2Msg.Cmd.LOCK, new byte[] { ToByte(enabled) });

        /// <summary>
        /// One byte per character.
        /// </summary>
        public void SendCmd_WriteMessage(string text)
        {
            int index = 0;
            // The payload is as long as the text, so empty text sends an empty payload.
            byte[] payload = new byte[text.Length];
            AppendString(payload, ref index, text, text.Length);
            SendNetV2(NETv2Msg.Cmd.MESSAGE, payload);
        }

        public void SendCmd_ReadLedMode() => SendNetV2(NETv2Msg.Cmd.LED_MODE);

        public void SendCmd_WriteLedMode(byte mode) => SendNetV2(NETv2Msg.Cmd.LED_MODE, new byte[] { mode });

        public void SendCmd_ReadPanelCfgTopFeedSelOut() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_TOP_FEED_SEL_OUT);

        public void SendCmd_WritePanelCfgTopFeedSelOut(byte value) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_TOP_FEED_SEL_OUT, value);

        public void SendCmd_ReadPanelCfgLedBrightness() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_LED_BRIGHTNESS);

        public void SendCmd_WritePanelCfgLedBrightness(byte value) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_LED_BRIGHTNESS, value);

        public void SendCmd_ReadPanelCfgDpyDir() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_DPY_DIR);

        public void SendCmd_WritePanelDpyDir(byte value) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_DPY_DIR, value);

        public void SendCmd_ReadPanelCfgMenuType() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_MENU_TYPE);

        public void SendCmd_WritePanelCfgMenuType(int value) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_MENU_TYPE, (byte)value);

        public void SendCmd_ReadBaseOutCfg() => SendSubCmd(NETv2Msg.Cmd.BASE, NETv2Msg.SubCmd.BASE_OUT_CFG);

        public void SendCmd_WriteBaseOutCfg(byte value) => SendSubCmd(NETv2Msg.Cmd.BASE, NETv2Msg.SubCmd.BASE_OUT_CFG, value);

        public void SendCmd_ReadPwrOnStartup() => SendNetV2(NETv2Msg.Cmd.PWR_ON_STARTUP);

        public void SendCmd_WritePwrOnStartup(byte mode) => SendNetV2(NETv2Msg.Cmd.PWR_ON_STARTUP, new byte[] { mode });

        /// <summary>
        /// ip in dotted form; its four bytes are sent in order.
        /// </summary>
        public void SendCmd_WriteIp(string ip) => SendNetV2(NETv2Msg.Cmd.IP, IPAddress.Parse(ip).GetAddressBytes());

        public void SendCmd_ReadTemp() => SendNetV2(NETv2Msg.Cmd.TEMP);

        public void SendCmd_ReadVoltages() => SendNetV2(NETv2Msg.Cmd.V_MONITOR);

        public void SendCmd_ReadCurrents() => SendNetV2(NETv2Msg.Cmd.CURRENT);

        public void SendCmd_ReadDateTime() => SendNetV2(NETv2Msg.Cmd.DATE_TIME);

        /// <summary>
        /// Seconds, minutes, hours, day, month and year - 2000, as DeviceDateTime reads them.
        /// </summary>
        public void SendCmd_WriteDateTime(DeviceDateTime dt) => SendNetV2(NETv2Msg.Cmd.DATE_TIME, new byte[] { (byte)dt.Seconds, (byte)dt.Minutes, (byte)dt.Hours, (byte)dt.Days, (byte)dt.Months, (byte)(dt.Years - 2000) });

        public void SendCmd_ReadWorkTime() => SendNetV2(NETv2Msg.Cmd.WORK_TIME);

        public void SendCmd_SaveParam() => SendNetV2(NETv2Msg.Cmd.SAVE_PARAM);

        /// <summary>
        /// Saves the parameters of the node at address, with this sender's framing flag.
        /// </summary>
        public void SendCmd_SaveParam(byte address) => SendNetV2To(address, NETv2Msg.Cmd.SAVE_PARAM, null);

        public void SendCmd_EvMemRead(EvMem.Type type, int index)
        {
            int offset = 0;
            // Four bytes: sub-command, type, then the 16-bit index. Indexes above 65535 wrap.
            byte[] payload = new byte[2 + sizeof(ushort)];
            AppendUInt8(payload, ref offset, (byte)NETv2Msg.SubCmd.EV_MEM_READ);
            AppendUInt8(payload, ref offset, (byte)type);
            AppendUInt16(payload, ref offset, (ushort)index);
            SendNetV2(NETv2Msg.Cmd.EV_MEM, payload);
        }

        /// <summary>
        /// Sub-command and type only, so a single request covers every entry of that type.
        /// </summary>
        public void SendCmd_EvMemEraseAll(EvMem.Type type) => SendSubCmd(NETv2Msg.Cmd.EV_MEM, NETv2Msg.SubCmd.EV_MEM_ERASE, (byte)type);

        public virtual void SendCmd_ReadAutoStatus() => SendNetV2(NETv2Msg.Cmd.AUTOSTATUS);

        /// <summary>
        /// Enabled flag and the 16-bit period in ms, as AutoStatus reads them.
        /// </summary>
        public virtual void SendCmd_WriteAutoStatus(bool enabled, int ms)
        {
            int index = 0;
            // Three bytes: the enabled flag, then the period. Periods above 65535 ms wrap.
            byte[] payload = new byte[1 + sizeof(ushort)];
            AppendBool(payload, ref index, enabled);
            AppendUInt16(payload, ref index, (ushort)ms);
            SendNetV2(NETv2Msg.Cmd.AUTOSTATUS, payload);
        }

        public void SendCmd_ReadHwOpt(int index) => SendNetV2(NETv2Msg.Cmd.HW_OPT, new byte[] { (byte)index });

        public void SendCmd_ReadFanModConnected() => SendSubCmd(NETv2Msg.Cmd.FAN_MOD, NETv2Msg.SubCmd.FAN_MOD_CONN);

        public void SendCmd_WriteFanModConnected(bool connected) => SendSubCmd(NETv2Msg.Cmd.FAN_MOD, NETv2Msg.SubCmd.FAN_MOD_CONN, ToByte(connected));

        public void SendCmd_ReadPwrSupplyEnum(int src) => SendSubCmd(NETv2Msg.Cmd.PWR_SUPPLY, NETv2Msg.SubCmd.PWR_SUPPLY_ENUM, (byte)src);

        /// <summary>
        /// The supplies the unit runs on (MPA221 diagnostic page).
        /// </summary>
        public void SendCmd_ReadPwrSupplySrc() => SendSubCmd(NETv2Msg.Cmd.PWR_SUPPLY, NETv2Msg.SubCmd.PWR_SUPPLY_SRC);

        /// <summary>
        /// The read selects source and threshold. The write below repeats both and adds the 16-bit
        /// value, 5 bytes in total.
        /// </summary>
        public void SendCmd_ReadPwrSupplyTh(int src, int th) => SendSubCmd(NETv2Msg.Cmd.PWR_SUPPLY, NETv2Msg.SubCmd.PWR_SUPPLY_TH, (byte)src, (byte)th);

        public void SendCmd_WritePwrSupplyTh(int src, int th, ushort value)
        {
            int index = 0;
            byte[] payload = new byte[3 + sizeof(ushort)];
            AppendUInt8(payload, ref index, (byte)NETv2Msg.SubCmd.PWR_SUPPLY_TH);
            AppendUInt8(payload, ref index, (byte)src);
            AppendUInt8(payload, ref index, (byte)th);
            AppendUInt16(payload, ref index, value);
            SendNetV2(NETv2Msg.Cmd.PWR_SUPPLY, payload);
        }

        public void SendCmd_ReadPwrSupplyShare() => SendSubCmd(NETv2Msg.Cmd.PWR_SUPPLY, NETv2Msg.SubCmd.PWR_SUPPLY_SHARE);

        public void SendCmd_WritePwrSupplyShare(bool share) => SendSubCmd(NETv2Msg.Cmd.PWR_SUPPLY, NETv2Msg.SubCmd.PWR_SUPPLY_SHARE, ToByte(share));

        public void SendCmd_AlarmReadEnabled(int index) => SendSubCmd(NETv2Msg.Cmd.ALARM, NETv2Msg.SubCmd.ALARM_ENABLE, (byte)index);

        /// <summary>
        /// Alarm index, then 1 or 0.
        /// </summary>
        public void SendCmd_AlarmWriteEnabled(int index, bool enable) => SendSubCmd(NETv2Msg.Cmd.ALARM, NETv2Msg.SubCmd.ALARM_ENABLE, (byte)index, ToByte(enable));

        public void SendCmd_ReadPowerModuleEnabled() => SendSubCmd(NETv2Msg.Cmd.POWER_MODULE, NETv2Msg.SubCmd.POWER_MODULE_ENABLED);

        public void SendCmd_WritePowerModuleEnabled(bool enabled) => SendSubCmd(NETv2Msg.Cmd.POWER_MODULE, NETv2Msg.SubCmd.POWER_MODULE_ENABLED, ToByte(enabled));

        public void SendCmd_ReadSyncParam(byte param) => SendSubCmd(NETv2Msg.Cmd.SYNC, NETv2Msg.SubCmd.SYNC_PARAM, param);

        /// <summary>
        /// Parameter, then value, one byte each.
        /// </summary>
        public void SendCmd_WriteSyncParam(byte param, byte value) => SendSubCmd(NETv2Msg.Cmd.SYNC, NETv2Msg.SubCmd.SYNC_PARAM, param, value);

        public void SendCmd_SaveSyncParam() => SendSubCmd(NETv2Msg.Cmd.SYNC, NETv2Msg.SubCmd.SYNC_SAVE);

        /// <summary>
        /// The code bytes follow the sub-command unchanged, at whatever length the caller gives.
        /// </summary>
        public void SendCmd_WriteActCodeSet(byte[] code) => SendSubCmd(NETv2Msg.Cmd.ACT_CODE, NETv2Msg.SubCmd.ACT_CODE_SET, code);

        public void SendCmd_WriteGetActCodeToken() => SendSubCmd(NETv2Msg.Cmd.ACT_CODE, NETv2Msg.SubCmd.ACT_CODE_GET_TEMP_TOKEN);

        public void SendCmd_DebugWriteEnableGetEthSettings(bool enable) => SendSubCmd(NETv2Msg.Cmd.DEBUG, NETv2Msg.SubCmd.DEBUG_ENABLE_GET_ETH_SETTINGS, ToByte(enable));

        /// <summary>
        /// A block of the display frame buffer at row and column (16-bit each).
        /// </summary>
        public void SendCmd_UploadDpyFrameBuffer(ushort row, ushort col, byte[] fb)
        {
            int index = 0;
            // Five fixed bytes (sub-command, row, column) plus the frame buffer block.
            byte[] payload = new byte[1 + sizeof(ushort) * 2 + fb.Length];
            AppendUInt8(payload, ref index, (byte)NETv2Msg.SubCmd.DEBUG_VIDEO_MEM_DATA);
            AppendUInt16(payload, ref index, row);
            AppendUInt16(payload, ref index, col);
            AppendBuffer(payload, ref index, fb);
            SendNetV2(NETv2Msg.Cmd.DEBUG, payload);
        }
        #endregion

        #region Presets
        /// <summary>
        /// saveGrCh defaults to false, giving [sub, index, 0].
        /// </summary>
        public void SendCmd_SavePreset(int index, bool saveGrCh = false) => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_SAVE, (byte)index, ToByte(saveGrCh));

        public void SendCmd_LoadPreset(int index) => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_LOAD, (byte)index);

        /// <summary>
        /// Inserts the type byte before the index, so two bytes follow the sub-command instead of
        /// one.
        /// </summary>
        public void SendCmd_LoadPreset(byte type, int index) => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_LOAD, type, (byte)index);

        /// <summary>
        /// PRESET_LOAD with no preset given asks which preset is loaded.
        /// </summary>
        public void SendCmd_ReadLoadedPreset() => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_LOAD);

        public void SendCmd_ReadPresetName(int index) => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_NAME, (byte)index);

        public void SendCmd_WritePresetName(int index, string name, int size)
        {
            int offset = 0;
            // Sub-command, index, then a name field of exactly size bytes.
            byte[] payload = new byte[2 + size];
            AppendUInt8(payload, ref offset, (byte)NETv2Msg.SubCmd.PRESET_NAME);
            AppendUInt8(payload, ref offset, (byte)index);
            AppendString(payload, ref offset, name, size);
            SendNetV2(NETv2Msg.Cmd.PRESET, payload);
        }

        public virtual void SendCmd_PresetRestoreFactory() => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_RESTORE_FACTORY);

        public void SendCmd_ReadPresetMemParam(int type, int index, int param) => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_MEM, (byte)type, (byte)index, (byte)param);

        /// <summary>
        /// Sub-command, preset type, preset index and parameter, then the value bytes.
        /// </summary>
        public void SendCmd_WritePresetMemParamArray(int type, int index, int param, byte[] value)
        {
            // The value goes after three selector bytes. A 2-byte value gives 5 data bytes and a
            // 6-byte payload once SendSubCmd adds the sub-command.
            byte[] data = new byte[3 + value.Length];
            data[0] = (byte)type;
            data[1] = (byte)index;
            data[2] = (byte)param;
            Array.Copy(value, 0, data, 3, value.Length);
            SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_MEM, data);
        }

        /// <summary>
        /// One value byte, so the payload is 5 bytes.
        /// </summary>
        public void SendCmd_WritePresetMemParamByte(int type, int index, int param, byte value) => SendCmd_WritePresetMemParamArray(type, index, param, new byte[] { value });

        public void SendCmd_WritePresetMemParamUInt16(int type, int index, int param, ushort value)
        {
            int offset = 0;
            // Two value bytes written by AppendUInt16, for a 6-byte payload.
            byte[] data = new byte[sizeof(ushort)];
            AppendUInt16(data, ref offset, value);
            SendCmd_WritePresetMemParamArray(type, index, param, data);
        }

        public void SendCmd_WritePresetMemParamInt32(int type, int index, int param, int value)
        {
            int offset = 0;
            // Four value bytes written by AppendInt32, for an 8-byte payload.
            byte[] data = new byte[sizeof(int)];
            AppendInt32(data, ref offset, value);
            SendCmd_WritePresetMemParamArray(type, index, param, data);
        }

        public void SendCmd_WritePresetMemParamString(int type, int index, int param, string value)
        {
            int offset = 0;
            // One byte per character with no length prefix, so only the payload length marks where
            // the string ends.
            byte[] data = new byte[value.Length];
            AppendString(data, ref offset, value, value.Length);
            SendCmd_WritePresetMemParamArray(type, index, param, data);
        }

        public void SendCmd_ReadPresetValid(int type, int index) => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_VALID, (byte)type, (byte)index);

        /// <summary>
        /// Type, index, then 1 or 0.
        /// </summary>
        public void SendCmd_WritePresetValid(int type, int index, bool valid) => SendSubCmd(NETv2Msg.Cmd.PRESET, NETv2Msg.SubCmd.PRESET_VALID, (byte)type, (byte)index, ToByte(valid));
        #endregion

        #region Transmitter
        public void SendCmd_ReadRfPwr() => SendNetV2(NETv2Msg.Cmd.RF_PWR);

        /// <summary>
        /// The power is 16-bit; the overload with on adds the RF on flag.
        /// </summary>
        public void SendCmd_WriteRfPwr(int pwr)
        {
            // Two bytes. Power above 65535 wraps in the ushort cast.
            int index = 0;
            byte[] payload = new byte[sizeof(ushort)];
            AppendUInt16(payload, ref index, (ushort)pwr);
            SendNetV2(NETv2Msg.Cmd.RF_PWR, payload);
        }

        public void SendCmd_WriteRfPwr(int pwr, bool on)
        {
            int index = 0;
            // Three bytes: the 16-bit power, then the on flag written by AppendBool.
            byte[] payload = new byte[sizeof(ushort) + 1];
            AppendUInt16(payload, ref index, (ushort)pwr);
            AppendBool(payload, ref index, on);
            SendNetV2(NETv2Msg.Cmd.RF_PWR, payload);
        }

        public void SendCmd_ReadRfPwrMeasured() => SendNetV2(NETv2Msg.Cmd.READ_PWR);

        public void SendCmd_ReadModeSelect() => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_SELECT);

        /// <summary>
        /// Mode code, then parameter.
        /// </summary>
        public void SendCmd_ReadModeMem(int code, int param) => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_MEM, (byte)code, (byte)param);

        public void SendCmd_ReadModesEnum() => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_ENUM);

        public void SendCmd_ReadModeCtrl(byte param) => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_CTRL, param);

        /// <summary>
        /// The overload fixes the value width at 1, 2 or 4 bytes after param, and the argument's
        /// type picks it. A small integer constant selects this byte form, because byte converts to
        /// the wider types.
        /// </summary>
        public void SendCmd_WriteModeCtrl(byte param, byte value) => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_CTRL, param, value);

        public void SendCmd_WriteModeCtrl(byte param, ushort value)
        {
            int index = 0;
            // Three data bytes, for a 4-byte payload with the sub-command.
            byte[] data = new byte[1 + sizeof(ushort)];
            AppendUInt8(data, ref index, param);
            AppendUInt16(data, ref index, value);
            SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_CTRL, data);
        }

        public void SendCmd_WriteModeCtrl(byte param, uint value)
        {
            int index = 0;
            // Five data bytes, for a 6-byte payload with the sub-command.
            byte[] data = new byte[1 + sizeof(uint)];
            AppendUInt8(data, ref index, param);
            AppendUInt32(data, ref index, value);
            SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_CTRL, data);
        }

        public void SendCmd_ReadModeRxEnum() => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_RX_ENUM);

        public void SendCmd_ReadModeReceiverSelect() => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_RX_SELECT);

        public void SendCmd_WriteModeReceiverSelect(int code) => SendSubCmd(NETv2Msg.Cmd.MODE, NETv2Msg.SubCmd.MODE_RX_SELECT, (byte)code);

        public void SendCmd_ReadIntGen() => SendNetV2(NETv2Msg.Cmd.INT_GEN);

        /// <summary>
        /// Left and right generator frequencies, 32-bit each, in Hz.
        /// </summary>
        public void SendCmd_WriteIntGen(int freqHzLeft, int freqHzRight)
        {
            int index = 0;
            // Eight bytes: the left frequency, then the right.
            byte[] payload = new byte[sizeof(int) * 2];
            AppendInt32(payload, ref index, freqHzLeft);
            AppendInt32(payload, ref index, freqHzRight);
            SendNetV2(NETv2Msg.Cmd.INT_GEN, payload);
        }

        public void SendCmd_ReadAudioSource() => SendNetV2(NETv2Msg.Cmd.AUDIO_SRC);

        public void SendCmd_WriteAudioSource(byte value) => SendNetV2(NETv2Msg.Cmd.AUDIO_SRC, new byte[] { value });

        public void SendCmd_ReadInputLevelModGain() => SendSubCmd(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN);

        /// <summary>
        /// Gains are 16-bit signed values in the device's units.
        /// </summary>
        public void SendCmd_WriteInputLevelModGain(int value)
        {
            // Values outside the short range wrap, so 40000 is sent as -25536.
            int index = 0;
            byte[] data = new byte[sizeof(short)];
            AppendInt16(data, ref index, (short)value);
            SendSubCmd(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_MOD_GAIN, data);
        }

        public void SendCmd_ReadInputGainAnalog(byte ch) => SendSubCmd(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_DSP_ANALOG, ch);

        public void SendCmd_WriteInputGainAnalog(byte ch, int value) => SendInputGain(NETv2Msg.SubCmd.INPUT_LEVEL_DSP_ANALOG, ch, value);

        public void SendCmd_ReadInputGainDigital(byte ch) => SendSubCmd(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_DSP_DIGITAL, ch);

        public void SendCmd_WriteInputGainDigital(byte ch, int value) => SendInputGain(NETv2Msg.SubCmd.INPUT_LEVEL_DSP_DIGITAL, ch, value);

        /// <summary>
        /// Shared by the analog and digital gain writes: [sub, ch, 16-bit gain], 4 bytes in total.
        /// </summary>
        private void SendInputGain(NETv2Msg.SubCmd subCmd, byte ch, int value)
        {
            int index = 0;
            byte[] data = new byte[1 + sizeof(short)];
            AppendUInt8(data, ref index, ch);
            AppendInt16(data, ref index, (short)value);
            SendSubCmd(NETv2Msg.Cmd.INPUT_LEVEL, subCmd, data);
        }

        public void SendCmd_ReadInputLinked() => SendSubCmd(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_LINKED);

        public void SendCmd_WriteInputLinked(bool linked) => SendSubCmd(NETv2Msg.Cmd.INPUT_LEVEL, NETv2Msg.SubCmd.INPUT_LEVEL_LINKED, ToByte(linked));

        /// <summary>
        /// Takes band and param selectors, one more than the band-only EQ read in the in-ear/IFB
        /// commands.
        /// </summary>
        public void SendCmd_ReadEq(byte band, byte param) => SendSubCmd(NETv2Msg.Cmd.EQ, NETv2Msg.SubCmd.EQ_BAND, band, param);

        public void SendCmd_WriteEq(byte band, byte param, int value)
        {
            int index = 0;
            // Four data bytes: band, param, then the 16-bit value, for a 5-byte payload.
            byte[] data = new byte[2 + sizeof(short)];
            AppendUInt8(data, ref index, band);
            AppendUInt8(data, ref index, param);
            AppendInt16(data, ref index, (short)value);
            SendSubCmd(NETv2Msg.Cmd.EQ, NETv2Msg.SubCmd.EQ_BAND, data);
        }

        public void SendCmd_ReadEqBypass() => SendSubCmd(NETv2Msg.Cmd.EQ, NETv2Msg.SubCmd.EQ_BYPASS);

        public void SendCmd_WriteEqBypass(bool enabled) => SendSubCmd(NETv2Msg.Cmd.EQ, NETv2Msg.SubCmd.EQ_BYPASS, ToByte(enabled));

        public void SendCmd_ReadPwrLimitName(int index) => SendSubCmd(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_NAME, (byte)index);

        /// <summary>
        /// Table index, then entry index.
        /// </summary>
        public void SendCmd_ReadPwrLimitData(int index, int tabIdx) => SendSubCmd(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_DATA, (byte)index, (byte)tabIdx);

        public void SendCmd_ReadPwrLimitStaInfo() => SendSubCmd(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_STA);

        public void SendCmd_ReadPwrSetEnum() => SendSubCmd(NETv2Msg.Cmd.PWR, NETv2Msg.SubCmd.PWR_SET_ENUM);

        public void SendCmd_ReadMonoConfig() => SendNetV2(NETv2Msg.Cmd.MONO_CONFIG);

        public void SendCmd_WriteMonoConfig(byte value) => SendNetV2(NETv2Msg.Cmd.MONO_CONFIG, new byte[] { value });

        public void SendCmd_ReadMasterSlave() => SendNetV2(NETv2Msg.Cmd.MASTER_SLAVE);

        public void SendCmd_WriteMasterSlave(bool master) => SendNetV2(NETv2Msg.Cmd.MASTER_SLAVE, new byte[] { ToByte(master) });

        public void SendCmd_ReadExtAntAttMeasEnable() => SendNetV2(NETv2Msg.Cmd.EXT_ATT_MEAS);

        public void SendCmd_WriteExtAntAttMeasEnable(bool enable) => SendNetV2(NETv2Msg.Cmd.EXT_ATT_MEAS, new byte[] { ToByte(enable) });
        #endregion

        #region Optical links
        public void SendCmd_LinkReadOn() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_ACTIVATE);

        /// <summary>
        /// 1 turns the link on, 0 turns it off.
        /// </summary>
        public void SendCmd_LinkWriteOn(bool on) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_ACTIVATE, ToByte(on));

        public void SendCmd_LinkReadMode() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_MODE);

        public void SendCmd_LinkWriteMode(byte mode) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_MODE, mode);

        public void SendCmd_LinkReadFilter() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_FILTER);

        public void SendCmd_LinkWriteFilter(byte filter) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_FILTER, filter);

        public void SendCmd_LinkReadGain() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_GAIN);

        /// <summary>
        /// Raw 16-bit gain: dB times the resolution.
        /// </summary>
        public void SendCmd_LinkWriteGain(short gain) => SendLinkInt16(NETv2Msg.SubCmd.LINK_GAIN, gain);

        public void SendCmd_LinkReadBandPassFreq() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_BP_FREQ);

        /// <summary>
        /// The frequency goes out as the given 16-bit value, with no scaling.
        /// </summary>
        public void SendCmd_LinkWriteBandPassFreq(short freqMHz) => SendLinkInt16(NETv2Msg.SubCmd.LINK_BP_FREQ, freqMHz);

        public void SendCmd_LinkReadBooster() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_BOOST);

        public void SendCmd_LinkWriteBooster(bool on) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_BOOST, ToByte(on));

        public void SendCmd_LinkReadFailsafe() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_FAILSAFE);

        public void SendCmd_LinkWriteFailsafe(bool on) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_FAILSAFE, ToByte(on));

        public void SendCmd_LinkReadOptPwrCorr() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_OPT_PWR_CORR);

        public void SendCmd_LinkWriteOptPwrCorr(bool on) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_OPT_PWR_CORR, ToByte(on));

        public void SendCmd_LinkReadExtFillterAtt() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_EXT_FIL_ATT);

        public void SendCmd_LinkWriteExtFillterAtt(short att) => SendLinkInt16(NETv2Msg.SubCmd.LINK_EXT_FIL_ATT, att);

        public void SendCmd_LinkReadBPFInfo() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_BP_INFO);

        public void SendCmd_LinkReadGainMode() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_GAIN_MODE);

        public void SendCmd_LinkWriteGainMode(int mode) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_GAIN_MODE, (byte)mode);

        public void SendCmd_LinkReadGainRange() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_GAIN_RANGE);

        public void SendCmd_LinkReadLaserCalData() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_LASER_CAL_DATA);

        /// <summary>
        /// The optical power calibration sub-command takes an operation byte: 0 read (from
        /// EEPROM when e2), 1 execute (start or stop), 2 save.
        /// </summary>
        public void SendCmd_LinkReadOpticalPowerCal(bool e2) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_OPT_PWR_CAL, 0, ToByte(e2));

        /// <summary>
        /// Operation 1, then 1 to start or 0 to stop.
        /// </summary>
        public void SendCmd_LinkExecOpticalPowerCal(bool start) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_OPT_PWR_CAL, 1, ToByte(start));

        /// <summary>
        /// Operation 2 alone, with no further byte.
        /// </summary>
        public void SendCmd_LinkSaveOpticalPowerCal() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_OPT_PWR_CAL, 2);

        public void SendCmd_LinkReadMainWavelength() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK_MAIN_WL);

        public void SendCmd_LinkReadFixedFilterInfo(int index) => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK__EXT_FIL_FIX_INFO, (byte)index);

        public void SendCmd_LinkReadTunFilterBandwidth() => SendSubCmd(NETv2Msg.Cmd.LINK, NETv2Msg.SubCmd.LINK__EXT_FIL_TUN_BW);

        /// <summary>
        /// Shared by the gain, band-pass frequency and external filter attenuation writes: [sub, 2
        /// value bytes].
        /// </summary>
        private void SendLinkInt16(NETv2Msg.SubCmd subCmd, short value)
        {
            int index = 0;
            byte[] data = new byte[sizeof(short)];
            AppendInt16(data, ref index, value);
            SendSubCmd(NETv2Msg.Cmd.LINK, subCmd, data);
        }

        /// <summary>
        /// View, then index.
        /// </summary>
        public void SendCmd_ReadOptConnection(int view, int index) => SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_CONNECTION, (byte)view, (byte)index);

        /// <summary>
        /// View, type, then index, one byte each.
        /// </summary>
        public void SendCmd_ReadOptConnector(int view, int type, int index) => SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_CONNECTOR_DESCR, (byte)view, (byte)type, (byte)index);

        public void SendCmd_ReadOptComponent(int view, int index) => SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_COMPONENT, (byte)view, (byte)index);
        #endregion
    }
}
