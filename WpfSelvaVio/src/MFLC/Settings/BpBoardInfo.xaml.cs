/*
 * Fills a read-only panel with the band-pass filter board details of a transmit optical channel,
 * or shows an error line in their place. The IntilizeControls override reads the channel in
 * _opticalChannel and writes the model, serial, frequency range and filter band into text fields.
 * The constructor hands gridMain to _gridMain, and the comment there marks it as a grid with no
 * Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SeldeVo;
using SeldeVo.MFLC;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv2Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for BpBoardInfo.xaml
    /// </summary>
    public partial class BpBoardInfo : MFLCDeviceSettings
    {
        #region Constructor

        public BpBoardInfo() : base()
        {
            InitializeComponent();

            // Manual Grid with no Apply
            _gridMain = gridMain;
        }
        #endregion

        #region Overriden - Init Display

        protected override void IntilizeControls()
        {
            // Starts true and only turns false once a validated board has been displayed. A
            // receive channel, a missing board or a failed validation therefore all end in the
            // error branch below.
            bool showIsNotPresent = true;
            // Default message for a non-TX channel or an absent board; only the validation-failure
            // branch replaces it.
            string invalidcause = "Not present";

            if (_opticalChannel.Type == ChType.TX)
            {
                OptChTx pxopchtx = _opticalChannel as OptChTx;

                // ne rentre pas si le board n'est pas present.
                if (pxopchtx.IsBPFilterPresent == true)
                {
                    // Board fields are read only after the Info block has passed validation. The
                    // frequency text joins MinFreq and MaxFreq, so 100 and 200 give "100 - 200
                    // MHz".
                    if (pxopchtx.BandPassFilter.Info.Validated == true)
                    {
                        // Model
                        txtId.Text = pxopchtx.BandPassFilter.ID.Model.Trim();
                        // Serial
                        txtSerial.Text = pxopchtx.BandPassFilter.Serial.Value.Trim();
                        // Center Freq
                        txtCenterFreq.Text = String.Format("{0} - {1} MHz", pxopchtx.BandPassFilter.Info.MinFreq, pxopchtx.BandPassFilter.Info.MaxFreq);

                        // Only the TBF04 model shows a bandwidth value, so BandWidth 25 gives "25
                        // MHz"; any other model gets a dash.
                        if (pxopchtx.BandPassFilter.FilterModel == BandPassFilter.Model.TBF04)
                            txtFilterBand.Text = String.Format("{0} MHz", pxopchtx.BandPassFilter.Info.BandWidth);
                        else
                            txtFilterBand.Text = "-"; // Not Implemented as protocol doesn't give this value


                        showIsNotPresent = false;
                    }
                    else
                    {
                        invalidcause = "Board validation error";
                        // Only this case recolours the message, which sets a present but
                        // unvalidated board apart from an absent one.
                        txtErrorInfo.Foreground = Brushes.OrangeRed;
                    }

                }
            }

            // Hides the four value fields so that only the cause text remains; in the valid case
            // their visibility is left untouched.
            if (showIsNotPresent)
            {
                txtErrorInfo.Visibility = Visibility.Visible;
                txtErrorInfo.Text = invalidcause;

                txtId.Visibility = Visibility.Collapsed;
                txtSerial.Visibility = Visibility.Collapsed;
                txtCenterFreq.Visibility = Visibility.Collapsed;
                txtFilterBand.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtErrorInfo.Visibility = Visibility.Collapsed;
            }

        }

        #endregion
    }
}
