/*
 * Settings control with no device logic of its own. It only loads its markup and gives the grid to
 * the base class, and every settings hook is empty, so it neither reads nor writes device
 * parameters.
 */
using Brarolio.Core.DataList;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    public partial class ParamAudioHeader
    {
        public ParamAudioHeader()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
        }

        public override void AttachEvents()
        {
        }

        public override void DetachEvents()
        {
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters()
        {
        }
    }
}
