using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ReactiveUI;
using Wpf_SelvaVio.UC.InfoPopupIcon.ViewModel;

namespace Wpf_SelvaVio.UC.InfoPopupIcon {
    /// <summary>
    /// Logica di interazione per InfoPopupIcon.xaml
    /// </summary>
    public partial class InfoPopupIcon : ReactiveUserControl<InfoPopupIconViewModel> {
        // Using a DependencyProperty as the backing store for InfoContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InfoContentProperty =
            DependencyProperty.Register("InfoContent", typeof (object), typeof (InfoPopupIcon));

        // Using a DependencyProperty as the backing store for IsOpen.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(InfoPopupIcon), new PropertyMetadata(false));
        // Using a DependencyProperty as the backing store for InfoText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InfoTextProperty =
            DependencyProperty.Register("InfoText", typeof(string), typeof(InfoPopupIcon), new PropertyMetadata("", OnMyValueChanged));
        /// <summary>
        /// Starts hidden and becomes visible only when InfoText is set to a non-empty value.
        /// Clearing InfoText later never hides it again.
        /// </summary>
        public InfoPopupIcon() {
            InitializeComponent();

            this.WhenActivated(d => {
                // The button flips IsOpen, which is bound two-way to the popup, so a click toggles
                // it and a close from the popup side is written back.
                this.IconButton.Command = ReactiveCommand.Create(() => IsOpen = !IsOpen);
                Disposable.Create(() => { }).DisposeWith(d);
            });
            // Hidden rather than Collapsed, so the icon's space stays reserved before the text
            // arrives.
            Visibility = Visibility.Hidden;
        }

        public object InfoContent {
            get { return GetValue(InfoContentProperty); }
            set { SetValue(InfoContentProperty, value); }
        }

        public bool IsOpen {
            get { return (bool) GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public string InfoText {
            get { return (string) GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        /// <summary>
        /// Only ever shows the icon; a null or empty new value leaves Visibility unchanged.
        /// </summary>
        private static void OnMyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var usr = (InfoPopupIcon) d;
            if (!string.IsNullOrEmpty((string)e.NewValue))
                usr.Visibility = Visibility.Visible;
        }
    }
}
