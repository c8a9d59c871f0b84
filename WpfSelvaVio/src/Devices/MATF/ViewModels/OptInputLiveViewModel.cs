/*
 * Holds live state for one optical input: the processor and slot, name and on-state editors,
 * separate gains for channels A and B, a read-only temperature, and overload LEDs kept as plain
 * colors rather than brushes.
 */
using Aga.Controls.TreeModel;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive;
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
    public class OptInputLiveViewModel : ViewModelBase
    {
        ISettingsSaver _settingsSaver;
        InputStatus _status;

        public Proc Processor { get; private set; }
        public InputSlot InputSlot { get; private set; }

        public StringParameterViewModel Name { get; private set; }
        public BoolParameterViewModel IsOn { get; private set; }
        /// <summary>
        /// Each gain is a signed byte, so values range from -128 to 127.
        /// </summary>
        public NumericParameterViewModel<SByte> GainA { get; private set; }
        public NumericParameterViewModel<SByte> GainB { get; private set; }
        /// <summary>
        /// The temperature is a 16-bit integer, exposed read-only through a string view model.
        /// </summary>
        public ReadOnlyStringParameterViewModel<Int16> Temperature {get; private set; }

        [Reactive] public Brush PowerOnButtonLedColor { get; private set; }
        public Uri IconSource { get; private set; }
        /// <summary>
        /// Unlike LiveInputViewModel, the LEDs here are Color values, so the view must build its
        /// own brushes from them.
        /// </summary>
        [Reactive] public System.Windows.Media.Color OverloadLedA { get; private set; }
        [Reactive] public System.Windows.Media.Color OverloadLedB { get; private set; }
        public ReactiveCommand<Unit, Unit> ToggleInputStateCommand { get; }

        

        /// <summary>
        /// PowerOverload gives red; any other state gives black, not the light grey that
        /// LiveInputViewModel uses.
        /// </summary>
        System.Windows.Media.Color UpdateOverloadLed(OpticalPowerState powerState)
        {
            if (powerState == OpticalPowerState.PowerOverload)
                return Colors.Red;
            else
                return Colors.Black;
        }
    }
}
