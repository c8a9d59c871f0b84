/*
 * Holds one preset as a fixed-size raw byte buffer plus an eight-byte name, filled from received
 * payloads and read or edited through parameter IDs. SetNameFromPayload and SetDataFromPayload
 * check the remaining payload length, copy the bytes, and then raise NameChanged or DataChanged.
 * GetValue and SetValue turn a DataId into a byte offset through a static table, with two IDs
 * sharing one byte as nibbles. The lock and set flag bytes are also kept in two MenuSettings
 * objects. They are unpacked from the buffer on load, and UpdateFlagsToBuffer must run before the
 * buffer is compared or used, so that later edits reach the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;

namespace SeldeVo.MtpMth.Data
{
    public class PresetData  : DeviceData
    {
        /// <summary>
        /// IDs of parameters stored in preset data.
        /// </summary>
        public enum DataId
        {
            /// <summary>
            /// Enum order is not byte order: Ptt is the sixth ID but maps to offset 5, while
            /// SignalPhase maps to offset 4. Count serves as the upper bound checked by GetValue
            /// and SetValue.
            /// </summary>
            Gain            = 0,
            Hpf,
            Compander,
            Limiter,
            MicMode,
            Ptt,
            SignalPhase,
            BatteryType,
            LedIntensity,
            LedMode,
            RfPower,
            LockBase,
            SetBase,
            Channel,
            Group,
            LockExtended,
            SetExtended,
            Mod,
            Lpf,
            BatteryData,
            Count // Insert new parameters above Count.
        }
        const int NAME_SIZE               = 8;
        /// <summary>
        /// Maps each ID to its byte offset in Data. Offsets run up to 18, so any lookup into a
        /// buffer shorter than 19 bytes throws IndexOutOfRangeException.
        /// </summary>
        static Dictionary<DataId, int> _payloadRemap = new Dictionary<DataId, int>()
        {
            { DataId.Gain,              0 },
            { DataId.Hpf,               1 },
            { DataId.Compander,         2 }, // Compander is lower 4bits.
            { DataId.Limiter,           2 }, // Limiter is upper 4bits
            { DataId.MicMode,           3 },
            { DataId.SignalPhase,       4 },
            { DataId.Ptt,               5 },
            { DataId.BatteryType,       6 },
            { DataId.LedIntensity,      7 },
            { DataId.LedMode,           8 },
            { DataId.RfPower,           9 },
            { DataId.LockBase,         10 },
            { DataId.SetBase,          11 },
            { DataId.Channel,          12 },
            { DataId.Group,            13 },
            { DataId.LockExtended,     14 },
            { DataId.SetExtended,      15 },
            { DataId.Mod,              16 },
            { DataId.Lpf,              17 },
            { DataId.BatteryData,      18 }
        };
        public Name Name { get; private set; }
        public int Index { get; private set; }
        internal byte[] Data { get; private set; }
        /// <summary>
        /// Minimum number of bytes that must remain after the start index in SetDataFromPayload.
        /// </summary>
        internal readonly int PAYLOAD_SIZE;
        /// <summary>
        /// Mirror the lock and set flag bytes at offsets 10, 14, 11 and 15, so edits here stay
        /// outside Data until UpdateFlagsToBuffer runs.
        /// </summary>
        public MenuSettings Locked { get; private set; }
        public MenuSettings Load { get; private set; }

        public event EventHandler NameChanged;
        public event EventHandler DataChanged;

        public PresetData(WDevice.Endianness endianness, int dataSize, int index) : base(endianness)
        {
            PAYLOAD_SIZE = dataSize;
            Index = index;
            Name = new Name(NAME_SIZE);
            Data = new byte[dataSize];
            Locked = new MenuSettings(_endianness);
            Load = new MenuSettings(_endianness);
        }
        /// <summary>
        /// Copy Constructor for creating instances.
        /// </summary>
        public PresetData(PresetData data) : base(data._endianness)
        {
            Name = new Name(data.Name.Size);
            Name.Value = data.Name.Value;
            Index = data.Index;
            Data = new byte[data.Data.Length];
            Array.Copy(data.Data, Data, Data.Length);
            Locked = new MenuSettings(data.Locked);
            Load = new MenuSettings(data.Load);
        }
        internal void SetNameFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("PresetData Name: null payload data.");

            // Counts only the bytes from index onward, so an offset near the end fails even when
            // the whole array is long enough.
            if ((data.Length - index) < Name.Size)
                throw new MsgPayloadSizeException("PresetData Name: invalid payload data length.");
            Name.SetFromPayload(data, index);
            FireNameChangedEvent();
        }
        internal void SetDataFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("PresetData Data: null payload data.");

            if ((data.Length - index) < PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("PresetData Data: invalid payload data length.");
            Array.Copy(data, index, Data, 0, Data.Length);
            // Runs after the copy so the flag objects reflect the new buffer before DataChanged
            // subscribers read them.
            Locked.BaseFlags = Data[_payloadRemap[DataId.LockBase]];
            Locked.ExtendedFlags = Data[_payloadRemap[DataId.LockExtended]];
            Load.BaseFlags = Data[_payloadRemap[DataId.SetBase]];
            Load.ExtendedFlags = Data[_payloadRemap[DataId.SetExtended]];
            FireDataChangedEvent();
        }
        public int GetValue(DataId id)
        {
            if (id >= DataId.Count)
                throw new InvalidParamException("Invalid preset data Id.");

            int index = _payloadRemap[id];
            // The sbyte cast sign-extends, so a stored 0xFF reads back as -1, not 255.
            int value = (sbyte)Data[index]; 
            switch (id)
            {
                // For a shared byte of 0x31 (49), Compander gives 49 & 1 = 1, and Limiter gives 49
                // >> 4 = 3, then 3 & 1 = 1.
                case DataId.Compander:
                    value &= 0x01; 
                    break;
                case DataId.Limiter:
                    value = value >> 4; 
                    value &= 0x01; 
                    break;
            }
            return value;
        }
        public void SetValue(DataId id, int value)
        {
            if(!IsEditable) new Exception("Preset not editable.");
            if (id >= DataId.Count)
                throw new InvalidParamException("Invalid preset data Id.");

            int index = _payloadRemap[id];
            byte current;
            // Compander and Limiter merge into their shared byte and keep the other nibble. With
            // Data[2] = 0x31, SetValue(Limiter, 0) keeps 0x01 and stores 0x01.
            switch (id)
            {
                case DataId.Compander: // lower 4bits
                    current = Data[index];
                    current &= 0xF0; // clear lower bits
                    value |= current;
                    break;
                case DataId.Limiter: // upper 4 bits
                    current = Data[index];
                    current &= 0x0F; // clear upper bits
                    value = value << 4;
                    value |= current;
                    break;
            }
            // Every other ID stores only the low eight bits of value, so 256 becomes 0 and -1
            // becomes 0xFF.
            Data[index] = (byte)value;
        }
        internal void UpdateFlagsToBuffer()
        {
            SetValue(DataId.LockBase, Locked.BaseFlags);
            SetValue(DataId.LockExtended, Locked.ExtendedFlags);
            SetValue(DataId.SetBase, Load.BaseFlags);
            SetValue(DataId.SetExtended, Load.ExtendedFlags);
        }
        public bool AreDataEqual(PresetData pd)
        {
            // Refreshes only pd's flag bytes from its flag objects; this instance's buffer is
            // compared as it stands, byte for byte.
            pd.UpdateFlagsToBuffer(); // Update values to buffer.
            return(this.Data.SequenceEqual(pd.Data));
        }
        /// <summary>
        /// Index 0 is neither editable nor name-editable, and index 1 is editable but keeps its
        /// name.
        /// </summary>
        public bool IsEditable { get { return Index >= 1; } }
        public bool IsNameEditable { get { return Index >= 2; } }

        void FireNameChangedEvent()
        {
            if (NameChanged != null) NameChanged(this, EventArgs.Empty);
        }
        void FireDataChangedEvent()
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }
    }
}
