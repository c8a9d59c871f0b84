/*
 * Keeps two preset combo boxes, one for each transmitter, in step with the preset lists held by
 * the processor's preset manager. Each box gets disabled group headers and one selectable item for
 * every valid, visible preset. Each item is tagged with a group prefix plus the preset's list
 * position. The loaded preset of a transmitter is turned into the same kind of tag, so the shown
 * selection, change checks and Apply all compare tags. Incoming PRESET messages either reselect or
 * fully rebuild the boxes, and Apply sends a clear or load command only when a box's tag differs
 * from the loaded one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeldeVo.MTK952;
using static SeldeVo.MTK952.FSProc;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv2Msg;
using MsgCmd = Norberio.Protocol.NETv2Msg.Cmd;
using Type = SeldeVo.MTK952.Preset.Type;

namespace Wpf_SelvaVio.MTK.Settings.NewSettings
{
    /// <summary>
    /// Interaction logic for ParamPreset.xaml.
    /// </summary>
    public partial class ParamPreset : MTKDeviceSettings
    {
        #region constants
        /// <summary>
        /// Tag prefixes: a preset item's tag is a prefix followed by its index, such as "USER3",
        /// while NONE stands alone and marks the unload choice.
        /// </summary>
        private const String PRS_NONE = "NONE";
        private const String PRS_DEFAULT = "DEFAULT";
        private const String PRS_USER = "USER";
        #endregion

        public ParamPreset()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            InitializePreset(cmbTx1Preset);
            InitializePreset(cmbTx2Preset);
        }

        private void InitializePreset(ComboBox control)
        {
            // Clearing first lets this run again after the preset memory changes without
            // duplicating items.
            control.Items.Clear();

            Label lbl = null;

            // DEFAULT
            lbl = new Label
            {
                Content = "Default",
                Foreground = Brushes.White,
                Background = Brushes.Gray,
            };
            // Group headers are disabled so they show as captions but can never become the
            // selection.
            control.Items.Add(new ComboBoxItem
            {
                Content = lbl,
                IsEnabled = false,
            });
            AddPresetItem(control, _proc.PresetMgr.DefaultPrs, PRS_DEFAULT);
            // USER
            lbl = new Label
            {
                Content = "User",
                Foreground = Brushes.White,
                Background = Brushes.Gray,
            };
            control.Items.Add(new ComboBoxItem
            {
                Content = lbl,
                IsEnabled = false,
            });
            AddPresetItem(control, _proc.PresetMgr.UserPrs, PRS_USER);
            // Unload
            lbl = new Label
            {
                Content = "Unload",
                Foreground = Brushes.White,
                Background = Brushes.Gray,
            };
            control.Items.Add(new ComboBoxItem
            {
                Content = lbl,
                IsEnabled = false
            });
            control.Items.Add(new ComboBoxItem
            {
                Content = PRS_NONE,
                Tag = PRS_NONE,
                IsEnabled = true,
            });

            AddMasterEnabledControl(control);
        }

        private void AddPresetItem(ComboBox control, System.Collections.Generic.List<SeldeVo.MTK952.Preset.TxPreset> presets, String name)
        {
            // The index advances for every preset, skipped ones included, so the tag suffix is the
            // position in the full list and matches LoadedPreset.Index; if default preset 0 is
            // invalid and preset 1 is visible, the first item is tagged "DEFAULT1".
            int index = 0;
            foreach(SeldeVo.MTK952.Preset.Preset preset in presets)
            {
                if (preset.IsValid && preset.Header.Flags.IsVisible)
                {
                    String key = String.Format("{0}{1}", name, index);
                    control.Items.Add(new ComboBoxItem
                    {
                        Content = preset.Header.Name.Value,
                        Tag = key,
                        IsEnabled = true
                    });
                }
                index++;
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // PRESET_LOAD means a transmitter changed its loaded preset, so only the selections
            // are refreshed; PRESET_MEM means the stored lists changed, so both boxes are rebuilt
            // before reselecting.
            if (e.Command == (int)MsgCmd.PRESET)
            {
                switch((Norberio.Protocol.NETv2Msg.SubCmd)e.SubCommand)
                {
                    case Norberio.Protocol.NETv2Msg.SubCmd.PRESET_LOAD:
                        UpdateParameters();
                        break;
                    case Norberio.Protocol.NETv2Msg.SubCmd.PRESET_MEM:
                        InitializePreset(cmbTx1Preset);
                        InitializePreset(cmbTx2Preset);
                        UpdateParameters();
                        break;
                }

            }
        }

        protected override void EvidenceChanges()
        {
            // Each box is checked against the tag of the preset its transmitter has loaded.
            Plugin.DeviceSetting.CheckChanged(cmbTx1Preset, GetLoadedPresetFullName(TX.TX0));
            Plugin.DeviceSetting.CheckChanged(cmbTx2Preset, GetLoadedPresetFullName(TX.TX1));
        }

        private string GetLoadedPresetFullName(TX index)
        {
            // NONE is returned when the loaded type is neither Default nor User, the index is past
            // the list end, or that slot is invalid, so the Unload item is matched.
            string loadedPresetName = PRS_NONE;
            RfTx transmitter = ((SeldeVo.MTK952.MTK952)_device).GetTransmitter(index);
            switch (transmitter.LoadedPreset.Type)
            {
                case Type.Default:
                    // The count check runs before the indexer, so an index beyond the list gives
                    // NONE instead of an exception.
                    if (transmitter.LoadedPreset.Index < _proc.PresetMgr.DefaultPrs.Count && _proc.PresetMgr.DefaultPrs[transmitter.LoadedPreset.Index].IsValid)
                    {
                        loadedPresetName = PRS_DEFAULT + transmitter.LoadedPreset.Index.ToString();
                    }
                    break;
                case Type.User:
                    if (transmitter.LoadedPreset.Index < _proc.PresetMgr.UserPrs.Count && _proc.PresetMgr.UserPrs[transmitter.LoadedPreset.Index].IsValid)
                    {
                        loadedPresetName = PRS_USER + transmitter.LoadedPreset.Index.ToString();
                    }
                    break;
            }
            return loadedPresetName;
        }

        protected override void UpdateParameters()
        {
            UpdatePreset(cmbTx1Preset, TX.TX0);
            UpdatePreset(cmbTx2Preset, TX.TX1);
        }

        private void UpdatePreset(ComboBox control, TX index)
        {
            // The loaded preset's tag is the value shown, tying the selection to the same keys
            // that AddPresetItem generated.
            Plugin.DeviceSetting.SetValue(control, GetLoadedPresetFullName(index));
        }

        public override bool Apply()
        {
            bool @ret = false;

            // The non-short-circuit |= runs both transmitters even when the first already returned
            // true; the result is true if either one was sent a command.
            @ret |= ApplyPresetSelection(cmbTx1Preset, TX.TX0);
            @ret |= ApplyPresetSelection(cmbTx2Preset, TX.TX1);

            return @ret;
        }

        private bool ApplyPresetSelection(ComboBox control, TX index)
        {
            bool @ret = false;

            string loadedPresetName = GetLoadedPresetFullName(index);
            RfTx transmitter = ((SeldeVo.MTK952.MTK952)_device).GetTransmitter(index);
            // Nothing is sent when no item is selected or the selection already equals the loaded
            // preset, so applying an unchanged box sends no command.
            if (control.SelectedItem != null && (string)((ComboBoxItem)control.SelectedItem).Tag != loadedPresetName)
            {
                if ((string)((ComboBoxItem)control.SelectedItem).Tag == PRS_NONE)
                {
                    transmitter.SendCmd_ClearPreset();
                    @ret = true;
                }
                else
                {
                    string header = (string)((ComboBoxItem)control.SelectedItem).Tag;
                    // The prefix picks the preset type and the rest of the tag is parsed as the
                    // index: "USER3" becomes "3" after Replace, giving LoadPreset(User, 3). Since
                    // "USER" and "DEFAULT" differ in their first letter, at most one of the two
                    // branches runs.
                    if (header.IndexOf(PRS_USER) == 0)
                    {
                        transmitter.SendCmd_LoadPreset(Type.User, Int32.Parse(header.Replace(PRS_USER, "")));
                        @ret = true;
                    }
                    if (header.IndexOf(PRS_DEFAULT) == 0)
                    {
                        transmitter.SendCmd_LoadPreset(Type.Default, Int32.Parse(header.Replace(PRS_DEFAULT, "")));
                        @ret = true;
                    }
                }
            }

            return @ret;
        }
    }
}
