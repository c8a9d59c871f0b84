/*
 * A named list type for IWalkTestChannel items; it adds nothing to List.
 */
using System.Collections.Generic;

namespace SeldeVo
{
    public class WalkTestChannels : List<IWalkTestChannel>
    {
    }
}
