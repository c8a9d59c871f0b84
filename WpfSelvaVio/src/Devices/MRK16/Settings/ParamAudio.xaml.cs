/*
 * Settings page for the audio outputs of one MRK16 receiver slot, showing a PTT enable box plus
 * analog, digital and Dante output selections for up to four channels. IntilizeControls labels the
 * slot from the child device at the slot's port, binds every control to a parameter and disables
 * channels past the child's channel count. Changes on the processor's user parameters then refresh
 * single controls on the UI thread. EvidenceChanges and Apply walk only the enabled controls, so
 * disabled channels are never marked or written.
 */
using Brarolio.Core.Data;
using Brarolio.Core.DataList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SeldeVo.MRK16;
using static SeldeVo.MRK16.DataId;
using static Norberio.Protocol.Msg;
using static Wpf_SelvaVio.Plugin.DeviceSetting;
using UserId = SeldeVo.MRK16.DataId.UserBasic.UserId;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    public partial class ParamAudio
    {
        /// <summary>
        /// Per-channel control lists, where index 0 to 3 stands for channels 1 to 4. The four lists
        /// must stay the same length, since the loops and update methods index them in parallel.
        /// </summary>
        List<CheckBox> chkEnable;
        List<ComboBox> cmbAnalog;
        List<ComboBox> cmbDigital;
        List<ComboBox> cmbDante;
        /// <summary>
        /// Number of live channels in the slot: 4 by default, cut to 2 when the slot holds an
        /// MTP60. Controls at or beyond this index are disabled.
        /// </summary>
        int _channels = 4;

        public ParamAudio()
        {
            InitializeComponent();
            // Hands the page's grid to the base class through _gridMain.
            _gridMain = gridMain;

            chkEnable = new List<CheckBox> { chkRx1Enable, chkRx2Enable, chkRx3Enable, chkRx4Enable };
            cmbAnalog = new List<ComboBox> { cmbRx1Analog, cmbRx2Analog, cmbRx3Analog, cmbRx4Analog };
            cmbDigital = new List<ComboBox> { cmbRx1Digital, cmbRx2Digital, cmbRx3Digital, cmbRx4Digital };
            cmbDante = new List<ComboBox> { cmbRx1Dante, cmbRx2Dante, cmbRx3Dante, cmbRx4Dante };
        }

        protected override void IntilizeControls()
        {
            // The slot label is one-based, so slot index 0 shows "1. ".
            txtSlot.Text = $"{_chIndex + 1}. ";

            if (_device is SeldeVo.MRK16.MRK16 dev)
            {
                // The child device in this slot is found by matching its port index to the slot
                // index.
                var child = dev.Children.FirstOrDefault(x => x.PortIndex == _chIndex);
                if (child != null)
                {
                    if (child is SeldeVo.WDevice wc)
                    {
                        var fw = wc.ProductVer;
                        txtSlot.Text += SeldeVo.WDevice.GetCommercialName(wc.DeviceModel);
                        if (fw != null)
                        {
                            // The warning shows only for firmware older than 2.5.0-rc7. When no
                            // firmware version is known, its visibility is left as it is.
                            txtFwWarning.Visibility = (fw >= SeldeVo.Version.CreateFromString("2.5.0-rc7")) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                        }

                        // _channels must be set here, before the disable loops below read it.
                        if (wc.DeviceModel == SeldeVo.WDevice.Device.MTP60)
                            _channels = 2;
                    }
                }
                else
                {
                    txtSlot.Text += "<empty>";
                    txtFwWarning.Visibility = System.Windows.Visibility.Hidden;
                }

                // Receiver numbers run four per slot, so slot index 2 starts at RX 9 and shows "RX
                // 9-12", or "RX 9-10" for a two-channel child.
                int start_index = _chIndex * 4 + 1;
                txtSlotId.Text = $"RX {start_index}-{start_index + _channels - 1}";
                Console.WriteLine("SLOT = " + txtSlotId.Text);

                for (int i = 0; i < chkEnable.Count; i++)
                {
                    // The key comes from the slot index alone, e.g. slot index 2 gives RX_1_PTT_EN
                    // + 8, while the channel index picks which AudioParameters entry it is looked
                    // up in. The three loops below follow the same scheme.
                    var id = (uint)((int)UserId.RX_1_PTT_EN + _chIndex * 4);
                    Console.WriteLine($"Enable[{i}].Key = {id}");
                    InitializeCheckBox(chkEnable[i], _proc.AudioParameters[i][id]);
                }

                for (int i = 0; i < cmbAnalog.Count; i++)
                {
                    var id = (uint)((int)UserId.RX_1_PTT_AN_OUT + _chIndex * 4);
                    Console.WriteLine($"Analog[{i}].Key = {id}");
                    InitializeComboBox(cmbAnalog[i], _proc.AudioParameters[i][id], _proc.DataList.Enums);
                }

                for (int i = 0; i < cmbDante.Count; i++)
                {
                    var id = (uint)((int)UserId.RX_1_PTT_DANTE_OUT + _chIndex * 4);
                    Console.WriteLine($"Dante[{i}].Key = {id}");
                    InitializeComboBox(cmbDante[i], _proc.AudioParameters[i][id], _proc.DataList.Enums);
                }

                for (int i = 0; i < cmbDigital.Count; i++)
                {
                    var id = (uint)((int)UserId.RX_1_PTT_DIG_OUT + _chIndex * 4);
                    Console.WriteLine($"Digital[{i}].Key = {id}");
                    InitializeComboBox(cmbDigital[i], _proc.AudioParameters[i][id], _proc.DataList.Enums);
                }

                // Disabling the surplus controls also drops them from EvidenceChanges and Apply,
                // which both skip disabled controls.
                for (int i = _channels; i < chkEnable.Count; i++)
                {
                    chkEnable[i].IsEnabled = false;
                }

                for (int i = _channels; i < cmbAnalog.Count; i++)
                {
                    cmbAnalog[i].IsEnabled = false;
                }

                for (int i = _channels; i < cmbDante.Count; i++)
                {
                    cmbDante[i].IsEnabled = false;
                }

                for (int i = _channels; i < cmbDigital.Count; i++)
                {
                    cmbDigital[i].IsEnabled = false;
                }
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // Every user parameter gets the handler, not only the audio ones, and
            // Parameter_ValueChanged filters them by domain and ID.
            foreach (var p in _proc.UserParameters.Values)
            {
                p.PropertyChanged += Parameter_ValueChanged;
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            // Removes exactly the handlers AttachEvents added, after the base has detached the
            // processor events.
            foreach (var p in _proc.UserParameters.Values)
            {
                p.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        /// <summary>
        /// Left empty because this page refreshes through the per-parameter PropertyChanged handler
        /// instead.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters()
        {
            // Refreshes all four controls of each kind regardless of _channels, and the Update
            // methods ignore indices past their list.
            for (int i = 0; i < 4; i++)
            {
                UpdateEnable(i);
            }

            for (int i = 0; i < 4; i++)
            {
                UpdateAnalog(i);
            }

            for (int i = 0; i < 4; i++)
            {
                UpdateDigital(i);
            }

            for (int i = 0; i < 4; i++)
            {
                UpdateDante(i);
            }
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PropertyChanged may arrive off the UI thread, so the call is repeated synchronously
            // on the dispatcher and this invocation returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    Parameter_ValueChanged(sender, e);
                });
                return;
            }

            if (sender is Parameter p)
            {
                // Only domain 0 parameters are handled, and their ID is read as a UserId.
                if (p.DomainId == 0)
                {
                    switch ((UserId)p.ID)
                    {
                        case UserId.RX_1_PTT_EN:
                        case UserId.RX_2_PTT_EN:
                        case UserId.RX_3_PTT_EN:
                        case UserId.RX_4_PTT_EN:
                            {
                                // The control index is the ID's distance from the channel-1 ID
                                // divided by 4, e.g. an ID 8 above RX_1_PTT_EN selects index 2.
                                UpdateEnable((p.ID - (int)UserId.RX_1_PTT_EN) / 4);
                                break;
                            }
                        case UserId.RX_1_PTT_AN_OUT:
                        case UserId.RX_2_PTT_AN_OUT:
                        case UserId.RX_3_PTT_AN_OUT:
                        case UserId.RX_4_PTT_AN_OUT:
                            {
                                UpdateAnalog((p.ID - (int)UserId.RX_1_PTT_AN_OUT) / 4);
                                break;
                            }
                        case UserId.RX_1_PTT_DIG_OUT:
                        case UserId.RX_2_PTT_DIG_OUT:
                        case UserId.RX_3_PTT_DIG_OUT:
                        case UserId.RX_4_PTT_DIG_OUT:
                            {
                                UpdateDigital((p.ID - (int)UserId.RX_1_PTT_DIG_OUT) / 4);
                                break;
                            }
                        case UserId.RX_1_PTT_DANTE_OUT:
                        case UserId.RX_2_PTT_DANTE_OUT:
                        case UserId.RX_3_PTT_DANTE_OUT:
                        case UserId.RX_4_PTT_DANTE_OUT:
                            {
                                UpdateDante((p.ID - (int)UserId.RX_1_PTT_DANTE_OUT) / 4);
                                break;
                            }
                    }
                }
            }
        }

        protected override void EvidenceChanges()
        {
            foreach (var c in chkEnable)
            {
                if (c.IsEnabled)
                    CheckChanged(c);
            }

            foreach (var c in cmbAnalog)
            {
                if (c.IsEnabled)
                    CheckChanged(c);
            }

            foreach (var c in cmbDigital)
            {
                if (c.IsEnabled)
                    CheckChanged(c);
            }
            
            foreach (var c in cmbDante)
            {
                if (c.IsEnabled)
                    CheckChanged(c);
            }
        }

        private void UpdateEnable(int i)
        {
            // Indices at or past the list length are ignored.
            if (i < chkEnable.Count)
                SetValue(chkEnable[i]);
        }

        private void UpdateAnalog(int i)
        {
            if (i < cmbAnalog.Count)
                SetValue(cmbAnalog[i]);
        }

        private void UpdateDigital(int i)
        {
            // This is bounded by the analog list's length, which equals the digital list's length
            // of four.
            if (i < cmbAnalog.Count)
                SetValue(cmbDigital[i]);
        }

        private void UpdateDante(int i)
        {
            if (i < cmbAnalog.Count)
                SetValue(cmbDante[i]);
        }

        public override bool Apply()
        {
            // Every result is OR-ed in without short-circuiting, so each enabled control is
            // written and the method returns true if any UpdateParameter call did.
            bool rValue = false;
            foreach (var c in chkEnable)
            {
                if (c.IsEnabled)
                {
                    rValue |= UpdateParameter(c);
                }
            }

            foreach (var c in cmbAnalog)
            {
                if (c.IsEnabled)
                {
                    rValue |= UpdateParameter(c);
                }
            }

            foreach (var c in cmbDante)
            {
                if (c.IsEnabled)
                {
                    rValue |= UpdateParameter(c);
                }
            }

            foreach (var c in cmbDigital)
            {
                if (c.IsEnabled)
                {
                    rValue |= UpdateParameter(c);
                }
            }

            return rValue;
        }

        private void btnSelPtt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the live channels are ticked, and boxes past _channels stay as they are.
            for (int i = 0; i < _channels; i++)
            {
                chkEnable[i].IsChecked = true;
            }
        }

        private void btnDeselPtt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (int i = 0; i < _channels; i++)
            {
                chkEnable[i].IsChecked = false;
            }
        }
    }
}
