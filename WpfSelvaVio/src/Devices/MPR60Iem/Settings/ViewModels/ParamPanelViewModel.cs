/*
 * Exposes a device's display, LED, quick menu, scan, battery and main view settings as editable
 * view models, each wrapping one entry of Processor.Parameters picked by ParameterId. Initialize
 * builds every wrapper, adds it to the shared _disposables list, and trims the choice lists that
 * do not apply: quick menus by menu kind, and battery models by the battery type read at that
 * moment. After that, RevertChanges undoes pending edits on each wrapper, and Apply writes the
 * wrappers back through Store and reports whether any of them did.
 */
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Data;
using SeldeVo.MPR60Iem.Data;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
    /// <summary>
    /// Norberio MPR60 Paramater Panel ViewModel class.
    /// </summary>
    public class ParamPanelViewModel : MPR60IemViewModelBase
    {
        #region Properties

        /// <summary>
        /// Like every property here, this is set only in Initialize because the setters are
        /// private. Until Initialize runs they are all null, so RevertChanges and Apply must not be
        /// called first.
        /// </summary>
        public EnumParameterViewModel<DL_DpyBr> DpyBrightness { get; private set; }

        public NumericParameterViewModel<ushort> DpyLowTimeout { get; private set; }

        public NumericParameterViewModel<ushort> DpyOffTimeout { get; private set; }

        public EnumParameterViewModel<DL_DpyDirection> DpyDirection { get; private set; }

        public EnumParameterViewModel<DL_DpyLockTimeout> LockTimeout { get; private set; }

        public EnumParameterViewModel<DL_Ledstyle> LedStyle { get; private set; }

        public NumericParameterViewModel<byte> LedBrightness { get; private set; }

        public EnumParameterViewModel<DL_LedTop> LedTop { get; private set; }

        public EnumParameterViewModel<DL_QuickMenu> QuickMenuIem { get; private set; }

        public EnumParameterViewModel<DL_QuickMenu> QuickMenuIemLL { get; private set; }

        public EnumParameterViewModel<DL_QuickMenu> QuickMenuIfb { get; private set; }

        public EnumParameterViewModel<DL_QuickMenu> QuickMenu3chIfb { get; private set; }


        public EnumParameterViewModel<DL_ScanMode> QuickScanMode { get; private set; }

        public EnumParameterViewModel<DL_BatteryType> BatteryType { get; private set; }

        public EnumParameterViewModel<DL_BatteryModel> BatteryModel { get; private set; }

        public BoolParameterViewModel AntennaAdvice { get; private set; }

        public BoolParameterViewModel MainPageView { get; private set; }

        #endregion

        /// <summary>
        /// The base call comes first, and each lookup after it reads Processor.Parameters by
        /// ParameterId. Each `as` cast must name the parameter's real stored type, because a
        /// mismatch gives null here rather than an exception.
        /// </summary>
        internal override void Initialize(SeldeVo.MPR60Iem.Proc processor)
        {
            base.Initialize(processor);

            DpyBrightness = new EnumParameterViewModel<DL_DpyBr>(Processor.Parameters[ParameterId.MISC_DPY_BRIGHTNESS] as EnumParameter<DL_DpyBr>);
            _disposables.Add(DpyBrightness);

            // The timeouts use ushort wrappers, so the raw values run from 0 to 65535. Any unit or
            // narrower range comes from UInt16Parameter, not from this class.
            DpyLowTimeout = new NumericParameterViewModel<ushort>(Processor.Parameters[ParameterId.MISC_DPY_LOW_TIMEOUT] as UInt16Parameter);
            _disposables.Add(DpyLowTimeout);

            DpyOffTimeout = new NumericParameterViewModel<ushort>(Processor.Parameters[ParameterId.MISC_DPY_OFF_TIMEOUT] as UInt16Parameter);
            _disposables.Add(DpyOffTimeout);

            DpyDirection = new EnumParameterViewModel<DL_DpyDirection>(Processor.Parameters[ParameterId.MISC_DPY_DIRECTION] as EnumParameter<DL_DpyDirection>);
            _disposables.Add(DpyDirection);

            LockTimeout = new EnumParameterViewModel<DL_DpyLockTimeout>(Processor.Parameters[ParameterId.MISC_DPY_LOCK_TIMEOUT] as EnumParameter<DL_DpyLockTimeout>);
            _disposables.Add(LockTimeout);

            LedStyle = new EnumParameterViewModel<DL_Ledstyle>(Processor.Parameters[ParameterId.MISC_LED_STYLE] as EnumParameter<DL_Ledstyle>);
            _disposables.Add(LedStyle);

            // LED brightness is a byte-backed parameter, so raw values run from 0 to 255.
            LedBrightness = new NumericParameterViewModel<byte>(Processor.Parameters[ParameterId.MISC_LED_BRIGHTNESS] as UInt8Parameter);
            _disposables.Add(LedBrightness);

            LedTop = new EnumParameterViewModel<DL_LedTop>(Processor.Parameters[ParameterId.MISC_LED_TOP] as EnumParameter<DL_LedTop>);
            _disposables.Add(LedTop);

            // IFB quick menus drop the channel editing and channel scroll entries. The same pair is
            // removed from the 3-channel IFB menu below.
            QuickMenuIfb = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.MISC_QUICK_MENU_0] as EnumParameter<DL_QuickMenu>);
            // The menu ids do not follow the property order. QUICK_MENU_0 is the IFB menu, 1 is
            // IEM, 2 is IEM LL and 3 is the 3-channel IFB menu. Swapping these would bind the
            // trimmed lists to the wrong menus.
            _disposables.Add(QuickMenuIfb);
            // Each item is matched by comparing its int Value with the enum member cast to int,
            // and only the first match is taken out. Only this wrapper's Items list shrinks here.
            QuickMenuIfb.Items.Remove(QuickMenuIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.ChSel));
            QuickMenuIfb.Items.Remove(QuickMenuIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.ChScroll));

            // IEM quick menus, normal and LL, drop only the 3ch-IFB subchannel scroll entry.
            QuickMenuIem = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.MISC_QUICK_MENU_1] as EnumParameter<DL_QuickMenu>);
            _disposables.Add(QuickMenuIem);
            // Unlike the IFB menus, the IEM menus keep ChSel and ChScroll.
            QuickMenuIem.Items.Remove(QuickMenuIem.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu._3ifbScroll));

            QuickMenuIemLL = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.MISC_QUICK_MENU_2] as EnumParameter<DL_QuickMenu>);
            _disposables.Add(QuickMenuIemLL);
            QuickMenuIemLL.Items.Remove(QuickMenuIemLL.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu._3ifbScroll));

            QuickMenu3chIfb = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.MISC_QUICK_MENU_3] as EnumParameter<DL_QuickMenu>);
            // Here the trimming comes before the _disposables registration, while the other menus
            // register first. Both steps still run before Initialize returns.
            QuickMenu3chIfb.Items.Remove(QuickMenu3chIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.ChSel));
            QuickMenu3chIfb.Items.Remove(QuickMenu3chIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.ChScroll));
            _disposables.Add(QuickMenu3chIfb);

            QuickScanMode = new EnumParameterViewModel<DL_ScanMode>(Processor.Parameters[ParameterId.MISC_SCAN_MODE] as EnumParameter<DL_ScanMode>);
            _disposables.Add(QuickScanMode);

            BatteryType = new EnumParameterViewModel<DL_BatteryType>(Processor.Parameters[ParameterId.BATTERY_BATTERY_TYPE] as EnumParameter<DL_BatteryType>);
            _disposables.Add(BatteryType);

            BatteryModel = new EnumParameterViewModel<DL_BatteryModel>(Processor.Parameters[ParameterId.MISC_BATTERY_MODEL] as EnumParameter<DL_BatteryModel>);
            _disposables.Add(BatteryModel);

            // The battery type value is read once, at Initialize time, and nothing in this class
            // rebuilds BatteryModel.Items when that value changes later. There is no default case,
            // so any battery type not listed here leaves the full model list. For example, with
            // BatteryType Aa, LithiumPack, LithiumPackXl and LithiumAa are removed and the rest
            // stay offered.
            switch (BatteryType.Parameter.Value)
            {
                // Unknown and None/USB offer no battery model at all.
                case  DL_BatteryType.Unknown:
                case  DL_BatteryType.NoneUsb:
                {
                    // Clearing leaves the model selector with no choices at all, unlike the Remove
                    // calls in the cases below.
                    BatteryModel.Items.Clear();
                    break;  
                }
                // AA drops the three lithium models, keeping the AA cell models.
                case DL_BatteryType.Aa:
                {
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LithiumPack));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LithiumPackXl));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LithiumAa));
                    break;
                }

                // Lithium pack keeps MPRLBP and LBPXL and drops AA Ion-Li together with all AA cell
                // models.
                case DL_BatteryType.LithiumPack:
                {
                    // Seven models are removed here, leaving the two pack models named above plus
                    // any model this switch never mentions.
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LithiumAa));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.Alkaline));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.Eneloop));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.Ladda));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LiEnergizer));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LiVarta));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LifeNice));
                    break;
                }
                // Lithium AA drops every model the other cases drop one by one, so only choices
                // outside these nine remain.
                case DL_BatteryType.LithiumAa:
                {
                    // These are the three removals from the Aa case plus the last six from the
                    // LithiumPack case.
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LithiumPack));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LithiumPackXl));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LithiumAa));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.Alkaline));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.Eneloop));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.Ladda));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LiEnergizer));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LiVarta));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.LifeNice));
                    break;
                }
            }

            // The bool is bound straight to the MISC_ANTENNA_SUGGESTION_DIS value, with no
            // inversion in this class.
            AntennaAdvice = new BoolParameterViewModel(Processor.Parameters[ParameterId.MISC_ANTENNA_SUGGESTION_DIS] as BoolParameter);
            _disposables.Add(AntennaAdvice);

            // MainPageView maps a two-state view mode onto a bool parameter, so only two modes can
            // be shown.
            MainPageView = new BoolParameterViewModel(Processor.Parameters[ParameterId.MISC_MAIN_VIEW_MODE] as BoolParameter);
            _disposables.Add(MainPageView);
        }

        /// <summary>
        /// Calls RevertChanges on all seventeen wrappers, BatteryType included, with no dependence
        /// between the calls in this code. Adding a new property means adding it here as well as in
        /// Initialize and Apply.
        /// </summary>
        public void RevertChanges()
        {
            DpyBrightness.RevertChanges();
            DpyLowTimeout.RevertChanges();
            DpyOffTimeout.RevertChanges();
            DpyDirection.RevertChanges();
            LockTimeout.RevertChanges();
            LedStyle.RevertChanges();
            LedBrightness.RevertChanges();
            LedTop.RevertChanges();
            QuickMenuIem.RevertChanges();
            QuickMenuIemLL.RevertChanges();
            QuickMenuIfb.RevertChanges();
            QuickMenu3chIfb.RevertChanges();
            QuickScanMode.RevertChanges();
            BatteryType.RevertChanges();
            BatteryModel.RevertChanges();
            MainPageView.RevertChanges();
            AntennaAdvice.RevertChanges();
        }

        /// <summary>
        /// Returns true when at least one Store call returns true. The result tells the caller
        /// whether a command should be sent.
        /// </summary>
        public bool Apply()
        {
            // Starting at false is the identity for the OR, so the result depends only on the
            // Store calls.
            bool sendCommand = false;

            // The non-short-circuit `|` makes every Store run even after an earlier one has
            // returned true, where `||` would skip the later ones. For example, if only LedTop
            // reports a change, the result is true and the stores after it still execute.
            // BatteryType is not among the stores, while BatteryModel is.
            return sendCommand |
                   DpyBrightness.Store(Processor) |
                   DpyLowTimeout.Store(Processor) |
                   DpyOffTimeout.Store(Processor) |
                   DpyDirection.Store(Processor) |
                   LockTimeout.Store(Processor) |
                   LedStyle.Store(Processor) |
                   LedBrightness.Store(Processor) |
                   LedTop.Store(Processor) |
                   QuickMenuIem.Store(Processor) |
                   QuickMenuIemLL.Store(Processor) |
                   QuickMenuIfb.Store(Processor) |
                   QuickMenu3chIfb.Store(Processor) | 
                   QuickScanMode.Store(Processor) |
                   BatteryModel.Store(Processor) |
                   MainPageView.Store(Processor) |
                   AntennaAdvice.Store(Processor);
        }
    }
}
