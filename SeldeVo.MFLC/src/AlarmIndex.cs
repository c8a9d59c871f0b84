namespace SeldeVo.MFLC
{
    /// <summary>
    /// Device-specific alarms: each value is both the error code the unit reports (a code with no
    /// general description in Errors, from 0xC0 on) and the index its enable flag is read and
    /// written with.
    /// </summary>
    public enum AlarmIndex
    {
        HighOpticPwr = 0xC0,
        PwrModCommTimeout,
        PwrModFan,
        PwrModOverTemp,
    }
}
