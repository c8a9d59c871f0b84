namespace SeldeVo.MFLC
{
    /// <summary>
    /// Filter input selection. NUM is the count of valid values.
    /// </summary>
    public enum Filter
    {
        BAND_PASS = 0,
        EXTERNAL,     // External Input (ANT Ch lateral TNC connector)
        INT_1,        // Internal 1 (ANT CH TOP BNC connector)
        INT_2,        // Internal 2 (ANT CH DBL BNC connector)
        NUM
    }
}
