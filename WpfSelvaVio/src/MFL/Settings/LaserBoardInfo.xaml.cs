/*
 * Shows the laser board of this page's optical channel: its model, serial, work time and the
 * calibration limits stored for its laser. The fields that apply depend on whether the channel
 * receives or transmits. A receive channel shows optical power range, wavelength and gain. A
 * transmit channel shows current limits, a single optical power and wavelength. Fields that do not
 * apply to the channel type show "-".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SeldeVo.MFL;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for LaserBoardInfo.xaml
    /// </summary>
    public partial class LaserBoardInfo : MFLDeviceSettings
    {
        public LaserBoardInfo()
        {
            InitializeComponent();
            // Passes this page's root grid to the base class.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Laser Board ID
            txtId.Text = _opticalChannel.ID.Model;

            // Board serial number 
            txtSerial.Text = _opticalChannel.Serial.Value;

            // LifeTime
            txtLifeTime.Text = String.Format("{0}d {1}h {2}min", 
                                                    _opticalChannel.WorkTime.Days, 
                                                    _opticalChannel.WorkTime.Hours,
                                                    _opticalChannel.WorkTime.Minutes);

            // Only RX and TX are handled; for any other type the four calibration fields keep
            // their XAML content.
            switch( _opticalChannel.Type)
            {
                case ChType.RX:
                {
                    // For an RX channel the Laser object must be an RxLaserCalData; the explicit
                    // cast throws InvalidCastException otherwise.
                    var laserData = (OptChRx.RxLaserCalData)_opticalChannel.Laser;

                    // Laser Current Limits
                    txtCurrentLimits.Text = "-";

                    // Optical Power Limits
                    txtOpticalPower.Text = String.Format(   "{0} : {1} mW",
                                                            laserData.RxOpticalPwrMin,
                                                            laserData.RxOpticalPwrMax );
                    
                    // Wavelength
                    txtWavelength.Text = String.Format( "{0} nm",
                                                        laserData.WaveLength);

                    // Offset - Gain
                    txtOffsetGain.Text= String.Format(  "{0} dB",
                                                         laserData.Gain);
                }
                // For example, RxOpticalPwrMin 0.1 and RxOpticalPwrMax 2 give "0.1 : 2 mW", and a
                // gain of 3 gives "3 dB".
                break;

                case ChType.TX:
                {
                    // For a TX channel the Laser object must be a TxLaserCalData, because the cast
                    // is explicit.
                    var laserData = (OptChTx.TxLaserCalData)_opticalChannel.Laser;

                    // Laser Current Limits
                    txtCurrentLimits.Text = String.Format(   "{0} : {1} mA",
                                                            laserData.CurrentMin,
                                                            laserData.CurrentMax );

                    // Optical Power Limits
                    txtOpticalPower.Text = String.Format(   "{0} mW",
                                                            laserData.OpticalPower );

                    // Wavelength
                    txtWavelength.Text = String.Format( "{0} nm",
                                                        laserData.WaveLength);

                    // Offset - Gain
                    txtOffsetGain.Text= "-";
                }
                // For example, CurrentMin 20 and CurrentMax 80 give "20 : 80 mA"; the gain field
                // shows "-" because it is filled only for receivers.
                break;   

            }
        }

    }
}
