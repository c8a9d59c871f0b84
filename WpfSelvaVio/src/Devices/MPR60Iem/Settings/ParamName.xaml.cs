/*
 * Edits the device name and picks an operating mode, with the view model holding the values.
 * Bindings are registered in the constructor inside WhenActivated. The name is bound both ways and
 * its colour follows IsChanged, and the mode combo box takes its items, its selection and its info
 * text from OpMode. IntilizeControls limits the name length and then initializes the view model
 * with `_proc`.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : MPR60IemDeviceSettings, IViewFor<ParamNameViewModel>
    {
        public ParamName()
        {
            InitializeComponent();

            ViewModel = new ParamNameViewModel();

            this.WhenActivated(d =>
            {
                // Devide name
                this.Bind(ViewModel, x => x.Name.Value, x => x.txtName.Text).DisposeWith(d);
                // The text colour switches through IsChangedBrush whenever Name.IsChanged flips,
                // marking an unapplied edit.
                this.OneWayBind(ViewModel, x => x.Name.IsChanged, x => x.txtName.Foreground, x => IsChangedBrush(x)).DisposeWith(d);

                // OpMode
                this.OneWayBind(ViewModel, x => x.OpMode.Items, x => x.cmbOpMode.ItemsSource).DisposeWith(d);
                // The selection is bound both ways after ItemsSource, so the chosen item is
                // matched against the bound list.
                this.Bind(ViewModel, x => x.OpMode.SelectedItem, x => x.cmbOpMode.SelectedItem).DisposeWith(d);

                this.OneWayBind(ViewModel, x => x.OpMode.Description, x => x.infoOpMode.InfoText).DisposeWith(d);
            });
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel",
                typeof(ParamNameViewModel), typeof(ReactiveUserControl<ParamNameViewModel>),
                new PropertyMetadata(null));

        public ParamNameViewModel ViewModel
        {
            get { return (ParamNameViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ParamNameViewModel)value; }
        }

        protected override void IntilizeControls()
        {
            // The text box length is capped at the receiver's name field size; with a Size of 16,
            // typing stops at 16 characters.
            txtName.MaxLength = _proc.Receiver.Name.Size;
            ViewModel.Initialize(_proc);
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            // Suppress all changes
            ViewModel.Dispose();
        }

        /// <summary>
        /// Unapplied name and mode edits are reverted when the parameters are refreshed.
        /// </summary>
        protected override void UpdateParameters()
        {
            // Revert all changes if not applyed and change tab (Actually it can be applyed but no check on this place)
            ViewModel.RevertChanges();
        }

        public override bool Apply()
        {
            return ViewModel.Apply();
        }
    }
}
