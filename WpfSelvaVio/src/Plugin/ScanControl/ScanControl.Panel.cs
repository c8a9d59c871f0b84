using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Wpf_SelvaVio.Plugin.ScanControl
{
    /// <summary>
    /// The scan panel of a device the plug-in base (PluginScanBase) scans: a row a range of its
    /// RemoteScan, with a box to scan the range and a button showing its span that selects it for
    /// the range settings.
    /// </summary>
    public partial class ScanControl
    {
        public RemoteScan Scan { get; }

        public ScanControl(RemoteScan scan)
        {
            Scan = scan;
            var panel = new StackPanel();
            for (int i = 0; i < scan.Ranges.Count; i++)
            {
                int index = i;
                RemoteScan.Range range = scan.Ranges[i];
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                var box = new CheckBox { Content = range.Title, Margin = new Thickness(2) };
                box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RemoteScan.Range.Clicked)) { Source = range, Mode = BindingMode.TwoWay });
                var select = new ToggleButton { Margin = new Thickness(2) };
                select.SetBinding(ContentControl.ContentProperty, new Binding(nameof(RemoteScan.Range.Text)) { Source = range, Mode = BindingMode.OneWay });
                select.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RemoteScan.Range.Selected)) { Source = range, Mode = BindingMode.TwoWay });
                select.Click += (s, e) => OnSelectionChange(select.IsChecked == true, index);
                row.Children.Add(box);
                row.Children.Add(select);
                panel.Children.Add(row);
            }
            Content = panel;
        }
    }
}
