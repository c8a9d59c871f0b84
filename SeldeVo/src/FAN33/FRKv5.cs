using System.Collections.Generic;

namespace SeldeVo.FAN33
{
    /// <summary>
    /// FRKv5 unit as discovery inquires it (also for an FRKv6): a NETv2 connection device whose
    /// browse reads its identity and versions.
    /// </summary>
    public class FRKv5 : ConnectionDevice
    {
        public FRKv5()
        {
            // An FRKv6 identity is taken as its own model without an identify error.
            _mainProc = new Proc(this, WDevice.Device.FRKv5, new List<WDevice.Device> { WDevice.Device.FRKv5, WDevice.Device.FRKv6 });
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;
            InitMainProcessor();
            _family = Family.NetV2;
        }
    }
}
