/*
 * Name page for an MRK16 device: a text box bound to user parameter 0, limited to the name's size,
 * whose edits Apply writes back through UpdateParameter.
 */
using System.Windows;
using System.Windows.Controls;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : MRK16DeviceSettings
    {
        public ParamName()
        {
            InitializeComponent();
            // _gridMain is assigned after InitializeComponent, because gridMain is created only
            // when the XAML loads.
            _gridMain = this.gridMain;
        }

        protected override void IntilizeControls()
        {
            // MaxLength is set from _proc.Name.Size before binding, so typing cannot exceed the
            // name's size.
            txtName.MaxLength = _proc.Name.Size;
            InitializeTextBox(txtName, _proc.UserParameters[0]);

        }

        protected override void UpdateParameters()
        {
            UpdateName();
        }


        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Update of the parameters may be triggered by another thread
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => { Parameter_ValueChanged(sender, e); });
                return;
            }

            // Only the domain-0 parameter with ID 0, the one bound to txtName in IntilizeControls,
            // refreshes the box.
            if (sender is Brarolio.Core.DataList.Parameter param && param.DomainId == 0 && param.ID == 0)
            {
                UpdateName();
            }
        }




        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(txtName);
        }

        private void UpdateName() { DeviceSetting.SetValue(txtName); }



        public override bool Apply()
        {
            bool needReboot = false;

            // Apply's result is exactly what UpdateParameter returns for txtName.
            needReboot |= UpdateParameter(txtName);

            return needReboot;
        }
    }

}
