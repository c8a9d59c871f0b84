/*
 * Shows live readings as read-only text: forward power, external DC voltage, supply voltage and
 * current, and temperature. Power is refreshed from device status messages in
 * _OnDeviceDataChanged. The other four follow PropertyChanged events from both the processor and
 * transmitter parameter sets. UpdateParameters redraws all five. AttachEvents and DetachEvents
 * must be called in pairs so both collections are hooked and unhooked together.
 */
using SeldeVo;
using SeldeVo.DataList;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using System;
using System.ComponentModel;

namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    public partial class ParamDiagnostic : RPU500DeviceSettings
    {
        public ParamDiagnostic()
        {
            this.InitializeComponent();
        }

        protected override void IntilizeControls()
        {

        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;

            foreach (var param in _transmitter.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;

            foreach (var param in _transmitter.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        protected override void UpdateParameters()
        {
            UpdatePower();
            UpdateVext();
            UpdateVdd();
            UpdateIdd();
            UpdateTemperature();
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            switch (e.Group)
            {
                case 0:
                    // Only group 0 status messages, plain or extended, redraw the power value;
                    // other commands and groups are ignored.
                    switch ((NETv21Msg.Command)e.Command)
                    {
                        case NETv21Msg.Command.System_Status_Ext:
                        case NETv21Msg.Command.System_Status:
                            UpdatePower();
                            break;
                    }
                    break;
            }
        }

        void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }

            Parameter param = sender as Parameter;

            // Handlers sit on both parameter sets and the match uses only domain 0 and the ID, so
            // a matching ID from either set triggers the refresh; each Update method then reads
            // its own set.
            if (param != null && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case SeldeVo.RPU500.DataId.UserBasic.DC_EXT: UpdateVext(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.FIN_VOLT: UpdateVdd(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.FIN_CURR: UpdateIdd(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.TEMP: UpdateTemperature(); break;
                }
            }
        }

        void UpdatePower()
        {
            txtPower.Text = string.Format("{0} mW", _transmitter.Status.PowerForward);
        }

        void UpdateVext()
        {
            // Without external DC the field shows "-" instead of the stored value.
            if (_proc.Status.ExtDcPresent)
            {
                var param = (IntParameter)_transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.DC_EXT];
                double vBatt = param.Value;

                // The raw value is divided by 1000 and shown with two decimals, e.g. 12340 becomes
                // "12.34 V".
                txtVext.Text = string.Format("{0:F2} V", Math.Round(vBatt / 1000, 2));
            }
            else
                txtVext.Text = "-";
        }

        void UpdateVdd()
        {
            var param = (IntParameter)_transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.FIN_VOLT];
            double vDd = param.Value;

            txtVdd.Text = string.Format("{0:F2} V", Math.Round(vDd / 1000, 2));
        }

        void UpdateIdd()
        {
            var param = (IntParameter)_transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.FIN_CURR];
            double iDd = param.Value;

            // Current is shown as the raw value, with no scaling.
            txtIdd.Text = string.Format("{0} mA", iDd);
        }

        void UpdateTemperature()
        {
            // Temperature is the only reading taken from the processor set instead of the
            // transmitter set.
            var param = (IntParameter)_proc.Parameters[SeldeVo.RPU500.DataId.UserBasic.TEMP];
            int temp = (int)param.Value;

            txtTemperature.Text = string.Format("{0} °C", temp);
        }


    }
}
