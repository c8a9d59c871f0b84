using System;
using System.Collections.Generic;

namespace SeldeVo
{
    /// <summary>
    /// A rack: one connection shared by several modules, each a device of its own. RackBuilt is
    /// raised once the modules in Devices have been read.
    /// </summary>
    public interface WRack : IDeviceConnection
    {
        event EventHandler RackBuilt;

        List<WDevice> Devices { get; }

        BrowseData BrowseData { get; }
    }
}
