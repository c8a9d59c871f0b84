/*
 * Search modes, numbered from zero with Eth first.
 */
using Norberio.Physical;
using SeldeVo;

namespace Norberio.Discovery
{
    public enum SearchMode
    {
        Eth = 0,
        Serial,
        Silabs,
        Upk300,
        Bridge
    }


}
