/*
 * Settings page for one MPR30Eng receiver's RF squelch and tone squelch mode. UpdateParameters
 * copies the receiver's values into both combos, EvidenceChanges marks a combo whose choice
 * differs, and Apply writes back each differing value with its own command. Both values travel as
 * combo positions rather than item contents.
 */
using System;
using SeldeVo;
using SeldeVo.MPR30Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR30_ENG.Settings
{
    /// <summary>
    /// RF settings of the receiver: RF squelch (index of TIProc.SQUELCH_TAB) and tone squelch mode
    /// (combo index = TsqConfig.Type code).
    /// </summary>
    public partial class ParamRf : MPR30EngDeviceSettings
    {
        public ParamRf()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Binding the table keeps the list in table order, so the selected position is the
            // table index that Apply sends.
            cmbSquelch.ItemsSource = TIProc.SQUELCH_TAB;
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(cmbSquelch, _receiver.SquelchIndex);
            DeviceSetting.SetValue(cmbTsq, _receiver.TsqConfig.SelectedIndex);
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbSquelch, _receiver.SquelchIndex);
            DeviceSetting.CheckChanged(cmbTsq, _receiver.TsqConfig.SelectedIndex);
        }

        /// <summary>
        /// Sends only the values that differ from the receiver's; true when something was sent.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            try
            {
                if (DeviceSetting.CheckChanged(cmbSquelch, _receiver.SquelchIndex))
                {
                    _receiver.SendCmd_WriteSquelch(cmbSquelch.SelectedIndex);
                    result = true;
                }
                // The two checks are independent: if the squelch write throws, tone squelch is not
                // tried and false is returned; if only the tone squelch write throws, true is
                // still returned for the squelch already sent.
                if (DeviceSetting.CheckChanged(cmbTsq, _receiver.TsqConfig.SelectedIndex))
                {
                    _receiver.SendCmd_WriteTsq((TsqConfig.Type)cmbTsq.SelectedIndex);
                    result = true;
                }
            }
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "Apply");
                ExceptionHandler.Handle(exc, true);
            }
            return result;
        }
    }
}
