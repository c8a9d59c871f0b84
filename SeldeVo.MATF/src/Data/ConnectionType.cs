/*
 * Enumerations of device settings whose members carry Description attributes holding display text,
 * which can differ from the member name, as "In_1" for In1 or "8:4" for _8to4. Each enum has a
 * member at zero, so zero, the value of an unset field, always maps to a named member.
 */
using System.ComponentModel;

namespace SeldeVo.MATF.Data
{
    /// <summary>
    /// Values 1 through 8 name the eight inputs directly; the two outputs follow at 9 and 10, after
    /// the last input.
    /// </summary>
    public enum DL_5xxSaInSel
    {
        [Description("None")]
        None = 0,
        [Description("In_1")]
        In1 = 0x1,
        [Description("In_2")]
        In2 = 0x2,
        [Description("In_3")]
        In3 = 0x3,
        [Description("In_4")]
        In4 = 0x4,
        [Description("In_5")]
        In5 = 0x5,
        [Description("In_6")]
        In6 = 0x6,
        [Description("In_7")]
        In7 = 0x7,
        [Description("In_8")]
        In8 = 0x8,
        [Description("Out_14")]
        Out14 = 0x9,
        [Description("Out_18_58")]
        Out1858 = 0xA,
    }

    public enum DL_BtMode
    {
        [Description("Xss")]
        Xss = 0,
        [Description("Belmevel")]
        Belmevel = 1,
    }

    /// <summary>
    /// Member names begin with an underscore because C# identifiers cannot start with a digit.
    /// </summary>
    public enum DL_Config
    {
        [Description("8:4")]
        _8to4 = 0,
        [Description("2x 4:2")]
        _2x4to2 = 1,
    }

    /// <summary>
    /// Nine members numbered 0 through 8 in declaration order.
    /// </summary>
    public enum DL_DcType
    {
        [Description("None")]
        None = 0,
        [Description("A-")]
        AMinus = 1,
        [Description("-B")]
        MinusB = 2,
        [Description("AB")]
        Ab = 3,
        [Description("H-")]
        HMinus = 4,
        [Description("-H")]
        MinusH = 5,
        [Description("HB")]
        Hb = 6,
        [Description("AH")]
        Ah = 7,
        [Description("HH")]
        Hh = 8,
    }

    public enum DL_DpyBl
    {
        [Description("Auto")]
        Auto = 0,
        [Description("1")]
        Lev1 = 1,
        [Description("2")]
        Lev2 = 2,
        [Description("3")]
        Lev3 = 3,
        [Description("4")]
        Lev4 = 4,
        [Description("5")]
        Lev5 = 5,
    }

    public enum DL_DpyLockMode
    {
        [Description("0")]
        Mode0 = 0,
        [Description("1")]
        Mode1 = 1,
        [Description("2")]
        Mode2 = 2,
    }

    /// <summary>
    /// Unlike DL_DcType, AB is zero here and the one-sided values follow it.
    /// </summary>
    public enum DL_RfSide
    {
        [Description("AB")]
        Ab = 0,
        [Description("A-")]
        A = 1,
        [Description("-B")]
        B = 2,
    }
}
