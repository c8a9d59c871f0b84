/*
 * Displays twelve supply-voltage diagnostics of the processor as read-only text. IntilizeControls
 * pairs each diagnostic parameter object with its text block in a dictionary. UpdateParameters
 * walks that dictionary to refresh all of them, and the change handler looks up the one text block
 * for the parameter that changed. Events come from every processor parameter and are handled on
 * the UI thread.
 */
using Brarolio.Core.DataList;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using static SeldeVo.MRK16.DataId;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// ParamVolt.xaml の相互作用ロジック
    /// </summary>
    public partial class ParamVolt : MRK16DeviceSettings
    {
        /// <summary>
        /// Keyed by the Parameter objects themselves. The handler looks up the sender, so the
        /// sender must be the same object stored here.
        /// </summary>
        readonly Dictionary<Parameter, TextBlock> _txtControls = new Dictionary<Parameter, TextBlock>();

        public ParamVolt() : base()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            // Dictionary.Add throws if a key is already present. This method must therefore run
            // only once per instance, and no two IDs may resolve to the same Parameter object.
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_1V1], txt1V1);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_1V2], txt1V2);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_1V8], txt1V8);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_1V8_A], txt1V8A);

            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_3V3], txt3V3);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_12V_A], txt12VA);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_MINUS_12V_A], txtm12VA);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_12V_RAW], txt12VRaw);

            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_5V_HP], txt5VHp);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_V_XLR_SENSE], txtXlrVSense);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_XLR_BATT_SENSE], txtXlrBattSense);
            _txtControls.Add(_proc.UserParameters[(uint)UserBasic.UserId.DIAGNO_VREF], txtVRef);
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

            // These cases list the same twelve IDs added in IntilizeControls, so the lookup below
            // finds an entry. An ID added in one place must be added in the other too.
            switch ((UserBasic.UserId)param.ID)
            {
                case UserBasic.UserId.DIAGNO_1V1:
                case UserBasic.UserId.DIAGNO_1V2:
                case UserBasic.UserId.DIAGNO_1V8:
                case UserBasic.UserId.DIAGNO_1V8_A:

                case UserBasic.UserId.DIAGNO_3V3:

                case UserBasic.UserId.DIAGNO_12V_A:
                case UserBasic.UserId.DIAGNO_MINUS_12V_A:
                case UserBasic.UserId.DIAGNO_12V_RAW:

                case UserBasic.UserId.DIAGNO_V_XLR_SENSE:
                case UserBasic.UserId.DIAGNO_XLR_BATT_SENSE:
                case UserBasic.UserId.DIAGNO_5V_HP:
                case UserBasic.UserId.DIAGNO_VREF:
                    SetVolt(_txtControls[param], param);
                    break;
            }
        }

        protected override void UpdateParameters()
        {
            // Refreshes every mapped voltage. Enumeration order does not matter because each text
            // block is set independently.
            foreach (var control in _txtControls)
            {
                SetVolt(control.Value, control.Key);
            }
        }
    }
}
