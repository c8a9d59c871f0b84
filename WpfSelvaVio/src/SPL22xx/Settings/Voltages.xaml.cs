/*
 * Read-only page showing three supply voltages held in processor parameters 1032, 1033 and 1034.
 * Change events for those IDs and UpdateParameters both redraw all three fields through SetVolt,
 * which turns the raw values into volts with two decimals.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using SeldeVo.DataList;
using SeldeVo.SPL22xx;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.SPL22xx.Settings {
    /// <summary>
    /// Interaktionslogik für Voltages.xaml
    /// </summary>
    public partial class Voltages : SPL22xxDeviceSettings {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public Voltages() {
            InitializeComponent();
        }

        protected override void IntilizeControls() {
            DeviceSetting.InitializeLabel(lblMain5VA, _proc.Parameters[1032], true);
            DeviceSetting.InitializeLabel(lblMain5VB, _proc.Parameters[1033], true);
            DeviceSetting.InitializeLabel(lblMain12V, _proc.Parameters[1034], true);
        }

        /// <summary>
        /// AttachEvents
        /// </summary>
        public override void AttachEvents() {
            base.AttachEvents();
            // Subscribes to all processor parameters; the switch keeps only the three voltage IDs,
            // and DetachEvents removes the handlers again.
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        /// <summary>
        /// DetachEvents
        /// </summary>
        public override void DetachEvents() {
            base.DetachEvents();
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        /// <summary>
        /// Event handler for the processor parameters
        /// </summary>
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // The handler reruns itself synchronously on the UI thread when an event arrives from
            // another thread, because it writes to text blocks.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.Invoke((Action)(() => Parameter_ValueChanged(sender, e)));
                return;
            }

            Parameter param = sender as Parameter;
            if (param != null) {
                switch (param.ID) {
                    // A change to any one voltage redraws all three fields.
                    case 1032:
                    case 1033:
                    case 1034:
                        UpdateMainVolt();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// A full refresh has only the voltages to redraw.
        /// </summary>
        protected override void UpdateParameters() {
            UpdateMainVolt();
        }

        private void UpdateMainVolt() {
            // Each parameter is read as an IntParameter, so a raw 12034 shows as 12.03 V.
            SetVolt(txtMain5VA, _proc.Parameters[1032]);
            SetVolt(txtMain5VB, _proc.Parameters[1033]);
            SetVolt(txtMain12V, _proc.Parameters[1034]);
        }
    }
}
