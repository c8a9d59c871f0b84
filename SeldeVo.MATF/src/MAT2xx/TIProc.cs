/*
 * Decodes the NETv2 replies of a MAT2xx main processor and sends its read and write commands. The
 * constructor sizes DevStatus to the antenna count and builds one Antenna per index plus eight
 * user presets, all sharing this processor's address and big-endian order. Setting Sender wraps
 * the transport in one CmdSender that the processor and every antenna share, so it has to be set
 * before browsing or sending. HandleRxMsg keeps only replies from its own source and decodes
 * positive ones in DecodeMsg, which hands ANTENNA payloads to the antenna named by their index
 * byte. It then raises a data-changed notice and turns payload size errors into error responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MAT2xx
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of a MAT2xx (NETv2, big-endian, address 0): the unit status, name,
    /// temperature, front panel lock, matrix configuration, user presets and the antennas, which
    /// answer through the unit's address with their index after the sub-command.
    /// </summary>
    public class TIProc : Processor
    {
        /// <summary>
        /// Antennas to outputs: 8x1 on odd outputs, 8x1 on outputs 1-4/5-8, or two 4x2 halves.
        /// </summary>
        public enum MatrixSel
        {
            // layout not in the code: matrix selector byte 0..2, 0xFF not read yet
            Ch1_3_5_7 = 0,
            Ch1_4_5_8_1,
            Ch1_4_5_8_2,
            Unknown = 0xFF,
        }

        /// <summary>
        /// Also sizes the antenna and preset names, and sets the PRESET_NAME minimum of 2 + 12 = 14
        /// bytes.
        /// </summary>
        internal const int NAME_SIZE = 12;
        /// <summary>
        /// Fixes the preset list at eight entries; any preset index of 8 or more in a reply is
        /// ignored.
        /// </summary>
        internal const int USER_PRESETS_NUM = 8;
        /// <summary>
        /// Preset type of the user presets in the PRESET_VALID payload.
        /// </summary>
        internal const byte USER_PRESET_TYPE = 0; // layout not in the code: user presets are type 0

        public Name Name { get; } = new Name(NAME_SIZE);
        public DevStatus Status { get; }
        public Temperature DeviceTemp { get; } = new Temperature();
        public Errors Errors { get; } = new Errors();
        /// <summary>
        /// Stays Unknown until an ANTENNA_MATRIX answer arrives, then holds whatever byte was
        /// received, cast to the enum.
        /// </summary>
        public MatrixSel Matrix { get; private set; } = MatrixSel.Unknown;
        public List<Antenna> Antennas { get; } = new List<Antenna>();
        public List<Preset> UserPresets { get; } = new List<Preset>();

        /// <summary>
        /// Status.Locked is written both by LOCK answers and by the flags byte of every STATUS_EXT
        /// answer, so the latest of the two wins.
        /// </summary>
        public bool IsPanelLocked => Status.Locked;

        public TIProc(WDevice device, WDevice.Device model, int antennasNum, bool highBoostSupported = false)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Big, model)
        {
            // Status and Antennas get the same count, so LED byte i of the status belongs to
            // Antennas[i].
            Status = new DevStatus(antennasNum);
            for (int i = 0; i < antennasNum; i++)
                Antennas.Add(new Antenna(i, _ad[0], _endianness, highBoostSupported));
            for (int i = 0; i < USER_PRESETS_NUM; i++)
                UserPresets.Add(new Preset());
        }

        public override Sender Sender
        {
            set
            {
                // A null transport leaves the processor and all antennas without a sender, and
                // their SendCmd methods then cannot send.
                _sender = (value == null) ? null : new CmdSender(value, _ad[0], _endianness);
                foreach (var antenna in Antennas)
                    antenna.Sender = _sender;
            }
        }

        /// <summary>
        /// A new list is built on each read, so adding to or removing from it leaves Antennas
        /// unchanged.
        /// </summary>
        public override List<Channel> Channels => Antennas.Cast<Channel>().ToList();

        private CmdSender CmdSender => (CmdSender)_sender;

        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv2Msg;
            // Returning false lets another processor on the same link claim a message that is not
            // NETv2 or comes from another source.
            if (netMsg == null || !IsMsgForMe(netMsg.Header.Source))
                return false;
            // Negative responses skip DecodeMsg and go straight to the base class.
            if (!NetMsg.IsPositiveResponse(netMsg.ResponseCode))
                return base.HandleRxMsg(netMsg);

            try
            {
                // Commands DecodeMsg refuses, including antenna replies with an unknown
                // sub-command or an index of Antennas.Count or more, go to the base class.
                if (!DecodeMsg(netMsg))
                    return base.HandleRxMsg(netMsg);
                // Antenna answers therefore raise two notices: Antenna.SetFromPayload raises its
                // own, then this one is raised for the processor.
                OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
            }
            catch (MsgPayloadSizeException ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            // A payload size error still counts as handled, so the message is not offered to any
            // other handler.
            return true;
        }

        private bool DecodeMsg(NETv2Msg msg)
        {
            switch (msg.Command)
            {
                case NETv2Msg.Cmd.STATUS_EXT:
                    Status.SetFromPayload(msg.Payload, 0);
                    // The ERRORS answer to this read is what fills Errors.
                    if (Status.ErrorsPending)
                        CmdSender.SendCmd_ReadErrors();
                    break;
                case NETv2Msg.Cmd.ERRORS:
                    Errors.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.NAME:
                    Name.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.TEMP:
                    DeviceTemp.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.LOCK:
                    CheckSize(msg.Payload, 1);
                    Status.Locked = msg.Payload[0] != 0;
                    break;
                case NETv2Msg.Cmd.ANTENNA:
                    // Byte 1 is the antenna index, or the matrix selector for ANTENNA_MATRIX. For
                    // example {ANTENNA_ON, 3, 1} reaches Antennas[3] and switches it on.
                    CheckSize(msg.Payload, 2);
                    if (msg.SubCommand == NETv2Msg.SubCmd.ANTENNA_MATRIX)
                        Matrix = (MatrixSel)msg.Payload[1];
                    else if (msg.Payload[1] < Antennas.Count)
                        return Antennas[msg.Payload[1]].SetFromPayload(msg.SubCommand, msg.Payload);
                    else
                        return false;
                    break;
                case NETv2Msg.Cmd.PRESET:
                    return DecodePreset(msg);
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Preset answers: the name and validity of a user preset; a save makes the preset valid.
        /// Load and factory restore only notify.
        /// </summary>
        private bool DecodePreset(NETv2Msg msg)
        {
            switch (msg.SubCommand)
            {
                case NETv2Msg.SubCmd.PRESET_NAME:
                    // Byte 1 is the preset index and the name starts at byte 2.
                    CheckSize(msg.Payload, 2 + NAME_SIZE);
                    if (msg.Payload[1] < UserPresets.Count)
                        UserPresets[msg.Payload[1]].Name.SetFromPayload(msg.Payload, 2);
                    break;
                case NETv2Msg.SubCmd.PRESET_VALID:
                    CheckSize(msg.Payload, 4);
                    // Byte 1 is the preset type, byte 2 the index and byte 3 the flag. Other types
                    // are ignored but still count as handled.
                    if (msg.Payload[1] == USER_PRESET_TYPE && msg.Payload[2] < UserPresets.Count)
                        UserPresets[msg.Payload[2]].IsValid = msg.Payload[3] != 0;
                    break;
                case NETv2Msg.SubCmd.PRESET_SAVE:
                    CheckSize(msg.Payload, 2);
                    // Only validity changes here; the name comes from the PRESET_NAME answer to
                    // the write that SendCmd_SavePreset sends first.
                    if (msg.Payload[1] < UserPresets.Count)
                        UserPresets[msg.Payload[1]].IsValid = true;
                    break;
                case NETv2Msg.SubCmd.PRESET_LOAD:
                case NETv2Msg.SubCmd.PRESET_RESTORE_FACTORY:
                    break;
                default:
                    return false;
            }
            return true;
        }

        private static void CheckSize(byte[] payload, int size)
        {
            // A null payload counts as too short, and HandleRxMsg turns the thrown exception into
            // a WRONG_PAYLOAD_SIZE error response.
            if (payload == null || payload.Length < size)
                throw new MsgPayloadSizeException("MAT2xx: invalid payload data length.");
        }

        protected override void ExecBrowse()
        {
            // The base browse runs first, and the who read at the end is sent in every mode.
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                // In these modes only the base browse and the who read are sent.
                case WDevice.BrowsingMode.FwUpgrade:
                case WDevice.BrowsingMode.ChMemAccess:
                    break;
                case WDevice.BrowsingMode.Identify:
                    CmdSender.SendCmd_ReadName();
                    break;
                default:
                    CmdSender.SendCmd_ReadName();
                    CmdSender.SendCmd_ReadMatrix();
                    CmdSender.SendCmd_ReadRemoteLock();
                    CmdSender.SendCmd_ReadTemp();
                    SendCmd_ReadStatusExt();
                    // Each antenna queues nine reads: four settings, then limits and gain for each
                    // of its two inputs, then booster diagnostics. A MAT288 thus queues 72 antenna
                    // reads before the 16 preset reads.
                    foreach (var antenna in Antennas)
                        antenna.Browse();
                    for (int i = 0; i < UserPresets.Count; i++)
                    {
                        CmdSender.SendCmd_ReadPresetName(i);
                        CmdSender.SendCmd_ReadPresetValid(USER_PRESET_TYPE, i);
                    }
                    break;
            }
            CmdSender.SendCmd_ReadWho();
        }

        public void SendCmd_ReadStatusExt()
        {
            CmdSender.SendCmd_ReadStatusEx(CommMgr.TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadTemp()
        {
            CmdSender.SendCmd_ReadTemp();
        }

        public void SendCmd_WriteRemoteLock(bool locked)
        {
            CmdSender.SendCmd_WriteRemoteLock(locked);
        }

        public void SendCmd_PresetRestoreFactory()
        {
            CmdSender.SendCmd_PresetRestoreFactory();
        }

        public void SendCmd_LoadPreset(int index)
        {
            CmdSender.SendCmd_LoadPreset(index);
        }

        /// <summary>
        /// The name goes first, so the preset list shows it when the save is answered.
        /// </summary>
        public void SendCmd_SavePreset(int index, string name)
        {
            CmdSender.SendCmd_WritePresetName(index, name, NAME_SIZE);
            CmdSender.SendCmd_SavePreset(index);
        }

        public void SendCmd_ClearUserPreset(int index)
        {
            // Local IsValid is not changed here; it follows the PRESET_VALID answer the unit sends
            // back.
            CmdSender.SendCmd_WritePresetValid(USER_PRESET_TYPE, index, false);
        }

        /// <summary>
        /// One clear per user preset; each is answered on its own.
        /// </summary>
        public void SendCmd_ClearAllUserPresets()
        {
            for (int i = 0; i < UserPresets.Count; i++)
                SendCmd_ClearUserPreset(i);
        }

        /// <summary>
        /// Extended status: the unit flags, the RF levels of the outputs and the LED of each
        /// antenna.
        /// </summary>
        public class DevStatus : ISetFromPayload
        {
            // layout not in the code: flags byte (0x01 AC LED, 0x02 panel locked, 0x04 errors
            // pending, 0x08 events pending, 0x10 DC LED), RF1A, RF1B, RF2A, RF2B as signed dBm,
            // then one LED colour byte per antenna
            internal const int COMMON_SIZE = 5;

            public class Ant
            {
                public enum LedColor
                {
                    Off = 0,
                    Green,
                    Blue,
                    Red,
                }

                public LedColor Led { get; internal set; }
            }

            public bool LedAc { get; private set; }
            public bool LedDc { get; private set; }
            public bool Locked { get; internal set; }
            public bool ErrorsPending { get; private set; }
            public bool EventsPending { get; private set; }
            public double RF1A { get; private set; }
            public double RF1B { get; private set; }
            public double RF2A { get; private set; }
            public double RF2B { get; private set; }
            public List<Ant> Antennas { get; } = new List<Ant>();

            public DevStatus(int antennasNum)
            {
                for (int i = 0; i < antennasNum; i++)
                    Antennas.Add(new Ant());
            }

            public void SetFromPayload(byte[] data, int index)
            {
                // The check is relative to index. With 8 antennas, at least 5 + 8 = 13 bytes must
                // follow the start offset.
                if (data == null || data.Length - index < COMMON_SIZE + Antennas.Count)
                    throw new MsgPayloadSizeException("MAT2xx status: invalid payload data length.");

                // Each read advances index, so the fields are taken in payload order: flags, four
                // RF levels, then one LED byte per antenna.
                byte flags = data[index++];
                LedAc = (flags & 0x01) != 0;
                Locked = (flags & 0x02) != 0;
                ErrorsPending = (flags & 0x04) != 0;
                EventsPending = (flags & 0x08) != 0;
                LedDc = (flags & 0x10) != 0;
                // RF levels are signed bytes, so 0xF6 gives -10.
                RF1A = (sbyte)data[index++];
                RF1B = (sbyte)data[index++];
                RF2A = (sbyte)data[index++];
                RF2B = (sbyte)data[index++];
                foreach (var ant in Antennas)
                    ant.Led = (Ant.LedColor)data[index++];
            }
        }

        /// <summary>
        /// Temperatures in °C, the unit's first.
        /// </summary>
        public class Temperature : ISetFromPayload
        {
            /// <summary>
            /// Holds one zero entry until the first TEMP answer arrives.
            /// </summary>
            public sbyte[] Values { get; private set; } = new sbyte[1];

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null || data.Length - index < 1)
                    throw new MsgPayloadSizeException("MAT2xx temperature: invalid payload data length.");
                // The array is replaced by one holding every byte from index to the end, so its
                // length follows the payload. A 3-byte payload gives three values, and 0xFB reads
                // as -5.
                Values = data.Skip(index).Select(b => (sbyte)b).ToArray();
            }
        }

        public class Preset
        {
            public Name Name { get; } = new Name(NAME_SIZE);
            /// <summary>
            /// Set by PRESET_VALID answers, and set to true by PRESET_SAVE answers.
            /// </summary>
            public bool IsValid { get; internal set; }
        }
    }
}
