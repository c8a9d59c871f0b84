/*
 * Two view models expose a processor's settings as editable per-parameter child view models: one
 * covers its name and configuration, the other covers display, lock and LED settings. Each class
 * builds its children in Initialize from the processor it is given and adds each child to
 * _disposables. Initialize has to run before RevertChanges or Apply, because the child properties
 * stay null until then. RevertChanges is forwarded to every child. Apply asks every child to store
 * its value to the processor and combines the children's results.
 */
using ReactiveUI;
using Norberio.Common.Data;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.Settings.ViewModels
{
    public class ParamNameViewModel : MATFViewModelBase
    {
        public StringParameterViewModel Name { get; private set; }

        public EnumParameterViewModel<DL_Config> Config { get; private set; }

        /// <summary>
        /// base.Initialize runs first, and only after it does this method read Processor to build
        /// the children.
        /// </summary>
        internal override void Initialize(Proc processor)
        {
            base.Initialize(processor);

            Name = new StringParameterViewModel(Processor.Name);
            _disposables.Add(Name);
            // The "as" cast gives null when the parameter under CONFIG_CONFIG is not an
            // EnumParameter<DL_Config>.
            Config = new EnumParameterViewModel<DL_Config>(Processor.Parameters[ParameterId.CONFIG_CONFIG] as EnumParameter<DL_Config>);
            _disposables.Add(Config);
        }

        public void RevertChanges()
        {
            Name.RevertChanges();
            Config.RevertChanges();
        }

        public bool Apply()
        {
            var nothingChanged = false;

            // On bools, |= evaluates both sides, so every Store call runs even after an earlier
            // one has returned true.
            nothingChanged |= Name.Store(Processor);
            nothingChanged |= Config.Store(Processor);

            // This is true when at least one Store returned true; for example, false from Name and
            // true from Config gives true.
            return nothingChanged;
        }
    }

    public class ParamPanelViewModel : MATFViewModelBase
    {
        public EnumParameterViewModel<DL_DpyBl> DpyBrightness { get; private set; }

        public NumericParameterViewModel<byte> DpyOffTimeout { get; private set; }

        public BoolParameterViewModel ScreenSaver { get; private set; }

        public BoolParameterViewModel TouchScreen { get; private set; }

        public EnumParameterViewModel<DL_DpyLockMode> DpyLockMode { get; private set; }

        public NumericParameterViewModel<byte> LedBrightness { get; private set; }

        internal override void Initialize(Proc processor)
        {
            base.Initialize(processor);

            // Each child wraps the processor parameter found under one ParameterId, and a type
            // mismatch in the cast passes null to the constructor.
            DpyBrightness = new EnumParameterViewModel<DL_DpyBl>(Processor.Parameters[ParameterId.DPY_BACKLIGHT_MODE] as EnumParameter<DL_DpyBl>);
            _disposables.Add(DpyBrightness);
            DpyOffTimeout = new NumericParameterViewModel<byte>(Processor.Parameters[ParameterId.DPY_OFF_TIMEOUT] as UInt8Parameter);
            _disposables.Add(DpyOffTimeout);
            ScreenSaver = new BoolParameterViewModel(Processor.Parameters[ParameterId.DPY_SCREENSAVER] as BoolParameter);
            _disposables.Add(ScreenSaver);
            TouchScreen = new BoolParameterViewModel(Processor.Parameters[ParameterId.DPY_TOUCHSCREEN_DISABLE] as BoolParameter);
            _disposables.Add(TouchScreen);
            DpyLockMode = new EnumParameterViewModel<DL_DpyLockMode>(Processor.Parameters[ParameterId.DPY_LOCK_MODE] as EnumParameter<DL_DpyLockMode>);
            _disposables.Add(DpyLockMode);
            LedBrightness = new NumericParameterViewModel<byte>(Processor.Parameters[ParameterId.LED_BRIGHTNESS] as UInt8Parameter);
            _disposables.Add(LedBrightness);
        }

        public void RevertChanges()
        {
            DpyBrightness.RevertChanges();
            DpyOffTimeout.RevertChanges();
            LedBrightness.RevertChanges();
            ScreenSaver.RevertChanges();
            TouchScreen.RevertChanges();
            DpyLockMode.RevertChanges();
        }

        /// <summary>
        /// The children are stored in the same order RevertChanges reverts them, and their results
        /// are combined the same way as in ParamNameViewModel.Apply.
        /// </summary>
        public bool Apply()
        {
            var nothingChanged = false;

            nothingChanged |= DpyBrightness.Store(Processor);
            nothingChanged |= DpyOffTimeout.Store(Processor);
            nothingChanged |= LedBrightness.Store(Processor);
            nothingChanged |= ScreenSaver.Store(Processor);
            nothingChanged |= TouchScreen.Store(Processor);
            nothingChanged |= DpyLockMode.Store(Processor);

            return nothingChanged;
        }
    }
}
