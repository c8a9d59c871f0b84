using System;
using System.Collections.Generic;

namespace SeldeVo.DataList
{
    /// <summary>
    /// List of pair of indexes linked together in a way that an upate of parameter of one index also raises parameter update event for the other one.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.List&lt;System.Tuple&lt;System.Int32, System.Int32&gt;&gt;" />
    public class ReadOnParameterChange : List<Tuple<int,int>>
    {
    }
}
