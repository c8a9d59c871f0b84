using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// A tree whose rows are TreeListViewItem, so a row found in the visual tree can be told
    /// apart from the elements inside it.
    /// </summary>
    public class TreeListView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }

    public class TreeListViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
