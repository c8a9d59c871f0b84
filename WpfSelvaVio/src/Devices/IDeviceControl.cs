using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio.Devices
{
    /// <summary>
    /// A device's list control (ConnListCtrl) as the main window sees it: the managed device it
    /// shows.
    /// </summary>
    public interface IDeviceControl
    {
        ManagedDevice ManagedDevice { get; }
    }
}
