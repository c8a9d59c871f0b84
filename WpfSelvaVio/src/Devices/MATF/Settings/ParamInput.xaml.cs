/*
 * Settings panel for one input slot of the device that lets the user view and edit the slot's
 * name, on state, RF selection and two gains, and shows readings that depend on the board type.
 * IntilizeControls builds a ParamInputViewModel for the slot at ChIndex of _proc, and the
 * activation block then binds the controls to it. Whether the slot was detected decides if the
 * editing controls are bound or hidden behind an error text. Apply, UpdateParameters and
 * DetachEvents hand off to the same view model, so a new one exists after each IntilizeControls
 * call.
 */
using MahApps.Metro.Controls;
using ReactiveUI;
using Norberio.Common.Data;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.Devices.MATF.Settings.ViewModels;
using Wpf_SelvaVio.ViewModels;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.MATF.Settings
{
    /// <summary>
    /// Interaction logic for ParamInput.xaml
    /// </summary>
    public partial class ParamInput : MATFDeviceSettings, IViewFor<ParamInputViewModel>
    {
        #region Properties
        /// <summary>
        /// ViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
          DependencyProperty.Register(nameof(ViewModel), typeof(ParamInputViewModel), typeof(ReactiveUserControl<ParamInputViewModel>), new PropertyMetadata(default(ParamInputViewModel)));

        /// <summary>
        /// Gets/Sets the dependecy property.
        /// </summary>
        public ParamInputViewModel ViewModel
        {
            // Typed accessor over the dependency property; whatever is stored here is the object
            // the activation block binds every control to.
            get => (ParamInputViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Gets/Sets the dependecy property.
        /// </summary>
        object IViewFor.ViewModel
        {
            // Untyped accessor that ReactiveUI uses; the setter casts, so assigning an object of
            // another type throws InvalidCastException.
            get => ViewModel;
            set => ViewModel = (ParamInputViewModel)value;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParamInput()
        {
            InitializeComponent();
            // Stores the main grid and the count 2 in _gridMain and _columnsToHide, which this
            // class only sets and never reads.
            _gridMain = gridMain;
            _columnsToHide = 2;

            // Each binding and the interaction handler are added to d, so they are all released
            // when the control deactivates. The block reads ViewModel directly, so
            // IntilizeControls must have assigned it before activation, or the first dereference
            // throws NullReferenceException.
            this.WhenActivated(d =>
            {
                //Location and type.
                this.OneWayBind(ViewModel,
                    vm => vm.InputSlot.NumericLabel,
                    v => v.antennaId.Label)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel,
                    vm => vm.PowerOnButtonLedColor,
                    v => v.antennaId.PowerColor)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel,
                    vm => vm.IconSource,
                    v => v.svgImage.UriSource)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel,
                    vm => vm.SlotType,
                    v => v.txtSlotType.Text)
                    .DisposeWith(d);

                // The detection state is read once per activation and not observed, so the layout
                // chosen here stays until the next activation.
                if (ViewModel.InputSlot.SlotDetectionState == SlotDetectionState.Detected)
                {
                    txtSlotError.Visibility = Visibility.Collapsed;

                    // Each editable parameter gets the same three bindings: its value, its
                    // IsChanged flag turned into a foreground brush, and its description shown in
                    // the matching info control.
                    this.Bind(ViewModel,
                        vm => vm.Name.Value,
                        v => v.txtName.Text)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.Name.IsChanged,
                        v => v.txtName.Foreground,
                        x => IsChangedBrush(x))
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.Name.Description,
                        v => v.infoName.InfoText)
                        .DisposeWith(d);

                    this.Bind(ViewModel,
                        vm => vm.IsOn.Value,
                        v => v.chkIsOn.IsChecked)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.IsOn.IsChanged,
                        v => v.chkIsOn.Foreground,
                        x => IsChangedBrush(x))
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.IsOn.Description,
                        v => v.infoIsOn.InfoText)
                        .DisposeWith(d);

                    // Items are bound before SelectedItem so the combo box already holds the list
                    // when the selection arrives.
                    this.OneWayBind(ViewModel,
                        vm => vm.RfSelection.Items,
                        v => v.cmbRf.ItemsSource)
                        .DisposeWith(d);
                    this.Bind(ViewModel,
                        vm => vm.RfSelection.SelectedItem,
                        v => v.cmbRf.SelectedItem)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.RfSelection.Description,
                        v => v.infoRf.InfoText)
                        .DisposeWith(d);

                    // Two-way binding that converts through the parameter's Resolution, read from
                    // ViewModel.GainA at conversion time. With resolution 0.5, a raw -6 shows as
                    // -3.0, and a typed 2.3 becomes 2.3 / 0.5 = 4.6, which rounds to raw 5 and
                    // shows back as 2.5.
                    this.Bind(ViewModel,
                        vm => vm.GainA.Value,
                        v => v.updGainA.Value,
                        x => ParameterToGainConverter(ViewModel.GainA, x),
                        x => GainToParameterConverter(ViewModel.GainA, x))
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.GainA.IsChanged,
                        v => v.updGainA.Foreground,
                        x => IsChangedBrush(x))
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.GainA.Description,
                        v => v.infoGainA.InfoText)
                        .DisposeWith(d);

                    this.Bind(ViewModel,
                        vm => vm.GainB.Value,
                        v => v.updGainB.Value,
                        x => ParameterToGainConverter(ViewModel.GainB, x),
                        x => GainToParameterConverter(ViewModel.GainB, x))
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.GainB.IsChanged,
                        v => v.updGainB.Foreground,
                        x => IsChangedBrush(x))
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel,
                        vm => vm.GainB.Description,
                        v => v.infoGainB.InfoText)
                        .DisposeWith(d);

                    // Temperature is display-only, so it is bound one way.
                    this.OneWayBind(ViewModel,
                        vm => vm.Temperature.Value,
                         v => v.txtTemp.Text)
                        .DisposeWith(d);
                
                    // The board type chooses the extra bindings. A type not listed gets none, so
                    // cmbDc and the reading fields keep whatever state the XAML gives them.
                    switch (ViewModel.InputSlot.InputBoardType)
                    {
                        // IB1XX boards fill cmbDc from the Boost selection and show voltage and
                        // current for both channels.
                        case InputBoardType.IB1XX:
                            this.OneWayBind(ViewModel,
                                vm => vm.Boost.Items,
                                v => v.cmbDc.ItemsSource)
                                .DisposeWith(d);
                            this.Bind(ViewModel,
                                vm => vm.Boost.SelectedItem,
                                v => v.cmbDc.SelectedItem)
                                .DisposeWith(d);
                            this.OneWayBind(ViewModel,
                                vm => vm.Boost.Description,
                                v => v.infoDc.InfoText)
                                .DisposeWith(d);

                            this.OneWayBind(ViewModel,
                                vm => vm.VoltageA,
                                v => v.txtVoltA.Text)
                                .DisposeWith(d);
                            this.OneWayBind(ViewModel,
                                vm => vm.VoltageB,
                                v => v.txtVoltB.Text)
                                .DisposeWith(d);
                            this.OneWayBind(ViewModel,
                                vm => vm.CurrentA,
                                v => v.txtCurrA.Text)
                                .DisposeWith(d);
                            this.OneWayBind(ViewModel,
                                vm => vm.CurrentB,
                                v => v.txtCurrB.Text)
                                .DisposeWith(d);
                            break;
                        case InputBoardType.IB2XX:
                        case InputBoardType.IB2XX_M:
                            // On IB2XX boards cmbDc is not bound to Boost. It and its info control
                            // are visible only for an Rf slot type and otherwise Hidden, so they
                            // still take up their space in the layout.
                            this.OneWayBind(ViewModel,
                                vm => vm.InputSlot.InputSlotType,
                                v => v.cmbDc.Visibility,
                                x => (x == InputSlotType.Rf) ? Visibility.Visible : Visibility.Hidden)
                                .DisposeWith(d);
                            this.OneWayBind(ViewModel,
                                vm => vm.InputSlot.InputSlotType,
                                v => v.infoDc.Visibility,
                                x => (x == InputSlotType.Rf) ? Visibility.Visible : Visibility.Hidden)
                                .DisposeWith(d);
                            this.OneWayBind(ViewModel,
                                vm => vm.OpticalPowerA,
                                v => v.txtOptPwrA.Text)
                                .DisposeWith(d);
                            this.OneWayBind(ViewModel,
                                vm => vm.OpticalPowerB,
                                v => v.txtOptPwrB.Text)
                                .DisposeWith(d);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // For an undetected slot, the error text and its colour come from the view
                    // model. No parameter bindings are made, and the editing controls are set to
                    // Hidden rather than Collapsed, so the grid layout stays the same.
                    txtSlotError.Visibility = Visibility.Visible;
                    txtSlotError.Text = ViewModel.SlotErrorInfo;
                    txtSlotError.Foreground = ViewModel.SlotErrorInfoForeground;

                    txtName.Visibility = Visibility.Hidden;
                    infoName.Visibility = Visibility.Hidden;
                    chkIsOn.Visibility = Visibility.Hidden;
                    infoIsOn.Visibility = Visibility.Hidden;
                    cmbRf.Visibility = Visibility.Hidden;
                    infoRf.Visibility = Visibility.Hidden;
                    updGainA.Visibility = Visibility.Hidden; 
                    infoGainA.Visibility = Visibility.Hidden;
                    updGainB.Visibility = Visibility.Hidden;
                    infoGainB.Visibility = Visibility.Hidden;
                    cmbDc.Visibility = Visibility.Hidden;
                    infoDc.Visibility = Visibility.Hidden;
                }

                // Registered in both branches. It shows the warning text in a message box, and
                // SetOutput completes the interaction so the view model's waiting Handle call can
                // continue.
                ViewModel.ShowWarningInteraction.RegisterHandler(interaction =>
                {
                    MyMessageBox.Show(interaction.Input, MessageBoxButton.OK, MessageBoxImage.Warning);
                    interaction.SetOutput(Unit.Default);
                })
                .DisposeWith(d);
            });
        }
        #endregion

        #region Base Methods: IntilizeControls/DetachEvents/UpdateParameters/Apply
        /// <summary>
        /// Initilize input controls.
        /// </summary>
        protected override void IntilizeControls()
        {
            // A fresh view model is created on every call, keyed by the slot's InputSlotId rather
            // than by ChIndex, and it is initialised against _proc before any of its parameters
            // are read.
            ViewModel = new ParamInputViewModel(_proc.InputSlots[ChIndex].InputSlotId);
            ViewModel.Initialize(_proc);

            // Text box and numeric up-down setup runs only for detected slots, matching the branch
            // that binds these controls.
            if (ViewModel.InputSlot.SlotDetectionState == SlotDetectionState.Detected)
            {
                InitializeTextBox(
                   txtName,
                   ViewModel.Name);
                InitializeNumericUpDown(
                    updGainA,
                    ViewModel.GainA);
                InitializeNumericUpDown(
                    updGainB,
                    ViewModel.GainB);
            }
        }

        /// <summary>
        /// Multiplies the raw value by the descriptor's Resolution and rounds to one decimal. Any
        /// exception, such as a descriptor that is not NumericParameterDescriptor&lt;sbyte&gt;,
        /// returns null, which leaves the up-down empty.
        /// </summary>
        private double? ParameterToGainConverter(NumericParameterViewModel<sbyte> parameterViewModel, sbyte value)
        {
            try
            {
                return Math.Round(value * (double)((NumericParameterDescriptor<sbyte>)parameterViewModel.Parameter.Descriptor).Resolution, 1);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Inverse of ParameterToGainConverter: it divides by Resolution, rounds to a whole number
        /// and casts to sbyte.
        /// </summary>
        private sbyte GainToParameterConverter(NumericParameterViewModel<sbyte> parameterViewModel, double? value)
        {
            try
            {
                if (value != null)
                    return (sbyte)Math.Round((double)value / (double)((NumericParameterDescriptor<sbyte>)parameterViewModel.Parameter.Descriptor).Resolution, 0);
            }
            catch { }

            // Reached for a null input or when the conversion throws, so an emptied up-down writes
            // raw 0 to the parameter.
            return 0;
        }

        /// <summary>
        /// Detach events.
        /// </summary>
        public override void DetachEvents()
        {
            // The base detach runs first, then the view model is disposed; it should not be used
            // again until IntilizeControls creates a new one.
            base.DetachEvents();
            ViewModel.Dispose();
        }

        /// <summary>
        /// Reverts device parameters to display values.
        /// </summary>
        protected override void UpdateParameters()
        {
            // Discards pending edits by having the view model restore its parameter values.
            ViewModel.RevertChanges();
        }

        /// <summary>
        /// Apply new changes to the device.
        /// </summary>
        /// <returns>Returns false if no apply could be done.</returns>
        public override bool Apply()
        {
            // Blocks the calling thread until ApplyAsync finishes and returns its bool. An
            // exception inside the task surfaces here wrapped in an AggregateException.
            return ViewModel.ApplyAsync().Result;
        }
        #endregion
    }
}
