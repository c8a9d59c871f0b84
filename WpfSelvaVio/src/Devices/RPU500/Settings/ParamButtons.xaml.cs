/*
 * Edits five device parameters through combo boxes: a talk button, three Lazy buttons and Fn.
 * IntilizeControls fills each combo from its parameter's enum list. AttachEvents hooks every
 * processor parameter, so changes from the device reach Parameter_ValueChanged, which runs the
 * matching Update method on the UI thread. UpdateParameters refreshes all five at once,
 * EvidenceChanges checks all five, and Apply sends each combo back through UpdateParameter. The
 * five combos are listed in the same order in each of these methods, so a new button needs an
 * entry in every one of them.
 */
using SeldeVo;
using SeldeVo.DataList;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using System.ComponentModel;

namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    /// <summary>
    /// Interaction logic for ParamButtons.xaml
    /// </summary>
    public partial class ParamButtons : RPU500DeviceSettings
    {
        public ParamButtons()
        {
            InitializeComponent();

            // Hands the grid created by InitializeComponent to the base class field, so it must
            // come after that call.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Talk passes false, so it always gets the short list below whatever the firmware; the
            // Lazy combos get the full list only from v1.6-rc1 on.
            InitilizeButtonConfigSelection(cmbTalk, 1, false);
            InitilizeButtonConfigSelection(cmbLazy1, 2, true);
            InitilizeButtonConfigSelection(cmbLazy2, 3, true);
            InitilizeButtonConfigSelection(cmbLazy3, 4, true);

            DeviceSetting.InitializeComboBox(cmbFn, _proc.Parameters[5], _proc.DataList.Enums);
        }

        void InitilizeButtonConfigSelection(System.Windows.Controls.ComboBox cmb, 
            int paramId, bool checkVersion)
        {
            if (checkVersion && _device.ProductVer >= Version.CreateFromString("v1.6-rc1", false))
            {
                DeviceSetting.InitializeComboBox(cmb, _proc.Parameters[paramId], _proc.DataList.Enums);
            }
            else
            {
                var param = _proc.Parameters[paramId] as IntParameter;
                if (param != null)
                {
                    // Adds entries in enumeration order and stops right after the first key of 2
                    // or more, that entry included; with keys 0, 1, 2, 3 the combo shows 0, 1 and
                    // 2.
                    foreach (var en in _proc.DataList.Enums[param.EnumId].Values)
                    {
                        cmb.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = en.Value, Tag = en.Key });
                        if (en.Key >= 2)
                            break;
                    }

                    // Links the combo to its parameter, since the later SetValue, CheckChanged and
                    // UpdateParameter calls receive only the control.
                    cmb.Tag = param;
                }
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // Hooks every processor parameter, not just the five shown, and the handler filters by
            // ID. DetachEvents must remove the same handler; a second Attach without a Detach
            // would run each refresh twice.
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        /// <summary>
        /// Device data changed from the device...
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters()
        {
            UpdateTalk();
            UpdateLazy1();
            UpdateLazy2();
            UpdateLazy3();
            UpdateFn();
        }

        void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // The call is re-run synchronously on the dispatcher and this pass returns, so the
                // controls are only touched on the UI thread.
                Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }

            Parameter param = sender as Parameter;

            // Only domain 0 parameters with IDs 1 to 5 map to a combo; anything else is ignored.
            if (param != null && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case 1: UpdateTalk(); break;
                    case 2: UpdateLazy1(); break;
                    case 3: UpdateLazy2(); break;
                    case 4: UpdateLazy3(); break;
                    case 5: UpdateFn(); break;
                }
            }
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbTalk);
            DeviceSetting.CheckChanged(cmbLazy1);
            DeviceSetting.CheckChanged(cmbLazy2);
            DeviceSetting.CheckChanged(cmbLazy3);
            DeviceSetting.CheckChanged(cmbFn);
        }

        void UpdateTalk()
        {
            DeviceSetting.SetValue(cmbTalk);
        }

        void UpdateLazy1()
        {
            DeviceSetting.SetValue(cmbLazy1);
        }

        void UpdateLazy2()
        {
            DeviceSetting.SetValue(cmbLazy2);
        }

        void UpdateLazy3()
        {
            DeviceSetting.SetValue(cmbLazy3);
        }

        void UpdateFn()
        {
            DeviceSetting.SetValue(cmbFn);
        }

        public override bool Apply()
        {
            bool sendCmd = false;
            // The non-short-circuit |= calls UpdateParameter on every combo even after one has
            // returned true; the result is true if any call returned true.
            sendCmd |= UpdateParameter(cmbTalk);
            sendCmd |= UpdateParameter(cmbLazy1);
            sendCmd |= UpdateParameter(cmbLazy2);
            sendCmd |= UpdateParameter(cmbLazy3);
            sendCmd |= UpdateParameter(cmbFn);

            return sendCmd;
        }
    }
}
