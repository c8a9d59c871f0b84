using System.Collections.Generic;
using static SeldeVo.WDevice;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16
{
    /// <summary>
    /// Registers only the MRK16 model for discovery scans.
    /// </summary>
    public class PluginScanDevice : PluginScanBase
    {
        public PluginScanDevice() : base(new List<Device>() { Device.MRK16 })
        { }

        /// <summary>
        /// Its receiver takes only the wide scan filter.
        /// </summary>
        protected override SeldeVo.ScanFilterBw ScanFilter => SeldeVo.ScanFilterBw.Wide;
    }
}
