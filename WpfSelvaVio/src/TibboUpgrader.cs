namespace Wpf_SelvaVio
{
    /// <summary>
    /// The firmware upgrader of a device's Tibbo Ethernet module, as a discovery grid row holds it.
    /// </summary>
    public class TibboUpgrader
    {
    }
}
