/*
 * Shows live diagnostics for the MPA221 processor: the supply source, the monitored voltages, the
 * currents, a derived power figure and the temperatures. UpdateParameters refreshes every value at
 * once, while _OnDeviceDataChanged refreshes only the boxes tied to the command that changed.
 * Every value is read from the shared _proc set up by the base class. The power figure uses both a
 * current and a voltage, so it is recomputed when either one changes.
 */
using System;

using Norberio.Protocol;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.MPA221.Settings
{
    /// <summary>
    /// Interaction logic for Diagnostic.xaml
    /// </summary>
    public partial class Diagnostic : MPA221DeviceSettings
    {
        #region ctor & dtor

        public Diagnostic()
        {
            InitializeComponent();
        }

        #endregion ctor & dtor

        #region -=[ MPA221DeviceSettings ]=-

        /// <summary>
        /// Commands not listed here leave the display unchanged. STATUS_EXT and PWR_SUPPLY both
        /// affect the supply-source flags. Power follows both V_MONITOR and CURRENT because it
        /// multiplies MainCurrent by P12F, so leaving out either call would show an out-of-date
        /// wattage.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.STATUS_EXT:
                case NETv2Msg.Cmd.PWR_SUPPLY:
                    {
                        UpdateSupplySource();
                    }
                    break;
                case NETv2Msg.Cmd.TEMP:
                    {
                        UpdateTemperatures();
                    }
                    break;

                case NETv2Msg.Cmd.V_MONITOR:
                    {
                        UpdateSupplies();
                        UpdatePower();
                    }
                    break;

                case NETv2Msg.Cmd.CURRENT:
                    {
                        UpdateCurrent();
                        UpdatePower();
                    }
                    break;
            }
        }

        protected override void UpdateParameters()
        {
            UpdateSupplySource();
            UpdateSupplies();
            UpdatePower();
            UpdateCurrent();
            UpdateTemperatures();
        }

        #endregion -=[ MPA221DeviceSettings ]=-

        #region -=[ Update ]=-

        /// <summary>
        /// Builds the source label from the PRI and SEC status flags: both set gives "PRI &amp;
        /// SEC", one set gives that name alone, and neither set leaves the box empty.
        /// </summary>
        private void UpdateSupplySource()
        {
            string _str = string.Empty;
            if (this._proc.Status.PRI)
            {
                _str = "PRI";
                if (this._proc.Status.SEC) _str += " & SEC";
            }
            else if (this._proc.Status.SEC)
            {
                _str += "SEC";
            }

            this.txtSource.Text = _str;
        }

        private void UpdateSupplies()
        {
            this.txtExtDcPri.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.ExtDCPri, 2);
            this.txtExtDcSec.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.ExtDCSec, 2);

            this.txtMain3v3.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.P3v3, 2);
            this.txtMain5v.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.P5, 2);

            this.txtMainRaw12v.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.P12, 2);
            this.txtMain12v.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.P12F, 2);

            this.txtTx1RfAmp.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.P8Tx1, 2);
            this.txtTx2RfAmp.Text = Wpf_SelvaVio.Plugin.Formatter.Voltage(_proc.VoltMonitor.P8Tx2, 2);
        }

        private void UpdatePower()
        {
            // Power is MainCurrent times P12F times 1.25, divided by 1000 and rounded to three
            // decimals; for example, 800 and 12.0 give 800*12*1.25/1000 = 12, shown as "12 W".
            this.txtMainRawPower.Text = string.Format("{0} W", Math.Round((this._proc.Currents.MainCurrent * this._proc.VoltMonitor.P12F * 1.25) / 1000, 3));
        }

        private void UpdateCurrent()
        {
            this.txtMainRawCurrent.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.MainCurrent);

            // The TX1 boxes take drain pairs 1 and 2 and the TX2 boxes take pairs 3 and 4, so the
            // box names restart their numbering for each transmitter.
            this.txtTX1_1A.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_1A);
            this.txtTX1_1B.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_1B);

            this.txtTX1_2A.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_2A);
            this.txtTX1_2B.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_2B);

            this.txtTX2_1A.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_3A);
            this.txtTX2_1B.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_3B);

            this.txtTX2_2A.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_4A);
            this.txtTX2_2B.Text = Wpf_SelvaVio.Plugin.Formatter.Current(_proc.Currents.DRAIN_4B);
        }

        private void UpdateTemperatures()
        {
            // Both readings are cast to int before formatting, so any fractional part is dropped.
            this.txtTempMicro.Text = Wpf_SelvaVio.Plugin.Formatter.Temperature((int)_proc.DeviceTemp.Micro);
            this.txtTempRfAmp.Text = Wpf_SelvaVio.Plugin.Formatter.Temperature((int)_proc.DeviceTemp.RfAmplifier);
        }

        #endregion -=[ Update ]=-
    }
}
