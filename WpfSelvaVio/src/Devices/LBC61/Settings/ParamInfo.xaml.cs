/*
 * Shows identity data for an LBC61: serial, firmware and bootloader versions, hardware option,
 * hardware revision and temperature. Where the processor supports Ethernet settings, it also lets
 * the user view and edit DHCP, static IP and subnet mask. IntilizeControls fills the fixed fields
 * and decides whether the Ethernet group is shown and editable. Parameter change events and device
 * data messages then go through the Update methods. EvidenceChanges compares the boxes with the
 * device values, and Apply sends only the addresses that differ, and only when editing is allowed.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;

using Brarolio.Core.DataList;

using SeldeVo;
using SeldeVo.Extensions;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv21Msg;

using Wpf_SelvaVio.Plugin;

using UserId = SeldeVo.LBC61.DataId.UserBasic.UserId;

namespace Wpf_SelvaVio.Devices.LBC61.Settings
{
    /// <summary>
    /// Логика взаимодействия для ParamInfo.xaml
    /// </summary>
    public partial class ParamInfo : LBC61DeviceSettings
    {
        #region Переменные

        /// <summary>
        /// Set in IntilizeControls, and true only when the device connection's logical port is
        /// SiUSB. It stays false when Ethernet settings are unsupported or the device is not an
        /// IDeviceConnection, and Apply writes nothing while it is false.
        /// </summary>
        bool _ethSettingsEditable;

        #endregion

        #region Конструктор

        public ParamInfo()
        {
            InitializeComponent();
        }

        #endregion

        #region Вспомогательные функции

        /// <summary>
        /// Fills the fixed identity fields. It then either loads the Ethernet controls or collapses
        /// their group box when the processor reports no Ethernet support.
        /// </summary>
        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);
            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblBootVersion.Text = Formatter.Version(_device.BootloaderVer);
            lblMainOpt.Text = Formatter.HwOption(_device);
            lblMainHWrev.Text = Formatter.HwRev(_device);

            if (_proc.AreEthSettingsSupported)
            {
                // The MAC parameter is stored as a string without separators and is converted for
                // display.
                txtMacAd.Text = DataConverter.MacFromStringNoSeparators(_proc.Parameters[(uint)UserId.MAC_AD].GetStringValue());
                DeviceSetting.InitializeCheckBox(chkDhcp, _proc.Parameters[(uint)UserId.DHCP]);

                var dev = _device as IDeviceConnection;
                if (dev != null)
                {
                    // Over any port other than SiUSB the Ethernet controls stay visible but are
                    // disabled below, so they can be read but not changed.
                    _ethSettingsEditable = dev.DevConnMgr.ConnectionData.LogicalPort == Norberio.Physical.ConnectionData.LogicPort.SiUSB;
                    if (_ethSettingsEditable == false)
                    {
                        chkDhcp.IsEnabled = false;
                        txtStaticIp.IsEnabled = false;
                        txtSubnetMask.IsEnabled = false;
                    }
                }
            }
            else
                grbEthSettings.Visibility = Visibility.Collapsed;
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // Subscribes to every parameter of the processor, not just the Ethernet ones;
            // Parameter_ValueChanged filters by domain and ID. DetachEvents removes the same
            // handler from the same collection.
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        protected override void UpdateParameters()
        {
            UpdateTemp();
            UpdateDhcp();
            UpdateStaticIp();
            UpdateSubnet();
        }

        /// <summary>
        /// Only the System and DataList groups matter. Extended status and data-list data both
        /// refresh the temperature, which is read from the processor status.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            if (e.Group != (byte)Group.System && e.Group != (byte)Group.DataList)
                return;
            switch ((Command)e.Command)
            {
                case Command.System_Status_Ext:
                case Command.DataList_Data:
                    UpdateTemp();
                    break;
            }
        }

        void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PropertyChanged may be raised off the UI thread. Invoke re-runs this handler
            // synchronously on the dispatcher thread, so the controls are touched only there.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }
            var param = sender as Parameter;
            // Only LBC61 UserBasic parameters are handled, and of those only DHCP, static IP and
            // subnet refresh a control; other IDs are ignored.
            if (param != null && param.DomainId == SeldeVo.LBC61.DataId.UserBasic.DOMAIN_ID)
            {
                switch ((UserId)param.ID)
                {
                    case UserId.DHCP:
                        UpdateDhcp();
                        break;
                    case UserId.STATIC_IP:
                        UpdateStaticIp();
                        break;
                    case UserId.SUB_NET:
                        UpdateSubnet();
                        break;
                }
            }
        }
        #region Updating

        void UpdateTemp()
        {
            txtTemp.Text = Formatter.Temperature(_proc.Status.Temperature);
        }

        void UpdateDhcp()
        {
            // Each Ethernet update is guarded by the support flag, because the Ethernet controls
            // are collapsed and never loaded when support is missing.
            if (_proc.AreEthSettingsSupported)
                DeviceSetting.SetValue(chkDhcp);
        }

        void UpdateStaticIp()
        {
            // The stored address is a 32-bit integer converted to an IP address and shown in
            // string form, the same form Apply compares against.
            if (_proc.AreEthSettingsSupported)
                txtStaticIp.Text = DataConverter.IpFromUint32((uint)_proc.Parameters[(uint)UserId.STATIC_IP].GetInt()).ToString();
        }

        void UpdateSubnet()
        {
            if (_proc.AreEthSettingsSupported)
                txtSubnetMask.Text = DataConverter.IpFromUint32((uint)_proc.Parameters[(uint)UserId.SUB_NET].GetInt()).ToString();
        }

        #endregion

        #region Check Changes

        /// <summary>
        /// Flags controls whose content differs from the device values. The IP boxes are compared
        /// against the stored integers formatted exactly as UpdateStaticIp and UpdateSubnet show
        /// them.
        /// </summary>
        protected override void EvidenceChanges()
        {
            if (_proc.AreEthSettingsSupported)
            {
                DeviceSetting.CheckChanged(chkDhcp);
                DeviceSetting.CheckChanged(txtStaticIp, DataConverter.IpFromUint32((uint)_proc.Parameters[(uint)UserId.STATIC_IP].GetInt()).ToString());
                DeviceSetting.CheckChanged(txtSubnetMask, DataConverter.IpFromUint32((uint)_proc.Parameters[(uint)UserId.SUB_NET].GetInt()).ToString());
            }
        }

        #endregion
        /// <summary>
        /// Применяет чекнутые настройки
        /// </summary>
        /// <returns>ключ принятия обработки</returns>
        public override bool Apply()
        {
            bool result = false;

            // Writes happen only when the device supports Ethernet settings and is connected over
            // SiUSB.
            if (_proc.AreEthSettingsSupported && _ethSettingsEditable)
            {
                // DHCP goes through the shared UpdateParameter call with its checkbox, while the
                // two addresses below are parsed and written directly.
                UpdateParameter(chkDhcp);

                #region static ip
                try
                {
                    // Surrounding spaces are trimmed before parsing. Text that fails to parse
                    // throws, the exception is caught below, and nothing is sent for this field.
                    var ip = IPAddress.Parse(txtStaticIp.Text.Trim());
                    if (ip.ToString() != DataConverter.IpFromUint32((uint)_proc.Parameters[(uint)UserId.STATIC_IP].GetInt()).ToString())
                    {
                        byte[] data = ip.GetAddressBytes();
                        (_device.MainProcessor as IDataListSupported).SendCmd_DataListWriteData(_proc.Parameters[(uint)UserId.STATIC_IP], BitConverter.ToUInt32(data, 0));
                    }
                }
                catch
                {
                }
                #endregion

                #region subnet
                try
                {
                    // The subnet mask follows the same trim, parse, compare and write steps as the
                    // static IP.
                    var ip = IPAddress.Parse(txtSubnetMask.Text.Trim());
                    if (ip.ToString() != DataConverter.IpFromUint32((uint)_proc.Parameters[(uint)UserId.SUB_NET].GetInt()).ToString())
                    {
                        byte[] data = ip.GetAddressBytes();
                        (_device.MainProcessor as IDataListSupported).SendCmd_DataListWriteData(_proc.Parameters[(uint)UserId.SUB_NET], BitConverter.ToUInt32(data, 0));
                    }
                }
                catch
                {
                }
                #endregion
            }

            return result;
        }

        #endregion
    }
}
