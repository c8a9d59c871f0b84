/*
 * Audio settings page for one receiver channel: line, AES3 and top levels, RX bandwidth, signal
 * phase, compander (the expander combo), TSQ selection and delay, and PTT with its base and top
 * choices. PropertyChanged events from every Proc and Receiver parameter are marshalled to the UI
 * thread and routed by ID to per-control refresh methods. Changing the compander rebuilds the TSQ
 * list, so the two stay in step. Apply checks the compander against the bandwidth before writing
 * either. PTT base and top are shown, compared and written only while the device's PTT parameter
 * is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Norberio;
using SeldeVo;
using SeldeVo.MCR54_Dual;
using SeldeVo.DataList;
using Norberio.Protocol;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio;


namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    /// <summary>
    /// Interaction logic for ParamAudio.xaml
    /// </summary>
    public partial class ParamAudio : MCR54DualDeviceSettings
    {
        /// <summary>
        /// cmbTsq and updTsqDelay are registered as squelch-mode controls, so
        /// EnableControlsOnSquelchMode enables them only when SQ_MODE is 3.
        /// </summary>
        public ParamAudio()
        {
            InitializeComponent();

            _gridMain = gridMain;

            _controlsOnSquelchMode.Add(cmbTsq);
            _controlsOnSquelchMode.Add(updTsqDelay);

        }

        /// <summary>
        /// Fills each control from its receiver parameter. The expander list is built from the
        /// compander types that Proc reports as enabled, not from an enum.
        /// </summary>
        protected override void IntilizeControls()
        {
            InitializeNumericUpDown(updLineLevel, _receiver.Parameters[DataId.UserBasic.Channeled.LINE_AN_GAIN]);
            InitializeNumericUpDown(updAes3Level, _receiver.Parameters[DataId.UserBasic.Channeled.LINE_DIG_GAIN]);
            InitializeNumericUpDown(updTopLevel, _receiver.Parameters[DataId.UserBasic.Channeled.TOP_LEVEL]);

            InitializeComboBox(cmbRxBandwidth, _receiver.Parameters[DataId.UserBasic.Channeled.RX_BAND], _proc.DataList.Enums);

            InitializeComboBox(cmbSigPhase, _receiver.Parameters[DataId.UserBasic.Channeled.SIG_PHASE], _proc.DataList.Enums);


            // TSQ
            InitializeComboBox(cmbTsq, _receiver.Parameters[DataId.UserBasic.Channeled.TSQ_SEL], _proc.DataList.Enums);

            //TSQ delay
            InitializeNumericUpDown( updTsqDelay, _receiver.Parameters[DataId.UserBasic.Channeled.TSQ_ON_DELAY] );

            //Companders
            for (int i = 0; i < _proc.EnabledNR.NoiseReduction.Count; i++)
            {
                // If a name lookup throws, an "Unknown" entry with a null Tag takes its place.
                // Selecting it makes CheckCompanderBandCompability return false without asking,
                // and InitializeTsq's unboxing throws and is logged.
                try
                {
                    ComboBoxItem item = new ComboBoxItem
                    {
                        Content = SeldeVo.WDevice.GetNrName(_proc.EnabledNR.NoiseReduction[i]),
                        Tag = _proc.EnabledNR.NoiseReduction[i]
                    };

                    cmbExpander.Items.Add(item);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "IntilizeControls");

                    ComboBoxItem item = new ComboBoxItem
                    {
                        Content = "Unknown",
                        Tag = null
                    };

                    cmbExpander.Items.Add(item);
                }
            }

            // The expander items are built by hand above, so the COMPANDER parameter is attached
            // to the combo's Tag here.
            cmbExpander.Tag = _receiver.Parameters[DataId.UserBasic.Channeled.COMPANDER];

            // Squelch-dependent controls start out enabled only when SQ_MODE reads 3.
            EnableControlsOnSquelchMode( (_receiver.Parameters[DataId.UserBasic.Channeled.SQ_MODE] as IntParameter).Value == 3 );


            //PTT
            InitializeComboBox(cmbPtt, _receiver.Parameters[DataId.UserBasic.Channeled.PTT], true);
            InitializeComboBox(cmbPttBase, _receiver.Parameters[DataId.UserBasic.Channeled.PTT_BASE], _proc.DataList.Enums);
            InitializeComboBox(cmbPttTop, _receiver.Parameters[DataId.UserBasic.Channeled.PTT_TOP], _proc.DataList.Enums);

        }

        #region Tsq
        /// <summary>
        /// Rebuilds cmbTsq for the selected compander. For a type listed in Proc.Companders, only
        /// enum keys 0 and 1 are considered, and 1 is offered only if that compander has
        /// TsqOnSupported; any other key is dropped. Example: a compander without TsqOnSupported
        /// leaves a one-item list holding key 0. A type not in the table gets the full TSQ_SEL enum
        /// list. UpdateTsq then reapplies the current value. Any error, such as an "Unknown" item
        /// whose Tag is null, is logged and swallowed.
        /// </summary>
        private void InitializeTsq()
        {
            if (cmbExpander.SelectedItem != null)
            {
                try
                {
                    NR type = (NR)((ComboBoxItem)cmbExpander.SelectedItem).Tag;
                    IntParameter param = _receiver.Parameters[DataId.UserBasic.Channeled.TSQ_SEL] as IntParameter;

                    cmbTsq.Items.Clear();

                    if (Proc.Companders.ContainsKey(type))
                    {
                        foreach (KeyValuePair<int, string> item in _proc.DataList.Enums[param.EnumId].Values)
                        {
                            switch (item.Key)
                            {
                                case 0:
                                {
                                    ComboBoxItem cmb_item = new ComboBoxItem
                                    {
                                        Content = item.Value,
                                        Tag = item.Key
                                    };

                                    cmbTsq.Items.Add(cmb_item);
                                }
                                break;
                                case 1:
                                {
                                    if (Proc.Companders[type].TsqOnSupported)
                                    {
                                        ComboBoxItem cmb_item = new ComboBoxItem
                                        {
                                            Content = item.Value,
                                            Tag = item.Key
                                        };

                                        cmbTsq.Items.Add(cmb_item);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        InitializeComboBox(cmbTsq, _receiver.Parameters[DataId.UserBasic.Channeled.TSQ_SEL], _proc.DataList.Enums);
                    }

                    UpdateTsq();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "InitializeTsq");
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Subscribes to every parameter of both Proc and the Receiver, on top of the base data and
        /// error events; DetachEvents undoes each subscription in the same order.
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();

            foreach (var param in _proc.Parameters.Values)
            {
                param.PropertyChanged += Parameter_ValueChanged;
            }

            foreach( var param in _receiver.Parameters.Values )
            {
                param.PropertyChanged += Parameter_ValueChanged;
            }
        }

              
        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (var param in _proc.Parameters.Values)
            {
                param.PropertyChanged -= Parameter_ValueChanged;
            }

            foreach (var param in _receiver.Parameters.Values)
            {
                param.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events can arrive off the UI thread. The handler then re-enters itself through a
            // blocking Dispatcher.Invoke, so all control updates run on the dispatcher thread.
            if( !Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }


            var argument = sender as Parameter;

            // Only UserBasic parameters are handled; IDs not listed below fall to default and are
            // ignored.
            if (argument.DomainId == DataId.UserBasic.DOMAIN_ID
            &&  argument != null)
            {
                switch( argument.ID )
                {
                    case DataId.UserBasic.Channeled.LINE_AN_GAIN:
                        UpdatedLineLevel();
                    break;
                    case DataId.UserBasic.Channeled.LINE_DIG_GAIN:
                        UpdatedAes3Level();
                    break;
                    case DataId.UserBasic.Channeled.TOP_LEVEL:
                        UpdatedTopLevel();
                    break;

                    case DataId.UserBasic.Channeled.RX_BAND:
                        UpdateRxBandwidth();
                    break;
                    // A compander change refreshes the expander, which also rebuilds the TSQ list.
                    // After a 50 ms pause on the UI thread, it asks the device to read TSQ_SEL
                    // again, so the value is fetched against the rebuilt list.
                    case DataId.UserBasic.Channeled.COMPANDER:
                        UpdateExpander();
                        Thread.Sleep(50);
                        _proc.SendCmd_DataListReadData( _receiver.Parameters[DataId.UserBasic.Channeled.TSQ_SEL] );
                    break;
                    case DataId.UserBasic.Channeled.TSQ_SEL:
                        UpdateTsq();
                    break;
                    case DataId.UserBasic.Channeled.TSQ_ON_DELAY:
                        UpdateTsqDelay();
                    break;
                    case DataId.UserBasic.Channeled.SIG_PHASE:
                        UpdateSigPhase();
                    break;


                    case DataId.UserBasic.Channeled.PTT:
                        UpdatePtt();
                    break;
                    case DataId.UserBasic.Channeled.PTT_BASE:
                        UpdatePttBase();
                    break;
                    case DataId.UserBasic.Channeled.PTT_TOP:
                        UpdatePttTop();
                    break;

                    // Re-evaluates which squelch-dependent controls are enabled whenever SQ_MODE
                    // changes.
                    case DataId.UserBasic.Channeled.SQ_MODE:
                        EnableControlsOnSquelchMode( (_receiver.Parameters[DataId.UserBasic.Channeled.SQ_MODE] as IntParameter).Value == 3 );
                    break;

                    default:
                    break;
                }
            }
        }

        /// <summary>
        /// Refreshes every control from its cached parameter. UpdateExpander runs before UpdateTsq,
        /// so the TSQ list already matches the compander. A fresh TSQ_SEL read is requested at the
        /// end.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdatedLineLevel();
            UpdatedAes3Level();
            UpdatedTopLevel();
            UpdateRxBandwidth();
            UpdateExpander();
            UpdateTsq();
            UpdateTsqDelay();
            UpdateSigPhase();
            UpdatePtt();
            UpdatePttBase();
            UpdatePttTop();

            _proc.SendCmd_DataListReadData( _receiver.Parameters[DataId.UserBasic.Channeled.TSQ_SEL] );
        }

        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {}

        /// <summary>
        /// PTT base and top are compared only while PTT is on; otherwise those combos hold the "-"
        /// placeholder instead of enum items.
        /// </summary>
        protected override void EvidenceChanges()
        {
            CheckChanged(updLineLevel);
            CheckChanged(updAes3Level);
            CheckChanged(updTopLevel);
            CheckChanged(cmbRxBandwidth);
            CheckChanged(cmbExpander);
            CheckChanged(cmbTsq);
            CheckChanged(updTsqDelay);
            CheckChanged(cmbSigPhase);
            CheckChanged(cmbPtt);

            if( _receiver.Parameters[DataId.UserBasic.Channeled.PTT].GetBoolValue() )
            {
                CheckChanged(cmbPttBase);
                CheckChanged(cmbPttTop);
            }
        }

        void UpdatedLineLevel()
        {
            SetValue(updLineLevel);
        }

        void UpdatedAes3Level()
        {
            SetValue(updAes3Level);
        }

        void UpdatedTopLevel()
        {
            SetValue(updTopLevel);
        }

        void UpdateRxBandwidth()
        {
            SetValue(cmbRxBandwidth);
        }

        /// <summary>
        /// Setting the expander also rebuilds the TSQ list, because which TSQ options exist depends
        /// on the compander.
        /// </summary>
        void UpdateExpander()
        {
            SetValue(cmbExpander);

            InitializeTsq();
        }

        void UpdateTsq()
        {
            SetValue(cmbTsq);
        }

        void UpdateTsqDelay()
        {
            SetValue(updTsqDelay);
        }

        void UpdateSigPhase()
        {
            SetValue(cmbSigPhase);
        }

        /// <summary>
        /// After showing PTT, switches the base and top combos between their enum lists and a
        /// disabled placeholder, according to the PTT parameter's value.
        /// </summary>
        void UpdatePtt()
        {
            SetValue(cmbPtt);

            bool active = _receiver.Parameters[DataId.UserBasic.Channeled.PTT].GetBoolValue();

            UpdatePttSelection(cmbPttBase, active, _receiver.Parameters[DataId.UserBasic.Channeled.PTT_BASE]);
            UpdatePttSelection(cmbPttTop,  active, _receiver.Parameters[DataId.UserBasic.Channeled.PTT_TOP]);
        }

        /// <summary>
        /// Skipped while PTT is off, so the "-" placeholder is not overwritten.
        /// </summary>
        void UpdatePttBase()
        {
            if( _receiver.Parameters[DataId.UserBasic.Channeled.PTT].GetBoolValue() )
            {
                SetValue( cmbPttBase );
            }
        }

        void UpdatePttTop()
        {
            if( _receiver.Parameters[DataId.UserBasic.Channeled.PTT].GetBoolValue() )
            {
                SetValue( cmbPttTop );
            }
        }
        #endregion

        #region Apply
        /// <summary>
        /// Writes each changed control back and returns true if any write happened. Compander and
        /// bandwidth are written only after CheckCompanderBandCompability agrees or the user
        /// accepts the change it proposes. The compander goes first, followed by a 100 ms pause,
        /// and the bandwidth comes after it. The remaining settings are written whether or not that
        /// check passes.
        /// </summary>
        public override bool Apply()
        {
            bool applied = false;
           
           applied |= UpdateParameter(updLineLevel);
            applied |= UpdateParameter(updAes3Level);
            applied |= UpdateParameter(updTopLevel);


            // If the check returns false, neither compander nor bandwidth is written, and both
            // combos keep what the user selected.
            if (CheckCompanderBandCompability())
            {
                if (UpdateParameter(cmbExpander))
                {
                    Thread.Sleep(100);
                    applied = true;
                }


                applied |= UpdateParameter(cmbRxBandwidth);
            }


            applied |= UpdateParameter(cmbTsq);
            applied |= UpdateParameter(updTsqDelay);
            applied |= UpdateParameter(cmbSigPhase);
            applied |= UpdateParameter(cmbPtt);

            // Uses the PTT value held in the receiver parameter, not the cmbPtt selection just
            // written.
            if( _receiver.Parameters[DataId.UserBasic.Channeled.PTT].GetBoolValue() )
            {
                applied |= UpdateParameter(cmbPttBase);
                applied |= UpdateParameter(cmbPttTop);
            }


            return applied;
        }

        /// <summary>
        /// Checks the selected compander's AudioBand against the selected bandwidth: bit 1 allows
        /// Narrow, bit 2 allows Wide. Example: AudioBand 2 with Narrow selected gives 2 &amp; 1 = 0, a
        /// mismatch, and Wide is proposed. A compander missing from Proc.Companders, or a bandwidth
        /// other than Narrow or Wide, also counts as a mismatch. Returns false when either combo has
        /// no selection or the user declines.
        /// </summary>
        private bool CheckCompanderBandCompability()
        {
            bool result = false;
            ComboBoxItem expander_item = cmbExpander.SelectedItem as ComboBoxItem;
            ComboBoxItem rxBandwidth_item = cmbRxBandwidth.SelectedItem as ComboBoxItem;

            if (expander_item != null
            &&  expander_item.Tag != null
            &&  rxBandwidth_item != null)
            {
                NR new_expander = (NR)expander_item.Tag;
                RxBandwidth old_rxBandwidth = (RxBandwidth)rxBandwidth_item.Tag;
                RxBandwidth new_rxBandwidth = RxBandwidth.Wide;

                if (Proc.Companders.ContainsKey(new_expander))
                {
                    switch (old_rxBandwidth)
                    {
                        case RxBandwidth.Narrow:
                            result = ((int)Proc.Companders[new_expander].AudioBand & 1) != 0;
                            new_rxBandwidth = RxBandwidth.Wide;
                            break;
                        case RxBandwidth.Wide:
                            result = ((int)Proc.Companders[new_expander].AudioBand & 2) != 0;
                            new_rxBandwidth = RxBandwidth.Narrow;
                            break;
                    }
                }

                if (result == false)
                {
                    string msg;

                    // Picks which side to change. If the user chose a compander other than the one
                    // in the COMPANDER parameter, the bandwidth is switched to the proposed value.
                    // If the compander is unchanged, the bandwidth choice caused the mismatch, and
                    // the default compander is offered instead. Example: the same compander stays
                    // selected and Wide is picked for a compander whose AudioBand lacks bit 2, so
                    // loading the default compander is proposed.
                    if (new_expander != (NR)((IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.COMPANDER]).Value)
                    {
                        msg = "Selected compander requires receiver bandwidth to be changed.\nContinue?";

                        if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            // Only the combo is changed here; Apply writes it afterwards through
                            // UpdateParameter.
                            SetValue(cmbRxBandwidth, (int)(new_rxBandwidth));
                            result = true;
                        }
                    }
                    else
                    {
                        msg = "Selected receiver bandwidth requires default compander to be loaded.\nContinue?";

                        if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            SetValue(cmbExpander, (int)(_proc.DefaultCompander));
                            result = true;
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region GUI events
        /// <summary>
        /// Picking another expander in the UI rebuilds the TSQ choices at once, before anything is
        /// applied.
        /// </summary>
        private void CmbExpander_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InitializeTsq();
        }
        #endregion

        /// <summary>
        /// Does nothing unless the PTT state differs from the combo's enabled state, so repeated
        /// refreshes keep the current selection. Turning on refills the combo from the enum and
        /// shows the parameter value. Turning off replaces the items with a single "-" and disables
        /// the combo.
        /// </summary>
        void UpdatePttSelection(ComboBox cmb, bool active, Parameter parameter)
        {
            if (active != cmb.IsEnabled)
            {
                cmb.Items.Clear();

                if(active)
                {
                    InitializeComboBox(cmb, parameter, _proc.DataList.Enums);
                    SetValue(cmb);
                }
                else
                {
                    cmb.Items.Add("-");
                    cmb.SelectedIndex = 0;
                    cmb.IsEnabled = false;
                }

                cmb.IsEnabled = active;
            }
        }
    }
}
