/*
 * Code-behind for the MATF parameter panel. It owns a ParamPanelViewModel and, while the view is
 * active, binds controls to it for display brightness, display-off timeout, screen saver,
 * touchscreen, display-lock mode and LED brightness. Every control's Foreground follows its
 * parameter's IsChanged flag through IsChangedBrush. The base-class overrides connect the panel to
 * the processor: IntilizeControls hands it to the view model, UpdateParameters discards edits,
 * Apply writes them, and DetachEvents disposes the view model.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using MahApps.Metro.Controls;
using Norberio.Common.Data;
using SeldeVo.MATF;
using Wpf_SelvaVio.Devices.MATF.Settings.ViewModels;
using Wpf_SelvaVio.ViewModels;


namespace Wpf_SelvaVio.Devices.MATF.Settings
{
    public partial class ParamPanel : MATFDeviceSettings, IViewFor<ParamPanelViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, which stays null until the constructor assigns one.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty
            = DependencyProperty.Register(nameof (ViewModel), typeof(ParamPanelViewModel), typeof(ReactiveUserControl<ParamPanelViewModel>),
                new PropertyMetadata(null));

        public ParamPanelViewModel ViewModel {
            get => (ParamPanelViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The non-generic setter casts, so assigning an object of another type throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel {
            get => ViewModel;
            set => ViewModel = (ParamPanelViewModel)value;
        }

        public ParamPanel()
        {
            InitializeComponent();

            // Created before WhenActivated so the bindings have a view model to attach to, though
            // it has no processor until IntilizeControls runs.
            ViewModel = new ParamPanelViewModel();

            // Each binding is added to d, so it is removed when the view deactivates. For the
            // numeric up-downs, the view-to-model converter casts the number to byte, which drops
            // any fraction (12.7 becomes 12). When the box is cleared, the converter keeps the
            // model's current value.
            this.WhenActivated(d => {

                //parametr Dpy.Brightness
                this.OneWayBind(ViewModel, vm => vm.DpyBrightness.Items, v => v.cmbDpyBrightness.ItemsSource)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.DpyBrightness.SelectedItem, v => v.cmbDpyBrightness.SelectedItem)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DpyBrightness.IsChanged, v => v.cmbDpyBrightness.Foreground, IsChangedBrush)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DpyBrightness.Description, v => v.infoDpyBrightness.InfoText)
                    .DisposeWith(d);


                //parametr Dpy.OffTimeout
                this.Bind(ViewModel, vm => vm.DpyOffTimeout.Value, v => v.updDpyOffTimeout.Value,
                        x => x, x => x.HasValue ? (byte)x.Value : ViewModel.DpyOffTimeout.Value) 
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DpyOffTimeout.IsChanged, v => v.updDpyOffTimeout.Foreground, IsChangedBrush)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DpyOffTimeout.Description, v => v.infoDpyOffTimeout.InfoText)
                    .DisposeWith(d);


                //parametr ScreenSaver
                this.Bind(ViewModel, vm => vm.ScreenSaver.Value, v => v.chkScreenSaver.IsChecked, x => x, x => x.Value)
                    .DisposeWith(d);
                // ScreenSaver and TouchScreen get only a value binding and a changed marker, with
                // no description.
                this.OneWayBind(ViewModel, vm => vm.ScreenSaver.IsChanged, v => v.chkScreenSaver.Foreground, IsChangedBrush)
                    .DisposeWith(d);


                //parametr TouchScreen
                this.Bind(ViewModel, vm => vm.TouchScreen.Value, v => v.chkTouchscreen.IsChecked, x=> !x, x=> !x.Value)
                    .DisposeWith(d);
                // The binding above negates in both directions: a checked box means
                // TouchScreen.Value is false, and unchecking it sets the value to true.
                this.OneWayBind(ViewModel, vm => vm.TouchScreen.IsChanged, v => v.chkTouchscreen.Foreground, IsChangedBrush)
                    .DisposeWith(d);


                //parametr DpyLock.Mode
                this.OneWayBind(ViewModel, vm => vm.DpyLockMode.Items, v => v.cmbDpyLockMode.ItemsSource)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.DpyLockMode.SelectedItem, v => v.cmbDpyLockMode.SelectedItem)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DpyLockMode.IsChanged, v => v.cmbDpyLockMode.Foreground, IsChangedBrush)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DpyLockMode.Description, v => v.infoDpyLockMode.InfoText)
                    .DisposeWith(d);


                //parametr Led.Brightness
                this.Bind(ViewModel, vm => vm.LedBrightness.Value, v => v.updLedBrightness.Value,
                        x => x, x => x.HasValue ? (byte)x.Value : ViewModel.LedBrightness.Value) 
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.LedBrightness.IsChanged, v => v.updLedBrightness.Foreground, IsChangedBrush)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.LedBrightness.Description, v => v.infoLedBrightness.InfoText)
                    .DisposeWith(d);
            });
        }

        protected override void IntilizeControls()
        {
            // _proc comes from the base class. This has to run before the lines below, which read
            // the view model's parameters.
            ViewModel.Initialize(_proc);

            InitializeNumericUpDown(updDpyOffTimeout, ViewModel.DpyOffTimeout);
            InitializeNumericUpDown(updLedBrightness, ViewModel.LedBrightness);

        }

        public override void DetachEvents() 
        {
            base.DetachEvents();
            // Runs after the base detaches. The view model is created only in the constructor, so
            // this instance stays disposed.
            ViewModel.Dispose();
        }


        protected override void UpdateParameters()
        {
            // Discards any edits not yet applied by reverting every parameter in the view model.
            ViewModel.RevertChanges();
        }

        public override bool Apply()
        {
            return ViewModel.Apply();
        }

    }
}
