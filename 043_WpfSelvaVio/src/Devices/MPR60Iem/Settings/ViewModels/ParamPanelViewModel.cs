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
        /// Builds one view model per device parameter and trims the choice lists some of them
        /// offer. Processor is first read after base.Initialize.
        /// </summary>
        internal override void Initialize(SeldeVo.MPR60Iem.Proc processor)
        {
            base.Initialize(processor);

            // Each lookup uses an "as" cast, so a parameter of a different type passes null to the
            // view model instead of throwing at the cast. Every view model goes into _disposables
            // so it is disposed along with this panel.
            DpyBrightness = new EnumParameterViewModel<DL_DpyBr>(Processor.Parameters[ParameterId.iemDpyBrightness] as EnumParameter<DL_DpyBr>);
            _disposables.Add(DpyBrightness);

            DpyLowTimeout = new NumericParameterViewModel<ushort>(Processor.Parameters[ParameterId.iemDpyLowTimeout] as UInt16Parameter);
            _disposables.Add(DpyLowTimeout);

            DpyOffTimeout = new NumericParameterViewModel<ushort>(Processor.Parameters[ParameterId.iemDpyOffTimeout] as UInt16Parameter);
            _disposables.Add(DpyOffTimeout);

            DpyDirection = new EnumParameterViewModel<DL_DpyDirection>(Processor.Parameters[ParameterId.iemDpyDirection] as EnumParameter<DL_DpyDirection>);
            _disposables.Add(DpyDirection);

            LockTimeout = new EnumParameterViewModel<DL_DpyLockTimeout>(Processor.Parameters[ParameterId.iemDpyLockTimeout] as EnumParameter<DL_DpyLockTimeout>);
            _disposables.Add(LockTimeout);

            LedStyle = new EnumParameterViewModel<DL_Ledstyle>(Processor.Parameters[ParameterId.iemLedstyle] as EnumParameter<DL_Ledstyle>);
            _disposables.Add(LedStyle);

            LedBrightness = new NumericParameterViewModel<byte>(Processor.Parameters[ParameterId.iemLedBrightness] as UInt8Parameter);
            _disposables.Add(LedBrightness);

            LedTop = new EnumParameterViewModel<DL_LedTop>(Processor.Parameters[ParameterId.iemLedTop] as EnumParameter<DL_LedTop>);
            _disposables.Add(LedTop);

            // IFB quick menus drop the band-and-group and group entries. The same pair is removed
            // from the 3-channel IFB menu below.
            QuickMenuIfb = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.iemQuickMenuIfb] as EnumParameter<DL_QuickMenu>);
            _disposables.Add(QuickMenuIfb);
            QuickMenuIfb.Items.Remove(QuickMenuIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.DL_QMenu_BandAndGroup));
            QuickMenuIfb.Items.Remove(QuickMenuIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.DL_QMenu_Group));

            // IEM quick menus, normal and LL, drop only the Central entry.
            QuickMenuIem = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.iemQuickMenuIem] as EnumParameter<DL_QuickMenu>);
            _disposables.Add(QuickMenuIem);
            QuickMenuIem.Items.Remove(QuickMenuIem.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.DL_QMenu_Central));

            QuickMenuIemLL = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.iemQuickMenuIemLL] as EnumParameter<DL_QuickMenu>);
            _disposables.Add(QuickMenuIemLL);
            QuickMenuIemLL.Items.Remove(QuickMenuIemLL.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.DL_QMenu_Central));

            QuickMenu3chIfb = new EnumParameterViewModel<DL_QuickMenu>(Processor.Parameters[ParameterId.iemQuickMenu3chIfb] as EnumParameter<DL_QuickMenu>);
            QuickMenu3chIfb.Items.Remove(QuickMenu3chIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.DL_QMenu_BandAndGroup));
            QuickMenu3chIfb.Items.Remove(QuickMenu3chIfb.Items.FirstOrDefault(x => x.Value == (int)DL_QuickMenu.DL_QMenu_Group));
            _disposables.Add(QuickMenu3chIfb);

            QuickScanMode = new EnumParameterViewModel<DL_ScanMode>(Processor.Parameters[ParameterId.iemQuickScanMode] as EnumParameter<DL_ScanMode>);
            _disposables.Add(QuickScanMode);

            BatteryType = new EnumParameterViewModel<DL_BatteryType>(Processor.Parameters[ParameterId.iemBatteryType] as EnumParameter<DL_BatteryType>);
            _disposables.Add(BatteryType);

            BatteryModel = new EnumParameterViewModel<DL_BatteryModel>(Processor.Parameters[ParameterId.iemBatteryModel] as EnumParameter<DL_BatteryModel>);
            _disposables.Add(BatteryModel);

            // The model list is narrowed once, from the battery type held when Initialize runs.
            // Only the offered choices shrink; the parameter value itself is not touched here. A
            // type not named below keeps the full model list.
            switch (BatteryType.Parameter.Value)
            {
                // Both AA types offer no battery model at all.
                case  DL_BatteryType.DL_BattType_1_4_AA:
                case  DL_BatteryType.DL_BattType_3_4_AA:
                {
                    BatteryModel.Items.Clear();
                    break;  
                }
                // Li-Ion drops the three "H" models and GP_52H, keeping the "S" and "T" models.
                case DL_BatteryType.DL_BattType_LiIon_MG:
                {
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_85H));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_GP_85H));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_GP_52H));
                    break;
                }

                // LiPo keeps NP_85H and GP_85H and drops GP_52H together with all "S" and "T"
                // models.
                case DL_BatteryType.DL_BattType_LiPo_Zin:
                {
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_GP_52H));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_1000S));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_380S));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_4800T));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_1000S9));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_600S9));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_3800S9));
                    break;
                }
                // LiFePO4 drops every model the other cases drop one by one, so only choices
                // outside these nine remain.
                case DL_BatteryType.DL_BattType_AA_LiFePO4:
                {
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_85H));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_GP_85H));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_GP_52H));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_1000S));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_380S));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_4800T));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_1000S9));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_600S9));
                    BatteryModel.Items.Remove(BatteryModel.Items.FirstOrDefault(x => x.Value == (int)DL_BatteryModel.DL_BattModel_NP_3800S9));
                    break;
                }
            }

            AntennaAdvice = new BoolParameterViewModel(Processor.Parameters[ParameterId.rcvrAntennaAdvice] as BoolParameter);
            _disposables.Add(AntennaAdvice);

            MainPageView = new BoolParameterViewModel(Processor.Parameters[ParameterId.iemMainPageView] as BoolParameter);
            _disposables.Add(MainPageView);
        }

        /// <summary>
        /// Resets every parameter view model on the panel to its stored value, including
        /// BatteryType.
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
        /// Returns true when at least one parameter reported a change from Store, so the caller can
        /// tell whether anything needs sending.
        /// </summary>
        public bool Apply()
        {
            bool sendCommand = false;

            // The non-short-circuit | is required: every Store call must run even after an earlier
            // one returned true. With || the parameters after the first change would never be
            // stored.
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
