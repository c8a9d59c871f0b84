/*
 * Models the settings of one audio mode as typed parameters, each decoded from a device byte
 * payload at a given offset and checked against a table of allowed values or a list of numeric
 * ranges. A subclass constructor first lets the base store endianness, default and editability,
 * then its Init sets the display name, data type, control kind and limits, so Init may read
 * IsEditable and Default. SetFromPayload checks how many bytes remain, reorders multi-byte fields
 * for the device endianness, decodes, validates through CheckTabValue or CheckRangeValue, and
 * stores Value (and TabIndex for tables). A short payload raises MsgPayloadSizeException and a
 * disallowed value raises a plain Exception. Mode pairs a mode code with parameters keyed by
 * Param.Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;

namespace SeldeVo.MTK952.Mode
{
    /// <summary>
    /// Base for one mode parameter; subclasses fill the metadata in their own Init after this
    /// constructor has run.
    /// </summary>
    public abstract class Param : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Tells which validation applies: Table uses ValuesTable and TabIndex, Ranges uses Ranges,
        /// and None skips range checking.
        /// </summary>
        public enum DataControl
        {
            None,
            Table,
            Ranges
        }

        /// <summary>
        /// Keys for Mode.Params; entries count up from NAME = 0, so TSQ_DEV is 8.
        /// </summary>
        public enum Index
        {
            /// <summary>
            /// FIRST may refer to NAME before NAME is declared because C# resolves enum members by
            /// value, so FIRST is 0.
            /// </summary>
            FIRST        = NAME,
            NAME         = 0,
            MONO         = NAME + 1,
            COMPANDER    = MONO + 1,
            HP_FILTER    = COMPANDER + 1,
            LP_FILTER    = HP_FILTER + 1,
        	PRE_EMPHASIS = LP_FILTER + 1,
        	PEAK_DEV     = PRE_EMPHASIS + 1,
        	TSQ          = PEAK_DEV + 1,
        	TSQ_DEV      = TSQ + 1,
            /// <summary>
            /// NUM is one past the last key (9) and gives the number of parameter slots.
            /// </summary>
            NUM          = TSQ_DEV + 1
        };

        /// <summary>
        /// Bounds are held as object and converted to double when checked, so int and double limits
        /// can share one list.
        /// </summary>
        public class Range
        {
            public object Min { get; internal set; }
            public object Max { get; internal set; }
            public object Step { get; internal set; }
        }

        public string Name { get; internal set; }
        public object Value { get; internal set; }
        public object Default { get; internal set; }
        public bool IsEditable { get; set; }
        /// <summary>
        /// Left null by the base and set by subclasses; CheckRangeValue walks it only when Control
        /// is Ranges.
        /// </summary>
        public List<Range> Ranges;
        public Type DataType { get; internal set; }
        public DataControl Control { get; internal set; }
        /// <summary>
        /// Allowed values in order; the position of a match becomes TabIndex.
        /// </summary>
        public object[] ValuesTable { get; internal set; }
        /// <summary>
        /// Set only after a successful table lookup; a rejected payload leaves the earlier index in
        /// place.
        /// </summary>
        public int TabIndex { get; internal set; }

        /// <summary>
        /// Value starts equal to the default; several subclass Init methods overwrite Value
        /// afterwards while Default keeps what was passed.
        /// </summary>
        internal Param(WDevice.Endianness endianness, object def, bool isEditable) : base(endianness)
        {
            IsEditable = isEditable;
            Default = def;
            Value = def;
        }

        /// <summary>
        /// With no default, Default and Value start as null.
        /// </summary>
        internal Param(WDevice.Endianness endianness, bool isEditable) : this(endianness, null, isEditable)
        { 
        }

        /// <summary>
        /// Base version reads nothing and leaves the parameter unchanged.
        /// </summary>
        public virtual void SetFromPayload(byte[] data, int index)
        {
        }

        /// <summary>
        /// Returns the position of the first table entry numerically equal to value, or -1 when
        /// Control is not Table or nothing matches.
        /// </summary>
        public int CheckTabValue(object value)
        {
            int idx = -1;
            if (Control == DataControl.Table)
            {
                // Both sides are converted to double so that a UInt16 from a payload can match
                // boxed int table entries; for example 120 matches entry 5 of the HP filter table.
                double val = (double)Convert.ChangeType(value, typeof(double));
                for (int i = 0; i < ValuesTable.Length; i++)
                {
                    if (val == (double)Convert.ChangeType(ValuesTable[i], typeof(double)))
                    {
                        idx = i;
                        break;
                    }
                }
            }

            return idx;
        }

        /// <summary>
        /// Returns true when Control is not Ranges; otherwise true only if value falls inside some
        /// range and lies on its step grid.
        /// </summary>
        public bool CheckRangeValue(object value)
        {
            bool check = false;

            if (Control == DataControl.Ranges)
            {
                // Value, bounds and step are all scaled by ten so a 0.1 step becomes 1 and the
                // remainder test works on tenths.
                double val = ((double)Convert.ChangeType(value, typeof(double))) * 10;
                foreach (Range r in Ranges)
                {
                    double min = (double)Convert.ChangeType(r.Min, typeof(double)) * 10;
                    double max = (double)Convert.ChangeType(r.Max, typeof(double)) * 10;
                    double step = (double)Convert.ChangeType(r.Step, typeof(double)) * 10;
                    // Ranges are tried in list order and the first one that accepts ends the
                    // search; a value outside every range gives false.
                    if (val >= min && val <= max)
                    {
                        // A range whose Min equals Max is a single allowed point, so its Step,
                        // often 0, is never used as a divisor.
                        if (max > min)
                        {
                            // The remainder is taken from zero, not from Min: with step 1, 500 (50
                            // scaled) gives 500 % 10 = 0 and passes, while a step of 0.5 would
                            // accept any whole or half value.
                            if (val % step == 0)
                            {
                                check = true;
                                break;
                            }
                        }
                        else
                        {
                            check = true;
                        }
                    }
                }
            }
            else
            {
                // Parameters without range control accept any value.
                check = true;
            }

            return check;
        }
    }

    /// <summary>
    /// Mode name parameter; its Value is a Name buffer of NAME_SIZE bytes that decodes its own
    /// bytes.
    /// </summary>
    public class ParamName : Param
    {
        /// <summary>
        /// Number of payload bytes the name occupies from the start offset.
        /// </summary>
        public const int NAME_SIZE = 16;

        private void Init()
        {
            Name = "Name";
            DataType = typeof(string);
            Control = DataControl.None;
            // Replaces the default passed to the constructor, so Value is always a Name object
            // here while Default keeps the given string.
            Value = new Name(NAME_SIZE);
        }

        internal ParamName(WDevice.Endianness endianness, string def, bool isEditable = false) : base(endianness, def, isEditable)
        {
            Init();
        }

        internal ParamName(WDevice.Endianness endianness, bool isEditable) : base(endianness, isEditable)
        {
            Init();
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            // At least NAME_SIZE bytes must remain after index before the Name buffer reads them.
            if ((data.Length - index) < NAME_SIZE)
            {
                throw new MsgPayloadSizeException("Mode - name: invalid payload size.");
            }

            ((Name)Value).SetFromPayload(data, index);
        }
    }

    /// <summary>
    /// Mono/stereo flag read from a single byte.
    /// </summary>
    public class ParamMono : Param
    {
        private void Init()
        {
            Name = "Mono/Stereo";
            DataType = typeof(bool);
            Control = DataControl.None;
        }

        internal ParamMono(WDevice.Endianness endianness, object def, bool isEditable) : base(endianness, def, isEditable)
        {
            Init();
        }

        internal ParamMono(WDevice.Endianness endianness, bool isEditable) : base(endianness, isEditable)
        {
            Init();
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            if ((data.Length - index) < 1)
            {
                throw new MsgPayloadSizeException("Mode - mono: invalid payload size.");
            }
            // Any nonzero byte gives true, and only 0x00 gives false.
            Value = (data[index] != 0x00);
        }
    }

    /// <summary>
    /// Compander setting; IsEditable is true only when a table of allowed values is supplied.
    /// </summary>
    public class ParamCompander : Param
    {
        private void Init(List<NR> table)
        {
            Name = "Compander";
            DataType = typeof(NR);
            Control = DataControl.Table;
            // Without a table, ValuesTable stays null and SetFromPayload stores any byte without a
            // lookup, although Control is still Table.
            if (table != null)
            {
                object[] vals = new object[table.Count];
                for (int i = 0; i < table.Count; i++)
                {
                    vals[i] = table[i];
                }
                ValuesTable = vals;
            }
        }

        internal ParamCompander(WDevice.Endianness endianness, NR def, List<NR> table = null) : base(endianness, def, (table != null))
        {
            Init(table);
        } 

        public override void SetFromPayload(byte[] data, int index)
        {
            if ((data.Length - index) < 1)
            {
                throw new MsgPayloadSizeException("Mode - compander: invalid payload size.");
            }

            // The byte is cast to NR and stored before the lookup, so an exception below is raised
            // with the new code already in Value.
            Value = ((NR)data[index]);
            // Only a supplied table restricts the code; a match sets TabIndex to its position.
            if (ValuesTable != null)
            {
                int idx = CheckTabValue(Value);
                if (idx == -1)
                {
                    throw new Exception(string.Format("Mode - compander: invalid value: 0x{0:X2}.", Value));
                }
                else
                {
                    TabIndex = idx;
                }
            }
        }
    }

    /// <summary>
    /// High-pass filter cutoff in Hz, chosen from a fixed table of nine frequencies.
    /// </summary>
    public class ParamHPF : Param
    {
        private void Init()
        {
            Name = "HP filter";
            DataType = typeof(int);
            Control = DataControl.Table;
            // Entries are stored as boxed int; CheckTabValue compares them to the decoded UInt16
            // as doubles.
            ValuesTable = new object[9];
            for (int i = 0; i < ValuesTable.Length; i++)
            {
                ValuesTable[i] = 0;
            }
            ValuesTable[0] = 0;
            ValuesTable[1] = 20;
            ValuesTable[2] = 40;
            ValuesTable[3] = 60;
            ValuesTable[4] = 80;
            ValuesTable[5] = 120;
            ValuesTable[6] = 170;
            ValuesTable[7] = 250;
            ValuesTable[8] = 300;
            // Value becomes the first entry, 0, whatever default was passed; Default still holds
            // the given value.
            Value = ValuesTable[0];
        }

        internal ParamHPF(WDevice.Endianness endianness, int def, bool isEditable = false) : base(endianness, def, isEditable)
        {
            Init();
        }

        internal ParamHPF(WDevice.Endianness endianness, bool isEditable) : base(endianness, isEditable)
        {
            Init();
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            if ((data.Length - index) < 2)
            {
                throw new MsgPayloadSizeException("Mode - HP filter: invalid payload size.");
            }

            // The two bytes are swapped in place in the caller's buffer, so decoding the same
            // bytes twice would swap them back.
            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index, 2);
            }
            // BitConverter reads in host byte order, which is why the swap above depends on the
            // device endianness.
            UInt16 val = BitConverter.ToUInt16(data, index);
            // A decoded 120 gives index 5 and is stored, while 100 is not in the table and raises
            // an exception with Value unchanged.
            int idx = CheckTabValue(val);
            if (idx == -1)
            {
                throw new Exception(string.Format("Mode - HP filter: invalid freq: {0} Hz.", val));
            }

            Value = val;
            TabIndex = idx;
        }
    }

    /// <summary>
    /// Low-pass filter cutoff in Hz, with the allowed values supplied by the caller instead of
    /// fixed here.
    /// </summary>
    public class ParamLPF : Param
    {
        private void Init(int[] values)
        {
            Name = "LP filter";
            DataType = typeof(int);
            Control = DataControl.Table;
            // Without a values array, ValuesTable stays null and Value keeps the constructor
            // default.
            if (values != null)
            {
                ValuesTable = new object[values.Length];
                for (int i = 0; i < ValuesTable.Length; i++)
                {
                    ValuesTable[i] = 0;
                    ValuesTable[i] = values[i];
                }
                // When a table is given, Value starts at its first entry and replaces the default.
                Value = ValuesTable[0];
            }
        }

        internal ParamLPF(WDevice.Endianness endianness, int def, bool isEditable, int[] values) : base(endianness, def, isEditable)
        {
            Init(values);
        }

        internal ParamLPF(WDevice.Endianness endianness, bool isEditable, int[] values = null) : base(endianness, isEditable)
        {
            Init(values);
        }

        /// <summary>
        /// Same two-byte decode, in-place swap and table lookup as the HP filter.
        /// </summary>
        public override void SetFromPayload(byte[] data, int index)
        {
            if ((data.Length - index) < 2)
            {
                throw new MsgPayloadSizeException("Mode - LP filter: invalid payload size.");
            }

            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index, 2);
            }
            UInt16 val = BitConverter.ToUInt16(data, index);
            int idx = CheckTabValue(val);
            if (idx == -1)
            {
                throw new Exception(string.Format("Mode - LP filter: invalid value: {0} Hz.", val));
            }

            Value = val;
            TabIndex = idx;
        }
    }

    /// <summary>
    /// Pre-emphasis time constant; whether it is range-checked depends on IsEditable, which the
    /// base constructor sets before Init runs.
    /// </summary>
    public class ParamPreemphasis : Param
    {
        private void Init()
        {
            Name = "Pre-emphasis";
            DataType = typeof(int);
            Ranges = new List<Range>();
            // Editable instances accept 0 or any whole value from 10 to 750: 5 scales to 50, which
            // fits neither range, and is rejected.
            if (IsEditable)
            {
                Control = DataControl.Ranges;
                // A point range so that 0 passes even though it lies below the next range's
                // minimum.
                Ranges.Add(new Range() { Min = 0, Max = 0, Step = 1});
                Ranges.Add(new Range() { Min = 10, Max = 750, Step = 1});
            }
            else
            {
                // With Control None, CheckRangeValue accepts any decoded value; the single range
                // only records the fixed default.
                Control = DataControl.None;
                // Only an int default is recorded; the constructor without a default leaves
                // Default null, so the point becomes 0.
                if (Default is int)
                {
                    int def = (int)Default;
                    Ranges.Add(new Range() { Min = def, Max = def, Step = 0 });
                }
                else
                {
                    Ranges.Add(new Range() { Min = 0, Max = 0, Step = 0 });
                }
            }
        }

        internal ParamPreemphasis(WDevice.Endianness endianness, int def, bool isEditable = false) : base(endianness, def, isEditable)
        {
            Init();
        }

        internal ParamPreemphasis(WDevice.Endianness endianness, bool isEditable) : base(endianness, isEditable)
        {
            Init();
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            if ((data.Length - index) < 2)
            {
                throw new MsgPayloadSizeException("Mode - pre-emphasis: invalid payload size.");
            }

            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index, 2);
            }
            // Kept boxed as a UInt16 so the same object is both checked and stored.
            object val = BitConverter.ToUInt16(data, index);
            if (!CheckRangeValue(val))
            {
                throw new Exception(string.Format("Mode - pre-emphasis: invalid value: {0} us.", val));
            }
            Value = val;
        }
    }

    /// <summary>
    /// FM peak deviation in Hz, limited by one range given by the caller.
    /// </summary>
    public class ParamPeakDev : Param
    {
        private void Init(Param.Range range)
        {
            Name = "FM peak deviation";
            DataType = typeof(int);
            // Range checking is on whether or not the parameter is editable.
            Control = DataControl.Ranges;
            Ranges = new List<Range>();
            Ranges.Add(range);
        }

        internal ParamPeakDev(WDevice.Endianness endianness, int def, bool isEditable, Param.Range range) : base(endianness, def, isEditable)
        {
            Init(range);
        }

        /// <summary>
        /// When no range is passed, a null entry is added to Ranges.
        /// </summary>
        internal ParamPeakDev(WDevice.Endianness endianness, bool isEditable, Param.Range range = null) : base(endianness, isEditable)
        {
            Init(range);
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            // Deviation is a four-byte unsigned field, swapped in place when the endianness needs
            // it.
            if ((data.Length - index) < 4)
            {
                throw new MsgPayloadSizeException("Mode - peak dev: invalid payload size.");
            }

            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index, 4);
            }
            object val = BitConverter.ToUInt32(data, index);
            if (!CheckRangeValue(val))
            {
                throw new Exception(string.Format("Mode - peak dev: invalid value: {0} Hz.", val));
            }
            Value = val;
        }
    }

    /// <summary>
    /// Tone-squelch frequency, sent in tenths of a Hz and held in Hz as a double.
    /// </summary>
    public class ParamTsq : Param
    {
        /// <summary>
        /// Members are tested as bit flags: Low is 1, High is 2 and All (3) includes both.
        /// </summary>
        public enum RangeSel
        {
            Off,
            Low,
            High,
            All
        }

        private void Init(RangeSel rangeSel)
        {
            Name = "TSQ frequency";
            DataType = typeof(double);
            Control = DataControl.Ranges;
            Ranges = new List<Range>();
            // Zero is always allowed as a point range, so Off accepts only 0.
            Ranges.Add(new Range() { Min = 0, Max = 0, Step = 0 });
            if ((rangeSel & RangeSel.Low) != 0)
            {
                // Step 0.1 scales to 1 in CheckRangeValue, so any tenth of a Hz from 30 to 260
                // passes.
                Ranges.Add(new Range() { Min = 30, Max = 260, Step = 0.1 });
            }
            if ((rangeSel & RangeSel.High) != 0)
            {
                // Whole Hz only: raw 180000 gives 18000.0 and passes, but raw 180005 gives
                // 18000.5, scales to 180005, leaves remainder 5 and is rejected.
                Ranges.Add(new Range() { Min = 18000, Max = 34000, Step = 1 });
            }
        }

        internal ParamTsq(WDevice.Endianness endianness, double def, bool isEditable, RangeSel rangeSel = RangeSel.Off) : base(endianness, def, isEditable)
        {
            Init(rangeSel);
        }

        internal ParamTsq(WDevice.Endianness endianness, bool isEditable, RangeSel rangeSel) : base(endianness, isEditable)
        {
            Init(rangeSel);
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            if ((data.Length - index) < 4)
            {
                throw new MsgPayloadSizeException("Mode - tsq freq: invalid payload size.");
            }

            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index, 4);
            }
            // The four-byte field counts tenths of a Hz; dividing by ten gives Hz, so raw 300
            // becomes 30.0.
            double val = BitConverter.ToUInt32(data, index);
            val = val / 10;
            if (!CheckRangeValue(val))
            {
                throw new Exception(string.Format("Mode - tsq freq: invalid value: {0} Hz.", val));
            }
            Value = val;
        }
    }

    /// <summary>
    /// Tone-squelch deviation in Hz, checked against a caller-supplied list of ranges.
    /// </summary>
    public class ParamTsqDev : Param
    {
        private void Init(List<Param.Range> ranges)
        {
            Name = "TSQ deviation";
            DataType = typeof(int);
            Control = DataControl.Ranges;
            // The caller's list object is kept as Ranges, so later changes to that list change
            // what is accepted.
            Ranges = ranges;
        }

        internal ParamTsqDev(WDevice.Endianness endianness, int def, bool isEditable, List<Param.Range> ranges) : base(endianness, def, isEditable)
        {
            Init(ranges);
        }

        internal ParamTsqDev(WDevice.Endianness endianness, bool isEditable, List<Param.Range> ranges = null) : base(endianness, isEditable)
        {
            Init(ranges);
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            if ((data.Length - index) < 2)
            {
                throw new MsgPayloadSizeException("Mode - tsq dev: invalid payload size.");
            }

            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index, 2);
            }
            object val = BitConverter.ToUInt16(data, index);
            if (!CheckRangeValue(val))
            {
                throw new Exception(string.Format("Mode - tsq dev: invalid value: {0} Hz.", val));
            }
            Value = val;
        }
    }

    /// <summary>
    /// One mode: its code from the device plus its parameters.
    /// </summary>
    public class Mode
    {
        public enum CodeId
        {
            ENS_ST          = (0x00),           //! EnsueTM Low Noise - Stereo
            ENR_ST          = (0x01),           //! EnsueTM - Stereo
            ENL_ST          = (0x03),           //! EnsueTM Low delay - Stereo
            ENS             = (0x10),           //! EnsueTM Low Noise - Mono
            ENR             = (0x11),           //! EnsueTM - Mono
            ENC             = (0x12),           //! EnsueTM with RF companding - Mono
            ENS_IFB         = (0x13),           //! EnsueTM Low Noise ISM/IFB
            IFB             = (0x14),           //! ISM / IFB
            JNR             = (0x15),           //! Jamming Noise Reduction
            JNC             = (0x16),           //! Jamming Noise Reduction with RF companding
            ENS_NB          = (0x17),           //! Ensue Narrow Band Low Noise
            COM_WISY_25K    = (0x20),           //! Wisy Low Noise - 25kHz
            COM_WISY_20K    = (0x21),           //! Wisy Low Noise - 20kHz
            COM_WISY_12K5   = (0x22),           //! Wisy Low Noise - 12.5kHz
            COM_WISY_50K    = (0x23),           //! Wisy Low Noise - 50kHz
            COM_ENS_50K     = (0x24),           //! Ensue Low Noise - 50kHz
            COM_ENS_25K     = (0x25),           //! Ensue Low Noise - 25kHz
            COM_ENS_12K5    = (0x26),           //! Ensue Low Noise - 12.5kHz
            AFDMA           = (0x27),           //! AFDMA
            NONE_d50        = (0x30),           //! None, 50us de-emphasis
            NONE_d75        = (0x31),           //! None, 75us de-emphasis
            EVO_ST          = (0x40),           //! Evolution - Stereo
            SEN             = (0x50),           //! Sennheiser - 75us de-emphasis
            SEN_d0          = (0x51),           //! Sennheiser - 0us de-emphasis
            EVO             = (0x52),           //! Evolution
            SR_ST           = (0x60),           //! Stereo - stereo
            COM_12K5        = (0xE0),            //! Custom-12.5kHz
            MOTO_ZDF        = (0xE1),           //! Zedify
            OVL             = (0xE2),           //! Override
            SERVICE0        = (0xF0),           //! Service mode
            SERVICE1        = (0xF1),           //! Service mode
            SERVICE2        = (0xF2),           //! Service mode
            SERVICE3        = (0xF3),           //! Service mode
            SERVICE4        = (0xF4),           //! Service mode
            SERVICE5        = (0xF5),           //! Service mode
            SERVICE6        = (0xF6),           //! Service mode
            SERVICE7        = (0xF7),           //! Service mode
            SERVICE8        = (0xF8),           //! Service mode
            SERVICE9        = (0xF9),           //! Service mode
            SERVICE10       = (0xFA),           //! Service mode
            SERVICE11       = (0xFB),           //! Service mode
            SERVICE12       = (0xFC),           //! Service mode
            SERVICE13       = (0xFD),           //! Service mode
            SERVICE14       = (0xFE),           //! Service mode
        }

        /// <summary>
        /// Starts empty after construction and is keyed by Param.Index.
        /// </summary>
        public Dictionary<Param.Index, Param> Params { get; private set; }
        public CodeId Code { get; private set; }

        /// <summary>
        /// Stores the code and creates the empty parameter dictionary; the endianness argument is
        /// not kept.
        /// </summary>
        public Mode(WDevice.Endianness endianness, CodeId code)
        {
            Code = code;
            Params = new Dictionary<Param.Index, Param>();
        }
    }
}
