/*
 * Extends TreeViewItem with a ShowExpander flag that defaults to true, for a style or template to
 * bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Plugin
{
    public class DeviceParamTreeViewItem : TreeViewItem
    {

        public bool ShowExpander
        {
            get { return (bool)GetValue(_showExpander); }
            set { SetValue(_showExpander, value); }
        }
        /// <summary>
        /// XAML uses the registered name ShowExpander, not this field's name.
        /// </summary>
        public static readonly DependencyProperty _showExpander =
            DependencyProperty.Register("ShowExpander", typeof(bool), typeof(DeviceParamTreeViewItem), new FrameworkPropertyMetadata(true));

        public DeviceParamTreeViewItem()
        {
        }
    }
}
