/*
 * Settings page for the audio of one receiver channel of an MPR52Eng unit. The combos are filled
 * once with their allowed values, UpdateParameters loads the receiver's values, EvidenceChanges
 * marks differences, and Apply sends a separate command for each changed value. Every access goes
 * through Receiver, so the page works on the channel selected by ChIndex at the time of the call.
 */
using System;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Audio settings of the receiver ChIndex: expander (NR), analog and digital line out level
    /// and signal polarity inversion.
    /// </summary>
    public partial class ParamAudio : MPR52EngDeviceSettings
    {
        /// <summary>
        /// Makes AttachEvents and DetachEvents subscribe to this channel's Rx instead of the
        /// processor, so only this channel's replies refresh the page.
        /// </summary>
        protected override bool PerReceiver => true;

        public ParamAudio()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        /// <summary>
        /// Each item holds its value in Tag. The levels are the ranges Rx.SendCmd_WriteOutGain
        /// accepts: analog -35..-12 and -5..18, digital -30..0.
        /// </summary>
        protected override void IntilizeControls()
        {
            foreach (NR nr in Enum.GetValues(typeof(NR)))
                cmbNr.Items.Add(new ComboBoxItem() { Content = nr.ToString(), Tag = nr });
            // The gap -11..-6 is skipped, which leaves 24 values on each side and 48 items in all;
            // the digital list below has 31.
            for (int v = -35; v <= 18; v++)
                if (v <= -12 || v >= -5)
                    cmbLineAn.Items.Add(new ComboBoxItem() { Content = v.ToString(), Tag = v });
            for (int v = -30; v <= 0; v++)
                cmbLineDig.Items.Add(new ComboBoxItem() { Content = v.ToString(), Tag = v });
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(cmbNr, Receiver.SelectedExpander);
            DeviceSetting.SetValue(cmbLineAn, Receiver.OutLineAnLevel.Level);
            DeviceSetting.SetValue(cmbLineDig, Receiver.OutLineDigLevel.Level);
            DeviceSetting.SetValue(chkSigInversion, Receiver.SignalInversion);
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbNr, Receiver.SelectedExpander);
            DeviceSetting.CheckChanged(cmbLineAn, Receiver.OutLineAnLevel.Level);
            DeviceSetting.CheckChanged(cmbLineDig, Receiver.OutLineDigLevel.Level);
            DeviceSetting.CheckChanged(chkSigInversion, Receiver.SignalInversion);
        }

        /// <summary>
        /// Sends only the values that differ from the receiver's; true when something was sent.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            // A failing command stops the rest: later changes stay unsent, and result keeps
            // whatever the earlier sends set.
            try
            {
                if (DeviceSetting.CheckChanged(cmbNr, Receiver.SelectedExpander))
                {
                    // The Tag holds the NR value itself, so the selection is cast back without any
                    // index mapping.
                    Receiver.SendCmd_WriteSelectNr((NR)((ComboBoxItem)cmbNr.SelectedItem).Tag);
                    result = true;
                }
                // Analog and digital levels both go through SendCmd_WriteOutGain on the line
                // output and differ only in LineMode; if both changed, two commands are sent,
                // analog first.
                if (DeviceSetting.CheckChanged(cmbLineAn, Receiver.OutLineAnLevel.Level))
                {
                    Receiver.SendCmd_WriteOutGain(OutSel.Line, LineMode.Mode.ANALOG_LINE_MODE, (int)((ComboBoxItem)cmbLineAn.SelectedItem).Tag);
                    result = true;
                }
                if (DeviceSetting.CheckChanged(cmbLineDig, Receiver.OutLineDigLevel.Level))
                {
                    Receiver.SendCmd_WriteOutGain(OutSel.Line, LineMode.Mode.DIG_LINE_MODE, (int)((ComboBoxItem)cmbLineDig.SelectedItem).Tag);
                    result = true;
                }
                if (DeviceSetting.CheckChanged(chkSigInversion, Receiver.SignalInversion))
                {
                    Receiver.SendCmd_WriteSigInversion(chkSigInversion.IsChecked == true);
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
