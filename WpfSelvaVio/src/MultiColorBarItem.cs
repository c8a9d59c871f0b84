/*
 * Immutable data item pairing a numeric value with a colour and a flag saying whether it fills the
 * whole bar.
 */
using System.Windows.Media;

namespace Wpf_SelvaVio
{
    public class MultiColorBarItem
    {
        public MultiColorBarItem(double value, Color color, bool fillAllBar)
        {
            Value = value;
            Color = color;
            FillAllBar = fillAllBar;
        }
        public double Value { get; private set; }
        public Color Color { get; private set; }
        public bool FillAllBar { get; private set; }
    }
}
