/*
 * A plain list of Receiver objects with no behavior of its own.
 */
using System.Collections.Generic;

namespace SeldeVo.MCR54_Dual
{
    public class Receivers : List<Receiver>
    {
        #region Public Methods

        public Receivers()
            : base() { }

        #endregion
    }
}
