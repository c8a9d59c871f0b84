/*
 * AlarmsCollection is a dictionary of Alarm entries keyed by integer.
 */
using System.Collections.Generic;

namespace SeldeVo
{
    public class AlarmsCollection : Dictionary<int, Alarm>
    {

    }
}
