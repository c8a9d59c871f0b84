using System;
using Norberio.Common;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Floating point (32bit) parameter.
    /// </summary>
    /// <seealso cref="NumericParameter" />
    public class FloatParameter : NumericParameter
    {
        private double _value;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                // Raised even when the new value equals the old one, so every payload read
                // notifies listeners.
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatParameter"/> class.
        /// </summary>
        public FloatParameter()
        {
            // A resolution of 1.0 leaves values unscaled unless the protocol definition sets one.
            Resolution = 1.0;
        }

        /// <summary>
        /// Sets the value from payload.
        /// </summary>
        public override void SetFromPayload(byte[] data, int index)
        {
            // BitConverter uses the host byte order, so the payload must match it.
            DebugAssert.Assert(data.Length - index >= 4, "Data list ver: invalid response buffer length for float32 type.");
            // Reads exactly four bytes as a 32-bit float starting at index and widens it to
            // double, so 0.1f reads back as about 0.100000001490116.
            Value = BitConverter.ToSingle(data, index);
        }
    }
}
