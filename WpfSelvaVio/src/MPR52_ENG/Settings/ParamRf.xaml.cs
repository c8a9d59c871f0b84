/*
 * Edits the RF squelch and tone squelch of one receiver. UpdateParameters loads both combos from
 * the receiver, EvidenceChanges marks the ones that differ, and Apply sends one command for each
 * changed value.
 */
using System;
using SeldeVo;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// RF settings of the receiver ChIndex: RF squelch (index of TIProc.SQUELCH_TAB) and tone
    /// squelch mode (combo index = TsqConfig.Type code).
    /// </summary>
    public partial class ParamRf : MPR52EngDeviceSettings
    {
        protected override bool PerReceiver => true;

        public ParamRf()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // SQUELCH_TAB is listed in order, so SelectedIndex is the index that SetValue and
            // CheckChanged compare and that SendCmd_WriteSquelch receives.
            cmbSquelch.ItemsSource = TIProc.SQUELCH_TAB;
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(cmbSquelch, Receiver.SquelchIndex);
            DeviceSetting.SetValue(cmbTsq, Receiver.TsqConfig.SelectedIndex);
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbSquelch, Receiver.SquelchIndex);
            DeviceSetting.CheckChanged(cmbTsq, Receiver.TsqConfig.SelectedIndex);
        }

        /// <summary>
        /// Sends only the values that differ from the receiver's; true when something was sent.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            try
            {
                // The two values are checked on their own, so a changed tone squelch alone sends
                // one command. If the squelch write throws, the tone squelch is skipped and false
                // is returned; if only the tone squelch write throws, true is still returned.
                if (DeviceSetting.CheckChanged(cmbSquelch, Receiver.SquelchIndex))
                {
                    Receiver.SendCmd_WriteSquelch(cmbSquelch.SelectedIndex);
                    result = true;
                }
                if (DeviceSetting.CheckChanged(cmbTsq, Receiver.TsqConfig.SelectedIndex))
                {
                    // The item order of cmbTsq must follow the TsqConfig.Type codes: index 2 sends
                    // code 2.
                    Receiver.SendCmd_WriteTsq((TsqConfig.Type)cmbTsq.SelectedIndex);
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
