/*
 * Edits the transmitter name, held as transmitter parameter 0, in a text box. Input length is
 * capped from the name's size, and PropertyChanged events on the transmitter parameters refresh
 * the box on the UI thread. EvidenceChanges and Apply pass that same parameter 0 explicitly along
 * with the text box.
 */
using SeldeVo.DataList;
using SeldeVo;
using static Norberio.Protocol.Msg;
using System.ComponentModel;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    /// <summary>
    /// Interaction logic for ParamName.xaml
    /// </summary>
    public partial class ParamName : RPU500DeviceSettings
    {
        public ParamName()
        {
            InitializeComponent();

            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Limits typed input to the size reported by the transmitter's Name.
            txtName.MaxLength = _transmitter.Name.Size;
        }

        protected override void UpdateParameters()
        {
            UpdateName();
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            foreach (var param in _transmitter.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (var param in _transmitter.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Switches to the UI thread synchronously before touching txtName; only domain 0
            // parameter 0 triggers a refresh.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }

            Parameter param = sender as Parameter;

            if (param != null && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case 0: UpdateName(); break;
                }
            }
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(txtName, _transmitter.Parameters[0]);
        }

        void UpdateName()
        {
            DeviceSetting.SetValue(txtName, _transmitter.Parameters[0]);
        }

        public override bool Apply()
        {
            bool sendCmd = false;

            // Returns whatever UpdateParameter reports for the name; no other control is applied
            // here.
            sendCmd |= UpdateParameter(txtName, _transmitter.Parameters[0]);

            return sendCmd;
        }
    }
}
