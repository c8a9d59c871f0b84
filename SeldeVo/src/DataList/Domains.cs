using System.Collections.Generic;

namespace SeldeVo.DataList
{
    /// <summary>
    /// A dictionary of <see cref="Domain"/>.
    /// </summary>
    public class Domains : Dictionary<int, Domain>
    {
    }
}
