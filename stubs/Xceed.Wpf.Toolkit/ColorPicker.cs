// Stand-in for Xceed.Wpf.Toolkit, written for this project: a colour picker showing its available
// colours as a drop-down list, raising SelectedColorChanged when the colour changes.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public enum ColorMode
    {
        ColorPalette,
        ColorCanvas
    }

    public class ColorItem
    {
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color Color { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Starts with the named WPF colours as AvailableColors. Choosing an item sets SelectedColor;
    /// setting SelectedColor selects the item of that colour, if any.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        public ColorPicker()
        {
            foreach (var property in typeof(Colors).GetProperties())
                AvailableColors.Add(new ColorItem((Color)property.GetValue(null), property.Name));
            ItemsSource = AvailableColors;
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public ObservableCollection<ColorItem> AvailableColors { get; } = new ObservableCollection<ColorItem>();
        /// <summary>
        /// ColorMode and the three Show flags are plain properties that nothing here reads, unlike
        /// Xceed.Wpf.Toolkit, where they are dependency properties that can be bound and that
        /// change how the picker is shown.
        /// </summary>
        public ColorMode ColorMode { get; set; }
        public bool ShowAdvancedButton { get; set; } = true;
        public bool ShowStandardColors { get; set; } = true;
        public bool ShowAvailableColors { get; set; } = true;

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is ColorItem item)
                SelectedColor = item.Color;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            var color = (Color)e.NewValue;
            picker.SelectedItem = picker.AvailableColors.FirstOrDefault(c => c.Color == color);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, color, SelectedColorChangedEvent));
        }
    }

    /// <summary>
    /// Lists the named WPF colours; the selected one is SelectedColor.
    /// </summary>
    public class ColorCanvas : ListBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public ColorCanvas()
        {
            ItemsSource = typeof(Colors).GetProperties()
                .Select(p => new ColorItem((Color)p.GetValue(null), p.Name)).ToList();
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is ColorItem item)
                SelectedColor = item.Color;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (ColorCanvas)d;
            var color = (Color)e.NewValue;
            canvas.SelectedItem = canvas.ItemsSource.Cast<ColorItem>().FirstOrDefault(c => c.Color == color);
        }
    }
}
