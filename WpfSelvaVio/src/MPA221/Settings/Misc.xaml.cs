/*
 * Edits the MPA221 display brightness, the display timeout and the front-panel lock.
 * IntilizeControls sets the control ranges. The controls are filled from _proc by
 * UpdateParameters, or by _OnDeviceDataChanged for DISPLAY and LOCK commands, and EvidenceChanges
 * compares them with the device values. Apply sends only the groups that differ and reports each
 * failure in a message box.
 */
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

using SeldeVo;
using SeldeVo.MPA221;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;

using MCommon = Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPA221.Settings
{
    /// <summary>
    /// Interaction logic for Misc.xaml
    /// </summary>

    public partial class Misc : MPA221DeviceSettings
    {
        #region ctor & dtor

        public Misc()
        {
            InitializeComponent();
        }

        #endregion ctor & dtor

        #region -=[ UC_Parameter ]=-

        protected override void IntilizeControls()
        {
            InitilizeDisplay();
        }

        private void InitilizeDisplay()
        {
            //Bakground
            this.updDisBrightness.Minimum = 1;
            // With the minimum of 1 above, brightness ranges from 1 to 15 in whole steps.
            this.updDisBrightness.Maximum = 15;
            this.updDisBrightness.Interval = 1;

            //Timout
            this.updDisTimeout.RangeSteps.Add(new UC.NumericUpDownRangeStep() { Min =   5, Max =  60, Step = 5});
            // The timeout moves in steps of 5 from 5 to 60, then in steps of 10 from 70 to 120, so
            // stepping up from 60 lands on 70.
            this.updDisTimeout.RangeSteps.Add(new UC.NumericUpDownRangeStep() { Min =  70, Max = 120, Step = 10});
        }

        #endregion -=[ UC_Parameter ]=-

        #region -=[ MPA221DeviceSettings ]=-

        /// <summary>
        /// Only DISPLAY and LOCK commands refresh this panel.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.DISPLAY:
                    {
                        UpdateDisplay();
                    }
                    break;

                case NETv2Msg.Cmd.LOCK:
                    {
                        UpdateMiscLock();
                        break;
                    }
            }
        }

        protected override void EvidenceChanges()
        {
            // The brightness box is checked against Display.Contrast, the same value that
            // UpdateDisplay loads into it.
            MCommon.DeviceSetting.CheckChanged(this.updDisBrightness, this._proc.Display.Contrast);
            MCommon.DeviceSetting.CheckChanged(this.updDisTimeout, this._proc.Display.Timeout);
            MCommon.DeviceSetting.CheckChanged(this.chkLocked, this._proc.IsPanelLocked);
            base.EvidenceChanges();
        }

        #endregion -=[ MPA221DeviceSettings ]=-

        #region -=[ IUCParameter ]=-

        protected override void UpdateParameters()
        {
            UpdateDisplay();
            UpdateMiscLock();
        }

        #endregion -=[ IUCParameter ]=-

        #region -=[ Update ]=-

        private void UpdateDisplay()
        {
            this.updDisBrightness.Value = this._proc.Display.Contrast;
            this.updDisTimeout.Value = this._proc.Display.Timeout;
        }

        private void UpdateMiscLock()
        {
            MCommon.DeviceSetting.SetValue(this.chkLocked, this._proc.IsPanelLocked);
        }

        #endregion -=[ Update ]=-

        #region -=[ Apply ]=-

        /// <summary>
        /// Returns true when at least one write was sent without throwing. The display write and
        /// the lock write sit in separate try blocks, so a failed display write still lets the lock
        /// write run.
        /// </summary>
        public override bool Apply()
        {
            bool _applyOk = false;

            string _message = string.Empty;

            try
            {
                // If either control differs from the device, both values are sent in one display
                // command.
                if (this.updDisBrightness.Value != this._proc.Display.Contrast || this.updDisTimeout.Value != this._proc.Display.Timeout)
                {
                    // SendCmd_WriteDisplay takes the timeout first and the brightness second, both
                    // narrowed to byte.
                    this._proc.SendCmd_WriteDisplay((byte)this.updDisTimeout.Value, (byte)this.updDisBrightness.Value.Value);
                    _applyOk = true;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e);
                _message = "Error writing display settings:\n";
                _message += e.Message;
                MyMessageBox.Show(this, _message, MessageBoxButton.OK, MessageBoxImage.Hand);
            } // try...catch

            try
            {
                // The lock is written only when the check box differs from IsPanelLocked.
                if (this.chkLocked.IsChecked.Value != this._proc.IsPanelLocked)
                {
                    this._proc.SendCmd_WriteRemoteLock(this.chkLocked.IsChecked.Value);
                    _applyOk = true;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e);
                _message = "Error writing panel lock settings:\n";
                _message += e.Message;
                MyMessageBox.Show(this, _message, MessageBoxButton.OK, MessageBoxImage.Hand);
            } // try...catch

            return _applyOk;
        }

        #endregion -=[ Apply ]=-
    }
}
