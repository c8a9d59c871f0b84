using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MAT244.Settings
{
    /// <summary>
    /// Base for the MAT244 settings pages.
    /// </summary>
    public abstract class MAT244DeviceSettings : DeviceSetting
    {
    }
}
