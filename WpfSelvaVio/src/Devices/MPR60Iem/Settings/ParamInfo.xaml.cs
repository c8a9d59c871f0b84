/*
 * Shows read-only device parameters and battery state by binding view model values one way into
 * text blocks, lists and grid visibility. The constructor creates the view model, and
 * IntilizeControls hands it `_proc` and then registers the bindings inside WhenActivated, so they
 * are disposed when the control deactivates. DetachEvents, UpdateParameters and Apply each pass
 * straight through to the view model: dispose, revert pending changes, and apply.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using SeldeVo.MPR60Iem.Data;
using Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    /// <summary>
    /// Interaction logic for ParamInfo.xaml
    /// </summary>
    public partial class ParamInfo : MPR60IemDeviceSettings, IViewFor<ParamInfoViewModel>
    {
        public ParamInfo()
        {
            InitializeComponent();

            // The view model is created here so that it is never null when IntilizeControls,
            // DetachEvents, UpdateParameters or Apply reach it.
            ViewModel = new ParamInfoViewModel();
        }

        /// <summary>
        /// Dependency property that backs ViewModel and starts as null until the constructor sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel",
                typeof(ParamInfoViewModel), typeof(ReactiveUserControl<ParamInfoViewModel>),
                new PropertyMetadata(null));

        public ParamInfoViewModel ViewModel
        {
            get { return (ParamInfoViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Non-generic IViewFor access used by ReactiveUI; the setter casts, so a value that is not
        /// a ParamInfoViewModel throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ParamInfoViewModel)value; }
        }

        protected override void IntilizeControls()
        {
            // Initialization with `_proc` comes before the bindings are registered, so the first
            // values they read come from this processor.
            ViewModel.Initialize(_proc);

            // Battery values are converted on the way: voltage is divided by 1000 before
            // formatting to two places (3700 becomes 3.7), and level shows "85%" for 85 but "-"
            // for anything outside 0 to 100, such as -1 or 101.
            this.WhenActivated(d =>
            {
                // Serial number
                this.OneWayBind(ViewModel, x => x.SerialNumber, x => x.txtSerialNumber.Text).DisposeWith(d);

                // PLL step
                this.OneWayBind(ViewModel, vm => vm.PllStep, v => v.txtPllStep.Text).DisposeWith(d);

                // Range
                this.OneWayBind(ViewModel, vm => vm.RangeLabel, v => v.lblRange.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Ranges, v => v.lstRanges.ItemsSource).DisposeWith(d);

                // Options
                this.OneWayBind(ViewModel, vm => vm.Options, v => v.lstOptions.ItemsSource).DisposeWith(d);

                // Firmware
                this.OneWayBind(ViewModel, x => x.FwVersion, x => x.lblFwVersion.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.BootloaderVersion, x => x.lblBootloaderVersion.Text).DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.HwRevision, v => v.lblHWrev.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.MainOption, v => v.lblMainOption.Text).DisposeWith(d);

                // Battery
                // Type
                this.OneWayBind(ViewModel, vm => vm.BatteryType.Value, v => v.lblBatType.Text).DisposeWith(d);

                // Voltage
                this.OneWayBind(ViewModel, vm => vm.BatteryVoltage.Value, v => v.lblBatVolt.Text, x => Formatter.Voltage(x / 1000.0, 2)).DisposeWith(d);

                // Level
                this.OneWayBind(ViewModel, vm => vm.BatteryLevel.Value, v => v.lblBatLevel.Text,
                    x => (x >= 0 && x <= 100) ? $"{x}%" : "-").DisposeWith(d);

                // Temp
                this.OneWayBind(ViewModel, vm => vm.BatteryTemp.Value, v => v.lblBatTemp.Text, x => Formatter.Temperature(x)).DisposeWith(d);

                // These three bindings collapse the voltage, level and temperature rows when no
                // battery is inserted, so the rows take no layout space; the battery type row
                // stays visible.
                this.OneWayBind(ViewModel, vm => vm.IsBatteryInserted, v => v.gridBatVolt.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsBatteryInserted, v => v.gridBatLevel.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsBatteryInserted, v => v.gridBatTemp.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
            });
        }

        /// <summary>
        /// The base detach runs first, then the view model is disposed.
        /// </summary>
        public override void DetachEvents()
        {
            base.DetachEvents();
            // Suppress all changes
            ViewModel.Dispose();
        }

        /// <summary>
        /// Any edits that were not applied are reverted when the parameters are refreshed.
        /// </summary>
        protected override void UpdateParameters()
        {
            // Revert all changes if not applyed and change tab (Actually it can be applyed but no check on this place)
            ViewModel.RevertChanges();
        }

        /// <summary>
        /// The view model's result is returned unchanged.
        /// </summary>
        public override bool Apply()
        {
            return ViewModel.Apply();
        }
    }
}
