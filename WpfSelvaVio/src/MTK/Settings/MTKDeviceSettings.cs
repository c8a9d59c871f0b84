using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo.MTK952;
using SeldeVo.MTK952.Preset;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MTK.Settings
{
    /// <summary>
    /// Base for the MTK952 settings pages; caches the FSProc processor, whose events reach the
    /// page's _OnDeviceDataChanged, and the transmitter of the page's channel (ChIndex).
    /// </summary>
    public abstract class MTKDeviceSettings : DeviceSetting
    {
        protected FSProc _proc;
        protected RfTx _tx;
        private readonly List<Control> _masterEnabledControls = new List<Control>();
        private readonly HashSet<Control> _lockedControls = new HashSet<Control>();

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as FSProc;
            ExceptionHandler.Assert(_proc != null, "");
            _tx = ((MTK952)_device).GetTransmitter((FSProc.TX)ChIndex);
        }

        /// <summary>
        /// A control that may change a setting only while the page's transmitter is master.
        /// </summary>
        protected void AddMasterEnabledControl(Control control)
        {
            _masterEnabledControls.Add(control);
            control.IsEnabled = _tx.IsMasterMode;
        }

        /// <summary>
        /// Enables the master-enabled controls while the transmitter is master, except those a
        /// loaded preset locks.
        /// </summary>
        protected void UpdateMasterEnabledControls()
        {
            foreach (Control control in _masterEnabledControls)
                control.IsEnabled = _tx.IsMasterMode && !_lockedControls.Contains(control);
        }

        /// <summary>
        /// Shows whether the loaded preset (or the mode) locks param and disables its controls
        /// while locked; null controls are skipped.
        /// </summary>
        protected void UpdatePresetLockParameter(Wpf_SelvaVio.Lock lockControl, LoadLockParam param, params Control[] controls)
        {
            lockControl.IsLocked = UpdatePresetLock(param, controls);
        }

        protected void UpdatePresetLockParameter(Lock lockControl, LoadLockParam param, params Control[] controls)
        {
            lockControl.IsLocked = UpdatePresetLock(param, controls);
        }

        private bool UpdatePresetLock(LoadLockParam param, Control[] controls)
        {
            bool locked = _tx.IsParamLocked(param);
            foreach (Control control in controls)
            {
                if (control == null)
                    continue;
                if (locked)
                    _lockedControls.Add(control);
                else
                    _lockedControls.Remove(control);
                control.IsEnabled = !locked && (_tx.IsMasterMode || !_masterEnabledControls.Contains(control));
            }
            return locked;
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }
    }
}
