using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.UC
{
    /// <summary>
    /// Antenna input badge: its number (or label) on a lamp coloured by the input's power state.
    /// </summary>
    public class AntennaId : UserControl
    {
        private readonly Border _lamp = new Border { CornerRadius = new CornerRadius(3), Padding = new Thickness(6, 2, 6, 2), Background = Brushes.Gray };
        private readonly TextBlock _text = new TextBlock { Foreground = Brushes.White, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center };
        private int _id;

        public AntennaId()
        {
            _lamp.Child = _text;
            Content = _lamp;
        }

        /// <summary>
        /// Antenna number; shown as "ANT n" until a label is set.
        /// </summary>
        public int ID
        {
            get { return _id; }
            set
            {
                _id = value;
                _text.Text = "ANT " + value;
            }
        }

        public string Label
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public Brush PowerColor
        {
            get { return _lamp.Background; }
            set { _lamp.Background = value; }
        }
    }
}
