using System;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Panel settings: display contrast and the time after which the display dims. Both go to the
    /// unit in one display command.
    /// </summary>
    public partial class ParamPanel : MPR52EngDeviceSettings
    {
        public ParamPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each item holds its value in Tag, over the ranges the DisplayExt class gives.
        /// </summary>
        protected override void IntilizeControls()
        {
            for (int v = DisplayExt.CONTRAST_MIN; v <= DisplayExt.CONTRAST_MAX; v += DisplayExt.CONTRAST_STEP)
                cmbContrast.Items.Add(new ComboBoxItem() { Content = v.ToString(), Tag = v });
            for (int v = DisplayExt.LOW_TIMEOUT_MIN; v <= DisplayExt.LOW_TIMEOUT_MAX; v += DisplayExt.LOW_TIMEOUT_STEP)
                cmbLowTimeout.Items.Add(new ComboBoxItem() { Content = v.ToString(), Tag = v });
        }

        protected override void UpdateParameters()
        {
            DeviceSetting.SetValue(cmbContrast, _proc.Display.Contrast);
            DeviceSetting.SetValue(cmbLowTimeout, _proc.Display.LowTimeout);
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbContrast, _proc.Display.Contrast);
            DeviceSetting.CheckChanged(cmbLowTimeout, _proc.Display.LowTimeout);
        }

        /// <summary>
        /// True when the display command was sent, that is when either value differs.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;
            try
            {
                if (DeviceSetting.CheckChanged(cmbContrast, _proc.Display.Contrast) | DeviceSetting.CheckChanged(cmbLowTimeout, _proc.Display.LowTimeout))
                {
                    _proc.SendCmd_WriteDisplay((int)((ComboBoxItem)cmbLowTimeout.SelectedItem).Tag, (int)((ComboBoxItem)cmbContrast.SelectedItem).Tag);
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
