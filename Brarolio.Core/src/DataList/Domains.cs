using System.Collections.Generic;

namespace Brarolio.Core.DataList
{
    /// <summary>
    /// Dicitonary of domains versions with domain numbers as keys
    /// </summary>
    public class Domains : Dictionary<int, Domain>
    {
    }
}
