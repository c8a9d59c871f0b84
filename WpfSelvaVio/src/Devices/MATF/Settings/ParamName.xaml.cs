/*
 * A MATF device settings view that uses ReactiveUI to bind a name text box and a configuration
 * combo box to a ParamNameViewModel. It hands the base class's lifecycle hooks (control setup,
 * detaching, parameter refresh and apply) to that view model.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Wpf_SelvaVio.Devices.MATF.Settings.ViewModels;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : MATFDeviceSettings, IViewFor<ParamNameViewModel>
    {
        public ParamName()
        {
            InitializeComponent();

            ViewModel = new ParamNameViewModel();

            // Bindings exist only while the view is active, and each is disposed through d when it
            // deactivates.
            this.WhenActivated(d => {
                this.Bind(ViewModel, vm => vm.Name.Value, v => v.txtName.Text).DisposeWith(d);
                // The text colour shows the Name's IsChanged state through IsChangedBrush.
                this.OneWayBind(ViewModel, vm => vm.Name.IsChanged, v => v.txtName.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Config.Items, v => v.cmbConfig.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Config.SelectedItem, v => v.cmbConfig.SelectedItem).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Config.Description, v => v.infoConfig.InfoText).DisposeWith(d);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel),
        typeof(ParamNameViewModel), typeof(ReactiveUserControl<ParamNameViewModel>));

        /// <summary>
        /// This hides the inherited ViewModel and stores it in ViewModelProperty.
        /// </summary>
        public new ParamNameViewModel ViewModel
        {
            get => (ParamNameViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value that is not a ParamNameViewModel makes this cast throw.
            set => ViewModel = (ParamNameViewModel)value;
        }

        protected override void IntilizeControls()
        {
            // The view model is set up from _proc before the text box is wired to its Name.
            ViewModel.Initialize(_proc);
            InitializeTextBox(txtName, ViewModel.Name);
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            ViewModel.Dispose();
        }

        protected override void UpdateParameters()
        {
            // A parameter refresh throws away pending edits by reverting them.
            ViewModel.RevertChanges();
        }

        public override bool Apply()
        {
            return ViewModel.Apply();
        }
    }
}
