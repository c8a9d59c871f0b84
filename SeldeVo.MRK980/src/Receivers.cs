/*
 * A list of Receiver objects that adds no members of its own.
 */
using System.Collections.Generic;

namespace SeldeVo.MRK980
{
    public class Receivers : List<Receiver>
    {
        public Receivers()
        {
        }
    }
}
