/*
 * Fills a read-only information panel once, in IntilizeControls. It writes the serial, the
 * transmitter frequency bands and PLL step, firmware and bootloader versions, and hardware option
 * and revision. It then adds the transmitter options and, when a receiver board is present, that
 * board's revision, bands, PLL step and options. Lists are built by adding one styled TextBlock
 * per entry to a stack panel, and empty sections are hidden by setting their grid row height to
 * zero. No handlers of its own are added and UpdateParameters is empty, so the panel keeps what
 * was written at initialization.
 */
using SeldeVo;
using SeldeVo.DataList;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    /// <summary>
    /// Interaction logic for ParamInfo.xaml
    /// </summary>
    public partial class ParamInfo : RPU500DeviceSettings
    {

        public ParamInfo()
        {
            this.InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);

            // Only the first BandsNum entries of Ranges are shown; each bound is converted to MHz
            // with 3 as the second argument, while the tooltip keeps the raw Hz bounds.
            for (int i = 0; i < _proc.Config.BandsNum; i++)
            {
                TextBlock txtRange = new TextBlock
                {
                    Text = Formatter.FreqRange(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Min, 3),
                                                DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Max, 3), "MHz"),
                    TextAlignment = TextAlignment.Right,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Style = (Style)Application.Current.Resources["DeviceParamValueStyle"],
                    ToolTip = string.Format("Minimum = {0} Hz; Maximum = {1} Hz", _proc.Config.Ranges[i].Min, _proc.Config.Ranges[i].Max),
                };

                stkRanges.Children.Add(txtRange);
            }

            // The kHz conversion gets FrequencyDecimals minus 3 as its second argument, e.g. 6
            // gives 3.
            txtPllStep.Text = string.Format("{0} KHz", DataConverter.FreqHzToKHz(_proc.Config.PllStep, _proc.ChMemValidationData.FrequencyDecimals - 3));

            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblBootVersion.Text = Formatter.Version(_device.BootloaderVer);

            lblMainOpt.Text = Formatter.HwOption(_device);
            lblMainHWrev.Text = Formatter.HwRev(_device);

            // With no transmitter options the row is collapsed to zero height instead of showing
            // an empty list.
            if (_proc.TxOptions.Values.Count > 0)
            {
                foreach (var opt in _proc.TxOptions.Values)
                {
                    stkTxOptions.Children.Add(new TextBlock
                    {
                        Text = opt,
                        TextAlignment = TextAlignment.Right,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness(0d, 2d, 0d, 2d),
                        Style = (Style)Application.Current.Resources["DeviceParamValueStyle"],
                    });
                }
            }
            else
            {
                rowTxOptions.Height = new GridLength(0);
            }

            // Without a receiver board, both the group box and the receiver options row are hidden
            // and none of the receiver fields are filled.
            if (!_proc.Config.IsRxBoardPresent)
            {
                grbRxBoard.Visibility = Visibility.Collapsed;

                rowRxOptions.Height = new GridLength(0);
            }
            else
            {
                txtRxHwRev.Text = Formatter.HwRev(_proc.Receiver.RxBoardId);

                // Mirrors the transmitter band list, using the receiver's own config and
                // validation data.
                for (int i = 0; i < _proc.Receiver.Config.BandsNum; i++)
                {
                    TextBlock txtRange = new TextBlock
                    {
                        Text = Formatter.FreqRange(DataConverter.FreqHzToMHz(_proc.Receiver.Config.Ranges[i].Min, 3),
                                                   DataConverter.FreqHzToMHz(_proc.Receiver.Config.Ranges[i].Max, 3), "MHz"),
                        TextAlignment = TextAlignment.Right,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Style = (Style)Application.Current.Resources["DeviceParamValueStyle"],
                        ToolTip = string.Format("Minimum = {0} Hz; Maximum = {1} Hz", _proc.Receiver.Config.Ranges[i].Min, _proc.Receiver.Config.Ranges[i].Max),
                    };

                    stkRxRanges.Children.Add(txtRange);
                }

                txtRxPllStep.Text = string.Format("{0} KHz",
                    DataConverter.FreqHzToKHz(_proc.Receiver.Config.PllStep,
                    _proc.Receiver.ChMemValidationData.FrequencyDecimals - 3));


                if (_proc.RxOptions.Values.Count > 0)
                {
                    foreach (var opt in _proc.RxOptions.Values)
                    {
                        stkRxOptions.Children.Add(new TextBlock
                        {
                            Text = opt,
                            TextAlignment = TextAlignment.Right,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Top,
                            Margin = new Thickness(0d, 2d, 0d, 2d),
                            Style = (Style)Application.Current.Resources["DeviceParamValueStyle"],
                        });
                    }
                }
                else
                {
                    // The receiver options row is also collapsed here when a board is present but
                    // reports no options.
                    rowRxOptions.Height = new GridLength(0);
                }
            }
        }

        /// <summary>
        /// Only the base handling runs; this panel adds no subscriptions of its own.
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        protected override void UpdateParameters()
        {
        }
    }
}
