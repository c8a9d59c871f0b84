/*
 * Shows the static data of the optical channel the base class picked by ChIndex: model, serial,
 * work time, and laser calibration values. The laser fields change meaning with the channel type:
 * a TX channel shows a drive-current range and a single optical power, while an RX channel shows
 * an optical-power range and a gain. All of this is filled once in IntilizeControls rather than on
 * each parameter update.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Wpf_SelvaVio.Plugin;
using static Norberio.Protocol.NETv2Msg;
using SeldeVo.MFLC;
using Norberio.Common;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for LaserBoardInfo.xaml
    /// </summary>
    public partial class LaserBoardInfo : MFLCDeviceSettings
    {
        public LaserBoardInfo()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            txtId.Text = _opticalChannel.ID.Model;
            txtSerial.Text = _opticalChannel.Serial.Value;
            txtLifeTime.Text = string.Format(
                "{0}d {1}h {2}min",
                _opticalChannel.WorkTime.Days,
                _opticalChannel.WorkTime.Hours,
                _opticalChannel.WorkTime.Minutes);
            // A channel type other than TX or RX leaves the four laser text blocks untouched.
            switch (_opticalChannel.Type)
            {
                case ChType.TX:
                    {
                        // The explicit cast relies on a TX channel carrying TxLaserCalData; any
                        // other object here would throw InvalidCastException. For example,
                        // CurrentMin 20 and CurrentMax 80 display as "20 : 80 mA".
                        OptChTx.TxLaserCalData laserData = (OptChTx.TxLaserCalData)_opticalChannel.Laser;
                        txtCurrentLimits.Text = string.Format("{0} : {1} mA",
                                                                      laserData.CurrentMin,
                                                                      laserData.CurrentMax);
                        txtOpticalPower.Text = string.Format("{0} mW", laserData.OpticalPower);
                        txtWavelength.Text = string.Format("{0} nm", laserData.WaveLength);
                        txtOffsetGain.Text = "-";
                    }
                    break;
                case ChType.RX:
                    {
                        // RX has no current limits, so that field shows "-", and the gain fills
                        // the offset/gain field.
                        OptChRx.RxLaserCalData laserData = (OptChRx.RxLaserCalData)_opticalChannel.Laser;
                        txtCurrentLimits.Text = "-";
                        txtOpticalPower.Text = string.Format("{0} : {1} mW",
                                                                      laserData.RxOpticalPwrMin,
                                                                      laserData.RxOpticalPwrMax);
                        txtWavelength.Text = string.Format("{0} nm", laserData.WaveLength);
                        txtOffsetGain.Text = string.Format("{0} dB", laserData.Gain);
                    }
                    break;
            }
        }
    }
}
