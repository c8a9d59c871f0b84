/*
 * Provides the squelch settings page for the MPR60Iem device as a WPF view bound through
 * ReactiveUI to a ParamSquelchViewModel. The view model is created in the constructor, and the
 * bindings are made in WhenActivated. IntilizeControls then hands the view model the base class's
 * _proc and the shared header's view model, and sets up the numeric up-down controls. The IEM and
 * IFB control groups share the same view model parameters, and IsIemEnabled decides which group is
 * visible. The base-class hooks for applying, reverting and detaching each pass straight to the
 * view model.
 */
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels;
using Wpf_SelvaVio.ViewModels;
namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    /// <summary>
    /// Interaction logic for ParamSquelch.xaml
    /// </summary>
    public partial class ParamSquelch : MPR60IemDeviceSettings, IViewFor<ParamSquelchViewModel>
    {
        /// <summary>
        /// Backing store for the ViewModel property below; its default is null until the
        /// constructor assigns one.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ParamSquelchViewModel), typeof(ReactiveUserControl<ParamSquelchViewModel>), new PropertyMetadata(default(ParamSquelchViewModel)));

        public ParamSquelch()
        {
            InitializeComponent();

            // The view model must exist before WhenActivated runs, because every binding below
            // reads its parameters. It stays uninitialised until IntilizeControls passes it _proc.
            ViewModel = new ParamSquelchViewModel();

            // Bindings are created on each activation and go into d, so deactivation disposes all
            // of them and a later activation makes a fresh set.
            this.WhenActivated(d =>
            {
                // grbIem and grbIfb are driven from the same flag through opposite converters, so
                // when IsIemEnabled flips, one group appears as the other collapses.
                this.OneWayBind(ViewModel,
                    vm => vm.IsIemEnabled,
                    v => v.grbIem.Visibility,
                    x => BoolToCollapsedVisibility(x))
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.IsIemEnabled,
                    v => v.grbIfb.Visibility,
                    x => BoolToInverseCollapsedVisibility(x))
                    .DisposeWith(d);

                //IFB SQUELCH MODE
                this.OneWayBind(ViewModel,
                    vm => vm.SquelchMode.Items,
                    v => v.cmbSqMode.ItemsSource)
                    .DisposeWith(d);

                // A two-way binding, so a user's pick in the combo box is written back to the view
                // model's selected item.
                this.Bind(ViewModel,
                    vm => vm.SquelchMode.SelectedItem,
                    v => v.cmbSqMode.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.SquelchMode.Description,
                    v => v.infoSqMode.InfoText)
                    .DisposeWith(d);

                //IFB SQUELCH
                this.OneWayBind(ViewModel,
                    vm => vm.Squelch.Items,
                    v => v.cmbSquelch.ItemsSource)
                    .DisposeWith(d);

                this.Bind(ViewModel,
                    vm => vm.Squelch.SelectedItem,
                    v => v.cmbSquelch.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.Squelch.Description,
                    v => v.infoSquelch.InfoText)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.Squelch.IsEnabled,
                    v => v.cmbSquelch.IsEnabled)
                    .DisposeWith(d);

                // The up-down control works in double while the parameter is a ushort. The cast
                // back drops any fractional part, so 12.7 becomes 12.
                this.Bind(ViewModel,
                    vm => vm.SqOnDelay.Value,
                    v => v.nudSqOnDelay.Value,
                    x => (double)x, x => (ushort)x)
                    .DisposeWith(d);

                // The foreground changes colour while the parameter differs from its stored value,
                // marking an unsaved edit.
                this.OneWayBind(ViewModel,
                    vm => vm.SqOnDelay.IsChanged,
                    v => v.nudSqOnDelay.Foreground,
                    x => x ? _colorParamChanged : _colorParamNotChanged)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.SqOnDelay.Description,
                    v => v.infoSqOnDelay.InfoText)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.SqOnDelay.IsEnabled,
                    v => v.nudSqOnDelay.IsEnabled)
                    .DisposeWith(d);

                // NoiseSquelch is held as a byte, so values from the control are cast to byte when
                // written back.
                this.Bind(ViewModel,
                    vm => vm.NoiseSquelch.Value,
                    v => v.nudNoiseSq.Value,
                    x => (double)x, x => (byte)x)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.NoiseSquelch.IsChanged,
                    v => v.nudNoiseSq.Foreground,
                    x => x ? _colorParamChanged : _colorParamNotChanged)
                    .DisposeWith(d);

                // The info control keeps its name infoSoiseSq; renaming it here means renaming it
                // in the XAML too.
                this.OneWayBind(ViewModel,
                    vm => vm.NoiseSquelch.Description,
                    v => v.infoSoiseSq.InfoText)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.NoiseSquelch.IsEnabled,
                    v => v.nudNoiseSq.IsEnabled)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.Tsq.Items,
                    v => v.cmbTsq.ItemsSource)
                    .DisposeWith(d);

                this.Bind(ViewModel,
                    vm => vm.Tsq.SelectedItem,
                    v => v.cmbTsq.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.Tsq.Description,
                    v => v.infoTsq.InfoText)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.Tsq.IsEnabled,
                    v => v.cmbTsq.IsEnabled)
                    .DisposeWith(d);

                // The TSQ delay uses the same double-to-ushort round trip as the squelch delay
                // above.
                this.Bind(ViewModel,
                    vm => vm.TsqOnDelay.Value,
                    v => v.updTsqOnDelay.Value,
                    x => (double)x, x => (ushort)x)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.TsqOnDelay.IsChanged,
                    v => v.updTsqOnDelay.Foreground,
                    x => x ? _colorParamChanged : _colorParamNotChanged)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.TsqOnDelay.Description,
                    v => v.infoTsqOnDelay.InfoText)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.TsqOnDelay.IsEnabled,
                    v => v.updTsqOnDelay.IsEnabled)
                    .DisposeWith(d);

                // IEM
                this.OneWayBind(ViewModel,
                    vm => vm.Squelch.Items,
                    v => v.cmbSquelchIem.ItemsSource)
                    .DisposeWith(d);

                // The IEM combo box binds to the same Squelch parameter as cmbSquelch, so a choice
                // made in either group shows up in the other. Unlike the IFB copy, it has no
                // IsEnabled binding.
                this.Bind(ViewModel,
                    vm => vm.Squelch.SelectedItem,
                    v => v.cmbSquelchIem.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.Squelch.Description,
                    v => v.infoSquelchIem.InfoText)
                    .DisposeWith(d);

                // nudSqOnDelayIem and nudSqOnDelay both write SqOnDelay, so they always show one
                // shared value.
                this.Bind(ViewModel,
                    vm => vm.SqOnDelay.Value,
                    v => v.nudSqOnDelayIem.Value,
                    x => (double)x, x => (ushort)x)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.SqOnDelay.IsChanged,
                    v => v.nudSqOnDelayIem.Foreground,
                    x => x ? _colorParamChanged : _colorParamNotChanged)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.SqOnDelay.Description,
                    v => v.infoSqOnDelayIem.InfoText)
                    .DisposeWith(d);

                // No converter is given here, so PilotTone.Value is bound directly to the check
                // box's nullable IsChecked.
                this.Bind(ViewModel,
                    vm => vm.PilotTone.Value,
                    v => v.chkPilotTone.IsChecked)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.PilotTone.IsChanged,
                    v => v.chkPilotTone.Foreground,
                    x => x ? _colorParamChanged : _colorParamNotChanged)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                    vm => vm.PilotTone.Description,
                    v => v.infoPilotTone.InfoText)
                    .DisposeWith(d);
            });
        }

        /// <summary>
        /// The order matters. Initialize must run first because the header link and the up-down
        /// setup below read the initialised parameters.
        /// </summary>
        protected override void IntilizeControls()
        {
            ViewModel.Initialize(_proc);

            // The header is linked only when the owner's CommonHeader is a ParamName; otherwise
            // the view model works without it.
            if (Owner.CommonHeader is ParamName header)
            {
                ViewModel.SetParamNameViewModel(header.ViewModel);
            }
            // SqOnDelay is set up on two controls, one in each group, since both display it.
            InitializeNumericUpDown(updTsqOnDelay, ViewModel.TsqOnDelay);
            InitializeNumericUpDown(nudSqOnDelay, ViewModel.SqOnDelay);
            InitializeNumericUpDown(nudSqOnDelayIem, ViewModel.SqOnDelay);
            InitializeNumericUpDown(nudNoiseSq, ViewModel.NoiseSquelch);
        }

        /// <summary>
        /// A typed wrapper over the dependency property, used by the bindings and by every method
        /// in this class.
        /// </summary>
        public ParamSquelchViewModel ViewModel
        {
            get => (ParamSquelchViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The explicit IViewFor member lets ReactiveUI set the view model untyped. The cast throws
        /// if given an object of any other type.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ParamSquelchViewModel)value;
        }

        /// <summary>
        /// The base class detaches first, and then the view model is disposed. Later use of
        /// ViewModel through this view would touch a disposed object.
        /// </summary>
        public override void DetachEvents()
        {
            base.DetachEvents();
            ViewModel.Dispose();
        }

        /// <summary>
        /// Refreshing the page discards pending edits by reverting every parameter in the view
        /// model.
        /// </summary>
        protected override void UpdateParameters()
        {
            ViewModel.RevertChanges();
        }

        /// <summary>
        /// The view model's Apply result is returned unchanged, so the caller learns whether it
        /// succeeded.
        /// </summary>
        public override bool Apply()
        {
            return ViewModel.Apply();
        }
    }
}
