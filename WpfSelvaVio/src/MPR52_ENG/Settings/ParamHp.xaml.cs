using System;
using System.Windows.Controls;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Headphone settings: the headphone volume in dB.
    /// </summary>
    public partial class ParamHp : MPR52EngDeviceSettings
    {
        public ParamHp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each item holds its value in Tag.
        /// </summary>
        protected override void IntilizeControls()
        {
            // layout not in the code: -57..6 dB in 1 dB steps, as the MPR51 headphone
            for (int v = -57; v <= 6; v++)
                cmbHpVolume.Items.Add(new ComboBoxItem() { Content = v.ToString(), Tag = v });
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(cmbHpVolume, _proc.HpVolume.Level);
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbHpVolume, _proc.HpVolume.Level);
        }

        /// <summary>
        /// True when the volume differs from the unit's and was sent.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            try
            {
                if (DeviceSetting.CheckChanged(cmbHpVolume, _proc.HpVolume.Level))
                {
                    _proc.SendCmd_WriteHpConfigVol((int)((ComboBoxItem)cmbHpVolume.SelectedItem).Tag);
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
