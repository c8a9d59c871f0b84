/*
 * Shows the band-pass filter board fitted to a transmit optical channel: its model, serial,
 * frequency range and, for one filter model, its bandwidth. IntilizeControls fills these fields
 * only when the channel is TX, a filter is present and the board reports itself validated. In
 * every other case it hides the detail fields and shows an error text instead, either the default
 * "Not present" or a validation message. The constructor hands the XAML grid to the base class
 * through _gridMain.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeldeVo.MFL;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for BpBoardInfo.xaml
    /// </summary>
    public partial class BpBoardInfo : MFLDeviceSettings
    {
        public BpBoardInfo()
        {
            InitializeComponent();
            // Stores this page's root grid in the base-class field _gridMain.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Despite its name, true means "show the error text"; it is cleared only after a
            // validated board has filled every field.
            bool info = true;
            // This default message covers both a non-TX channel and a TX channel without a filter
            // board.
            string error = "Not present";

            if( _opticalChannel.Type == ChType.TX)
            {
                OptChTx optChTx = _opticalChannel as OptChTx;

                if( optChTx.IsBPFilterPresent)
                {
                    if( optChTx.BandPassFilter.Info.Validated)
                    {
                        // Fill info when filter board is validated
                        txtId.Text = optChTx.BandPassFilter.ID.Model.Trim();
                        txtSerial.Text = optChTx.BandPassFilter.Serial.Value.Trim();
                        txtCenterFreq.Text = String.Format("{0} - {1} MHz", optChTx.BandPassFilter.Info.MinFreq, optChTx.BandPassFilter.Info.MaxFreq);

                        // Only the TBF04 model gets a bandwidth value; any other model shows "-".
                        if( optChTx.BandPassFilter.FilterModel == BandPassFilter.Model.TBF04)
                            txtFilterBand.Text = String.Format("{0} MHz", optChTx.BandPassFilter.Info.BandWidth);
                        else
                            txtFilterBand.Text = "-";

                        info = false;                               
                    }
                    else
                    {
                        error = "Board validation error";
                        // Only the validation case recolours the text; "Not present" keeps the
                        // foreground set in XAML.
                        txtErrorInfo.Foreground = Brushes.OrangeRed;
                    }
                }
            }
        
            if (info)
            {
                txtErrorInfo.Visibility = Visibility.Visible;
                txtErrorInfo.Text = error;

                txtId.Visibility = Visibility.Hidden;
                txtSerial.Visibility = Visibility.Hidden;
                txtCenterFreq.Visibility = Visibility.Hidden;
                txtFilterBand.Visibility = Visibility.Hidden;
            }
            else
            {
                // No problems
                txtErrorInfo.Visibility = Visibility.Hidden;
            }
        }
    }
}
