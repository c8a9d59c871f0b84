/*
 * Edits the power-supply settings of the _proc object: whether the inputs share power, plus one
 * alarm threshold each for the primary and secondary inputs. IntilizeControls sets each threshold
 * spinner's range and step from PwrSuppliesTh. UpdateParameters and PWR_SUPPLY notifications copy
 * device values into the controls, EvidenceChanges marks the controls that differ, and Apply
 * writes back only what changed. A stored threshold of zero means the alarm is off, so each
 * checkbox and spinner pair maps onto one number.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Wpf_SelvaVio.Plugin;

using SeldeVo;
using SeldeVo.MFLC;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Microsoft.Win32;
using static Norberio.Protocol.NETv2Msg;
using MahApps.Metro.Controls.Dialogs;
using Convert = System.Convert;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for PwrSupplies.xaml
    /// </summary>
    public partial class PwrSupplies : MFLCDeviceSettings
    {
        #region Constructor

        public PwrSupplies() : base()
        {
            InitializeComponent();
        }

        #endregion

        #region Overriden - Init Display

        protected override void IntilizeControls()
        {
            InitilizeDisplay();
        }

        private void InitilizeDisplay()
        {
            // UpdateExtPrim and UpdateExtSec fall back to the spinner Minimum set here, so these
            // ranges need to be in place before they run.
            updPriAlarmTh.Minimum = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Min;
            updPriAlarmTh.Maximum = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Max;
            updPriAlarmTh.Interval = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Step;

            updSecAlarmTh.Minimum = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Min;
            updSecAlarmTh.Maximum = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Max;
            updSecAlarmTh.Interval = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Step;
        }
        #endregion

        #region DeviceDataChanged

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            if ((Cmd)e.Command == Cmd.PWR_SUPPLY)
            {
                // A threshold reply refreshes both inputs, and a share reply refreshes only the
                // share checkbox; other subcommands are ignored.
                switch((SubCmd)e.SubCommand)
                {
                    case SubCmd.PWR_SUPPLY_TH:
                        UpdateExtPrim();
                        UpdateExtSec();
                        break;
                    case SubCmd.PWR_SUPPLY_SHARE:
                        UpdateShareAlim();
                        break;
                }
            }
        }
        #endregion

        #region Parameters

        protected override void EvidenceChanges()
        {
            // Each checkbox is expected to be checked when the stored threshold is above zero, and
            // each spinner is compared with the raw stored value.
            DeviceSetting.CheckChanged(chkPriAlarmEn, _proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Value[0] > 0);
            DeviceSetting.CheckChanged(updPriAlarmTh, _proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Value[0]);

            DeviceSetting.CheckChanged(chkSecAlarmEn, _proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Value[0] > 0);
            DeviceSetting.CheckChanged(updSecAlarmTh, _proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Value[0]);

            base.EvidenceChanges();
        }

        protected override void UpdateParameters()
        {
            UpdateShareAlim();
            UpdateExtPrim();
            UpdateExtSec();
        }

        private void UpdateShareAlim()
        {
            DeviceSetting.SetValue(chkSharePowerSupplies, _proc.IsPwrSupplyShared);
        }

        private void UpdateExtPrim()
        {
            // Only Value[0] is used as the stored threshold, both here and in Apply.
            double val = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Value[0];
            DeviceSetting.SetValue(chkPriAlarmEn, val > 0.0);

            // Zero means the alarm is off, so the spinner shows its Minimum instead of 0. For
            // example, Min 10 with a stored 0 gives an unchecked box and a spinner at 10.
            if (val == 0.0)
                val = updPriAlarmTh.Minimum;

            DeviceSetting.SetValue(updPriAlarmTh, val);
        }

        private void UpdateExtSec()
        {
            double val = _proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Value[0];
            DeviceSetting.SetValue(chkSecAlarmEn, val > 0.0);

            if (val == 0.0)
                val = updSecAlarmTh.Minimum;

            DeviceSetting.SetValue(updSecAlarmTh, val);
        }

        #endregion

        #region Apply

        public override bool Apply()
        {
            // Each of the three writes has its own try block, so a failure is logged and shown
            // while the remaining writes are still attempted.
            bool hasChanged = false;
            string errormsg;

            try
            {
                // Sent only when the checkbox differs from the device value, so an unchanged state
                // writes nothing.
                if (chkSharePowerSupplies.IsChecked.Value != _proc.IsPwrSupplyShared)
                {
                    _proc.SendCmd_WritePwrSupplyShare(chkSharePowerSupplies.IsChecked.Value);
                    hasChanged = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, nameof(Apply));
                errormsg = "Error writing share power supply:\n";
                errormsg += ex.Message;
                MyMessageBox.Show(this, errormsg, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            try
            {
                // An unchecked box writes 0, but only while the device holds a positive threshold;
                // a checked box writes the spinner value only when it differs. With the device at
                // 12 and the box checked, a spinner at 14 sends 14; unchecking the box sends 0.
                if (chkPriAlarmEn.IsChecked.Value == false)
                {
                    if (_proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Value[0] > 0.0)
                    {
                        _proc.SendCmd_WritePwrSupplyAlarmTh(PwrSupplySrc.Pri, 0, 0);
                        hasChanged = true;
                    }
                }
                else
                {
                    double val = (double)updPriAlarmTh.Value;

                    if (val != _proc.PwrSuppliesTh[(int)PwrSupplySrc.Pri].Value[0])
                    {
                        _proc.SendCmd_WritePwrSupplyAlarmTh(PwrSupplySrc.Pri, 0, val);
                        hasChanged = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, nameof(Apply));
                errormsg = "Error writing primary supply alarm threshold:\n";
                errormsg += ex.Message;
                MyMessageBox.Show(this, errormsg, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            try
            {
                // The secondary input follows the same disable-or-write rules as the primary block
                // above.
                if (chkSecAlarmEn.IsChecked.Value == false)
                {
                    if (_proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Value[0] > 0.0)
                    {
                        _proc.SendCmd_WritePwrSupplyAlarmTh(PwrSupplySrc.Sec, 0, 0);
                        hasChanged = true;
                    }
                }
                else
                {
                    double val = (double)updSecAlarmTh.Value;

                    if (val != _proc.PwrSuppliesTh[(int)PwrSupplySrc.Sec].Value[0])
                    {
                        _proc.SendCmd_WritePwrSupplyAlarmTh(PwrSupplySrc.Sec, 0, val);
                        hasChanged = true;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex, nameof(Apply));
                errormsg = "Error writing secondary supply alarm threshold:\n";
                errormsg += ex.Message;
                MyMessageBox.Show(this, errormsg, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // True means at least one write was sent, even if a later write failed.
            return hasChanged;
        }
        #endregion
    }
}
