using SeldeVo;

namespace Wpf_SelvaVio.Tools.Service
{
    /// <summary>
    /// A connected device listed in the service window.
    /// </summary>
    public class ServiceDevice
    {
        public ServiceDevice(WDevice device)
        {
            Device = device;
        }

        public WDevice Device { get; private set; }
    }
}
