/*
 * Describes a frequency band with its RF power and position; only Power can change after
 * construction, and only inside the assembly.
 */
namespace SeldeVo.MtpMth.Data
{
    public class RfPowerProfileItem
    {
        /// <summary>
        /// Units is MHz.
        /// </summary>
        public double MinimumFrequency { get; private set; }

        /// <summary>
        /// Units is MHz.
        /// </summary>
        public double MaximumFrequency { get; private set; }

        public int  Power           { get; internal set; }

        public int Index { get; private set; }

        /// <summary>
        /// The argument order is index first and power last.
        /// </summary>
        public RfPowerProfileItem(int index, double minimum, double maximum, int power)
        {
            Index = index;
            MinimumFrequency = minimum;
            MaximumFrequency = maximum;
            Power = power;
        }
    }
}
