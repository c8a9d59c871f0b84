namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 led colour, one nibble of the main status payload.
    /// </summary>
    public enum LedColor
    {
        OFF = 0,
        RED = 1,
        GREEN = 2,
        BLUE = 3,
        PURPLE = 4,
    }
}
