using System;
using System.Windows.Controls;
namespace Wpf_SelvaVio
{
    /// <summary>
    /// A channel panel of a NewAdvParameterWnd: the window lines up the panels' columns and
    /// mirrors their expanded items and Advanced/ParamChange state.
    /// </summary>
    public interface ISetting
    {
        bool ParamChange { get; set; }
        bool Advanced { get; set; }
        bool ShowIntest { get; set; }
        int IntestWidth { get; }
        int ParamWidth { get; }
        bool ShowApplyReset { get; set; }
        event EventHandler GlobalItemExpand;
        void ExpandedItem(TreeViewItem item);
    }
}
