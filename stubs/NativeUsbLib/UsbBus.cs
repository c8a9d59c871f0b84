// Stand-in written for the WpfSelvaVio project for the host USB enumeration library NativeUsbLib, which no
// package registry serves. It does not ask the host for USB controllers, hubs or devices: a bus enumerates
// nothing unless it is given controllers.
using System.Collections.Generic;

namespace NativeUsbLib
{
    /// <summary>
    /// The host's USB controllers.
    /// </summary>
    public class UsbBus
    {
        public List<UsbController> Controller { get; }

        public UsbBus(params UsbController[] controllers)
        {
            Controller = new List<UsbController>(controllers);
        }
    }

    /// <summary>
    /// One USB host controller and its root hubs.
    /// </summary>
    public class UsbController
    {
        public List<UsbHub> Hubs { get; } = new List<UsbHub>();
    }
}
