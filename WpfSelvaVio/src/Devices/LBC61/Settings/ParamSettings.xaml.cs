/*
 * Lets the user view and edit the LBC61's name, held in parameter 0 of the processor's UserBasic
 * domain. IntilizeControls caps the text length and binds the box to that parameter, and change
 * events refresh it on the UI thread. EvidenceChanges flags edits, and Apply writes the name
 * through the shared UpdateParameter helper.
 */
using System.Windows.Controls;

using Brarolio.Core.DataList;

using SeldeVo.LBC61;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv21Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.LBC61.Settings
{
    /// <summary>
    /// Логика взаимодействия для ParamSettings.xaml
    /// </summary>
    public partial class ParamSettings : LBC61DeviceSettings
    {
        #region Конструктор

        public ParamSettings()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        #endregion

        #region Вспомогательные функции

        protected override void IntilizeControls()
        {
            // The maximum length comes from the size of the processor's Name field, so typing
            // stops at that many characters.
            txtName.MaxLength = _proc.Name.Size;
            this.InitializeTextBox(txtName, _proc.Parameters[0]);
        }

        protected override void UpdateParameters()
        {
            UpdateName();
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // Every processor parameter is subscribed, though the handler reacts only to the name.
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }
        void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Re-runs the handler synchronously on the dispatcher thread before the text box is
            // touched.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }
            var param = sender as Parameter;
            if (param != null && param.DomainId == DataId.UserBasic.DOMAIN_ID && param.ID == 0)
                UpdateName();
        }
        #region Check Changes

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(txtName);
        }

        #endregion

        #region Updating

        void UpdateName()
        {
            DeviceSetting.SetValue(txtName);
        }

        #endregion

        public override bool Apply()
        {
            bool result = false;
            // The result is true only if UpdateParameter reports true for the name.
            result |= UpdateParameter(txtName);
            return result;
        }

        #endregion
    }
}
