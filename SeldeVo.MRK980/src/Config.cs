/*
 * Decodes two fixed-layout device payloads into objects: Config reads receiver, group and channel
 * counts, a PLL step and a list of band ranges, and CalTone reads a calibration tone state whose
 * tail depends on the mode byte. Both take the byte array and a start index in SetFromPayload and
 * walk the bytes in wire order, passing the index by ref to the inherited Extract helpers with the
 * endianness given to the constructor. CalTone also builds static text/value lists once, to
 * present its choices.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MRK980
{
    public class Config : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Six bytes: three one-byte counts, the two-byte PLL step and the one-byte band count. The
        /// range list that follows is not counted, because its length depends on BandsNum.
        /// </summary>
        internal const int MIN_PAYLOAD_SIZE = sizeof(byte)
                                            + sizeof(byte)
                                            + sizeof(byte)
                                            + sizeof(ushort)
                                            + sizeof(byte);


        public int RxNum { get; private set; }

        public int GrNum { get; private set; }

        public int ChNum { get; private set; }

        public int PllStep { get; private set; }

        public int BandsNum { get; private set; }

        /// <summary>
        /// Created on the first parse and then cleared and refilled in place, so a caller holding
        /// this list sees each new payload's ranges.
        /// </summary>
        public List<FreqRange> Ranges;


        public Config(WDevice.Endianness endianness)
            : base(endianness)
        {
        }

        public void SetFromPayload(Byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "Config: null payload data.");
            DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "Config: invalid payload data length.");
        
            RxNum = ExtractUInt8(data, ref index);
            GrNum = ExtractUInt8(data, ref index);
            ChNum = ExtractUInt8(data, ref index);
            PllStep = ExtractUInt16(data, ref index);
            BandsNum = ExtractUInt8(data, ref index);
            if(Ranges == null)
            {
                Ranges = new List<FreqRange>();
            }
            Ranges.Clear();

            // The range width is inferred from the bytes left. If they are exactly BandsNum times
            // four, each range is two 16-bit kHz values; otherwise two 32-bit Hz values are
            // assumed. With BandsNum 3, 12 remaining bytes give KHZ and 24 give HZ. With BandsNum
            // 0 and nothing left the choice is KHZ, but the loop adds no range.
            FreqRange.Unit unit = (data.Length - index == BandsNum * (sizeof(ushort) + sizeof(ushort))) ? FreqRange.Unit.KHZ : FreqRange.Unit.HZ;

            for (int i = 0; i < BandsNum; i++)
            {
                Ranges.Add(new FreqRange(_endianness, unit));
                // FreqRange.SetFromPayload takes the index by value, so the next line moves it on
                // itself: by 4 bytes for kHz ranges or by 8 for Hz ranges.
                Ranges[i].SetFromPayload(data, index);
                index += (unit == FreqRange.Unit.KHZ) ? sizeof(ushort) + sizeof(ushort) : sizeof(uint) + sizeof(uint);
            }
        }
    }

    public class CalTone : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Four bytes: active flag, mode, output selection and a signed output level. The
        /// mode-specific tail is checked separately.
        /// </summary>
        internal const int MIN_PAYLOAD_SIZE = sizeof(byte)
                                            + sizeof(byte)
                                            + sizeof(byte)
                                            + sizeof(sbyte);

        public static ParamEnumViewItems Modes { get; private set; }
        public static ParamEnumViewItems Outs { get; private set; }
        public static ParamEnumViewItems ToneFreqs { get; private set; }
        public static ParamEnumViewItems SweepFreqSteps { get; private set; }
        public static ParamEnumViewItems SweepTimeSteps { get; private set; }


        public bool Active { get; private set; }

        public CalToneMode Mode { get; private set; }

        public CalToneOut OutSelection { get; private set; }

        public int OutLevel { get; private set; }

        public CalToneFreq ToneFreq { get; private set; }

        public CalToneSweepFreqStep SweepFreqStep;

        public CalToneSweepTimeStep SweepTimeStep;

        /// <summary>
        /// Runs once before first use and fills the shared lists, whose Value bytes are the enum
        /// values cast to byte, in the order listed here.
        /// </summary>
        static CalTone()
        {
            Modes = new ParamEnumViewItems()
            {
                new ParamEnumViewItem { Text = "Tone", Value = (byte)CalToneMode.Tone},
                new ParamEnumViewItem { Text = "Sweep", Value = (byte)CalToneMode.Sweep},
            };
            Outs = new ParamEnumViewItems();
            Outs.Add(new ParamEnumViewItem { Text = "MAIN", Value = (byte)CalToneOut.Main });
            Outs.Add(new ParamEnumViewItem { Text = "AUX", Value = (byte)CalToneOut.Aux });
            Outs.Add(new ParamEnumViewItem { Text = "MAIN + AUX", Value = (byte)CalToneOut.MainAux });
            ToneFreqs = new ParamEnumViewItems();
            ToneFreqs.Add(new ParamEnumViewItem { Text = "1000 Hz", Value = (byte)CalToneFreq.Freq_1000 });
            ToneFreqs.Add(new ParamEnumViewItem { Text = "440 Hz", Value = (byte)CalToneFreq.Freq_440 });
            ToneFreqs.Add(new ParamEnumViewItem { Text = "442 Hz", Value = (byte)CalToneFreq.Freq_442 });
            ToneFreqs.Add(new ParamEnumViewItem { Text = "444 Hz", Value = (byte)CalToneFreq.Freq_444 });
            SweepFreqSteps = new ParamEnumViewItems();
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "Octave", Value = (byte)CalToneSweepFreqStep.Octave });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/3 Octave", Value = (byte)CalToneSweepFreqStep.Octave_1_3 });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/6 Octave", Value = (byte)CalToneSweepFreqStep.Octave_1_6 });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/12 Octave", Value = (byte)CalToneSweepFreqStep.Octave_1_12 });
            SweepFreqSteps.Add(new ParamEnumViewItem { Text = "1/24 Octave", Value = (byte)CalToneSweepFreqStep.Octave_1_24 });
            SweepTimeSteps = new ParamEnumViewItems();
            SweepTimeSteps.Add(new ParamEnumViewItem { Text = "100 ms", Value = (byte)CalToneSweepTimeStep.Time_100ms });
            SweepTimeSteps.Add(new ParamEnumViewItem { Text = "1 s", Value = (byte)CalToneSweepTimeStep.Time_1s });
        }

        public CalTone(WDevice.Endianness endianness)
            : base(endianness)
        {
        }

        public void SetFromPayload(Byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "CalTone: null payload data.");
            DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "Config: invalid payload data length.");

            // Convert.ToBoolean treats any nonzero byte as true.
            Active = Convert.ToBoolean(ExtractUInt8(data, ref index));
            Mode = (CalToneMode) ExtractUInt8(data, ref index);
            OutSelection = (CalToneOut) ExtractUInt8(data, ref index);
            OutLevel = ExtractInt8(data, ref index);
            // Only the fields of the received mode are updated, and the other mode's fields keep
            // whatever an earlier payload set. A mode byte matching neither case reads no tail.
            switch (Mode)
            {
                case CalToneMode.Tone:
                    DebugAssert.Assert(data.Length - index >= sizeof(byte), "Config: invalid payload data length for tone mode.");
                    ToneFreq = (CalToneFreq) ExtractUInt8(data, ref index);
                    break;
                case CalToneMode.Sweep:
                    DebugAssert.Assert(data.Length - index >= sizeof(byte) + sizeof(byte), "Config: invalid payload data length for sweep mode.");
                    SweepFreqStep = (CalToneSweepFreqStep) ExtractUInt8(data, ref index);
                    SweepTimeStep = (CalToneSweepTimeStep) ExtractUInt8(data, ref index);
                    break;
            }
        }
    }
}
