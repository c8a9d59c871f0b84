/*
 * Holds one preset's mode parameters and fills them from payload messages one parameter at a time.
 * The first payload byte selects the parameter and the value starts at the byte after it. A
 * ModeFirst message sets ModeCode, and each later parameter message looks up that mode in the
 * shared Modes table. From it the parameter takes its editability, plus ranges or a values table
 * where it has them, before parsing its value. So the mode code has to arrive before the
 * parameters that depend on it.
 */
using System;

using SeldeVo.MTK952.Mode;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// Mode parameters. 
    /// </summary>
    public class ModeData : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Gets the HPF.
        /// </summary>
        /// <value>The HPF.</value>
        public ParamHPF HPF
        {
            get; private set;
        }

        /// <summary>Gets the LPF.</summary>
        /// <value>The LPF.</value>
        public ParamLPF LPF
        {
            get; private set;
        }

        /// <summary>Gets the preemphasis.</summary>
        /// <value>The preemphasis.</value>
        public ParamPreemphasis Preemphasis
        {
            get; private set;
        }

        /// <summary>Gets the peak dev.</summary>
        /// <value>The peak dev.</value>
        public ParamPeakDev ParamPeakDev
        {
            get; private set;
        }
        
        public ParamTsq Tsq
        {
            get; private set;
        }

        public ParamTsqDev TsqDev
        {
            get; private set;
        }
        /// <summary>
        /// Gets the compander.
        /// </summary>
        /// <value>The compander.</value>
        public ParamCompander Compander
        {
            get; private set;
        }
        /// <summary>
        /// Set only by a ModeFirst payload and holds the enum's zero value until then; it chooses
        /// which Modes.Data entry supplies the parameter definitions.
        /// </summary>
        public Mode.Mode.CodeId ModeCode
        {
            get; private set;
        }

        /// <summary>
        /// Shared mode table given to the constructor; it is read at parse time, so replacing it
        /// changes how later payloads are interpreted.
        /// </summary>
        public Mode.Modes Modes
        {
            get;set;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.Preset.ModeData"/> class.
        /// </summary>
        /// <param name="endianness">Endianness.</param>
        /// <param name="modes">Modes.</param>
        public ModeData(Endianness endianness, Modes modes)
            : base(endianness)
        {
            Modes = modes;

            // Each parameter object is created once here and later payloads update it in place
            // rather than replacing it.
            HPF = new ParamHPF(_endianness, false);
            LPF = new ParamLPF(_endianness, false);
            Preemphasis = new ParamPreemphasis(_endianness, false);

            ParamPeakDev = new ParamPeakDev(_endianness, false);

            // TSQ starts with its range selection Off, and the compander starts with
            // NR.D_DSP_NONE.
            Tsq = new ParamTsq(_endianness, false, ParamTsq.RangeSel.Off);
            TsqDev = new ParamTsqDev(_endianness, false);

            Compander = new ParamCompander(_endianness, NR.D_DSP_NONE);
        }

        /// <summary>
        /// Sets Mode parameter from incoming payload message.
        /// </summary>
        /// <param name="data">A byte array containing the command data.</param>
        /// <param name="index">The beginning location of the payload.</param>
        public virtual void SetFromPayload(byte[] data, int index)
        {
            // Example: with index 5 and data[5] holding the ModeHPF code, HPF parses its value
            // starting at data[6].
            Param param = (Param)data[index];

            try
            {
                index++;
                switch (param)
                {
                    case Param.ModeFirst:
                        ModeCode = (Mode.Mode.CodeId)data[index];
                        break;

                    case Param.ModeHPF:
                        // If the current ModeCode has no entry in Modes.Data, the value is dropped
                        // and HPF keeps its previous state; the other cases below do the same.
                        if (Modes.Data.ContainsKey(ModeCode))
                        {
                            // HPF and preemphasis take only editability from the mode definition,
                            // with no ranges or values table.
                            HPF.IsEditable = Modes.Data[ModeCode].Params[Mode.Param.Index.HP_FILTER].IsEditable;
                            HPF.SetFromPayload(data, index);
                        }
                        break;

                    case Param.ModeLPF:
                        if (Modes.Data.ContainsKey(ModeCode))
                        {
                            // The values table is set before parsing, so the payload byte is read
                            // against the current mode's table; the compander does the same.
                            LPF.ValuesTable = Modes.Data[ModeCode].Params[Mode.Param.Index.LP_FILTER].ValuesTable;
                            LPF.IsEditable = Modes.Data[ModeCode].Params[Mode.Param.Index.LP_FILTER].IsEditable;
                            LPF.SetFromPayload(data, index);
                        }
                        break;

                    case Param.ModePre:
                        if (Modes.Data.ContainsKey(ModeCode))
                        {
                            Preemphasis.IsEditable = Modes.Data[ModeCode].Params[Mode.Param.Index.PRE_EMPHASIS].IsEditable;
                            Preemphasis.SetFromPayload(data, index);
                        }
                        break;

                    case Param.ModeFmPeakDev:
                        if (Modes.Data.ContainsKey(ModeCode))
                        {
                            // Peak deviation, TSQ and TSQ deviation take the mode's ranges before
                            // parsing, so the incoming value is handled against the limits of the
                            // current mode.
                            ParamPeakDev.Ranges = Modes.Data[ModeCode].Params[Mode.Param.Index.PEAK_DEV].Ranges;
                            ParamPeakDev.IsEditable = Modes.Data[ModeCode].Params[Mode.Param.Index.PEAK_DEV].IsEditable;
                            ParamPeakDev.SetFromPayload(data, index);
                        }
                        break;

                    case Param.ModeTsq:
                        if (Modes.Data.ContainsKey(ModeCode))
                        {
                            Tsq.Ranges = Modes.Data[ModeCode].Params[Mode.Param.Index.TSQ].Ranges;
                            Tsq.IsEditable = Modes.Data[ModeCode].Params[Mode.Param.Index.TSQ].IsEditable;
                            Tsq.SetFromPayload(data, index);
                        }
                        break;

                    case Param.ModeTsqDev:
                        if (Modes.Data.ContainsKey(ModeCode))
                        {
                            TsqDev.Ranges = Modes.Data[ModeCode].Params[Mode.Param.Index.TSQ_DEV].Ranges;
                            TsqDev.IsEditable = Modes.Data[ModeCode].Params[Mode.Param.Index.TSQ_DEV].IsEditable;
                            TsqDev.SetFromPayload(data, index);
                        }
                        break;

                    case Param.ModeCompander:
                        if (Modes.Data.ContainsKey(ModeCode))
                        {
                            Compander.ValuesTable = Modes.Data[ModeCode].Params[Mode.Param.Index.COMPANDER].ValuesTable;
                            Compander.IsEditable = Modes.Data[ModeCode].Params[Mode.Param.Index.COMPANDER].IsEditable;
                            Compander.SetFromPayload(data, index);
                        }
                        break;

                    // Codes that are not mode parameters are ignored here.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Failures from the lookups and parsers are logged with the mode code and
                // parameter and are not rethrown, so the caller sees no exception.
                Norberio.Common.Log.TraceException(e, string.Format("Error on ModeData.SetFromPayload. ModeCode = {0}. Parameter: {1}.", ModeCode, param));
            }
        }
    }
}
