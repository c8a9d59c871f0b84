/*
 * Information page for an MRK16 device. It shows serial, version, hardware option and revision,
 * MAC addresses, supported frequency ranges and installed auxiliary boards, and it lets the user
 * edit DHCP, static IP and subnet mask. IntilizeControls fills the fixed labels once and decides
 * whether the Ethernet fields can be edited. After AttachEvents, Parameter_ValueChanged keeps the
 * DHCP, IP and mask fields in step with the device parameters. Apply writes the IP and mask only
 * when editing was allowed and the text parses to an address that differs from the device value.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;

using SeldeVo;
using SeldeVo.Extensions;
using Brarolio.Core.DataList;
using SeldeVo.MRK16;
using static SeldeVo.MRK16.DataId;
using Norberio.Physical;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// Interaction logic for ParamInfo.xaml
    /// </summary>
    public partial class ParamInfo : MRK16DeviceSettings
    {
        /// <summary>
        /// Set in IntilizeControls. It stays false unless the device is an IDeviceConnection on the
        /// Ethernet logical port and the processor supports Ethernet settings. While it is false,
        /// Apply writes nothing.
        /// </summary>
        private bool _ethSettingsEditable = false;

        public ParamInfo()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);
            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblMainOpt.Text = Formatter.HwOption(_device);
            lblMainHWrev.Text = Formatter.HwRev(_device);

            // MAC addresses are read once here; the change handler does not refresh them.
            txtMac.Text = _proc.UserParameters[(uint)UserBasic.UserId.MAC_AD].TextValue;
            txtDanteMac1.Text = _proc.UserParameters[(uint)UserBasic.UserId.DANTE1_MAC_AD].TextValue;
            txtDanteMac2.Text = _proc.UserParameters[(uint)UserBasic.UserId.DANTE2_MAC_AD].TextValue;


            if (_device is IDeviceConnection connection)
            {
                _ethSettingsEditable = _proc.AreEthSettingsSupported && connection.DevConnMgr.ConnectionData.LogicalPort == ConnectionData.LogicPort.Ethernet;

                // The controls are disabled rather than hidden, so the current values stay visible
                // when editing is not allowed.
                if (!_ethSettingsEditable)
                {
                    chkDhcp.IsEnabled = false;
                    txtStaticIp.IsEnabled = false;
                    txtSubnetMask.IsEnabled = false;
                }

            }

            DeviceSetting.InitializeCheckBox(chkDhcp, _proc.UserParameters[(uint)UserBasic.UserId.DHCP]);


            // hide parameters not supported in a specific device
            if (!_proc.UserParameters[(uint)UserBasic.UserId.DHCP].IsSupportedByTarget)
            {
                // MinHeight is reset as well, because a nonzero MinHeight would keep the row open
                // even with Height set to 0.
                this.rowDhcp.Height = new GridLength(0);
                this.rowDhcp.MinHeight = 0;
                this.chkDhcp.Visibility = Visibility.Collapsed;
            }

            if (!_proc.UserParameters[(uint)UserBasic.UserId.STATIC_IP].IsSupportedByTarget)
            {
                this.rowStaticIp.Height = new GridLength(0);
                this.rowStaticIp.MinHeight = 0;
                this.txtStaticIp.Visibility = Visibility.Collapsed;
            }

            if (!_proc.UserParameters[(uint)UserBasic.UserId.NETMASK].IsSupportedByTarget)
            {
                this.rowNetMask.Height = new GridLength(0);
                this.rowNetMask.MinHeight = 0;
                this.txtSubnetMask.Visibility = Visibility.Collapsed;
            }


            pnlRange.Children.Clear();
            // Each range's Min and Max are converted from Hz to MHz, and the int cast drops any
            // fractional MHz before formatting.
            foreach (var range in _proc.Config.Ranges)
            {
                pnlRange.Children.Add(new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = Formatter.FreqRange((int)DataConverter.FreqHzToMHz(range.Min), (int)DataConverter.FreqHzToMHz(range.Max), "MHz")
                });
            }


            pnlAuxBoards.Children.Clear();
            // Each detected auxiliary board adds one line, and with none present the panel stays
            // empty.
            if (_proc.Config.ExpBoard != ExpBoardType.None)
                pnlAuxBoards.Children.Add(new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = $"EXP board: {_proc.Config.ExpBoard}"
                });

            if (_proc.Config.IsPoeBoardPresent)
                pnlAuxBoards.Children.Add(new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = "POE board"
                });

            if (_proc.Config.IsSfpBoardPresent)
                pnlAuxBoards.Children.Add(new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = "SFP board"
                });

            if (_proc.Config.IsGpioBoardPresent)
                pnlAuxBoards.Children.Add(new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = "GPIO board"
                });

            if (_proc.Config.IsSABoardPresent)
                pnlAuxBoards.Children.Add(new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = "Spectrum Analyzer board"
                });

        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            foreach (var param in _proc.UserParameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var param in _proc.UserParameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }




        protected override void UpdateParameters()
        {
            UpdateDhcp();
            UpdateStaticIp();
            UpdateSubnet();
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Update of the parameters may be triggered by another thread
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => { Parameter_ValueChanged(sender, e); });
                return;
            }

            // Only the three network parameters in domain 0 are handled; the MAC and identity
            // fields are not refreshed here.
            if (sender is Brarolio.Core.DataList.Parameter param && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case (int)UserBasic.UserId.DHCP:
                        UpdateDhcp();
                        break;
                    case (int)UserBasic.UserId.STATIC_IP:
                        UpdateStaticIp();
                        break;
                    case (int)UserBasic.UserId.NETMASK:
                        UpdateSubnet();
                        break;

                }

            }
        }

        private void UpdateDhcp() { DeviceSetting.SetValue(chkDhcp); }
        /// <summary>
        /// The parameter holds the address as a number read as double. It is cast to uint and
        /// turned into dotted text by IpFromUint32.
        /// </summary>
        private void UpdateStaticIp() { txtStaticIp.Text = DataConverter.IpFromUint32((uint)_proc.UserParameters[(uint)UserBasic.UserId.STATIC_IP].GetDoubleValue()).ToString(); }
        private void UpdateSubnet() { txtSubnetMask.Text = DataConverter.IpFromUint32((uint)_proc.UserParameters[(uint)UserBasic.UserId.NETMASK].GetDoubleValue()).ToString(); }


        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(chkDhcp);
            // The text boxes are compared with the device's current address in the same text form
            // that UpdateStaticIp and UpdateSubnet display.
            DeviceSetting.CheckChanged(txtStaticIp, DataConverter.IpFromUint32((uint)_proc.UserParameters[(uint)UserBasic.UserId.STATIC_IP].GetDoubleValue()).ToString());
            DeviceSetting.CheckChanged(txtSubnetMask, DataConverter.IpFromUint32((uint)_proc.UserParameters[(uint)UserBasic.UserId.NETMASK].GetDoubleValue()).ToString());
        }


        public override bool Apply()
        {
            bool needReboot = false;

            if (_ethSettingsEditable)
            {
                // The DHCP result is not added to needReboot, and nothing else sets it, so Apply
                // returns false.
                UpdateParameter(chkDhcp);


                try
                {
                    // Trim removes surrounding whitespace. Text that does not parse throws, and
                    // the empty catch drops it, leaving the device value unchanged.
                    IPAddress newStaticIp = IPAddress.Parse(txtStaticIp.Text.Trim());

                    if (newStaticIp.ToString() != DataConverter.IpFromUint32((uint)_proc.UserParameters[(uint)UserBasic.UserId.STATIC_IP].GetDoubleValue()).ToString())
                        ((IDataListSupported)_device.MainProcessor).SendCmd_DataListWriteData(_proc.UserParameters[(uint)UserBasic.UserId.STATIC_IP], BitConverter.ToUInt32(newStaticIp.GetAddressBytes(), 0));
                }
                catch { }


                // A separate try block lets the subnet mask be written even when the static IP
                // text was invalid.
                try
                {
                    IPAddress newSubnetMask = IPAddress.Parse(txtSubnetMask.Text.Trim());

                    if (newSubnetMask.ToString() != DataConverter.IpFromUint32((uint)_proc.UserParameters[(uint)UserBasic.UserId.NETMASK].GetDoubleValue()).ToString())
                        ((IDataListSupported)_device.MainProcessor).SendCmd_DataListWriteData(_proc.UserParameters[(uint)UserBasic.UserId.NETMASK], BitConverter.ToUInt32(newSubnetMask.GetAddressBytes(), 0));
                }
                catch { }
            }

            return needReboot;
        }
    }

}
