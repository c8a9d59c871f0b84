using Brarolio.Core.DataList;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo.MRK16.DataId.UserBasic;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// ParamVolt.xaml の相互作用ロジック
    /// </summary>
    public partial class ParamVolt : MRK16DeviceSettings
    {
        /// <summary>
        /// Maps each supply-voltage parameter to its readout. Both the change handler and the full
        /// refresh look up through it, so a parameter missing here is never shown.
        /// </summary>
        readonly Dictionary<Parameter, TextBlock> _txtControls = new Dictionary<Parameter, TextBlock>();

        public ParamVolt() : base()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            // Dictionary.Add throws on a duplicate key. This must therefore run once per instance,
            // and each ID must resolve to a distinct Parameter.
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V1P1], txt1V1);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V1P2], txt1V2);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V1P8], txt1V8);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V1P8A], txt1V8A);

            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V3P3], txt3V3);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V12], txt12VA);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.Vm12], txtm12VA);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V12R], txt12VRaw);

            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.V5P], txt5VHp);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.VSense], txtXlrVSense);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.BSense], txtXlrBattSense);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.VRef], txtVRef);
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
            // Hands the change to the UI thread before any TextBlock is written, and blocks the
            // sender until it is done.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() => {
                    Parameter_ValueChanged(sender, e);
                }));
                return;
            }

            if (!(sender is Parameter param))
                return;

            if (param.DomainId != 0)
                return;

            // The case list must match the keys added in IntilizeControls. An ID handled here but
            // absent from _txtControls makes the indexer throw KeyNotFoundException.
            switch ((UserBasic.UserId)param.ID)
            {
                case UserBasic.UserId.V1P1:
                case UserBasic.UserId.V1P2:
                case UserBasic.UserId.V1P8:
                case UserBasic.UserId.V1P8A:

                case UserBasic.UserId.V3P3:

                case UserBasic.UserId.V12:
                case UserBasic.UserId.Vm12:
                case UserBasic.UserId.V12R:

                case UserBasic.UserId.VSense:
                case UserBasic.UserId.BSense:
                case UserBasic.UserId.V5P:
                case UserBasic.UserId.VRef:
                    UpdateVolt(_txtControls[param], param);
                    break;
            }
        }

        /// <summary>
        /// Refreshes all twelve readouts, in the order they were added.
        /// </summary>
        protected override void UpdateParameters()
        {
            foreach (var control in _txtControls)
            {
                UpdateVolt(control.Value, control.Key);
            }
        }
    }
}
