using System;
using System.Collections.Generic;

using Norberio.Common.Exceptions;
using SeldeVo.MTK952.Mode;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// Manage all user and mode presets.
    /// </summary>
    public class PresetMgr : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Type, index, parameter code and at least one value byte make 4 bytes.
        /// </summary>
        const int MIN_PAYLOAD_SIZE = 4;

        /// <summary>
        /// Type, index and the valid byte make 3 bytes.
        /// </summary>
        const int VALID_MIN_PAYLOAD_SIZE = 3;

        /// <summary>
        /// Default presets amounts
        /// </summary>
        public const int DEFAULT_PRS_NUM = 10;

        /// <summary>
        /// User presets amounts
        /// </summary>
        public const int USER_PRS_NUM = 4;

        /// <summary>
        /// Default presets.
        /// </summary>
        public List<TxPreset> DefaultPrs;

        /// <summary>
        /// User presets.
        /// </summary>
        public List<TxPreset> UserPrs;

        /// <summary>
        /// Mode presets.
        /// </summary>
        public Dictionary<Mode.Mode.CodeId, ModePreset> ModePrs;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.Preset.PresetMgr"/> class.
        /// </summary>
        /// <param name="endianness">Endianness.</param>
        /// <param name="modes">Modes.</param>
        public PresetMgr(Endianness endianness, Modes modes)
            : base(endianness)
        {
            // Create default list and its items
            DefaultPrs = new List<TxPreset>();
            for (int i = 0; i < DEFAULT_PRS_NUM; i++)
            {
                // The list position equals the preset index, so incoming index bytes can address
                // the list directly.
                DefaultPrs.Add(new TxPreset(Type.Default, i, endianness, modes));
            }

            // Create user list and its items
            UserPrs = new List<TxPreset>();
            for (int i = 0; i < USER_PRS_NUM; i++)
            {
                UserPrs.Add(new TxPreset(Type.User, i, endianness, modes));
            }

            // Create mode list and its items
            ModePrs = new Dictionary<Mode.Mode.CodeId, ModePreset>();
        }

        /// <summary>
        /// Check the parameter range.
        /// </summary>
        /// <param name="param">Param.</param>
        /// <param name="value">Value.</param>
        public void CheckParamRange(Param param, string value)
        {
            string msg = "";

            if (msg != "")
            {
                throw new InvalidParamException(msg);
            }
        }

        /// <summary>
        /// Sets the loadable mode.
        /// </summary>
        /// <param name="modes">Modes.</param>
        internal void SetLoadableMode(Modes modes)
        {
            // The mode presets are rebuilt from scratch, so all previously read mode preset state
            // is lost.
            ModePrs.Clear();

            foreach (Mode.Mode.CodeId id in modes.LoadableModes)
            {
                ModePrs.Add(id, new ModePreset(id, _endianness, modes));
            }
        }

        /// <summary>
        /// Set the Presets from the incoming payload message 
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException(
                    "Preset: null payload data.");
            }

            // length should not < 4-byte
            if (data.Length - index < MIN_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException(
                    "Preset: invalid payload data length.");
            }

            // Payload layout is type, preset index, then the preset record starting with its
            // parameter code.
            Type type = (Type)data[index];

            int prsIndex = data[index + 1];

            switch (type)
            {
                case Type.Default:

                    // An out-of-range index is ignored silently rather than raising an error.
                    if (prsIndex < DEFAULT_PRS_NUM)
                    {
                        // index + 2 skips the type and index bytes, so the preset sees its
                        // parameter code first.
                        DefaultPrs[prsIndex].SetFromPayload(data, index + 2);
                    }

                    break;

                case Type.User:

                    if (prsIndex < USER_PRS_NUM)
                    {
                        UserPrs[prsIndex].SetFromPayload(data, index + 2);
                    }

                    break;

                case Type.Mode:
                  
                    // Modes that are not loadable have no entry, so their messages are ignored.
                    if(ModePrs.ContainsKey((Mode.Mode.CodeId)prsIndex) == true)
                    {                    
                        ModePrs[(Mode.Mode.CodeId)prsIndex].SetFromPayload(data, index + 2);
                    }

                    break;

                default:
                    // An unknown type byte raises an exception, whereas an unknown index is
                    // ignored.
                    throw new MsgPayloadDataException("Invalid preset type.");
            }
        }

        /// <summary>
        /// Sets parameter from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public void SetPresetValidFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException(
                    "Preset: null payload data.");
            }

            // length should not < 3-byte
            if (data.Length - index < VALID_MIN_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException(
                    "Preset: invalid payload data length.");
            }

            // The post-increments leave index on the valid byte.
            Type type = (Type)data[index++];
            int prsIndex = data[index++];

            switch (type)
            {
                case Type.Default:

                    if (prsIndex < DEFAULT_PRS_NUM)
                    {
                        DefaultPrs[prsIndex].SetPresetValidFromPayload(data, index);
                    }

                    break;

                case Type.User:

                    if (prsIndex < USER_PRS_NUM)
                    {
                        UserPrs[prsIndex].SetPresetValidFromPayload(data, index);
                    }

                    break;

                case Type.Mode:
                    
                    if(ModePrs.ContainsKey((Mode.Mode.CodeId)prsIndex) == true)
                    {
                        ModePrs[(Mode.Mode.CodeId)prsIndex].SetPresetValidFromPayload(data, index);
                    }

                    break;

                default:
                    throw new MsgPayloadDataException("Invalid preset type.");
            }
        }
    }
}
