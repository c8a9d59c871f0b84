using System.Windows.Controls;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Raised by a device's list control (the sender) to show or remove one of its live monitor
    /// controls in the current scene.
    /// </summary>
    public delegate void TxRxLiveEventHandler(object sender, UserControl liveControl);
}
