/*
 * A user control whose only code exposes its lvwRanges tree list through RangeList, so hosting
 * code can reach it directly.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.Intermodulation
{
    public partial class SingleFreqListRange : UserControl
    {
        public TreeListView RangeList { get { return this.lvwRanges; } }

        public SingleFreqListRange()
        {
            InitializeComponent();
        }
    }
}
