using System.Windows.Media;
using ReactiveUI.Fody.Helpers;

namespace Wpf_SelvaVio.ViewModels
{
    /// <summary>
    /// Элемент выбора для комбо бокса
    /// </summary>
    public class ComboBoxItemViewModel : ViewModelBase
    {
        public ComboBoxItemViewModel(int value, string text)
        {
            Value = value;
            Text = text;

            // Needs a running Application with the ForegroundParamBrush resource; FindResource
            // throws if the key is missing.
            Foreground = (SolidColorBrush)System.Windows.Application.Current.FindResource("ForegroundParamBrush");
            IsSelectable = true;
        }

        /// <summary>
        /// Значение
        /// </summary>
        public int Value { get; protected set; }

        /// <summary>
        /// Текст что отображается в combobox
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Цвет текста
        /// </summary>
        [Reactive] public Brush Foreground { get; set; }

        /// <summary>
        /// Возможность выбора элемента в выпадающем списке
        /// </summary>
        [Reactive] public bool IsSelectable { get; set; }

        /// <summary>
        /// Lets the combo box show Text for items it draws without a template.
        /// </summary>
        public override string ToString() => Text;
    }
}
