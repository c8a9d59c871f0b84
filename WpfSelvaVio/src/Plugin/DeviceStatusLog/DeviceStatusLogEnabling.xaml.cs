/*
 * A checkbox that turns status logging on or off for one channel. InitDevice takes channel ChIndex
 * from the main processor as an IStatusLoggerChannel. Refresh and change highlighting compare the
 * checkbox with the channel's IsLoggerStatusActive. Apply writes the checkbox state straight back
 * to that flag.
 */
using System.Windows.Controls;
using System.Windows;
using SeldeVo;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Plugin.DeviceStatusLog
{
    /// <summary>
    /// Logica di interazione per DeviceStatusLogEnabling.xaml
    /// </summary>
    public partial class DeviceStatusLogEnabling : DeviceSetting
    {
        #region Properties

        public IStatusLoggerChannel LoggerChannel
        { get; set; }

        #endregion
        #region Constructors

        public DeviceStatusLogEnabling()
        {
            InitializeComponent();

            _gridMain = gridMain;

            // Makes the panel its own binding source, so XAML bindings can reach LoggerChannel.
            this.DataContext = this;
        }

        #endregion

        #region Overrides

        protected override void IntilizeControls()
        { }

        public override void AttachEvents()
        { }

        public override void DetachEvents()
        {
        }

        /// <summary>
        /// ChIndex picks which of the main processor's channels this panel controls.
        /// </summary>
        protected override void InitDevice()
        { LoggerChannel = _device.MainProcessor.Channels[ChIndex] as IStatusLoggerChannel; }

        protected override void UpdateParameters()
        {
            UpdateCommEn();
        }

        private void UpdateCommEn()
        {
            SetValue(chkLogEn, LoggerChannel.IsLoggerStatusActive);
        }

        protected override void EvidenceChanges()
        {
            base.EvidenceChanges();

            CheckChanged(chkLogEn, LoggerChannel.IsLoggerStatusActive);
        }

        public override bool Apply()
        {
            // Apply assigns the flag on the channel object directly and sends no separate command
            // from here.
            LoggerChannel.IsLoggerStatusActive = chkLogEn.IsChecked.Value;

            return false;
        }

        #endregion
    }
}
