/*
 * List of integer pairs, adding no members of its own to List.
 */
using System;
using System.Collections.Generic;

namespace Brarolio.Core.DataList
{
    public class ReadOnParameterChange : List<Tuple<int, int>>
    {
    }
}
