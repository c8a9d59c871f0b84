using Brarolio.Core.DataList;


namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 Power Table.
    /// </summary>
    public class PowerTable : DeviceData
    {
        private const int ITEMS_NUM = 8;
        private const int PAYLOAD_SIZE = 16;

        /// <summary>
        /// Power values.
        /// </summary>
        public Parameters Values { get; private set; }
        /// <summary>
        /// Power labels.
        /// </summary>
        public Parameters Labels { get; private set; }
        /// <summary>
        /// Maximum selectable power in the Power Table.
        /// </summary>
        public int MaxPower { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="endianness">Device endianness.</param>
        public PowerTable(WDevice.Endianness endianness) : base(endianness)
        {
            Values = new Parameters();
            Labels = new Parameters();
            MaxPower = 0;
        }

        /// <summary>
        /// MaxPower only ever grows, because it is not reset here. Values are truncated toward
        /// zero, for example 49.9 counts as 49. A table of only negative values leaves it at 0.
        /// </summary>
        internal void CalculateMaximumPower()
        {
            foreach (var value in Values.Values)
            {
                var s = (int)value.GetDoubleValue();
                if (s > MaxPower)
                {
                    MaxPower = s;
                }
            }
        }
    }
}
