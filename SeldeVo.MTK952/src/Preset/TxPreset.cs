using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo.MTK952.Mode;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    public class TxPreset : ModePreset
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public Data Data { get; private set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.Preset.TxPreset"/> class.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="index">Index.</param>
        /// <param name="endianness">Endianness.</param>
        /// <param name="modes">Modes.</param>
        public TxPreset(Type type, int index, Endianness endianness, Modes modes)
            : base(type, index, endianness, modes)
        {
            Data = new Data(_endianness, modes);
        }

        /// <summary>
        /// Sets preset parameters from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public override void SetFromPayload(byte[] data, int index)
        {
            // Header and mode codes go to ModePreset. Transmitter settings go to Data.
            Param param = (Param)(data[index]);

            switch (param)
            {
                case Param.GeneralFirst:
                case Param.Flags:
                case Param.LockLoadFlags:
                    base.SetFromPayload(data, index);
                    break;

                case Param.ModeFirst:
                    base.SetFromPayload(data, index);
                    // The preset's ModeCode is kept in step with the mode just parsed.
                    ModeCode = ModeData.ModeCode;
                    break;
                case Param.ModeHPF:
                case Param.ModeLPF:
                case Param.ModePre:
                case Param.ModeFmPeakDev:
                case Param.ModeTsq:
                case Param.ModeTsqDev:
                    base.SetFromPayload(data, index);
                    break;

                case Param.ModeCompander:
                    // The compander is treated as the last record of a preset read, so PresetRead
                    // fires after it is parsed. If it arrives early, the event fires before the
                    // other records.
                    base.SetFromPayload(data, index);
                    OnPresetRead();
                    break;

                case Param.ConfigFirst:
                case Param.DpyBr:
                case Param.DpyTimeout:
                case Param.PwrOnStartup:
                case Param.RfFirst:
                case Param.Ch:
                case Param.Pwr:
                case Param.ExtAttEn:
                case Param.TxMode:
                case Param.AudioFirst:
                case Param.EqLpGain:
                case Param.EqLpFreq:
                case Param.EqMidGain:
                case Param.EqMidFreq:
                case Param.EqMidQ:
                case Param.EqHpGain:
                case Param.EqHpFreq:
                case Param.AudioInAnalogGainL:
                case Param.AudioInAnalogGainR:
                case Param.AudioInDigitalGainL:
                case Param.AudioInDigitalGainR:
                case Param.AudioModGain:
                case Param.AudioInSel:
                case Param.AudioModSource:
                case Param.AudioLRLinked:
                case Param.Receiver:
                    Data.SetFromPayload(data, index);
                    break;

                default:
                    throw new MsgPayloadDataException("Invalid preset param code.");
            }
        }

        /// <summary>
        /// Sets the preset valid from payload.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public override void SetPresetValidFromPayload(byte[] data, int index)
        {
            // The earlier state is captured so that only a valid-to-invalid change triggers a
            // reset.
            bool prevValid = IsValid;

            base.SetPresetValidFromPayload(data, index);

            // If preset state changed to invalid, then reset header and data
            if ((prevValid == true) && (IsValid == false))
            {
                // The header and data return to their defaults. Flags.IsValid and ModeData are
                // left untouched.
                Header.Reset();
                Data.Reset();
            }
        }

        public void Save(string fname)
        {

        }

        public void Load(string fname)
        {

        }
    }
}
