// Stand-in for LoadingIndicators.WPF, written for this project: a plain busy indicator, shown as an
// indeterminate progress bar.
using System.Windows.Controls;

namespace LoadingIndicators.WPF
{
    public class LoadingIndicator : ProgressBar
    {
        public LoadingIndicator()
        {
            IsIndeterminate = true;
            Width = 100;
            Height = 10;
        }
    }
}
