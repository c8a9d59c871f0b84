namespace SeldeVo.ConfigSpecs
{
    /// <summary>
    /// Data list domains of the MCR54 firmware.
    /// </summary>
    public static class DomainIdMcr54Fw
    {
        /// <summary>
        /// User settings (domain 0), the domain of every unit and receiver parameter.
        /// </summary>
        public const int Lps = 0;
    }

    /// <summary>
    /// Data list ids of the MCR54 unit parameters the settings pages name (ids as the MCR54-D's
    /// DataId.UserBasic.Common).
    /// </summary>
    public static class ParameterId
    {
        public const int HpVolCh43 = 9;
        public const int HpSigSel = 10;
        public const int HpRxSel1 = 11;
        public const int CustomLabelBaseUnit = 527;
    }
}
