/*
 * Decodes one input-board status chunk, 12 bytes in all: a UInt16 flag word, then for channels A
 * and B a float power in mW followed by a one-byte state. Power is clamped to 0.03..10 mW before
 * its base-10 logarithm is taken. The logarithmic readings feed a running minimum and maximum per
 * channel that persist across chunks until ResetOpticalPowerRange restores the starting values.
 */
using System;
using Norberio.Common.Data;

namespace SeldeVo.MATF.Data
{
    public class InputStatus : DeviceData, IExtractChunkData
    {
        /// <summary>
        /// This is the power shown before any chunk is decoded; it lies below OPT_POWER_MW_MIN, the
        /// floor every decoded reading is clamped up to, so it can only mean no reading yet.
        /// </summary>
        public const float OPT_POWER_MW_INVALID = 0.01f;
        public const float OPT_POWER_MW_MIN = 0.03f;
        public const float OPT_POWER_MW_MAX = 10.0f;

        public const double OPT_POWER_DB_INVALID = -40.0f;
        public const double OPT_POWER_DB_MIN = -1.52288;    // 0.03 mw
        public const double OPT_POWER_DB_MAX = 1.0;         // 10.0 mw

        /// <summary>
        /// The reset values sit at opposite ends of the clamped log range, the minimum at the top
        /// (1.0) and the maximum at the bottom (-1.52288), so the first reading after a reset
        /// replaces both.
        /// </summary>
        private const double INVALID_MIN_OPT_LEVEL = 1.0;
        private const double INVALID_MAX_OPT_LEVEL = OPT_POWER_DB_MIN;

        public InputStatus(WDevice.Endianness endianness) : base(endianness) { }

        #region Data
        public float[] OpticalPower { get; private set; } = new float[2] { OPT_POWER_MW_INVALID, OPT_POWER_MW_INVALID };

        public double[] OpticalPower_dB { get; private set; } = new double[2] { Math.Log10(OPT_POWER_MW_INVALID), Math.Log10(OPT_POWER_MW_INVALID) };

        public double[] OpticalPowerRangeMinimum { get; private set; } = new double[2] { INVALID_MIN_OPT_LEVEL, INVALID_MIN_OPT_LEVEL };

        public double[] OpticalPowerRangeMaximum { get; private set; } = new double[2] { INVALID_MAX_OPT_LEVEL, INVALID_MAX_OPT_LEVEL };
        public OpticalPowerState[] OpticalPowerState { get; private set; } = new OpticalPowerState[2];

        public bool EventsPending { get; internal set; }
        public bool ErrorsPending { get; internal set; }

        private OpticalPowerState _opticalPowerStateA;
        public OpticalPowerState OpticalPowerStateA { get { return _opticalPowerStateA; } private set { Set(ref _opticalPowerStateA, value); } }
        private OpticalPowerState _opticalPowerStateB;
        public OpticalPowerState OpticalPowerStateB { get { return _opticalPowerStateB; } private set { Set(ref _opticalPowerStateB, value); } }
        #endregion Data

        public void ExtractChunkData(int chunkId, byte[] data, int index, int chunkSize)
        {
            ushort flags = ExtractUInt16(data, ref index);
            EventsPending = (flags & (1 << 0)) != 0;
            ErrorsPending = (flags & (1 << 1)) != 0;

            for (int i = 0; i < 2; i++)
            {                
                // mw calculation
                OpticalPower[i] = ExtractFloat(data, ref index);
                // The state byte follows each channel's float, making each channel record 5 bytes.
                this.OpticalPowerState[i] = (OpticalPowerState)ExtractUInt8(data, ref index);
                // Clamping example: 0.02 mW becomes 0.03 mW, and 12 mW becomes 10 mW.
                if (OpticalPower[i] < OPT_POWER_MW_MIN)
                {
                    OpticalPower[i] = OPT_POWER_MW_MIN;
                }
                if (OpticalPower[i] > OPT_POWER_MW_MAX)
                {
                    OpticalPower[i] = OPT_POWER_MW_MAX;
                }
                // dB calculation
                OpticalPower_dB[i] = Math.Log10(OpticalPower[i]);
                // After the mW clamp the logarithm already lies between about -1.52288 and 1;
                // these checks hold the same bounds on the log value.
                if (OpticalPower_dB[i] < OPT_POWER_DB_MIN)
                {
                    OpticalPower_dB[i] = OPT_POWER_DB_MIN;
                }
                if (OpticalPower_dB[i] > OPT_POWER_DB_MAX)
                {
                    OpticalPower_dB[i] = OPT_POWER_DB_MAX;
                }
                // Ranges
                if (OpticalPower_dB[i] < OpticalPowerRangeMinimum[i])
                {
                    // Worked example after a reset: a 0.5 mW reading gives about -0.301, which is
                    // below the starting minimum of 1.0 and above the starting maximum of
                    // -1.52288, so both ends become -0.301.
                    OpticalPowerRangeMinimum[i] = OpticalPower_dB[i];
                }
                if (OpticalPower_dB[i] > OpticalPowerRangeMaximum[i])
                {
                    OpticalPowerRangeMaximum[i] = OpticalPower_dB[i];
                }
            }
            // The A and B properties are copied from the array only after both channels are
            // decoded, and they go through Set.
            OpticalPowerStateA = OpticalPowerState[0];
            OpticalPowerStateB = OpticalPowerState[1];            
        }

        /// <summary>
        /// Restores the starting values, so the next decoded reading begins a new range.
        /// </summary>
        public void ResetOpticalPowerRange()
        {
            for (int i = 0; i < this.OpticalPowerRangeMinimum.Length; i++)
            {
                this.OpticalPowerRangeMinimum[i] = INVALID_MIN_OPT_LEVEL;
            }

            for (int i = 0; i < this.OpticalPowerRangeMaximum.Length; i++)
            {
                this.OpticalPowerRangeMaximum[i] = INVALID_MAX_OPT_LEVEL;
            }
        }

        private float UpdateOpt(float value)
        {
            float inc;

            //Quick conversion, not take in count the reasoin.
            if (value < 0.5)
            {
                inc = 0.005f;
            }
            else if (value < 1.0)
            {
                inc = 0.01f;
            }
            else
            {
                inc = 0.05f;
            }
           
            value = value + inc;
            if (value > OPT_POWER_MW_MAX)
            {
                value = OPT_POWER_MW_MIN;
            }
            return value;
        }
    }
}
