using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Header of a scene tab: shows the scene's Name on its Color; a double click turns it into a
    /// text box that renames the scene when Enter is pressed or the focus leaves it.
    /// </summary>
    public class EditableTabHeader : ContentControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color), typeof(EditableTabHeader),
            new PropertyMetadata(Colors.Transparent, (d, e) => ((EditableTabHeader)d).Background = new SolidColorBrush((Color)e.NewValue)));

        private readonly TextBlock _text = new TextBlock();
        private readonly TextBox _edit = new TextBox();

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public EditableTabHeader()
        {
            _text.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            _edit.SetBinding(TextBox.TextProperty, new Binding("Name") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            _edit.LostFocus += (s, e) => Content = _text;
            _edit.KeyDown += (s, e) => { if (e.Key == Key.Enter) { _edit.GetBindingExpression(TextBox.TextProperty).UpdateSource(); Content = _text; } };
            Content = _text;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Content = _edit;
            _edit.Focus();
            _edit.SelectAll();
        }
    }
}
