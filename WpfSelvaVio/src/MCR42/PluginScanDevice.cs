using System;
using System.Collections.Generic;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR42
{
    /// <summary>
    /// Scans the MCR42 receivers (MCR42 and MCR4206 units) through the base class. The unit sends
    /// no status of its own: its scan readings come with the extended status read from it, as its
    /// row reads it.
    /// </summary>
    public class PluginScanDevice : PluginScanBase
    {
        public PluginScanDevice() : base(new List<WDevice.Device>() { WDevice.Device.MCR42, WDevice.Device.MCR4206 }) { }

        protected override Action GetStatusReader(WDevice Device)
        {
            return ((SeldeVo.MCR42.TIProc)Device.MainProcessor).SendCmd_ReadStatusExt;
        }
    }
}
