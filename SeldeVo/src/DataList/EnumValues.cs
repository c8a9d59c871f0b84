using System.Collections.Generic;

namespace SeldeVo.DataList
{
    /// <summary>
    /// A Dictionary containing enumeration values.
    /// </summary>
    public class EnumValues : Dictionary<int, string>
    {
    }
}
