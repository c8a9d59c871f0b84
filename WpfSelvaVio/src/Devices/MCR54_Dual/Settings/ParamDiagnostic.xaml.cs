/*
 * Shows the processor's supply voltage readings: two RF rails (parameters 525 and 526) and six
 * main rails (519 to 524). IntilizeControls prepares the labels once. After that, a change to any
 * of these user-domain parameters refreshes its whole group of text fields on the UI thread, and
 * UpdateParameters refreshes both groups. Only processor parameters are subscribed, not receiver
 * ones.
 */
using System.Windows.Controls;
using SeldeVo.DataList;
using SeldeVo.MCR54_Dual;

using static Wpf_SelvaVio.Plugin.DeviceSetting;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
	/// <summary>
	/// Interaktionslogik für ParamAudioDiagnostic.xaml
	/// </summary>
	public partial class ParamDiagnostic : MCR54DualDeviceSettings
    {
        public ParamDiagnostic() : base()
        {
            InitializeComponent();            
		}

        #region Parameter+Events

        protected override void IntilizeControls()
        {
            // Each label is set up from the same parameter whose value the text field beside it
            // shows; for example, lblRf1V8 and txtRf1V8 both use 526.
            InitializeLabel(lblRf1V8, _proc.Parameters[526], true);
            InitializeLabel(lblRf3V3, _proc.Parameters[525], true);
            InitializeLabel(lblMainVBat, _proc.Parameters[519], true);
            InitializeLabel(lblMain1V1, _proc.Parameters[522], true);
            InitializeLabel(lblMain1V8, _proc.Parameters[521], true);
            InitializeLabel(lblMain3V3, _proc.Parameters[520], true);
            InitializeLabel(lblMainm5V, _proc.Parameters[524], true);
            InitializeLabel(lblMain5V, _proc.Parameters[523], true);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            // AttachEvents and DetachEvents walk the same collection, so every handler added here
            // is removed again.
            foreach (Parameter x in _proc.Parameters.Values)
            {
                x.PropertyChanged += Parameter_ValueChanged;
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (Parameter x in _proc.Parameters.Values)
            {
                x.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Marshals calls from other threads onto the dispatcher; Invoke waits for the rerun to
            // finish.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    Parameter_ValueChanged(sender, e);
                });
                return;
            }

            if (sender is Parameter par)
            {
                // Parameters outside the user domain are ignored, even when their ID matches a
                // voltage ID below.
                if (par.DomainId != DataId.UserBasic.DOMAIN_ID) return;
                // A change to any one rail redraws every field of its group; for example, ID 521
                // updates all six main fields.
                switch (par.ID)
                {
                    case 519:
                    case 520:
                    case 521:
                    case 522:
                    case 523:
                    case 524:
                        UpdateMainVolt();
                        break;

                    case 525:
                    case 526:
                        UpdateRfVolt();
                        break;
                }
            }
        }

        protected override void UpdateParameters()
        {
            UpdateRfVolt();
            UpdateMainVolt();
        }

        private void UpdateRfVolt()
        {
            SetVolt(txtRf1V8, _proc.Parameters[526]);
            SetVolt(txtRf3V3, _proc.Parameters[525]);
        }

        private void UpdateMainVolt()
        {
            // The order of SetVolt calls follows the layout, not the parameter IDs; each field is
            // paired with the same ID as its label.
            SetVolt(txtMainVBat, _proc.Parameters[519]);
            SetVolt(txtMain1V1, _proc.Parameters[522]);
            SetVolt(txtMain1V8, _proc.Parameters[521]);
            SetVolt(txtMain3V3, _proc.Parameters[520]);
            SetVolt(txtMainm5V, _proc.Parameters[524]);
            SetVolt(txtMain5V, _proc.Parameters[523]);
        }
        #endregion
    }
}
