/*
 * Builds the settings view model for one input slot of a processor and keeps it in sync with that
 * slot. The constructor only records the slot id. Initialize then looks the slot up, reads its
 * detection state and subtype, creates the editable parameter view models and wires reactive
 * subscriptions, all collected in _disposables. RevertChanges and ApplyAsync act only on a
 * detected slot and pass each edit to the parameter view models, so Initialize must run before
 * either is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Linq.Expressions;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.ViewModels;
using Wpf_SelvaVio.Devices.MATF.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.Settings.ViewModels
{
    public class ParamInputViewModel : MATFViewModelBase
    {
        /// <summary>
        /// Semi-transparent gray (alpha 64 of 255) shown until a detected slot reports its LED
        /// color.
        /// </summary>
        private static readonly SolidColorBrush LedOffColor = new SolidColorBrush(
            Color.FromArgb(64, 102, 102, 102));

        /// <summary>
        /// Fixed at construction; used to find the slot, to index Processor.Status.InputStatuses
        /// and to match entries in the booster manager's allowed-slot list.
        /// </summary>
        private InputSlotId _slotId;

        /// <summary>
        /// Polling subscription for optical power; it is also passed to DisposeWith, so it is
        /// disposed with the rest of _disposables.
        /// </summary>
        private IDisposable _tmUpdateOpticalPower;

        /// <summary>
        /// Assigned in Initialize from Processor.InputSlots; FirstOrDefault gives null when no slot
        /// has the id.
        /// </summary>
        internal InputSlot InputSlot { get; private set; }

        [Reactive] public Brush PowerOnButtonLedColor { get; private set; }

        public Uri IconSource { get; private set; }

        public string SlotType { get; private set; }

        #region Static settings

        /// <summary>
        /// These stay null unless the slot is Detected, and Boost is created only for an
        /// InputSlot100.
        /// </summary>
        public StringParameterViewModel Name { get; private set; }

        public BoolParameterViewModel IsOn { get; private set; }

        public EnumParameterViewModel<DL_RfSide> RfSelection { get; private set; }

        public EnumParameterViewModel<DL_DcType> Boost { get; private set; }

        public NumericParameterViewModel<sbyte> GainA { get; private set; }

        public NumericParameterViewModel<sbyte> GainB { get; private set; }

        public ReadOnlyStringParameterViewModel<short> Temperature { get; private set; }

        #endregion

        #region Diagnostics

        /// <summary>
        /// Voltage and current strings are filled only for an InputSlot100 and optical power only
        /// for an InputSlot200; for other slots they keep their initial values.
        /// </summary>
        [Reactive] public string VoltageA { get; private set; }

        [Reactive] public string VoltageB { get; private set; }

        [Reactive] public string CurrentA { get; private set; }

        [Reactive] public string CurrentB { get; private set; }

        [Reactive] public string OpticalPowerA { get; private set; }

        [Reactive] public string OpticalPowerB { get; private set; }

        #endregion

        #region Slot Error Info

        /// <summary>
        /// Plain properties without change notification, set once in Initialize and only for the
        /// Error and NotPresent states.
        /// </summary>
        public string SlotErrorInfo { get; private set; }

        public Brush SlotErrorInfoForeground { get; private set; }

        #endregion

        public ParamInputViewModel(InputSlotId slotId)
        {
            PowerOnButtonLedColor = LedOffColor;
            // ApplyAsync uses this to ask the view to show a warning; in ReactiveUI, Handle fails
            // if no handler is registered.
            ShowWarningInteraction = new Interaction<string, Unit>();

            _slotId = slotId;
        }

        internal override void Initialize(Proc processor)
        {
            // Processor is read only after base.Initialize has run.
            base.Initialize(processor);

            InputSlot = Processor.InputSlots.FirstOrDefault(x => x.InputSlotId == _slotId);

            // WhenAnyValue emits the current LED color at once and then each change; ObserveOn
            // moves the brush update to the UI thread.
            _disposables.Add(this.WhenAnyValue(x => x.InputSlot.LedColor).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                // Slots that are not detected keep LedOffColor whatever the LED reports.
                if (InputSlot.SlotDetectionState == SlotDetectionState.Detected)
                {
                    PowerOnButtonLedColor = x switch
                    {
                        InputLedColor.Red => Brushes.Red,
                        InputLedColor.Green => Brushes.Green,
                        InputLedColor.Blue => Brushes.Blue,
                        InputLedColor.OffGreen => LiveInputViewModel.LedOffGreenBrush,
                        InputLedColor.OffBlue => LiveInputViewModel.LedOffBlueBrush,
                        _ => LiveInputViewModel.LedOffBrush,
                    };
                }
            }));

            // Slot types other than Rf and Optical leave IconSource null.
            switch (InputSlot.InputSlotType)
            {
                case InputSlotType.Rf:
                    IconSource = new Uri("pack://application:,,,/Devices/MATF/Images/RF_Icon.svg");
                    break;
                case InputSlotType.Optical:
                    IconSource = new Uri("pack://application:,,,/Devices/MATF/Images/Fiber_Icon.svg");
                    break;
            }

            // A slot in the Error state still gets a board label, e.g. IB2XX gives "OPT", while
            // NotPresent gives an empty string.
            SlotType = InputSlot.SlotDetectionState != SlotDetectionState.NotPresent
                ? InputSlot.InputBoardType switch
                {
                    InputBoardType.IB1XX => "RF",
                    InputBoardType.IB2XX => "OPT",
                    InputBoardType.IB2XX_M => "OPT+MUX",
                    _ => "?",
                }
                : "";

            // Only a detected slot gets editable parameters; the other states only set the error
            // text and brush.
            switch (InputSlot.SlotDetectionState)
            {
                case SlotDetectionState.Detected:
                    Name = new StringParameterViewModel(InputSlot.Name);
                    _disposables.Add(Name);

                    IsOn = new BoolParameterViewModel(InputSlot.IsOn);
                    _disposables.Add(IsOn);

                    RfSelection = new EnumParameterViewModel<DL_RfSide>(InputSlot.RfSelection);
                    _disposables.Add(RfSelection);

                    GainA = new NumericParameterViewModel<sbyte>(InputSlot.GainA);
                    _disposables.Add(GainA);

                    GainB = new NumericParameterViewModel<sbyte>(InputSlot.GainB);
                    _disposables.Add(GainB);

                    Temperature = new ReadOnlyStringParameterViewModel<short>(
                        InputSlot.Temperature,
                        x => Plugin.Formatter.Temperature(x));
                    _disposables.Add(Temperature);

                    if (InputSlot is InputSlot100 inputSlot100)
                    {
                        Boost = new EnumParameterViewModel<DL_DcType>(inputSlot100.BoostSelection);
                        _disposables.Add(Boost);

                        // Subscribe to "allowed to high booster" event.
                        Observable.FromEventPattern<EventHandler<List<InputSlotId>>, List<InputSlotId>>(
                            h => Processor.BoosterManager.InputSlotsAllowedToHighBoosterChanged += h,
                            h => Processor.BoosterManager.InputSlotsAllowedToHighBoosterChanged -= h)
                            .Throttle(TimeSpan.FromMilliseconds(200))
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x =>
                            {
                                // Selectability is toggled only for boost values from
                                // HMinus through Hh. Each one is indexed by
                                // its enum value, so Boost.Items must be ordered by DL_DcType
                                // value.
                                bool allowed = x.EventArgs.Contains(_slotId);
                                // The event is throttled by 200 ms, so only the last list of a
                                // burst reaches this loop; boost values outside HMinus..Hh keep
                                // their selectability.
                                for (DL_DcType dc = DL_DcType.HMinus; dc <= DL_DcType.Hh; dc++)
                                    Boost.Items[(int)dc].IsSelectable = allowed;
                            })
                            .DisposeWith(_disposables);

                        // Send new booster when changed.
                        _disposables.Add(this.WhenAnyValue(x => x.Boost.Value)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x =>
                            {
                                // WhenAnyValue emits the current value on subscribe, so the
                                // booster manager gets the initial boost once, then every edit,
                                // before Apply.
                                Processor.BoosterManager.BoosterChanged(_slotId, x);
                            }));

                        // Subscribe to voltage A.
                        _disposables.Add(inputSlot100.WhenAnyValue(x => x.IsOn.Value, x => x.BoostSelection.Value, x => x.VoltageA.Value)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x =>
                            {
                                // Recomputed whenever the on state, boost selection or raw voltage
                                // changes; true selects side A.
                                VoltageA = FormatDiagnosticVoltage(x.Item1, x.Item2, x.Item3, true);
                            }));

                        // Subscribe to voltage B.
                        _disposables.Add(inputSlot100.WhenAnyValue(x => x.IsOn.Value, x => x.BoostSelection.Value, x => x.VoltageB.Value)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x =>
                            {
                                // Same gating as side A, with false selecting side B.
                                VoltageB = FormatDiagnosticVoltage(x.Item1, x.Item2, x.Item3, false);
                            }));

                        // Subscribe to current A.
                        _disposables.Add(inputSlot100.WhenAnyValue(x => x.IsOn.Value, x => x.BoostSelection.Value, x => x.CurrentA.Value)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x =>
                            {
                                // Current uses the same on/boost gating as voltage; true selects
                                // side A.
                                CurrentA = FormatDiagnosticCurrent(x.Item1, x.Item2, x.Item3, true);
                            }));

                        // Subscribe to current B.
                        _disposables.Add(inputSlot100.WhenAnyValue(x => x.IsOn.Value, x => x.BoostSelection.Value, x => x.CurrentB.Value)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x =>
                            {
                                CurrentB = FormatDiagnosticCurrent(x.Item1, x.Item2, x.Item3, false);
                            }));
                    }
                    else if (InputSlot is InputSlot200)
                    {
                        // Optical power is polled every 500 ms from Processor.Status rather than
                        // observed.
                        _tmUpdateOpticalPower = Observable.Interval(TimeSpan.FromMilliseconds(500))
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x =>
                            {
                                // While the slot is off, both sides show "-".
                                if (IsOn.Parameter.Value)
                                {
                                    // Index 0 is side A and 1 is side B; F1 gives one decimal,
                                    // e.g. 1.234 becomes "1.2mW".
                                    OpticalPowerA = $"{Processor.Status.InputStatuses[(int)_slotId].OpticalPower[0]:F1}mW";
                                    OpticalPowerB = $"{Processor.Status.InputStatuses[(int)_slotId].OpticalPower[1]:F1}mW";
                                }
                                else
                                {
                                    OpticalPowerA = "-";
                                    OpticalPowerB = "-";
                                }
                            })
                            .DisposeWith(_disposables);
                    }
                    break;

                case SlotDetectionState.Error:
                    SlotErrorInfo = "Error";
                    // An error state is shown in OrangeRed.
                    SlotErrorInfoForeground = Brushes.OrangeRed;
                    break;

                case SlotDetectionState.NotPresent:
                    SlotErrorInfo = "Not present";
                    // Not present uses the theme's body text brush from application resources.
                    SlotErrorInfoForeground = (Brush)Application.Current.Resources["MaterialDesignBody"];
                    break;
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, each side test is its own case, e.g. on with
        /// AMinus and isA false returns "-", while isA true formats the value; a raw 12000 is
        /// divided by 1000 and formatted as 12.
        /// </summary>
        private string FormatDiagnosticVoltage(bool on, DL_DcType dc, ushort voltage, bool isA)
        {
            // A reading is shown only while the slot is on and the boost is a real level up to
            // Hh. The A- and H- types feed only side A, and the -B and -H types only side B.
            // Any other combination shows "-".
            if (!on || dc <= DL_DcType.None || dc > DL_DcType.Hh ||
                (dc == DL_DcType.AMinus || dc == DL_DcType.HMinus) && !isA ||
                (dc == DL_DcType.MinusB || dc == DL_DcType.MinusH) && isA)
                return "-";

            return Plugin.Formatter.Voltage((double)voltage / 1000, -1);
        }

        /// <summary>
        /// Uses the same gating as FormatDiagnosticVoltage, but passes the raw current unscaled
        /// with 2 as the formatter's second argument.
        /// </summary>
        private string FormatDiagnosticCurrent(bool on, DL_DcType dc, ushort current, bool isA)
        {
            if (!on || dc <= DL_DcType.None || dc > DL_DcType.Hh ||
                (dc == DL_DcType.AMinus || dc == DL_DcType.HMinus) && !isA ||
                (dc == DL_DcType.MinusB || dc == DL_DcType.MinusH) && isA)
                return "-";

            return Plugin.Formatter.Current(current, 2);
        }

        public void RevertChanges()
        {
            // Only a detected slot has parameter view models; Temperature is read-only, so it has
            // nothing to revert.
            if (InputSlot.SlotDetectionState == SlotDetectionState.Detected)
            {
                Name.RevertChanges();
                IsOn.RevertChanges();
                RfSelection.RevertChanges();
                GainA.RevertChanges();
                GainB.RevertChanges();
                // Boost exists only for an InputSlot100, so it is reverted only then.
                if (InputSlot is InputSlot100)
                    Boost.RevertChanges();
            }
        }

        public async Task<bool> ApplyAsync()
        {
            // The result is combined with |= over all stores, so it is true if any Store returns
            // true, and every store is attempted even after a false.
            bool success = false;
            if (InputSlot.SlotDetectionState == SlotDetectionState.Detected)
            {
                success |= Name.Store(Processor);

                // A changed on state is stored only if the processor allows it; otherwise the
                // warning is awaited and the remaining parameters are still stored.
                if (IsOn.IsChanged)
                {
                    if (Processor.CanInputOnStateBeChanged(InputSlot.InputSlotId))
                        success |= IsOn.Store(Processor);
                    else
                        await ShowWarningInteraction.Handle($"{InputSlot.Label}: can not change ON state while it is used by Spectrum Analyzer.");
                }

                success |= RfSelection.Store(Processor);
                success |= GainA.Store(Processor);
                success |= GainB.Store(Processor);

                if (InputSlot is InputSlot100)
                    success |= Boost.Store(Processor);
            }
            // Returns false for a slot that is not detected, since nothing is stored.
            return success;
        }

        /// <summary>
        /// Assigned once in the constructor and exposed for the view to register a handler.
        /// </summary>
        public Interaction<string, Unit> ShowWarningInteraction { get; }
    }
}
