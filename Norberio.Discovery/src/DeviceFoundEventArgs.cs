/*
 * Event data carrying a found device, set by the constructor and read-only outside the class.
 */
using System;
using SeldeVo;

namespace Norberio.Discovery
{
    public class DeviceFoundEventArgs : EventArgs
    {
        public WDevice Device { get; private set; }

        public DeviceFoundEventArgs(WDevice device)
        {
            Device = device;
        }
    }
}
