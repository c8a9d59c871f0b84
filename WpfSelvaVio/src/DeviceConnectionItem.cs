using System.Windows.Controls;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The list control of a device no plug-in serves: an empty entry, never stored in the show.
    /// </summary>
    public class DeviceConnectionItem : UserControl
    {
    }
}
