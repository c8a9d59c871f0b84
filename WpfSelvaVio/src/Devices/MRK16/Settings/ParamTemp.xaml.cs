/*
 * Displays the mainboard temperature diagnostic from the processor's user parameters and has no
 * editable controls. It listens to every processor parameter but refreshes the temperature text
 * only when the domain 0 mainboard temperature parameter changes, after moving to the UI thread.
 * UpdateParameters performs the same refresh unconditionally.
 */
using Brarolio.Core.DataList;
using static SeldeVo.MRK16.DataId;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// ParamTemp.xaml の相互作用ロジック
    /// </summary>
    public partial class ParamTemp : MRK16DeviceSettings
    {
        public ParamTemp() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing to bind here: the only control is read-only and is filled by UpdateMain.
        /// </summary>
        protected override void IntilizeControls()
        {
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            foreach (var param in _proc.UserParameters.Values)
            {
                param.PropertyChanged += Parameter_ValueChanged;
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (var param in _proc.UserParameters.Values)
            {
                param.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The event may come from a non-UI thread, so the handler re-invokes itself on the
            // dispatcher and returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() => {
                    Parameter_ValueChanged(sender, e);
                }));
                return;
            }

            if (!(sender is Parameter param))
                return;

            // Only domain 0 parameters reach the ID check below.
            if (param.DomainId != 0)
                return;

            switch (param.ID)
            {
                case (int)UserBasic.UserId.DIAGNO_TEMP_MB:
                    UpdateMain();
                    break;
            }
        }

        protected override void UpdateParameters()
        {
            UpdateMain();
        }

        private void UpdateMain()
        {
            UpdateTemp(this.txtMainTemp, this._proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_TEMP_MB]);
        }
    }
}
