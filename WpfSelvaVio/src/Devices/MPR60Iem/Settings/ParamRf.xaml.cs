/*
 * Builds a ReactiveUI view over ParamRfViewModel for RF settings: group, channel and frequency,
 * the antenna tip, the IFB legacy option and the frequency plan. The constructor creates the view
 * model and, on each activation, wires the controls to it, disposing those bindings when the view
 * deactivates. IntilizeControls then hands the view model the processor, links it to the header's
 * ParamName view model when one exists, and answers its warning and yes/no prompts with message
 * boxes. Refreshing, applying and teardown are all passed to the view model, and DetachEvents
 * disposes it.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    /// <summary>
    /// Interaction logic for ParamRf.xaml
    /// </summary>
    public partial class ParamRf : MPR60IemDeviceSettings, IViewFor<ParamRfViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ParamRfViewModel), typeof(ReactiveUserControl<ParamRfViewModel>), new PropertyMetadata(default(ParamRfViewModel)));

        public ParamRf()
        {
            InitializeComponent();

            // The view model exists before activation so the bindings below have a target, and
            // IntilizeControls later initializes this same instance.
            ViewModel = new ParamRfViewModel();

            // Every binding is added to d, so deactivation removes it and a later activation binds
            // again.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.TunableChannelViewModel.GroupItems, v => v.cmbGr.ItemsSource).DisposeWith(d);
                // Two-way, so a group the user picks is written back to the view model.
                this.Bind(ViewModel, vm => vm.TunableChannelViewModel.SelectedGroup, v => v.cmbGr.SelectedItem).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.TunableChannelViewModel.GroupDescription, v => v.txtGrDescr.Text).DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.TunableChannelViewModel.ChannelItems, v => v.cmbCh.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.TunableChannelViewModel.SelectedChannel, v => v.cmbCh.SelectedItem).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.TunableChannelViewModel.IsChannelSelectionEnabled, v => v.cmbCh.IsEnabled).DisposeWith(d);

                // The up-down control holds a nullable double, so the frequency is cast up on the
                // way in and a cleared field is written back as 0.
                this.Bind(ViewModel, vm => vm.TunableChannelViewModel.Frequency, v => v.updFreq.Value, x => (double?)x, x => x ?? 0).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.TunableChannelViewModel.IsFrequencyEditable, v => v.updFreq.IsEnabled).DisposeWith(d);
                // IsChangedBrush turns the changed flag into the text colour, which marks edited
                // values.
                this.OneWayBind(ViewModel, vm => vm.TunableChannelViewModel.IsFrequencyChanged, v => v.updFreq.Foreground, x => IsChangedBrush(x)).DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.AntennaTip, v => v.txtAntennaTip.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.AntennaTipBrush, v => v.brdAntennaTip.Background).DisposeWith(d);

                // The IFB legacy setting shows only outside the IEM modes, as the IFB squelch group does.
                this.OneWayBind(ViewModel, vm => vm.IsIemEnabled, v => v.lblIfbLegacy.Visibility, x => BoolToInverseCollapsedVisibility(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsIemEnabled, v => v.cmbIfbLegacy.Visibility, x => BoolToInverseCollapsedVisibility(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsIemEnabled, v => v.infoIfbLegacy.Visibility, x => BoolToInverseCollapsedVisibility(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IfbLegacy.Items, v => v.cmbIfbLegacy.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.IfbLegacy.SelectedItem, v => v.cmbIfbLegacy.SelectedItem).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IfbLegacy.IsChanged, v => v.cmbIfbLegacy.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IfbLegacy.Description, v => v.infoIfbLegacy.InfoText).DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.FreqPlan.Items, v => v.cmbFreqPlan.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.FreqPlan.SelectedItem, v => v.cmbFreqPlan.SelectedItem).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.FreqPlan.IsChanged, v => v.cmbFreqPlan.Foreground, x => IsChangedBrush(x)).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.FreqPlan.Description, v => v.infoFreqPlan.InfoText).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.FreqPlanTitle.Value, v => v.txtFreqPlanTitle.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.FreqPlanDescription.Value, v => v.txtFreqPlanDescr.Text).DisposeWith(d);
            });
        }

        protected override void IntilizeControls()
        {
            // The processor is handed over here rather than in the constructor.
            ViewModel.Initialize(_proc);

            // If the owner's header is not a ParamName, the view model is left without a header
            // link.
            if (Owner.CommonHeader is ParamName header)
            {
                ViewModel.SetParamNameViewModel(header.ViewModel);
            }

            // Saving a frequency asks and warns through the channel view model.
            ViewModel.TunableChannelViewModel.ShowExclamationInteraction.RegisterHandler(interaction =>
            {
                MyMessageBox.Show(this, interaction.Input, MessageBoxButton.OK, MessageBoxImage.Warning);
                // A warning has only OK, so the interaction always completes with Unit.Default
                // once the box closes.
                interaction.SetOutput(Unit.Default);
            });
            ViewModel.TunableChannelViewModel.ShowAskQuestionInteraction.RegisterHandler(interaction =>
            {
                // The button the user clicks becomes the interaction's output, so the view model
                // receives Yes or No.
                interaction.SetOutput(MyMessageBox.Show(this, interaction.Input, MessageBoxButton.YesNo, MessageBoxImage.Question));
            });
        }

        public ParamRfViewModel ViewModel
        {
            get => (ParamRfViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning an object of any other type through the interface throws
            // InvalidCastException.
            set => ViewModel = (ParamRfViewModel)value;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            // The view model is disposed after the base teardown, so this panel cannot be used
            // again afterwards.
            ViewModel.Dispose();
        }

        protected override void UpdateParameters()
        {
            ViewModel.RevertChanges();
        }

        public override bool Apply()
        {
            // The view model's result is passed back unchanged.
            return ViewModel.Apply();
        }
    }
}
