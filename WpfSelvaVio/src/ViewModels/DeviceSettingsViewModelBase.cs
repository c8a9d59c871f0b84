/*
 * Holds what the device settings view models share: two brushes for normal and changed parameter
 * text, interactions through which a view can show a notice or ask a question, and a helper that
 * repaints a combo box list so that only the selected item stands out when its value differs.
 */
using ReactiveUI;
using System.Collections.Generic;
using System.Reactive;
using System.Windows;
using System.Windows.Media;

namespace Wpf_SelvaVio.ViewModels
{
    /// <summary>
    /// Базовый класс для ViewModel параметров устройства
    /// </summary>
    public abstract class DeviceSettingsViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Both brushes are static, so they are looked up once for the type, and
        /// Application.Current must already hold both resource keys or FindResource throws.
        /// </summary>
        protected static SolidColorBrush _colorParamChanged = (SolidColorBrush)Application.Current.FindResource("ForegroundParamValueChanged");
        protected static SolidColorBrush _colorParamNotChanged = (SolidColorBrush)Application.Current.FindResource("ForegroundParamBrush");

        /// <summary>
        /// Событие генерации окошка-оповещения для пользователя
        /// </summary>
        public Interaction<string, Unit> ShowExclamationInteraction { get; protected set; }

        /// <summary>
        /// Событие генерации окошка с вопросом для пользователя
        /// </summary>
        public Interaction<string, MessageBoxResult> ShowAskQuestionInteraction { get; protected set; }

        /// <summary>
        /// Every item is reset first, so an item highlighted earlier goes back to the normal color;
        /// when isChanged is true, selectedItem must not be null.
        /// </summary>
        protected void OnChanged(bool isChanged, IEnumerable<ComboBoxItemViewModel> list, ComboBoxItemViewModel selectedItem)
        {
            foreach (var item in list)
            {
                item.Foreground = _colorParamNotChanged;
            }

            if (isChanged)
            {
                selectedItem.Foreground = _colorParamChanged;
            }
        }

        protected DeviceSettingsViewModelBase() { }
    }
}
