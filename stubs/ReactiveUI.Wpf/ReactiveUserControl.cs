// Stand-in for ReactiveUI.Wpf written for this project: only what WpfSelvaVio (043) uses.
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    /// <summary>
    /// A user control that is the view of a TViewModel; ViewModel is a dependency property, so
    /// ReactiveUI bindings and WhenActivated follow it.
    /// </summary>
    public class ReactiveUserControl<TViewModel> : UserControl, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(TViewModel), typeof(ReactiveUserControl<TViewModel>), new PropertyMetadata(null));

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }
    }
}
