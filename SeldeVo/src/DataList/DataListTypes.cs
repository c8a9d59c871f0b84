/*
 * Enumerations describing data-list parameters: access rights, the measurement unit with its
 * display text, and the value encoding. Unit labels come from Description attributes, so showing
 * "%" or "°C" needs the attribute read by reflection, while ToString gives the member name.
 */
using System;
using System.ComponentModel;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Bit values: R is 1, W is 2 and RW is their OR, 3, so a test such as (a &amp; Access.W) != 0
    /// holds for both W and RW.
    /// </summary>
    public enum Access
    {
        R = 1 << 0,
        W = 1 << 1,
        RW = R | W
    }

    /// Defines the data possible Units defined in DataListService
    public enum Unit
    {
        /// <summary>
        /// Member order sets the underlying values, None being 0 and each next one adding 1, so
        /// inserting a member shifts every later value.
        /// </summary>
        [Description("None")] None,
        [Description("Bool")] Bool,
        [Description("Enum")] Enum,
        [Description("%")] Percent,
        [Description("°")] Degrees,
        [Description("rad")] Radians,
        [Description("°C")] Celsius,
        [Description("°F")] Fahrenheit,

        [Description("pV")] pV,
        [Description("nV")] nV,
        [Description("uV")] uV,
        [Description("mV")] mV,
        [Description("V")] V,
        [Description("KV")] KV,

        [Description("pA")] pA,
        [Description("nA")] nA,
        [Description("uA")] uA,
        [Description("mA")] mA,
        [Description("A")] A,
        /// <summary>
        /// KA shows "KA".
        /// </summary>
        [Description("KA")] KA,

        /// <summary>
        /// pW shows "pW".
        /// </summary>
        [Description("pW")] pW,
        [Description("nW")] nW,
        [Description("uW")] uW,
        [Description("mW")] mW,
        [Description("W")] W,
        [Description("KW")] KW,
        [Description("MW")] MW,

        [Description("Hz")] Hz,
        [Description("KHz")] KHz,
        [Description("MHz")] MHz,
        [Description("GHz")] GHz,

        [Description("dB")] dB,
        [Description("dBu")] dBu,
        [Description("dBm")] dBm,
        [Description("dBuV")] dBuV,
        [Description("dBFS")] dBFS,

        /// <summary>
        /// Date and time labels look like format codes; Month shows "MM" and Minute shows "mm",
        /// differing only in case.
        /// </summary>
        [Description("YY")] Year,
        [Description("MM")] Month,
        [Description("DD")] Day,
        [Description("HH")] Hour,
        [Description("mm")] Minute,
        [Description("s")] Second,
        [Description("ms")] Millisecond,
        [Description("us")] Microsecond,
        [Description("ns")] Nanosecond,
        [Description("ps")] Picosecond,
    };

    /// Defines the data possible type defined in DataListService
    public enum DataType
    {
        /// <summary>
        /// Int8 through Binary take implicit values 0 to 11 in order.
        /// </summary>
        Int8,
        Int16,
        Int32,
        Int64,
        UInt8,
        UInt16,
        UInt32,
        UInt64,
        Float32,
        Float64,
        String,
        Binary,
        /// <summary>
        /// Unknown is set explicitly to -1, outside that range.
        /// </summary>
        Unknown = -1
    };
}
