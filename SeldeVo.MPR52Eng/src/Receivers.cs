/*
 * A list of Rx receiver channels that adds no members of its own.
 */
using System.Collections.Generic;

namespace SeldeVo.MPR52Eng
{
    public class Receivers : List<Rx>
    {
    }
}
