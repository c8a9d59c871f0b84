/*
 * Builds a table of device modes, each holding nine default parameters, and updates it from
 * incoming protocol payloads. The constructor fills Data with one Mode per code, keyed by code. To
 * each mode it adds name, mono, compander, filter, pre-emphasis, peak deviation, TSQ and TSQ
 * deviation parameters. SetFromPayload reads a sub-command byte. A MODE_MEM payload writes one
 * parameter of one mode in place and then ties the PEAK_DEV and TSQ_DEV limits to each other. A
 * MODE_ENUM payload rebuilds LoadableModes from a 32-byte bit mask, and IsEnabled answers from the
 * list that the latest enumeration left behind.
 */
using System;
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MTK952.Mode
{
    /// <summary>
    /// Implements ISetFromPayload, so a caller passes a message payload and a start offset. The
    /// endianness goes to DeviceData, and the parameters built below receive the _endianness field
    /// that comes from that base rather than from this class.
    /// </summary>
    public class Modes : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Length of the MODE_ENUM bit mask that follows the sub-command byte. 32 bytes give 256
        /// bits, one per code, counted upward from ENS_ST.
        /// </summary>
        const int ENUM_PAYLOAD_SIZE = 32;
        public const int SERVICE_MODE_NUM = 15;

        /// <summary>
        /// Mode table keyed by code. This class never adds or removes entries after construction.
        /// SetFromPayload only changes parameter values and ranges inside existing entries.
        /// </summary>
        public Dictionary<Mode.CodeId, Mode> Data { get; private set; }

        /// <summary>
        /// Codes marked in the most recent MODE_ENUM bit mask, held in ascending bit order. The
        /// list is empty until the first enumeration arrives.
        /// </summary>
        internal List<Mode.CodeId> LoadableModes { get; private set; }

        private EnabledNR EnabledCompander { get; set; }

        /// <summary>
        /// Code and parameter index of the most recent MODE_MEM write. Both keep their enum
        /// defaults until the first such write.
        /// </summary>
        public Mode.CodeId LastReadModeCode { get; private set; }
        public Param.Index LastReadParamIndex { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="endianness"></param>
        public Modes(WDevice.Endianness endianness, EnabledNR enabledCompander)
            : base(endianness)
        {
            // Both collections are created here and their setters are private, so within this
            // class neither is ever null. LoadableModes starts empty and only a MODE_ENUM payload
            // fills it.
            Data = new Dictionary<Mode.CodeId, Mode>();
            LoadableModes = new List<Mode.CodeId>();

            EnabledCompander = enabledCompander;

            // One variable is reused for every block below. Each block assigns a new Mode before
            // adding parameters to it, so no two dictionary entries share an instance.
            Mode mode;

            // ENS_ST
            mode = new Mode(endianness, Mode.CodeId.ENS_ST);
            // Every block adds the same nine parameter indices in the same order, FIRST through
            // TSQ_DEV. SetFromPayload indexes PEAK_DEV and TSQ_DEV directly for any mode whose
            // parameter it writes, so a new block must include both.
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENS-Wisy Stereo"));            
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, false, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENS));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            // In every block the LP_FILTER default is the last value in its allowed list, here
            // 15000. When changing a mode's list, the default has followed its final entry so far.
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 15000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            // Fixed peak deviation: Min, Max and the default are all 48000, Step is 0 and the
            // editable flag is false. Because of that flag, SetFromPayload skips the link that
            // raises PEAK_DEV's lower bound from TSQ_DEV for this mode.
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 48000, isEditable: false, new Param.Range{ Min = 48000, Max=48000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 0, false));
            // TSQ_DEV gets a one-element range list pinned at 0, with the editable flag false. The
            // stereo blocks and OVL use this same pinned-zero shape.
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, false, new List<Param.Range>() { new Param.Range { Min = 0, Max = 0, Step = 0 } }));
            // Dictionary.Add throws ArgumentException when a key is added twice, so each block
            // must use a code no other block uses.
            Data.Add(mode.Code, mode);

            // ENR_ST
            mode = new Mode(endianness, Mode.CodeId.ENR_ST);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENR-Wisy Stereo"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, false, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 15000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000 }));
            // ENR_ST differs from ENS_ST only in its name, its compander and a pre-emphasis of 50
            // instead of 0.
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 50));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 48000, isEditable: false, new Param.Range { Min = 48000, Max=48000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 0, false));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, false, new List<Param.Range>() { new Param.Range { Min = 0, Max = 0, Step = 0 } }));
            Data.Add(mode.Code, mode);
            
            // ENL_ST
            mode = new Mode(endianness, Mode.CodeId.ENL_ST);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENS Wisy St L.L."));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, false, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENS));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            // ENL_ST tops its LP_FILTER list at 15001 rather than 15000, and its default follows
            // that last entry as in the other blocks.
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 15001, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15001 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 48000, isEditable: false, new Param.Range { Min = 48000, Max=48000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 0, false));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, false, new List<Param.Range>() { new Param.Range { Min = 0, Max = 0, Step = 0 } }));
            Data.Add(mode.Code, mode);

            // EVO-ST
            mode = new Mode(endianness, Mode.CodeId.EVO_ST);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "EVO Stereo"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, false, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_EVO));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 15000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 48000, isEditable: false, new Param.Range { Min = 48000, Max=48000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 0, false));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, false, new List<Param.Range>() { new Param.Range { Min = 0, Max = 0, Step = 0 } }));
            Data.Add(mode.Code, mode);

            // SR_ST
            mode = new Mode(endianness, Mode.CodeId.SR_ST);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "SR Stereo"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, false, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_SR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 15000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 48000, isEditable: false, new Param.Range { Min = 48000, Max=48000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 0, false));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, false, new List<Param.Range>() { new Param.Range { Min = 0, Max = 0, Step = 0 } }));
            Data.Add(mode.Code, mode);

            // ENS mode.
            mode = new Mode(endianness, Mode.CodeId.ENS);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENS-Wisy"));
            // From this block on, MONO is built with true as its first argument. The five
            // stereo-coded blocks above pass false.
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENS));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            // The mono blocks of this group add 20000 as the top LP entry, so their default is
            // 20000 rather than the stereo blocks' 15000.
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 56000, isEditable: false, new Param.Range { Min = 56000, Max=56000, Step=0}));
            // High-range TSQ with a default of 32789 and the second argument false. EVO, SEN and
            // SEN_d0 below use 32768 instead.
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));            
            // Editable TSQ_DEV whose single range runs from 0 to 2600, with Step equal to Max.
            // Every editable TSQ_DEV in this constructor uses this shape: Min 0, and Step equal to
            // Max.
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2600, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2600, Step=2600} }));
            Data.Add(mode.Code, mode);

            // ENS-NB mode.
            mode = new Mode(endianness, Mode.CodeId.ENS_NB);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENS-NB-Wisy"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENS));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 15001, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15001 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 36000, isEditable: false, new Param.Range { Min = 36000, Max=36000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2000, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2000, Step=2000} }));
            Data.Add(mode.Code, mode);

            // ENR mode.
            mode = new Mode(endianness, Mode.CodeId.ENR);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENR-Wisy"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 50));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 56000, isEditable: false, new Param.Range { Min = 56000, Max=56000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2600, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2600, Step=2600} }));
            Data.Add(mode.Code, mode);

            // ENC mode.
            mode = new Mode(endianness, Mode.CodeId.ENC);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENC-Wisy"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENR_C));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 12));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 56000, isEditable: false, new Param.Range { Min = 56000, Max=56000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2600, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2600, Step=2600} }));
            Data.Add(mode.Code, mode);

            // JNR mode.
            mode = new Mode(endianness, Mode.CodeId.JNR);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "JNR-Wisy"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 50));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 46000, isEditable: false, new Param.Range { Min = 46000, Max=46000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2000, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2000, Step=2000} }));
            Data.Add(mode.Code, mode);

            // JNC mode.
            mode = new Mode(endianness, Mode.CodeId.JNC);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "JNC-Wisy"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENR_C));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 12));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 46000, isEditable: false, new Param.Range { Min = 46000, Max=46000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2000, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2000, Step=2000} }));
            Data.Add(mode.Code, mode);

            // ENS-IFB mode.
            mode = new Mode(endianness, Mode.CodeId.ENS_IFB);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "ENS-IFB-Wisy"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENS));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            // ENS_IFB, IFB and OVL are the only modes whose LP_FILTER list stops at 12000.
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 12000, true, new int[] { 3000, 4000, 6000, 7000, 12000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 40000, isEditable: false, new Param.Range { Min = 40000, Max=40000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 19000, false, ParamTsq.RangeSel.High));            
            // The default is 0 inside a 0 to 3500 range. In the ENS-family blocks above, the
            // TSQ_DEV default equals the range's Max instead.
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=3500, Step=3500} }));
            Data.Add(mode.Code, mode);

            // IFB mode.
            mode = new Mode(endianness, Mode.CodeId.IFB);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "IFB-Wisy"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 12000, true, new int[] { 3000, 4000, 6000, 7000, 12000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 75));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 40000, isEditable: false, new Param.Range { Min = 40000, Max=40000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 19000, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=3500, Step=3500} }));
            Data.Add(mode.Code, mode);

            // EVO mode.
            mode = new Mode(endianness, Mode.CodeId.EVO);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "EVO"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_EVO));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 48000, isEditable: false, new Param.Range { Min = 48000, Max=48000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32768, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2600, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2600, Step=2600} }));
            Data.Add(mode.Code, mode);

            // SEN mode.
            mode = new Mode(endianness, Mode.CodeId.SEN);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "SEN"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_SEN));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 50));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 56000, isEditable: false, new Param.Range { Min = 56000, Max=56000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32768, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2600, Step=2600} }));
            Data.Add(mode.Code, mode);

            // SEN-d0 mode.
            mode = new Mode(endianness, Mode.CodeId.SEN_d0);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "SEN-d0"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_SEN));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 56000, isEditable: false, new Param.Range { Min = 56000, Max=56000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32768, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, true, new List<Param.Range>() { new Param.Range { Min = 0, Max=2600, Step=2600} }));
            Data.Add(mode.Code, mode);

            //NONE_d50 mode.
            mode = new Mode(endianness, Mode.CodeId.NONE_d50);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "NONE-d50"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_NONE));
            // The two NONE modes are the only ones with a high-pass default of 20. The COM, AFDMA
            // and MOTO-ZDF blocks use 300, and all others use 0.
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 20));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 20000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000, 20000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 50));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 75000, isEditable: false, new Param.Range { Min = 75000, Max=75000, Step=0}));
            // TSQ's second argument is true here and in every later block except AFDMA and OVL.
            // All earlier blocks pass false.
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, true, ParamTsq.RangeSel.High));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 2600, Step = 2600 } }));
            Data.Add(mode.Code, mode);

            //NONE_d75 mode.
            mode = new Mode(endianness, Mode.CodeId.NONE_d75);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "NONE-d75"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_NONE));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 20));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 15000, true, new int[] { 3000, 4000, 6000, 7000, 12000, 15000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 75));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 75000, isEditable: false, new Param.Range { Min = 75000, Max=75000, Step=0}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, true, ParamTsq.RangeSel.High));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 2600, Step = 2600 } }));
            Data.Add(mode.Code, mode);

            //COM-Wisy 50K mode.
            mode = new Mode(endianness, Mode.CodeId.COM_WISY_50K);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "COM-Wisy 50K"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            // This is the only block that gives ParamCompander an explicit list of choices,
            // D_DSP_NONE and D_DSP_NR, with D_DSP_NR as the default. Every other block passes a
            // single compander value.
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_NR, new List<NR>() { NR.D_DSP_NONE, NR.D_DSP_NR }));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 7000, true, new int[] { 3000, 4000,  6000, 7000 }));
            // The extra true argument to ParamPreemphasis appears only in the four COM-Wisy
            // blocks.
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0, true));
            // Editable peak deviation: Min 2000, Max equal to the default, Step 100. All six
            // editable PEAK_DEV entries share this shape. The 2000 floor matches the lower limit
            // SetFromPayload reapplies when TSQ_DEV changes, so a TSQ_DEV of 1000 leaves Min at
            // 2000.
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 8000, isEditable: true, new Param.Range { Min = 2000, Max = 8000, Step = 100 }));
            // The TSQ default here is the fractional 131.8 with RangeSel.Low. Every block that
            // selects the low range also passes true as the second argument.
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 131.8, true, ParamTsq.RangeSel.Low));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 1000, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 1000, Step = 1000 } }));
            Data.Add(mode.Code, mode);

            // COM-ENS 50K
            mode = new Mode(endianness, Mode.CodeId.COM_ENS_50K);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "COM-ENS-50K"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENS));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 6000, true, new int[] { 3000, 4000, 6000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 8500, isEditable: true, new Param.Range { Min = 2000, Max = 8500, Step = 100 }));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 131.8, true, ParamTsq.RangeSel.Low));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 700, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 700, Step = 700 } }));
            Data.Add(mode.Code, mode);

            // COM-ENS 12K5
            mode = new Mode(endianness, Mode.CodeId.COM_ENS_12K5);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "COM-ENS-12K5"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_ENS));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 3000, true, new int[] { 3000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 4000, isEditable: true, new Param.Range { Min = 2000, Max = 4000, Step = 100 }));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 131.8, true, ParamTsq.RangeSel.Low));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 350, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 350, Step = 350 } }));
            Data.Add(mode.Code, mode);

            // AFDMA
            mode = new Mode(endianness, Mode.CodeId.AFDMA);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "3ch-IFB"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_AFDMA));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 7000, true, new int[] { 3000, 4000, 6000, 7000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 56000, isEditable: false, new Param.Range { Min = 56000, Max = 56000, Step = 0 }));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 2600, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 2600, Step = 2600 } }));
            Data.Add(mode.Code, mode);

            // COM WISY 25K
            mode = new Mode(endianness, Mode.CodeId.COM_WISY_25K);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "COM-Wisy 25K"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_NR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 4000, true, new int[] { 3000, 4000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0, true));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 4500, isEditable: true, new Param.Range { Min = 2000, Max = 4500, Step = 100 }));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 131.8, true, ParamTsq.RangeSel.Low));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 700, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 700, Step = 700 } }));
            Data.Add(mode.Code, mode);

            // COM WISY 20K
            mode = new Mode(endianness, Mode.CodeId.COM_WISY_20K);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "COM-Wisy 20K"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_NR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 4000, true, new int[] { 3000, 4000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0, true));
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 4000, isEditable: true, new Param.Range { Min = 2000, Max = 4000, Step = 100 }));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 131.8, true, ParamTsq.RangeSel.Low));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 700, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 700, Step = 700 } }));
            Data.Add(mode.Code, mode);

            // COM WISY 12K5
            mode = new Mode(endianness, Mode.CodeId.COM_WISY_12K5);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "COM-Wisy 12k5"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_NR));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 3000, true, new int[] { 3000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 0, true));
            // The narrowest editable peak-deviation range in the table: 2000 to 2300 in steps of
            // 100.
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 2300, isEditable: true, new Param.Range { Min = 2000, Max = 2300, Step = 100 }));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 131.8, true, ParamTsq.RangeSel.Low));
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 350, true, new List<Param.Range>() { new Param.Range { Min = 0, Max = 350, Step = 350 } }));
            Data.Add(mode.Code, mode);

            // MOTO-ZDF
            mode = new Mode(endianness, Mode.CodeId.MOTO_ZDF);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "MOTO-ZDF"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_NONE));
            // MOTO-ZDF is the only block that marks its high-pass and low-pass filters as not
            // editable. Its peak deviation and TSQ deviation are also built not editable.
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 300, isEditable: false));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 4000, isEditable: false, new int[] { 3000, 4000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 100));
            // Though not editable, this peak deviation keeps a 2000 to 4000 range with Step 100,
            // rather than the pinned Min-equals-Max shape of other fixed entries. OVL below does
            // the same.
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 4000, isEditable: false, new Param.Range { Min = 2000, Max = 4000, Step = 100 }));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 123, true, ParamTsq.RangeSel.Low));
            // This is the only TSQ_DEV pinned at a non-zero value: 500 for both Min and Max, with
            // Step 0.
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 500, isEditable: false, new List<Param.Range>() { new Param.Range { Min = 500, Max = 500, Step = 0 } }));
            Data.Add(mode.Code, mode);
            
            // OVL
            mode = new Mode(endianness, Mode.CodeId.OVL);
            mode.Params.Add(Param.Index.FIRST, new ParamName(_endianness, "OVL"));
            mode.Params.Add(Param.Index.MONO, new ParamMono(_endianness, true, false));
            mode.Params.Add(Param.Index.COMPANDER, new ParamCompander(_endianness, NR.D_DSP_OVL));
            mode.Params.Add(Param.Index.HP_FILTER, new ParamHPF(_endianness, 0));
            mode.Params.Add(Param.Index.LP_FILTER, new ParamLPF(_endianness, 12000, true, new int[] { 3000, 4000, 6000, 7000, 12000 }));
            mode.Params.Add(Param.Index.PRE_EMPHASIS, new ParamPreemphasis(_endianness, 50));
            // Not editable, with a 2000 to 56000 range. SetFromPayload therefore never raises this
            // Min from TSQ_DEV.
            mode.Params.Add(Param.Index.PEAK_DEV, new ParamPeakDev(_endianness, 56000, isEditable: false, new Param.Range { Min = 2000, Max=56000, Step=100}));
            mode.Params.Add(Param.Index.TSQ, new ParamTsq(_endianness, 32789, false, ParamTsq.RangeSel.High));            
            mode.Params.Add(Param.Index.TSQ_DEV, new ParamTsqDev(_endianness, 0, false, new List<Param.Range>() { new Param.Range { Min=0, Max=0, Step=0} }));
            Data.Add(mode.Code, mode);
        }

        /// <summary>
        /// Set properties from the message payload
        /// </summary>
        /// <param name="data">the payload</param>
        /// <param name="index">payload index</param>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                // A null payload is reported with the same exception type as a payload that is too
                // short.
                throw new MsgPayloadSizeException("Mode: null payload data.");
            }

            // At least one byte must remain at index for the sub-command. An index past the end
            // gives a negative difference and also throws here.
            if (data.Length - index < 1)
            {
                throw new MsgPayloadSizeException("Mode: invalid payload size.");
            }

            // The byte at index selects the action. Any value other than MODE_MEM and MODE_ENUM
            // matches no case, so the method returns without changing any state.
            NETv2Msg.SubCmd subCmd = (NETv2Msg.SubCmd)data[index];
            switch (subCmd)
            {
                case NETv2Msg.SubCmd.MODE_MEM:
                    // Steps past the sub-command so that index points at the mode code.
                    index++;
                    // At least three bytes must follow the sub-command: the mode code, the
                    // parameter index and at least one value byte. For example, a 4-byte payload
                    // read from 0 leaves 3 and passes, while a 3-byte payload leaves 2 and throws.
                    if (data.Length - index <= 2)
                    {
                        throw new MsgPayloadSizeException("Mode: invalid payload size.");
                    }

                    // Mode code.
                    Mode.CodeId code = (Mode.CodeId)data[index];

                    // Param index.
                    Param.Index paramIndex = (Param.Index)data[index + 1];

                    // A code with no entry in the table built by the constructor is rejected with
                    // a plain Exception, not a size exception.
                    if (Data.ContainsKey(code))
                    {
                        // Only an upper bound against Param.Index.NUM is checked before the
                        // parameter is looked up.
                        if ((int)paramIndex < (int)Param.Index.NUM)
                        {
                            // These are recorded before the parameter parses its bytes. If that
                            // parsing throws, they still name the code and index of the failed
                            // write.
                            this.LastReadModeCode = code;
                            this.LastReadParamIndex = paramIndex;
                            
                            // The parameter decodes its own value from the bytes after the code
                            // and index bytes. The mode's other parameters change only through the
                            // range adjustments below.
                            this.Data[code].Params[paramIndex].SetFromPayload(data, index + 2);

                            // PEAK_DEV lower range equal to or higher than TSQ_DEV upper range.
                            if (paramIndex == Param.Index.TSQ_DEV)
                            {
                                // The link applies only where PEAK_DEV was built editable, which
                                // is the six COM blocks. There, PEAK_DEV's lower bound is raised
                                // to the new TSQ deviation but never set below 2000.
                                if (this.Data[code].Params[Param.Index.PEAK_DEV].IsEditable)
                                {
                                    // Value is converted through Convert.ChangeType, so it must
                                    // hold something convertible to double. A null value or a
                                    // non-convertible value throws InvalidCastException.
                                    double tsqDev = (double)Convert.ChangeType(
                                        this.Data[code].Params[paramIndex].Value, // Tsq dev.
                                        typeof(double)
                                    );
                                    // Example: a TSQ_DEV of 2600 sets Min to 2600, and one of 700
                                    // sets it to 2000. The int cast truncates fractions, so 2600.9
                                    // becomes 2600. The range's Max is not touched.
                                    this.Data[code].Params[Param.Index.PEAK_DEV].Ranges[0].Min
                                        = (int)Math.Max(tsqDev, 2000);
                                }
                            }
                            // TSQ_DEV upper range equal to or lesser than PEAK_DEV upper range.
                            else if(paramIndex==Param.Index.PEAK_DEV)
                            {
                                // This runs only when TSQ_DEV has a second range. As built in the
                                // constructor, every TSQ_DEV list holds one range, so nothing
                                // changes here until that list gains a second entry.
                                if (this.Data[code].Params[Param.Index.TSQ_DEV].Ranges.Count > 1)
                                {
                                    double peakDev = (double)Convert.ChangeType(
                                        this.Data[code].Params[paramIndex].Value, // Peak dev.
                                        typeof(double)
                                    );
                                    // Caps the second range's upper bound at the new peak
                                    // deviation, never above 5000. A PEAK_DEV of 8000 gives 5000,
                                    // and one of 4000 gives 4000. The first range is left
                                    // unchanged.
                                    this.Data[code].Params[Param.Index.TSQ_DEV].Ranges[1].Max
                                        = (int)Math.Min(peakDev, 5000);
                                }
                            }
                        }
                        else
                        {
                            // An index at or above NUM throws a plain Exception rather than
                            // MsgPayloadSizeException, so a handler that catches only size errors
                            // will not see it.
                            throw new Exception(string.Format("Mode: invalid param index: {0}.", paramIndex));
                        }
                    }
                    else
                    {
                        // The code is printed as at least two hex digits, so code 31 yields the
                        // message ending in 0x1F.
                        throw new Exception($"Mode: invalid mode index: 0x{(int)code:X2}");
                    }

                    break;
                // The braces give this case's mode variable its own scope, separate from the
                // MODE_MEM locals that share the switch block.
                case NETv2Msg.SubCmd.MODE_ENUM: // When enumerate a group,
                {
                    index++; // sub cmd.
                    // The bit mask must fill the rest of the payload exactly: 32 bytes after the
                    // sub-command, so a payload read from 0 must be 33 bytes long. Shorter and
                    // longer payloads both throw.
                    if (data.Length - index != ENUM_PAYLOAD_SIZE)
                    {
                        throw new MsgPayloadSizeException("Mode: invalid payload size.");
                    }

                    // Modes.
                    SeldeVo.MTK952.Mode.Mode.CodeId mode = Mode.CodeId.ENS_ST;
                    // The list is cleared only after the size check passes, so a rejected payload
                    // keeps the previous enumeration. A valid one replaces the list rather than
                    // adding to it.
                    LoadableModes.Clear();
                    // Bytes are read in order and bits least significant first, each bit standing
                    // for the next code counting up from ENS_ST. Bit j of byte i maps to ENS_ST
                    // plus 8*i + j. For example, a first byte of 0x05 marks ENS_ST and ENS_ST + 2,
                    // and bit 0 of the second byte marks ENS_ST + 8.
                    for (int i = 0; i < ENUM_PAYLOAD_SIZE; i++)
                    {
                        // bit check.
                        for (int j = 0; j < 8; j++)
                        {
                            int mask = 1 << j;
                            // A set bit adds the current code without checking it against Data, so
                            // the list may hold codes that have no table entry.
                            if ((data[index+i] & mask) == mask)
                            {
                                LoadableModes.Add(mode);
                            }

                            // The code advances for every bit, set or not, so a bit's position
                            // alone decides which code it stands for.
                            mode++;
                        }
                    }

                    break;
                }
            }
        }

		/// <summary>
		/// Mode can be enabled/disabled.
		/// </summary>
		/// <param name="code">mode code</param>
		/// <returns>true: enabled, false: disabled</returns>
		public bool IsEnabled(Mode.CodeId code)
		{
            bool enabled = false;

            // Answers only from the latest MODE_ENUM. Before one has been received the list is
            // empty and every code gives false. The lookup is a linear search over the list.
            if (LoadableModes.Contains(code))
            {
                enabled = true;
            }

            return enabled;
		}
	}
}
