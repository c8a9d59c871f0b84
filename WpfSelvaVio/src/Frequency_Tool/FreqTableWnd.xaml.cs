/*
 * Window that hosts the _freqtable control, gives it a reference back to this window, and passes
 * solution loading straight through to it with the same arguments.
 */
using System.Windows;
using SeldeVo;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Interaction logic for FreqTableWnd.xaml
    /// </summary>
    public partial class FreqTableWnd : Window
    {
        public FreqTableWnd()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because that call creates _freqtable from the
            // XAML.
            _freqtable.ParentWnd = this;
        }

        public void LoadIntermListSolution(ChMem chMem, bool UpgradeSource = true, bool Hidden = true, bool Locked = true, int? FreqHzAdd = null)
        {
            _freqtable.LoadIntermListSolution(chMem, UpgradeSource, Hidden, Locked, FreqHzAdd);
        }
    }
}
