using System;
using Norberio.Common;

namespace SeldeVo.BFLx2
{
    /// <summary> BF bits to indicate status of Config command </summary>
    public class Status : DeviceData, ISetFromPayload
    {
        internal const int PAYLOLAD_SIZE = 4;

        /// <summary> Boot process ended with an error </summary>
        public bool BootFailed { get; internal set; }
        /// <summary> Events recording is pending </summary>
        public bool EventsPending { get; internal set; }
        /// <summary> Errors recording is pending </summary>
        public bool ErrorsPending { get; internal set; }
        /// <summary> Initialization is finished </summary>
        public bool InitDone { get; internal set; }

        public Status(WDevice.Endianness endianness)
            : base(endianness)
        {

        }

        /// <summary>
        /// Four bytes: a 16-bit status word, then 16 reserved bits that are skipped.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            //Read the first 16bit word from the payload
            UInt16 bits = ExtractUInt16(data, ref index);

            BootFailed = (bits & 0x0001) != 0;
            EventsPending = (bits & 0x0002) != 0;
            ErrorsPending = (bits & 0x0004) != 0;
            InitDone = (bits & 0x0008) != 0;

            //Discarding next 16bit word which contains reserved bytes
            ExtractUInt16(data, ref index);
        }
    }

    /// <summary> Optical channel status info </summary>
    public abstract class OpticalChannelStatus : DeviceData, ISetFromPayload
    {
        internal const int PAYLOLAD_SIZE = 2;

        /// <summary> Events are pending on device </summary>
        public bool EventsPending { get; internal set; }
        /// <summary> Errors are pending on device </summary>
        public bool ErrorsPending { get; internal set; }
        /// <summary> The optical link exists </summary>
        public bool LinkOn { get; internal set; }
        /// <summary> The optical booster is on </summary>
        public bool BoosterOn { get; internal set; }

        public OpticalChannelStatus(WDevice.Endianness endianness)
            : base(endianness)
        {

        }

        /// <summary>
        /// Reads only the 16-bit status word; subclasses read what follows.
        /// </summary>
        public virtual void SetFromPayload(byte[] data, int index)
        {
            //Read the first 16bit word from the payload
            UInt16 bits = ExtractUInt16(data, ref index);

            EventsPending = (bits & 0x0001) != 0;
            ErrorsPending = (bits & 0x0002) != 0;
            LinkOn = (bits & 0x0004) != 0;
            BoosterOn = (bits & 0x0008) != 0;
        }
    }

    /// <summary> Tx optical channel status info </summary>
    public class TxOpticalChannelStatus : OpticalChannelStatus, ISetFromPayload
    {
        internal new const int PAYLOLAD_SIZE = 5;

        /// <summary> RF input is over power </summary>
        public bool IsRfOverload { get; private set; }

        /// <summary> RF input dB </summary>
        public float RfDetectordB { get; private set; } = -30f;

        public TxOpticalChannelStatus(WDevice.Endianness endianness)
            : base(endianness)
        {

        }

        public override void SetFromPayload(byte[] data, int index)
        {
            base.SetFromPayload(data, index);

            // The base read from a copy of index, so the two bytes it used are skipped here.
            index += 2; //filled up by previous stzatement

            RfDetectordB = ExtractFloat(data, ref index);

            // Layout after the word: a float detector level, then an overload flag.
            IsRfOverload = ExtractBool(data, ref index);
        }
    }
    
    /// <summary> Rx optical channel status info </summary>
    public class RxOpticalChannelStatus : OpticalChannelStatus, ISetFromPayload
    {
        internal new const int PAYLOLAD_SIZE = 5;

        /// <summary> Optical power </summary>
        public float OpticalPower { get; private set; }

        ///// <summary> minimum value for optical power in dB </summary>
        public const double OPT_PWR_DB_MIN = -1.52288;
        ///// <summary> maximum value for optical power in dB </summary>
        public const double OPT_PWR_DB_MAX = 1;

        /// <summary>
        /// Minimum starts above the domain and maximum below it, so the first reading sets both.
        /// </summary>
        private const Double INVALID_MIN_OPT_LEVEL = 1;
        private const Double INVALID_MAX_OPT_LEVEL = -1.52288;

        /// <summary> Optical power in dB </summary>
        public Double OpticalPower_dB { get; private set; }

        public Double OpticalPowerRangeMinimum { get; private set; } = INVALID_MIN_OPT_LEVEL;
        public Double OpticalPowerRangeMaximum { get; private set; } = INVALID_MAX_OPT_LEVEL;

        /// <summary> Optical power level state </summary>
        public OpticalPowerState OpticalPowerState { get; private set; }

        public RxOpticalChannelStatus(WDevice.Endianness endianness) : base(endianness)
        {
            ResetOpticalPowerRange();
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            base.SetFromPayload(data, index);
            index += 2; //filled up by previous statement
            OpticalPower = ExtractFloat(data, ref index);

            // Validating the received Optical Power value
            OpticalPowerState = (OpticalPowerState)ExtractUInt8(data, ref index);
            // Zero or negative power is replaced by 0.03 so Log10 gets a positive value.
            if (OpticalPower <= 0)
            {
                OpticalPower = 0.03f;
            }

            // Log10 of 0.03 is about -1.52, which is the lower domain limit, so 0.03 maps to the
            // minimum.
            OpticalPower_dB = Math.Log10(OpticalPower);

            // limiting value to its domain
            if (OpticalPower_dB < OPT_PWR_DB_MIN)
            {
                OpticalPower_dB = OPT_PWR_DB_MIN;
            }
            else if (OpticalPower_dB > OPT_PWR_DB_MAX)
            {
                OpticalPower_dB = OPT_PWR_DB_MAX;
            }

            // calculate input value range based on the low and high values
            if (OpticalPower_dB < OpticalPowerRangeMinimum) OpticalPowerRangeMinimum = OpticalPower_dB;
            if (OpticalPower_dB > OpticalPowerRangeMaximum) OpticalPowerRangeMaximum = OpticalPower_dB;
        }

        /// <summary>
        /// Restores the starting values so the next reading starts a new min and max.
        /// </summary>
        public void ResetOpticalPowerRange()
        {
            OpticalPowerRangeMinimum = INVALID_MIN_OPT_LEVEL;
            OpticalPowerRangeMaximum = INVALID_MAX_OPT_LEVEL;
        }
    }
}
