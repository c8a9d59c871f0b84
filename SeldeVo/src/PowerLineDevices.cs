/*
 * A list of PLDevice lists, created with an initial outer capacity.
 */
using System.Collections.Generic;

namespace SeldeVo
{
    public class PowerLineDevices : List<List<PLDevice>>
    {
        public PowerLineDevices(int capacity) : base(capacity)
        { }
    }
}
