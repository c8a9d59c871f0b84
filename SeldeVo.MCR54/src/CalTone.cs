/*
 * Decodes a calibration-tone status payload into a CalTone object and publishes static lists that
 * pair display text with each enum value for mode, output, tone frequency and sweep steps.
 * SetFromPayload reads four fixed bytes in order (active flag, mode, output, level) and then one
 * or two more bytes chosen by the mode just read. Byte values become enums by plain casts, so
 * reordering enum members changes how incoming bytes are understood.
 */
using System;
using Norberio.Common;
using SeldeVo;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MCR54
{
    /// <summary>
    /// Available types of IEM Booster device .
    /// </summary>
    public enum Booster
    {
        A,
        B,
        AB,
    }
    public enum CalToneMode
    {
        Tone,
        Sweep,
    }
    public enum CalToneOut
    {
        Main,
        Aux,
        MainAux,
    }
    public enum CalToneFreq
    {
        Freq_1000,
        Freq_440,
        Freq_442,
        Freq_444,
    }
    public enum CalToneSweepFreqStep
    {
        Octave,
        Octave_1_3,
        Octave_1_6,
        Octave_1_12,
        Octave_1_24,
    }
    public enum CalToneSweepTimeStep
    {
        Time_100ms,
        Time_1s,
    }
    public class CalTone : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Counts only the four fixed bytes; the mode-dependent tail is checked separately inside
        /// SetFromPayload.
        /// </summary>
        internal const int MIN_PAYLOAD_SIZE = 4;

        public static ParamEnumViewItems Modes { get; private set; }
        public static ParamEnumViewItems Outs { get; private set; }
        public static ParamEnumViewItems ToneFreqs { get; private set; }
        public static ParamEnumViewItems SweepFreqSteps { get; private set; }
        public static ParamEnumViewItems SweepTimeSteps { get; private set; }
        public bool Active { get; private set; } // caltone active 
        public CalToneMode Mode { get; private set; } // caltone curr mode 
        public CalToneOut OutSelection { get; private set; } // caltone curr out 
        public int OutLevel { get; private set; } // caltoneo level 
        /// <summary>
        /// Written only when the payload is in tone mode, so after a sweep payload it keeps its
        /// last tone value.
        /// </summary>
        public CalToneFreq ToneFreq { get; private set; } // caltone tone freq in tone mode 
        /// <summary>
        /// Like SweepTimeStep, written only in sweep mode, so in tone mode it keeps its previous
        /// value.
        /// </summary>
        public CalToneSweepFreqStep SweepFreqStep;
        public CalToneSweepTimeStep SweepTimeStep;
        //
        // static
        //
        static CalTone()
        {
            // Each item's Value is the enum cast to int, so a selected list entry maps straight
            // back to the enum used in parsing.
            Modes = new ParamEnumViewItems();
            Modes.Add(new ParamEnumViewItem { Text = "Tone", Value = (int)CalToneMode.Tone });
            Modes.Add(new ParamEnumViewItem { Text = "Sweep", Value = (int)CalToneMode.Sweep });

            Outs = new ParamEnumViewItems();
            Outs.Add(new ParamEnumViewItem { Text = "MAIN", Value = (int)CalToneOut.Main });
            Outs.Add(new ParamEnumViewItem { Text = "AUX", Value = (int)CalToneOut.Aux });
            Outs.Add(new ParamEnumViewItem { Text = "MAIN + AUX", Value = (int)CalToneOut.MainAux });

            ToneFreqs = new ParamEnumViewItems();
            ToneFreqs.Add(new ParamEnumViewItem { Text = "1000 Hz", Value = (int)CalToneFreq.Freq_1000 });
            ToneFreqs.Add(new ParamEnumViewItem { Text = "440 Hz", Value = (int)CalToneFreq.Freq_440 });
            ToneFreqs.Add(new ParamEnumViewItem { Text = "442 Hz", Value = (int)CalToneFreq.Freq_442 });
            ToneFreqs.Add(new ParamEnumViewItem { Text = "444 Hz", Value = (int)CalToneFreq.Freq_444 });

            SweepFreqSteps = new ParamEnumViewItems();
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "Octave", Value = (int)CalToneSweepFreqStep.Octave });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/3 Octave", Value = (int)CalToneSweepFreqStep.Octave_1_3 });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/6 Octave", Value = (int)CalToneSweepFreqStep.Octave_1_6 });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/12 Octave", Value = (int)CalToneSweepFreqStep.Octave_1_12 });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/24 Octave", Value = (int)CalToneSweepFreqStep.Octave_1_24 });

            SweepTimeSteps = new ParamEnumViewItems();
            SweepTimeSteps.Add(new ParamEnumViewItem { Text = "100 ms", Value = (int)CalToneSweepTimeStep.Time_100ms });
            SweepTimeSteps.Add(new ParamEnumViewItem { Text = "1 s", Value = (int)CalToneSweepTimeStep.Time_1s });
        }

        //
        // constructors
        //
        public CalTone(WDevice.Endianness endianness) : base(endianness)
        {
        }

        // Data visualization update
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "CalTone: null payload data.");
            // The remaining length is measured from index, not from the start of data, so a
            // payload embedded in a larger buffer is handled.
            DebugAssert.Assert((data.Length - index) >= MIN_PAYLOAD_SIZE, "Config: invalid payload data lenght.");

            // Each Extract call reads at index and, through ref, moves it on, so the order of
            // these statements is the byte order of the payload; any nonzero first byte means
            // active.
            Active = Convert.ToBoolean(ExtractUInt8(data, ref index));
            Mode = (CalToneMode)ExtractUInt8(data, ref index);
            OutSelection = (CalToneOut)ExtractUInt8(data, ref index);
            // Level is the only field read as signed.
            OutLevel = ExtractInt8(data, ref index);
            // Total sizes follow from here: a tone payload needs 5 bytes from index, a sweep
            // payload 6.
            switch (Mode)
            {
                case CalToneMode.Tone:
                    DebugAssert.Assert((data.Length - index) >= 1, "Config: invalid payload data lenght for tone mode.");
                    ToneFreq = (CalToneFreq)ExtractUInt8(data, ref index);
                    break;
                case CalToneMode.Sweep:
                    DebugAssert.Assert((data.Length - index) >= 2, "Config: invalid payload data lenght for sweep mode.");
                    SweepFreqStep = (CalToneSweepFreqStep)ExtractUInt8(data, ref index);
                    SweepTimeStep = (CalToneSweepTimeStep)ExtractUInt8(data, ref index);
                    break;
                // A mode byte outside the enum, such as 2, reads nothing further and leaves tone
                // and sweep fields unchanged.
                default:
                    break;
            }
        }
    }
    public enum MacId
    {
        Mac,
        DanteMac1,
        DanteMac2,
        /// <summary>
        /// NUM takes the value 3, the count of members before it.
        /// </summary>
        NUM
    }
}
