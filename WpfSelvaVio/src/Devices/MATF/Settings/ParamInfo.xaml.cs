/*
 * Fills a MATF device's information page. It shows the serial number and hardware revision, plus a
 * configuration string split into a main field and eight slot fields. It also lists the non-empty
 * board options, the firmware and bootloader versions, and the MAC address when the processor's
 * parent is a device connection. Only the board-info grid is bound reactively, on activation.
 * Everything else is written once in IntilizeControls from the _proc and _device supplied by the
 * settings base class. AttachEvents and DetachEvents only forward to the base, and
 * UpdateParameters does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;
using Wpf_SelvaVio.Devices.MATF.Settings.ViewModels;
using System.Reactive;
using System.Reactive.Disposables;
using Winform = System.Windows.Forms;

using SeldeVo.MATF.Data;
using Norberio.Common.Data;

namespace Wpf_SelvaVio.Devices.MATF.Settings
{
    /// <summary>
    /// Interaction logic for ParamInfo.xaml
    /// </summary>
    public partial class ParamInfo : MATFDeviceSettings, IViewFor<ParamInfoViewModel>
    {
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
           System.Windows.DependencyProperty.Register( nameof(ViewModel), typeof(ParamInfoViewModel), typeof(ReactiveUserControl<ParamInfoViewModel>), new System.Windows.PropertyMetadata(null));
        public ParamInfoViewModel ViewModel
        {
            get { return (ParamInfoViewModel)this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return this.ViewModel; }
            set { this.ViewModel = (ParamInfoViewModel)value; }
        }

        /// <summary>
        /// Slot text blocks in display order, filled in the constructor so IntilizeControls can
        /// index them; index 0 is slot 1.
        /// </summary>
        private TextBlock[] _txtConfig = new TextBlock[8];

        public ParamInfo()
            : base()
        {
            InitializeComponent();

            _txtConfig[0] = txtCfgSlot1;
            _txtConfig[1] = txtCfgSlot2;
            _txtConfig[2] = txtCfgSlot3;
            _txtConfig[3] = txtCfgSlot4;
            _txtConfig[4] = txtCfgSlot5;
            _txtConfig[5] = txtCfgSlot6;
            _txtConfig[6] = txtCfgSlot7;
            _txtConfig[7] = txtCfgSlot8;

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.BoardInfoItems, v => v.dgBoardInfo.ItemsSource)
                    .DisposeWith(d);
            });
        }

        protected override void IntilizeControls()
        {
            ViewModel = new ParamInfoViewModel();
            ViewModel.Initialize(_proc);
            //Main info ------------------------
            lblSerial.Text = Plugin.Formatter.Serial(_device);
            lblMainHWrev.Text = Plugin.Formatter.HwRev(_device);

            //Configuration ------------------------
            string config = ((StringParameter)_proc.Parameters[ParameterId.CONFIG_CONFIG_STR]).Value;

            //set elements
            try
            {
                // Walks both the string and the slots from the end, so the last eight characters
                // go one per slot, with the last character in slot 8. For "ABCDEFGHIJ", slots 1 to
                // 8 get C to J and the main field gets "AB". A string of exactly eight characters
                // leaves the main field empty.
                int k = config.Length - 1;
                // With fewer than eight characters, config[k--] reaches a negative index and
                // throws, as a null string does at config.Length. The empty catch swallows this,
                // so unreached slots and the main field keep their earlier text.
                for(int n = _txtConfig.Length - 1; n >= 0; n--)
                    _txtConfig[n].Text = config[k--].ToString();

                //set main part
                txtCfgMain.Text = config.Substring(0, config.Length - _txtConfig.Length);
            }
            catch  { }//suppress

            //Options
            int count = 0;

            //get options
            for (ParameterId param = ParameterId.MB_OPTION_0; param <= ParameterId.MB_OPTION_9; param++)
            {
                // The loop relies on MB_OPTION_0 to MB_OPTION_9 being consecutive enum values. Null
                // or empty options are skipped and not counted.
                string option = ((StringParameter)_proc.Parameters[param]).Value;

                if (!String.IsNullOrEmpty(option))
                {
                    // Each option is appended in enum order as a right-aligned text block using
                    // the application resource DeviceParamValueStyle.
                    pnlOptions.Children.Add(new TextBlock()
                    {
                        Text = option,
                        TextAlignment = TextAlignment.Right,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Style = (Style)System.Windows.Application.Current.Resources["DeviceParamValueStyle"],
                    });

                    count++;
                }
            }

            // With no non-empty options the heading is collapsed, so no empty options section is
            // shown.
            if (count == 0)
                lblOptions.Visibility = Visibility.Collapsed;

            //versions
            lblVersion.Text = Plugin.Formatter.Version(_device.ProductVer);
            // The Boot0 version comes from the processor, while the product and Boot1 versions
            // come from the device object.
            lblBoot0Version.Text = Plugin.Formatter.Version(_proc.Boot0_Version);
            lblBoot1Version.Text = Plugin.Formatter.Version(_device.BootloaderVer);

            //LAN
            if ((_proc.Parent as SeldeVo.IDeviceConnection) != null)
            {
                // Runs only when the parent is a device connection; otherwise txtMac keeps its
                // text from the XAML.
                var con = _proc.Parent as SeldeVo.IDeviceConnection;
                txtMac.Text = Plugin.Formatter.FormatMacHex(con.ConnectionData.Eth.MAC);
            }
        }

        /// <summary>
        /// Both overrides only forward to the base class.
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();
        }
        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        /// <summary>
        /// Left empty, so the fields written in IntilizeControls are not refreshed here.
        /// </summary>
        protected override void UpdateParameters()
        {

        }

    }
}
