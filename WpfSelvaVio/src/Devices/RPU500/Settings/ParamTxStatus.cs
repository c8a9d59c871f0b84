/*
 * Shows transmitter status read-only: target power from TARGET_PWR and, while on air, SWR and
 * forward and reflected power from Status. Target power follows parameter notifications moved onto
 * the UI thread. The power readings refresh on Control-group RfEnable data changes and on the full
 * UpdateParameters refresh.
 */
using System;

using Norberio.Common;

using SeldeVo;
using SeldeVo.DataList;

using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv21Msg;


namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    /// <summary>
    /// Logica di interazione per ParamTxStatus.xaml
    /// </summary>
    public partial class ParamTxStatus : RPU500DeviceSettings
    {
        public ParamTxStatus()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {

        }
        public override void AttachEvents()
        {
            base.AttachEvents();
            // Only transmitter parameters are watched, and of those only TARGET_PWR changes a
            // control.
            foreach (var par in _transmitter.Parameters.Values)
                par.PropertyChanged += Parameter_ValueChanged;
        }
        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var par in _transmitter.Parameters.Values)
                par.PropertyChanged -= Parameter_ValueChanged;
        }
        protected override void UpdateParameters()
        {
            UpdateTargetPower();
            UpdatePower();
        }
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Only Control-group RfEnable data refreshes the readings; other device data is
            // ignored.
            if (e.Group == (byte)Group.Control)
            {
                if (e.Command == (uint)Command.Control_RfEnable ||
                    e.Command == (uint)Command.Control_RfEnable)
                    UpdatePower();
            }
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications from other threads are re-run synchronously on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => { Parameter_ValueChanged(sender, e); }));
                return;
            }
            if (sender is Parameter param && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case SeldeVo.RPU500.DataId.UserBasic.TARGET_PWR: UpdateTargetPower(); break;
                }
            }
        }
        private void UpdateTargetPower()
        {
            // The parameter is cast to IntParameter and truncated to int, e.g. 25.0 shows as "25
            // mW".
            txtTargetPower.Text = string.Format("{0} mW", (int)((IntParameter)_transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.TARGET_PWR]).Value);
        }
        private void UpdatePower()
        {
            // Off air, all three fields show "-". On air, SWR has two decimals, e.g. 1.5 shows as
            // "1.50".
            if (_transmitter.Status.IsOnAir)
            {
                txtSwr.Text = string.Format("{0:F2}", _transmitter.Status.SWR);
                txtFfPower.Text = string.Format("{0} mW", _transmitter.Status.PowerForward);
                txtRevPower.Text = string.Format("{0} mW", _transmitter.Status.PowerReflected);
            }
            else
                txtSwr.Text = txtFfPower.Text = txtRevPower.Text = "-";
        }
    }
}
