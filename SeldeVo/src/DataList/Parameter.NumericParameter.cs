using System;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Numeric parameter: the payload carries value / Resolution.
    /// </summary>
    /// <seealso cref="Parameter" />
    public abstract class NumericParameter : Parameter
    {
        public double Resolution { get; protected internal set; }
        /// <summary>
        /// Highest value the data list allows ("max"); double.MaxValue when it gives none.
        /// </summary>
        public double Maximum { get; protected internal set; } = double.MaxValue;

        /// <summary>
        /// Value as sent to the device, e.g. 25.5 with resolution 0.1 gives 255.
        /// </summary>
        public double GetProtocolValue(double value)
        {
            return (Resolution != 1.0) ? Math.Round(value / Resolution, 0) : value;
        }
    }
}
