using System.Windows.Controls;

namespace Wpf_SelvaVio.MRK920
{
    /// <summary>
    /// Pair of meter bars side by side: SetBarValues shows a value and its peak on one of them.
    /// </summary>
    public class VMeterControl : StackPanel
    {
        public enum BarLocation
        {
            Left,
            Right,
        }

        private readonly VMeterBar _left = new VMeterBar();
        private readonly VMeterBar _right = new VMeterBar();

        public VMeterControl()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(_left);
            Children.Add(_right);
        }

        public void SetBarValues(int value, int peak, BarLocation location)
        {
            VMeterBar bar = location == BarLocation.Left ? _left : _right;
            bar.Value = value;
            bar.ValuePeak = peak;
        }
    }
}
