using Wpf_SelvaVio.Plugin.ScanControl;

namespace Wpf_SelvaVio.MRK9x0.ScanControl
{
    /// <summary>
    /// Scan panel of one device in the scan window; its SelectionChange (ScanPanel) tells the window
    /// that a range of the panel was selected or deselected.
    /// </summary>
    public partial class ScanControl : ScanPanel
    {
    }
}
