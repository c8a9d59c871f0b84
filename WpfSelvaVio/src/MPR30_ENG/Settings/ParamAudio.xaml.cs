using System;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR30_ENG.Settings
{
    /// <summary>
    /// Audio settings of the receiver: expander (NR), line out level and signal polarity
    /// inversion.
    /// </summary>
    public partial class ParamAudio : MPR30EngDeviceSettings
    {
        public ParamAudio()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        /// <summary>
        /// Each item holds its value in Tag. The line levels are the two ranges the receiver
        /// accepts, -35..-12 and -5..18 dBu.
        /// </summary>
        protected override void IntilizeControls()
        {
            foreach (NR nr in Enum.GetValues(typeof(NR)))
                cmbNr.Items.Add(new ComboBoxItem() { Content = nr.ToString(), Tag = nr });
            for (int dBu = -35; dBu <= 18; dBu++)
                if (dBu <= -12 || dBu >= -5)
                    cmbLineLevel.Items.Add(new ComboBoxItem() { Content = dBu.ToString(), Tag = dBu });
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(cmbNr, _receiver.SelectedExpander);
            DeviceSetting.SetValue(cmbLineLevel, _receiver.OutLineLevel.Level);
            DeviceSetting.SetValue(chkSigInversion, _receiver.SignalInversion);
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbNr, _receiver.SelectedExpander);
            DeviceSetting.CheckChanged(cmbLineLevel, _receiver.OutLineLevel.Level);
            DeviceSetting.CheckChanged(chkSigInversion, _receiver.SignalInversion);
        }

        /// <summary>
        /// Sends only the values that differ from the receiver's; true when something was sent.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            try
            {
                if (DeviceSetting.CheckChanged(cmbNr, _receiver.SelectedExpander))
                {
                    _receiver.SendCmd_WriteSelectNr((NR)((ComboBoxItem)cmbNr.SelectedItem).Tag);
                    result = true;
                }
                if (DeviceSetting.CheckChanged(cmbLineLevel, _receiver.OutLineLevel.Level))
                {
                    _receiver.SendCmd_WriteLineLevel((int)((ComboBoxItem)cmbLineLevel.SelectedItem).Tag);
                    result = true;
                }
                if (DeviceSetting.CheckChanged(chkSigInversion, _receiver.SignalInversion))
                {
                    _receiver.SendCmd_WriteSigInversion(chkSigInversion.IsChecked == true);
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
