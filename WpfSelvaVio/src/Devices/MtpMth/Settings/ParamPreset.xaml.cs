/*
 * Lets the user choose a preset for the device to load. The combo box gets one item per entry in
 * _advanceProc.Presets.Data, and its selection follows Presets.Loaded. A data-change event whose
 * command equals PresetNamesCommand rebuilds the list and then reselects the loaded preset. Every
 * preset method does nothing when _advanceProc is null. Apply sends a load command when the chosen
 * index differs from the loaded one or when IsLoaded is true.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SeldeVo.MtpMth;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MtpMth.Settings
{
    /// <summary>
    /// Interaction logic for ParamPreset.xaml
    /// </summary>
    public partial class ParamPreset : MtpMthDeviceSettings
    {
        /// <summary>
        /// Command code compared with DataChangedEventArgs.Command to detect that preset data has
        /// changed.
        /// </summary>
        private const int PresetNamesCommand = 56;

        #region CTR / INT

        public ParamPreset()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        #endregion



        protected override void IntilizeControls()
        {
            InitializePresetNames();
        }

        private void InitializePresetNames()
        {
            if (_advanceProc != null)
            {
                //Initialise items
                cmbPreset.Items.Clear();
                for (int i = 0; i < _advanceProc.Presets.Data.Count; i++)
                {
                    // Tag keeps the preset's index in Data, so the third name gets Tag 2.
                    cmbPreset.Items.Add(new ComboBoxItem() { Content = _advanceProc.Presets.Data[i].Name, Tag = i });
                }
            }
        }

        #region IMPLEMENTATION MtpMthDeviceSettings

        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            if (e.Command == PresetNamesCommand)
            {
                InitializePresetNames();
                // The rebuild drops the old items, so the loaded preset has to be selected again
                // afterwards.
                UpdateLoadedPreset();
            }
        }

        protected override void UpdateParameters()
        {
            UpdateLoadedPreset();
        }

        protected override void EvidenceChanges()
        {
            if (_advanceProc != null)
            {
                DeviceSetting.CheckChanged(cmbPreset, _advanceProc.Presets.Loaded);
            }
        }

        private void UpdateLoadedPreset()
        {
            if (_advanceProc != null)
            {
                DeviceSetting.SetValue(cmbPreset, _advanceProc.Presets.Loaded);
            }
        }

        public override bool Apply()
        {
            bool result = false;
            if (_advanceProc == null)
                return result;

            // c starts at the loaded index, so it keeps that value if TryGetValue leaves it
            // unchanged.
            int c = _advanceProc.Presets.Loaded;
            DeviceSetting.TryGetValue(cmbPreset, ref c);

            // Because of the IsLoaded test, the command can be sent even when the chosen preset is
            // already the loaded one.
            if (c != _advanceProc.Presets.Loaded || IsLoaded)
            {
                _proc.SendCmd_WriteLoadPreset(c);
                result = true;
            }

            return result;
        }

        #endregion
    }
}
