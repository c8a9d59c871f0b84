/*
 * Shows the result of a conflict check as text lines. The caller must set DictCheck and the two
 * distances before the window loads, because Window_Loaded reads them and a null DictCheck throws.
 */
using System.Collections.Generic;
using System.Windows;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Interaction logic for IntermConflictsWnd.xaml: lists each checked solution with the
    /// intermodulation products that hit it.
    /// </summary>
    public partial class IntermConflictsWnd : Window
    {
        public Dictionary<double, List<Intermodulation.Conflict>> DictCheck { get; set; }
        public double Dstminfreq32 { get; set; }
        public double Dstminfreq33 { get; set; }

        public IntermConflictsWnd()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The header line shows both minimum distances.
            lstConflicts.Items.Add($"2 Tx min. distance: {Dstminfreq32}   3 Tx min. distance: {Dstminfreq33}");
            foreach (var item in DictCheck)
            {
                // Each solution gets one summary line, followed by one indented line per conflict
                // in the form given by Conflict.ToString.
                lstConflicts.Items.Add(item.Value.Count == 0 ? $"{item.Key}: OK" : $"{item.Key}: {item.Value.Count} conflicts");
                foreach (var conflict in item.Value)
                    lstConflicts.Items.Add("    " + conflict);
            }
        }
    }
}
