// Stand-in written for the WpfSelvaVio project for the host USB enumeration library NativeUsbLib, which no
// package registry serves. Devices hold only what they are given; nothing is read from the host.
using System.Collections.Generic;

namespace NativeUsbLib
{
    /// <summary>
    /// A device attached to a USB port.
    /// </summary>
    public class Device
    {
        public UsbDeviceDescriptor DeviceDescriptor { get; set; }
        public string DeviceDescription { get; set; }
        public string InstanceId { get; set; }
        public string FriendlyName { get; set; }
        public virtual bool IsHub => false;
    }

    /// <summary>
    /// USB device descriptor: vendor and product ID.
    /// </summary>
    public class UsbDeviceDescriptor
    {
        public ushort idVendor { get; set; }
        public ushort idProduct { get; set; }
    }

    /// <summary>
    /// A hub and the devices on its ports, in port order.
    /// </summary>
    public class UsbHub : Device
    {
        public string DevicePath { get; set; }
        public List<Device> ChildDevices { get; } = new List<Device>();
        public override bool IsHub => true;
    }

    /// <summary>
    /// A USB device with a serial (COM) port.
    /// </summary>
    public class UsbDevice : Device
    {
        public string ComPort { get; set; }
    }
}
