/*
 * Settings for a device reached through a power-line master: a DeviceShowInfo passed as
 * InitParameter picks an input and an index, InitDevice replaces the master with that sub-device
 * and keeps its processor, and the event methods hook that processor. InitParameter must be set
 * before InitDevice runs.
 */
using System.Windows;
using SeldeVo;
using static Norberio.Protocol.Msg;
using Norberio.Physical;
using SeldeVo.xFA;


namespace Wpf_SelvaVio.xFA.Settings
{
    //----------
    public class DeviceShowInfo
    {
        /// <summary>
        /// Used with Index to look up the device in the master's PowerLineDevices, first by input
        /// and then by index.
        /// </summary>
        public int Input;
        public int Index;
    }

    //----------
    public class xFADeviceSettings : Plugin.DeviceSetting
    {
        protected TIProc _proc;
        protected DeviceShowInfo _deviceInfo;

        //--- used to intialize the Device Object in the base class
        protected override void InitDevice()
        {
            ExceptionHandler.Assert(_deviceInfo != null, "");

            if (_device.MainProcessor is IPowerLineDevMaster)
            {
                var mstr = _device.MainProcessor as IPowerLineDevMaster;
                // Example: Input 1 and Index 3 select PowerLineDevices[1][3], and that device's
                // processor becomes _proc.
                _device = mstr.PowerLineDevices[_deviceInfo.Input][_deviceInfo.Index];
                _proc = _device.MainProcessor as TIProc;
            }

            ExceptionHandler.Assert(_proc != null, "");
        }

        public override object InitParameter
        {
            set 
            {
                ExceptionHandler.Assert(value is DeviceShowInfo, "");
                ExceptionHandler.Assert(value != null, "");

                _deviceInfo = (DeviceShowInfo)value;
            }
        }

        //---
        public override void AttachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        //---
        public override void DetachEvents()
        {
            if (_device != null)
            {
                // Removes the same handlers that AttachEvents added, so calls made in pairs leave
                // no subscription behind.
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }

        //---
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }
    }
}
