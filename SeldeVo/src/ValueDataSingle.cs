using System;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// A value the device carries as a signed 16-bit raw number equal to Value * Resolution, for
    /// example a gain of 2.5 dB sent as 25 with resolution 10.
    /// </summary>
    public class ValueDataSingle : ValueData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 2;

        public float Value { get; private set; }
        public float Resolution { get; private set; }
        public float Step { get; private set; }
        public float Min { get; private set; }
        public float Max { get; private set; }

        /// <summary>
        /// Without min and max the value is unbounded. The unit is for display only.
        /// </summary>
        public ValueDataSingle(WDevice.Endianness endianness, Type type, string unit, float resolution, float step,
            float min = float.MinValue, float max = float.MaxValue)
            : base(endianness)
        {
            Resolution = resolution;
            Step = step;
            Min = min;
            Max = max;
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("ValueDataSingle: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("ValueDataSingle: invalid payload data length.");
            }

            Value = ExtractInt16(data, ref index) / Resolution;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a value outside Min..Max.
        /// </summary>
        public void CheckRange(float value)
        {
            if (value < Min || value > Max)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, string.Format("Value out of range [{0}, {1}].", Min, Max));
            }
        }
    }
}
