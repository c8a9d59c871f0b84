using System;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MCR42.ScanControl
{
    /// <summary>
    /// Scan panel of one device in the scan window; SelectionChange tells the window that a range
    /// of the panel was selected or deselected.
    /// </summary>
    public partial class ScanControl : UserControl
    {
        public class SelectionChangeEventArgs : EventArgs
        {
            public bool Selected { get; }
            public int Index { get; }

            public SelectionChangeEventArgs(bool selected, int index)
            {
                Selected = selected;
                Index = index;
            }
        }

        public event EventHandler<SelectionChangeEventArgs> SelectionChange;
    }
}
