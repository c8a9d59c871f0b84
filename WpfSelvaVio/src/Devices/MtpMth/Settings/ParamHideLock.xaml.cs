/*
 * Shows and edits which device menus are locked and which are hidden, using one checkbox per menu
 * id in each of two maps. UpdateLocked and UpdateHidden copy the per-id flags from _advanceProc's
 * MenuLocked and MenuHidden into the checkboxes. EvidenceChanges marks the ones that differ, and
 * Apply rebuilds both flag sets from the checkboxes and sends each set that changed. Each of these
 * steps does nothing when _advanceProc is null.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo.MtpMth.Data;
using Wpf_SelvaVio.Plugin;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Devices.MtpMth.Settings
{
    /// <summary>
    /// Interaction logic for ParamHideLock.xaml
    /// </summary>
    public partial class ParamHideLock : MtpMthDeviceSettings
    {
        /// <summary>
        /// Maps each menu id to its lock checkbox. Preset maps to null because it has no lock
        /// control, and every loop skips null entries.
        /// </summary>
        private Dictionary<MenuSettings.Id, CheckBox> _lockControls;
        private Dictionary<MenuSettings.Id, CheckBox> _hideControls;

        public ParamHideLock() : base()
        {
            InitializeComponent();

            _gridMain = gridMain;

            // Both maps need a key for every id from Tuning to LedLight, because the loops below
            // step through that range and index the maps directly. A missing id would throw
            // KeyNotFoundException.
            _hideControls = new Dictionary<MenuSettings.Id, CheckBox>();
            _hideControls.Add(MenuSettings.Id.Tuning, chkHideTuning);
            _hideControls.Add(MenuSettings.Id.Audio, chkHideAudio);
            _hideControls.Add(MenuSettings.Id.RfPower, chkHideRfPower);
            _hideControls.Add(MenuSettings.Id.Battery, chkHideBattery);
            _hideControls.Add(MenuSettings.Id.Mic, chkHideMic);
            _hideControls.Add(MenuSettings.Id.LedMode, chkHideLedMode);
            _hideControls.Add(MenuSettings.Id.Preset, chkHidePreset);
            _hideControls.Add(MenuSettings.Id.Lpf, chkHideLpf);
            _hideControls.Add(MenuSettings.Id.Compander, chkHideCompander);
            _hideControls.Add(MenuSettings.Id.Hpf, chkHideHpf);
            _hideControls.Add(MenuSettings.Id.Limiter, chkHideLimiter);
            _hideControls.Add(MenuSettings.Id.SignalPhase, chkHideSignalPhase);
            _hideControls.Add(MenuSettings.Id.Ptt, chkHidePtt);
            _hideControls.Add(MenuSettings.Id.LedLight, chkHideLedIntensity);

            _lockControls = new Dictionary<MenuSettings.Id, CheckBox>();
            _lockControls.Add(MenuSettings.Id.Tuning, chkLockTuning);
            _lockControls.Add(MenuSettings.Id.Audio, chkLockAudio);
            _lockControls.Add(MenuSettings.Id.RfPower, chkLockRfPower);
            _lockControls.Add(MenuSettings.Id.Battery, chkLockBattery);
            _lockControls.Add(MenuSettings.Id.Mic, chkLockMic);
            _lockControls.Add(MenuSettings.Id.LedMode, chkLockLedMode);
            _lockControls.Add(MenuSettings.Id.Preset, null);
            _lockControls.Add(MenuSettings.Id.Lpf, chkLockLpf);
            _lockControls.Add(MenuSettings.Id.Compander, chkLockCompander);
            _lockControls.Add(MenuSettings.Id.Hpf, chkLockHpf);
            _lockControls.Add(MenuSettings.Id.Limiter, chkLockLimiter);
            _lockControls.Add(MenuSettings.Id.SignalPhase, chkLockSignalPhase);
            _lockControls.Add(MenuSettings.Id.Ptt, chkLockPtt);
            _lockControls.Add(MenuSettings.Id.LedLight, chkLockLedIntensity);
        }

        /// <summary>
        /// The checkboxes are declared in the markup, so there are no choices to build here.
        /// </summary>
        protected override void IntilizeControls()
        {

        }

        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        /// <summary>
        /// LOCK_RD and HIDDEN_RD replies each refresh only their own set of checkboxes; other
        /// commands are ignored.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            switch (e.Command)
            {
                case (byte)Norberio.Protocol.NETv1Msg.Cmd.LOCK_RD:
                    this.UpdateLocked();
                    break;
                case (byte)Norberio.Protocol.NETv1Msg.Cmd.HIDDEN_RD:
                    this.UpdateHidden();
                    break;
            }
        }

        protected override void UpdateParameters()
        {
            UpdateLocked();
            UpdateHidden();
        }

        protected override void EvidenceChanges()
        {
            if (_advanceProc != null)
            {
                // Steps the enum by one from Tuning through LedLight inclusive, so every id value
                // in that range is visited.
                for (MenuSettings.Id id = MenuSettings.Id.Tuning; id <= MenuSettings.Id.LedLight; id += 1)
                {
                    if (_lockControls[id] != null)
                    {
                        DeviceSetting.CheckChanged(_lockControls[id], _advanceProc.MenuLocked.IsMenuSet(id));
                    }
                    if (_hideControls[id] != null)
                    {
                        DeviceSetting.CheckChanged(_hideControls[id], _advanceProc.MenuHidden.IsMenuSet(id));
                    }
                }
            }
        }

        private void UpdateLocked()
        {
            if (_advanceProc != null)
            {
                for (MenuSettings.Id id = MenuSettings.Id.Tuning; id <= MenuSettings.Id.LedLight; id += 1)
                {
                    if (_lockControls[id] != null)
                    {
                        DeviceSetting.SetValue(_lockControls[id], _advanceProc.MenuLocked.IsMenuSet(id));
                    }
                }
            }
        }

        private void UpdateHidden()
        {
            if (_advanceProc != null)
            {
                for (MenuSettings.Id id = MenuSettings.Id.Tuning; id <= MenuSettings.Id.LedLight; id += 1)
                {
                    if (_hideControls[id] != null)
                    {
                        DeviceSetting.SetValue(_hideControls[id], _advanceProc.MenuHidden.IsMenuSet(id));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when either write was sent. With no _advanceProc, nothing is sent and the
        /// result is false.
        /// </summary>
        public override bool Apply()
        {
            bool changed = false;

            if (_advanceProc != null)
            {
                // Starting from copies of the current settings keeps flags that have no checkbox,
                // such as the Preset lock, at their device value.
                MenuSettings locks = new MenuSettings(_advanceProc.MenuLocked);
                MenuSettings hides = new MenuSettings(_advanceProc.MenuHidden);

                for (MenuSettings.Id id = MenuSettings.Id.Tuning; id <= MenuSettings.Id.LedLight; id += 1)
                {
                    if (_lockControls[id] != null)
                    {
                        // IsChecked.Value requires the checkbox to be checked or unchecked; a null
                        // state throws InvalidOperationException.
                        locks.SetMenu(id, _lockControls[id].IsChecked.Value);
                    }
                    if (_hideControls[id] != null)
                    {
                        hides.SetMenu(id, _hideControls[id].IsChecked.Value);
                    }
                }

                // A write is sent only when the base or the extended flag word differs. Both words
                // are then sent together as ints.
                if (_advanceProc.MenuLocked.BaseFlags != locks.BaseFlags ||
                    _advanceProc.MenuLocked.ExtendedFlags != locks.ExtendedFlags)
                {
                    _advanceProc.SendCmd_WriteLock((int)locks.BaseFlags, (int)locks.ExtendedFlags);
                    changed = true;
                }

                if (_advanceProc.MenuHidden.BaseFlags != hides.BaseFlags ||
                    _advanceProc.MenuHidden.ExtendedFlags != hides.ExtendedFlags)
                {
                    _proc.SendCmd_WriteHidden((int)hides.BaseFlags, (int)hides.ExtendedFlags);
                    changed = true;
                }
            }

            return changed;
        }
    }
}
