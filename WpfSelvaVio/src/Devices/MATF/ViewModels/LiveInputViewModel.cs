/*
 * View model for one live input slot, built around the slot's detection state. A detected slot
 * gets name and on-state editors, an icon by slot type, LED brushes driven from the processor's
 * input status and the slot's LED color, and a toggle command. An errored or absent slot only gets
 * an info text and its foreground. Subscriptions and child view models go into _disposables, so
 * they end when the view model is disposed. Name editing runs as NameEditing(true), then WriteName
 * to commit or NameEditing(false) to cancel.
 */
using Aga.Controls.TreeModel;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive;
using System.Threading.Tasks;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.Plugin;
using System.Windows.Media;
using System.Windows;
using SeldeVo.MATF;
using Wpf_SelvaVio.Views;
using System.Runtime.CompilerServices;
using static SeldeVo.MATF.Proc;
using System.Security.Policy;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.ViewModels
{
    public class LiveInputViewModel : ViewModelBase
    {
        ISettingsSaver _settingsSaver;
        InputStatus _status;

        /// <summary>
        /// Alpha 64 of 255 makes these dim, translucent "off" variants of the LED colors; as static
        /// fields, every instance shares the same brush objects.
        /// </summary>
        public static SolidColorBrush LedOffBrush = new SolidColorBrush(Color.FromArgb(64, 0x66, 0x66, 0x66));
        public static SolidColorBrush LedOffBlueBrush = new SolidColorBrush(Color.FromArgb(64, 0x00, 0x88, 0xFF));
        public static SolidColorBrush LedOffGreenBrush = new SolidColorBrush(Color.FromArgb(64, 0x00, 0xCC, 0x0D));

        public Proc Processor { get; private set; }
        public InputSlot InputSlot { get; private set; }

        public StringParameterViewModel Name { get; private set; }
        public BoolParameterViewModel IsOn { get; private set; }
        [Reactive] public bool IsEditingName { get; private set; }
        [Reactive] public Brush NameBackground { get; private set; }
        [Reactive] public Brush NameForeground { get; private set; }
        [Reactive] public Brush PowerOnButtonLedColor { get; private set; }
        public string SlotErrorInfo { get; private set; }
        public Brush SlotErrorInfoForeground { get; private set; }
        public Uri IconSource { get; private set; }
        [Reactive] public Brush OverloadLedA { get; private set; }
        [Reactive] public Brush OverloadLedB { get; private set; }
        /// <summary>
        /// Name, IsOn, IconSource and this command are assigned only for a Detected slot and stay
        /// null for Error and NotPresent slots.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleInputStateCommand { get; }

        /// <summary>
        /// The toggle command awaits this interaction, so the view's handler decides how the
        /// warning is shown.
        /// </summary>
        public Interaction<string, Unit> ShowWarningInteraction { get; } = new Interaction<string, Unit>();

        public LiveInputViewModel(Proc processor, InputSlot inputSlot, ISettingsSaver settingsSaver)
        {
            // Defaults are set before the state switch so that every slot, whatever its state,
            // starts with defined brushes.
            NameBackground = Brushes.Transparent;
            NameForeground = (Brush)Application.Current.Resources["MaterialDesignBody"];
            PowerOnButtonLedColor = LedOffBrush;

            Processor = processor;
            InputSlot = inputSlot;
            _settingsSaver = settingsSaver;
            // The status list is indexed by the slot id cast to int, so it must hold an entry at
            // that index.
            _status = Processor.Status.InputStatuses[(int)InputSlot.InputSlotId];
            switch (InputSlot.SlotDetectionState)
            {
                case SlotDetectionState.Detected:
                    Name = new StringParameterViewModel(InputSlot.Name);
                    _disposables.Add(Name);
                    IsOn = new BoolParameterViewModel(InputSlot.IsOn);
                    _disposables.Add(IsOn);

                    // Only Rf and Optical slots get an icon; any other slot type leaves IconSource
                    // null.
                    switch (inputSlot.InputSlotType)
                    {
                        case InputSlotType.Rf:
                            IconSource = new Uri("pack://application:,,,/Devices/MATF/Images/RF_Icon.svg");
                            break;
                        case InputSlotType.Optical:
                            IconSource = new Uri("pack://application:,,,/Devices/MATF/Images/Fiber_Icon.svg");
                            break;
                    }

                    // WhenAnyValue emits the current value first, so both overload LEDs are set
                    // during construction and then follow the status; updates are applied on the
                    // main thread scheduler.
                    this
                        .WhenAnyValue(x => x._status.OpticalPowerStateA)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => OverloadLedA = UpdateOverloadLed(x))
                        .DisposeWith(_disposables);

                    this
                        .WhenAnyValue(x => x._status.OpticalPowerStateB)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => OverloadLedB = UpdateOverloadLed(x))
                        .DisposeWith(_disposables);

                    _disposables.Add(this.WhenAnyValue(x => x.InputSlot.LedColor)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x =>
                        {
                            // Any color not listed falls through to the grey LedOffBrush.
                            PowerOnButtonLedColor = x switch
                            {
                                InputLedColor.Red => Brushes.Red,
                                InputLedColor.Green => Brushes.Green,
                                InputLedColor.Blue => Brushes.Blue,
                                InputLedColor.OffGreen => LedOffGreenBrush,
                                InputLedColor.OffBlue => LedOffBlueBrush,
                                _ => LedOffBrush,
                            };
                        }));
                    
                    // Dark blue marks the name box while it is being edited; because WhenAnyValue
                    // emits at once, the background starts Transparent.
                    _disposables.Add(this
                        .WhenAnyValue(x => x.IsEditingName)
                        .Subscribe(x =>
                        {
                            if (x)
                                NameBackground = Brushes.DarkBlue;
                            else
                                NameBackground = Brushes.Transparent;

                        }));

                    ToggleInputStateCommand = ReactiveCommand.CreateFromTask(
                        async () =>
                        {
                            try
                            {
                                if (IsOn != null)
                                {
                                    // When the processor refuses the change, nothing is written
                                    // and the user is warned that the spectrum analyzer is using
                                    // the input.
                                    if (Processor.CanInputOnStateBeChanged(InputSlot.InputSlotId))
                                    {
                                        // The local value flips first, so the button shows the new
                                        // state; after a 100 ms pause Store writes it to the
                                        // processor, and only then are the settings saved.
                                        IsOn.Value = !IsOn.Value;

                                        await Task.Delay(100);

                                        IsOn.Store(Processor);
                                        _settingsSaver.SaveSettings();
                                    }
                                    else
                                    {
                                        await ShowWarningInteraction.Handle(InputSlot.Label + ": can not change ON state while it is used by Spectrum Analyzer.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        });
                    break;
                case SlotDetectionState.Error:
                    SlotErrorInfo = "Error";
                    SlotErrorInfoForeground = Brushes.OrangeRed;
                    break;
                case SlotDetectionState.NotPresent:
                    SlotErrorInfo = "Not present";
                    SlotErrorInfoForeground = (Brush)Application.Current.Resources["MaterialDesignBody"];
                    break;
            }
        }

        /// <summary>
        /// PowerOverload maps to red; every other power state maps to light grey.
        /// </summary>
        Brush UpdateOverloadLed(OpticalPowerState powerState)
        {
            if (powerState == OpticalPowerState.PowerOverload)
                return Brushes.Red;
            else
                return Brushes.LightGray;
        }


        /// <summary>
        /// Commits the edited name: Store writes it to the processor and SaveSettings persists it.
        /// The finally block clears IsEditingName even when either call throws, which resets the
        /// background to Transparent.
        /// </summary>
        public void WriteName()
        {
            // Name is null for slots that were not detected, so there is nothing to write.
            if (Name == null)
                return;

            try
            {
                Name.Store(Processor);

                _settingsSaver.SaveSettings();
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsEditingName = false;
            }
        }

        /// <summary>
        /// Enters or leaves edit mode, calling RevertChanges either way: entering starts from the
        /// stored name, and leaving without WriteName drops the uncommitted text.
        /// </summary>
        public void NameEditing(bool enter)
        {
            if (Name != null)
            {
                IsEditingName = enter;
                Name.RevertChanges();
            }
        }
    }
}
