/*
 * Edits the device-wide name held in the processor's user parameters. IntilizeControls binds the
 * name text box and AttachEvents subscribes to every processor parameter. The change handler moves
 * to the UI thread and refreshes the text box only when the domain 0 device-name parameter
 * changes. Apply writes the name back and returns what that update call reported.
 */
using SeldeVo;
using SeldeVo.MRK16;
using static SeldeVo.MRK16.DataId;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using Brarolio.Core.DataList;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// ParamRfCommon.xaml 的交互逻辑
    /// </summary>
    public partial class ParamRfCommon : MRK16DeviceSettings
    {
        public ParamRfCommon() : base()
        {
            InitializeComponent();
            this._gridMain = this.gridMain;
        }

        protected override void IntilizeControls()
        {
            // Caps input at the processor name's size so the text fits the parameter.
            txtName.MaxLength = _proc.Name.Size;
            this.InitializeTextBox(this.txtName,
                this._proc.UserParameters[(uint)UserBasic.UserId.DEVICE_NAME]);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            foreach (Parameter param in _proc.UserParameters.Values)
            {
                param.PropertyChanged += Parameter_ValueChanged;
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (Parameter param in _proc.UserParameters.Values)
            {
                param.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters()
        {
            UpdateName();
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When raised from another thread, the handler re-runs itself synchronously on the UI
            // thread and then returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() => {
                    Parameter_ValueChanged(sender, e);
                }));
                return;
            }

            if (!(sender is Parameter param))
                return;

            // Parameters outside domain 0 are ignored.
            if (param.DomainId != 0)
                return;

            switch (param.ID)
            {
                case (int)UserBasic.UserId.DEVICE_NAME:
                    UpdateName();
                    break;
            }
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(this.txtName);
        }

        private void UpdateName()
        {
            DeviceSetting.SetValue(this.txtName);
        }

        public override bool Apply()
        {
            bool ret = false;
            // With a single control, the |= form simply yields that call's return value.
            ret |= UpdateParameter(this.txtName);
            return ret;
        }
    }
}
