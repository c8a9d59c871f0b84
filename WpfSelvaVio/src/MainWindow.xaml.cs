/*
 * Extends Popup with three settable drag-state properties that are never read or set within this
 * class.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Wpf_SelvaVio
{
    class DradAndDropPopup : Popup
    {
        public bool AllowDrag { get; set; }
        public bool IsDragging { get; set; }
        public Point InitialDraggingPoint { get; set; }

        public DradAndDropPopup() : base()
        {
            
        }

    }
}
