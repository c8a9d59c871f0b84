using System;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Plugin.ScanControl
{
    /// <summary>
    /// Base of the scan panels the scan window shows for a device (the ScanControl.ScanControl of
    /// Plugin, MCR42 and MRK9x0); SelectionChange tells the window that a range of the panel was
    /// selected or deselected.
    /// </summary>
    public abstract class ScanPanel : UserControl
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

        protected void OnSelectionChange(bool selected, int index)
        {
            SelectionChange?.Invoke(this, new SelectionChangeEventArgs(selected, index));
        }
    }
}
