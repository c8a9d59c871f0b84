/*
 * Displays supply measurements for two groups, Rf and Main. Each value has a label set by
 * InitializeLabel and a text box filled by SetVolt, both from parameters 519–526. Only _proc
 * parameters are watched, and a change to any ID in a group refreshes every text box in that
 * group.
 */
using System.Windows;
using System.Windows.Controls;
using SeldeVo.DataList;
using Wpf_SelvaVio.MCR54.View;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    public partial class ParamDiagnostic : MCR54DeviceSettings
    {
        public ParamDiagnostic()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            // Each label uses the same parameter that its matching text box later reads; for
            // example, lblRf1V8 and txtRf1V8 both use 526.
            DeviceSetting.InitializeLabel(lblRf1V8, _proc.Parameters[526], true);
            DeviceSetting.InitializeLabel(lblRf3V3, _proc.Parameters[525], true);
            DeviceSetting.InitializeLabel(lblMainVBat, _proc.Parameters[519], true);
            DeviceSetting.InitializeLabel(lblMain1V1, _proc.Parameters[522], true);
            DeviceSetting.InitializeLabel(lblMain1V8, _proc.Parameters[521], true);
            DeviceSetting.InitializeLabel(lblMain3V3, _proc.Parameters[520], true);
            DeviceSetting.InitializeLabel(lblMainm5V, _proc.Parameters[524], true);
            DeviceSetting.InitializeLabel(lblMain5V, _proc.Parameters[523], true);
        }

        /// <summary>
        /// Unlike the other two pages, this one subscribes only to _proc parameters, so _receiver
        /// changes never reach this handler.
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (!this.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                this.Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }

            Parameter p = sender as Parameter;
            if (p != null && p.DomainId == 0)
            {
                switch (p.ID)
                {
                    // These six IDs share one branch, so a change to any one of 519–524 rewrites
                    // all six Main text boxes.
                    case 519: //_MeasMainVBatt
                    case 520: //_MeasMain3V3
                    case 521: //_MeasMain1V8
                    case 522: //_MeasMain1V1
                    case 523: //_MeasMain5V
                    case 524: //_MeasMainm5V
                        UpdateMainVolt();
                        break;
                    // Likewise, a change to 525 or 526 rewrites both Rf text boxes.
                    case 525: //_MeasRf3V3
                    case 526: //_MeasRf1V8
                        UpdateRfVolt();
                        break;
                }
            }
        }

        /// <summary>
        /// A full refresh that fills all eight text boxes from the current parameter values.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateRfVolt();
            UpdateMainVolt();
        }

        /// <summary>
        /// Each text box is paired with the parameter ID that routes to this method in the handler
        /// (525 and 526).
        /// </summary>
        void UpdateRfVolt()
        {
            SetVolt(txtRf1V8, _proc.Parameters[526]);
            SetVolt(txtRf3V3, _proc.Parameters[525]);
        }

        void UpdateMainVolt()
        {
            SetVolt(txtMainVBat, _proc.Parameters[519]);
            SetVolt(txtMain1V1, _proc.Parameters[522]);
            SetVolt(txtMain1V8, _proc.Parameters[521]);
            SetVolt(txtMain3V3, _proc.Parameters[520]);
            SetVolt(txtMainm5V, _proc.Parameters[524]);
            SetVolt(txtMain5V, _proc.Parameters[523]);
        }
    }
}
