namespace SeldeVo
{
    /// <summary>
    /// A frequency band followed in the payload by its bandwidth word; callers step over the whole
    /// record (range plus 32-bit bandwidth) themselves.
    /// </summary>
    public class FreqRangeBw : FreqRange
    {
        public FreqRangeBw(WDevice.Endianness endianness, Unit eUnit = Unit.DEFAULT)
            : base(endianness, eUnit)
        {
        }
    }
}
