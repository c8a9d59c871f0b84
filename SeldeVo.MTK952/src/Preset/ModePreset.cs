using System;

using Norberio.Common.Exceptions;
using SeldeVo.MTK952.Mode;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// A preset that holds a header and mode filter data only.
    /// </summary>
    public class ModePreset : Preset, ISetFromPayload
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public ModeData ModeData { get; private set; }

        /// <summary>
        /// Gets the MTK952.Mode.
        /// </summary>
        /// <value>The MTK952.Mode.</value>
        public Mode.Mode.CodeId ModeCode
        {
            get; set;
        }
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.Preset.ModePreset"/> class.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="endianness">Endianness.</param>
        /// <param name="modes">Modes.</param>
        public ModePreset(Mode.Mode.CodeId code, Endianness endianness, Modes modes)
            : base(Type.Mode, (int)code, endianness)
        {
            // For mode presets the index equals the mode code, so PresetMgr can look them up by
            // code.
            ModeData = new ModeData(_endianness, modes);
            ModeCode = code;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.Preset.ModePreset"/> class.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="index">Index.</param>
        /// <param name="endianness">Endianness.</param>
        /// <param name="modes">Modes.</param>
        internal ModePreset(Type type, int index, Endianness endianness, Modes modes)
            : base(type, index, endianness)

        {
            ModeData = new ModeData(_endianness, modes);
        }

       
        /// <summary>
        /// Sets preset parameters from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public virtual void SetFromPayload(byte[] data, int index)
        {
            // The code byte is passed on unconsumed, because Header and ModeData each read it
            // again themselves.
            Param param = (Param)(data[index]);

            switch (param)
            {
                case Param.GeneralFirst:
                case Param.Flags:
                case Param.LockLoadFlags:
                    Header.SetFromPayload(data, index);
                    break;

                case Param.ModeFirst:
                case Param.ModeHPF:
                case Param.ModeLPF:
                case Param.ModePre:
                case Param.ModeFmPeakDev:
                case Param.ModeTsq:
                case Param.ModeTsqDev:
                case Param.ModeCompander:
                    ModeData.SetFromPayload(data, index);
                    break;
                default:
                    // Codes outside the header and mode groups are rejected, including transmitter
                    // data codes.
                    throw new MsgPayloadDataException("Invalid preset param code.");
            }
        }
    }
}
