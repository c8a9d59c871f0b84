/*
 * A user control hosting a TreeListView and exposing it read-only through RangeList for containers
 * to fill.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Логика взаимодействия для FreqListRange.xaml
    /// </summary>
    public partial class FreqListRange : UserControl
    {

        public TreeListView RangeList { get { return lvwRanges; } }

        public FreqListRange()
        {
            InitializeComponent();
        }
    }
}
