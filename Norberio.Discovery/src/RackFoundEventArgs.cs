/*
 * Event data carrying a found rack, assigned only in the constructor.
 */
using System;
using SeldeVo;

namespace Norberio.Discovery
{
    public class RackFoundEventArgs : EventArgs
    {
        public WRack Rack { get; private set; }

        public RackFoundEventArgs(WRack rack)
        {
            Rack = rack;
        }
    }
}
