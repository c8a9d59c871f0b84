/*
 * Settings page for remote LoRa control. It offers one fixed device in a combo box and sends a
 * command when a button whose Tag holds a LoraCmd is clicked. Each command goes out as a two-byte
 * write to the LORA_RMT_MASTER_SEND_CMD user parameter. User-parameter changes are subscribed,
 * moved to the UI thread and filtered to the user domain, but no case acts on them. Apply reports
 * false.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Brarolio.Core.Data;
using Brarolio.Core.DataList;
using SeldeVo.BFLx2;
using Wpf_SelvaVio.Devices.BFLx2;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
    /// <summary>
    /// Логика взаимодействия для ParamRemoteLoraControl.xaml
    /// </summary>
    public partial class ParamRemoteLoraControl : BFLx2DeviceSettings
    {
        public ParamRemoteLoraControl()
        {
            InitializeComponent();

            // Hands the page's main grid to the inherited _gridMain field.
            _gridMain = gridMain;
        }

        #region Overrides

        protected override void IntilizeControls()
        {
            cmbLoraDevice.Items.Add("MTH610 [35100276]");
            // Selects the only entry so that the combo box never starts out empty.
            cmbLoraDevice.SelectedIndex = 0;
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // Subscribes to every user parameter; DetachEvents removes the same handlers after the
            // base class has stopped its background reader.
            foreach (Parameter p in _proc.UserParameters.Values)
                p.PropertyChanged += Parameter_ValueChanged;
        }


        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (Parameter p in _proc.UserParameters.Values)
                p.PropertyChanged -= Parameter_ValueChanged;
        }

        private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Runs the handler again on the UI thread and waits for it to finish.
                Dispatcher.Invoke(() => { Parameter_ValueChanged(sender, e); });
                return;
            }

            if (sender is Parameter param && param.DomainId == (int)DataId.DomainId.USER)
            {
                DataId.UserBasic.UserId userId = (DataId.UserBasic.UserId)param.ID;
                switch (userId)
                {
                }
            }
        }

        protected override void UpdateParameters()
        {
        }

        protected override void EvidenceChanges()
        {
        }

        #endregion

        #region Обраюотчики зазаимодействия с пользователем

        /// <summary>
        /// Apply настроек
        /// </summary>
        public override bool Apply()
        {
            // Always false; commands on this page are sent straight away on click rather than
            // through Apply.
            return false;
        }

        #endregion

        private void SendLoraCommand(byte address, byte command)
        {
            // The payload is the address byte followed by the command byte; for example, address
            // 255 with the button's command gives { 255, command }.
            var value = new[] { address, command };

            _proc.SendCmd_DataListWriteData(_proc.UserParameters[(uint)DataId.UserBasic.UserId.LORA_RMT_MASTER_SEND_CMD], value);
        }

        #region Interface Events

        private void cmbLoraDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicks from anything that is not a Button, or from a button whose Tag is not a
            // LoraCmd, send nothing; every command uses address 255.
            if (sender is Button btn)
                if (btn.Tag is LoraCmd cmd)
                    SendLoraCommand(255, (byte)cmd);
        }
        #endregion
    }
}
