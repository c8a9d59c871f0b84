/*
 * Bindable item with a fixed label, an integer value and the brush used to draw that value;
 * changes to the value and the brush go through ModelBase's Set.
 */
using Brarolio.Core.Data;
using System.Windows;
using System.Windows.Media;

namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    public class PowerTableItem : ModelBase
    {
        private Brush _valueBrush;
        private int _value;

        public string Label { get; private set; }

        public Brush ValueBrush
        {
            get { return _valueBrush; }
            internal set { Set(ref _valueBrush, value); }
        }

        public int Value
        {
            get { return _value; }
            set { Set(ref _value, value); }
        }

        public PowerTableItem(string label, int value)
        {
            Label = label;
            // Writes the field directly, skipping Set during construction; the brush starts from
            // the application's ForegroundParamBrush resource.
            _value = value;

            ValueBrush = (SolidColorBrush)Application.Current.FindResource("ForegroundParamBrush");
        }
    }
}
