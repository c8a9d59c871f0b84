/*
 * Lets the user view and change one MRK9x0 receiver's settings in a tree of WPF controls, and
 * sends to the receiver only what differs from its cached state. The first Loaded builds lists,
 * ranges and visibility; every Loaded subscribes to receiver and processor events and fills the
 * controls through Reset. A 500 ms idle-priority timer runs EvidenceChanges to color controls that
 * differ from the receiver, and Apply writes each differing setting. Receiver notifications reload
 * the affected controls while _updating holds the coloring off. Group and channel lists come from
 * the processor's channel memory, loaded by StartReadingChMem and EndReadingChMem through a queue
 * of read requests advanced on each read or write completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using System.Windows.Threading;

using SeldeVo;
using SeldeVo.MRK9x0;
using Norberio.Protocol;
using static Norberio.Protocol.NETv2Msg;
using ParseError = Norberio.Protocol.Msg.ParseError;
using DeviceModel = SeldeVo.MRK9x0.MRK9x0Models;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;
using ErrorMsgEventArgs = Norberio.Protocol.Msg.ErrorMsgEventArgs;
using Norberio.Discovery;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Interaction logic for NewAdvRxChannelParam.xaml
    /// </summary>
    public partial class NewAdvRxChannelParam : UserControl, INotifyPropertyChanged, ISetting
    {
        #region Private Classes
        /// <summary>
        /// One waiting channel-memory read: the Wait state to switch to and the group it concerns.
        /// StartReadingChMem never queues a second entry with the same Operation and Index, so
        /// repeated requests for one group collapse into one.
        /// </summary>
        private class ChMemOperation
        {
            public int Index;
            public ChMemOpStatus Operation;
            public ChMemOperation(ChMemOpStatus operation, int index)
            {
                Operation = operation;
                Index = index;
            }
        }
        #endregion
        #region Events
        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Fires PropertyChanged only when handlers exist. The setters call it after their side
        /// effect, so handlers see the layout already changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Public Properties
        private bool _ParamChange = true;
        /// <summary>
        /// Starts true; setting it only stores the value and notifies.
        /// </summary>
        public bool ParamChange
        {
            get { return _ParamChange; }
            set
            {
                _ParamChange = value;
                this.OnPropertyChanged("ParamChange");
            }
        }
        private bool _Advanced = false;
        /// <summary>
        /// The setter calls MakeAdvanced immediately, and Apply checks the flag before writing
        /// display, display-off timeout and panel-lock changes. MakeAdvanced is not run at load, so
        /// until a caller sets this property those items keep the visibility the markup gives them.
        /// </summary>
        public bool Advanced
        { 
            get { return _Advanced; }
            set 
            {
                _Advanced = value;
                MakeAdvanced();
                this.OnPropertyChanged("Advanced");
            }
        }
        private bool _ShowIntest = true;
        /// <summary>
        /// The setter resizes every row's header column through ShowAllIntest. The field starts
        /// true, but widths only change when the setter runs.
        /// </summary>
        public bool ShowIntest
        {
            get { return _ShowIntest; }
            set
            {
                _ShowIntest = value;
                ShowAllIntest(_ShowIntest);
                this.OnPropertyChanged("ShowIntest");
            }
        }
        /// <summary>
        /// Header column width in pixels while shown; nested rows use 20 less, so the default 140
        /// gives 120.
        /// </summary>
        private int _intestWidth = 140;
        public int IntestWidth
        {
            get { return _intestWidth; }
        }
        private bool _ShowApplyReset = true;
        /// <summary>
        /// The setter shows or collapses the Apply and Reset buttons, then notifies.
        /// </summary>
        public bool ShowApplyReset
        {
            get { return _ShowApplyReset; }
            set
            {
                _ShowApplyReset = value;
                ShowBtnApplyReset(_ShowApplyReset);
                this.OnPropertyChanged("ShowApplyReset");
            }
        }
        /// <summary>
        /// Read-only fixed sizes: ParamWidth stays 220 and InitialHeight 200, since neither has a
        /// setter.
        /// </summary>
        private int _paramWidth = 220;
        public int ParamWidth
        {
            get { return _paramWidth; }
        }
        private int _initialHeight = 200;
        public int InitialHeight
        {
            get { return _initialHeight; }
        }
        #endregion
        /// <summary>
        /// States of the channel-memory loader. A Wait value means a read is requested but not
        /// issued; a During value means it was issued and the next completion event finishes it.
        /// Only in Idle does StartReadingChMem start a read itself; in other states it queues.
        /// EndReadingChMem does nothing for OperationRdTunedGroupEnded.
        /// </summary>
        private enum ChMemOpStatus : int
        {
            Idle = 0,
            WaitRdTunedGroupOperation = 1,
            DuringRdTunedGroupOperation = 2,
            OperationRdTunedGroupEnded = 3,
            
            WaitRdTunedChListOperation = 4,
            DuringRdTunedChListOperation = 5,
            OperationRdTunedChListEnded = 6,
        }

        /// <summary>
        /// First-in, first-out list of waiting read requests; EndReadingChMem removes entry 0 when
        /// the loader is Idle and the processor is free.
        /// </summary>
        private List<ChMemOperation> _ChOpList;
        /// <summary>
        /// Current loader state; Idle at first, being the enum's zero value.
        /// </summary>
        private ChMemOpStatus _StatusChOp;
        /// <summary>
        /// Group targeted by the current or dequeued read; -1 before any read is started or
        /// dequeued.
        /// </summary>
        private int _GroupToRead = -1;

        /// <summary>
        /// Methods that use the processor cast MainProcessor to FSProc, so this device's main
        /// processor has to be an FSProc.
        /// </summary>
        private SeldeVo.MRK9x0.MRK9x0 _Device;
        /// <summary>
        /// The edited receiver. Its cached values feed Reset and are what EvidenceChanges and Apply
        /// compare the controls against.
        /// </summary>
        private Rx _RfRx;

        /// <summary>
        /// Calls EvidenceChanges every 500 ms on this control's dispatcher.
        /// </summary>
        private readonly DispatcherTimer _DifferenceTimer;
        /// <summary>
        /// Set while OnChannel_DataChanged loads device data into controls. EvidenceChanges and
        /// Reset return immediately while it is true, so controls in mid-update are neither colored
        /// nor reloaded.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Keeps InitializeWindow to the first Loaded; later Loaded events only re-subscribe and
        /// reload values without rebuilding the lists.
        /// </summary>
        private bool _firstTimeLoaded;
        /// <summary>
        /// Caption for the message boxes in OnRxErrorResponse; empty when the assembly carries no
        /// product attribute.
        /// </summary>
        private string ProductName;

        /// <summary>
        /// Ties the control to receiver IndexCh of Device. The index is zero-based, so 0 gives the
        /// caption "RX1". The constructor also hooks the optional owner window's Closing event and
        /// starts the difference timer, before the control is ever loaded.
        /// </summary>
        public NewAdvRxChannelParam(SeldeVo.MRK9x0.MRK9x0 Device, int IndexCh, Window Wnd)
        {
            InitializeComponent();
            _Device = Device;
            _RfRx = _Device.GetReceiver((FSProc.RX)IndexCh);
            lblTitle.Content = String.Format("RX{0}", IndexCh + 1);

            _ChOpList = new List<ChMemOperation>();
            ProductName = String.Empty;
            // Reads the product attribute from the assembly of the main window's type, so
            // Application.Current.MainWindow must exist before this control is created.
            Object[] exeAttrib = System.Windows.Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            if ((exeAttrib != null) && (exeAttrib.Length > 0))
            {
                ProductName = ((AssemblyProductAttribute)exeAttrib[0]).Product;
            }

            // Wnd may be null, in which case no Closing handler is hooked.
            if (Wnd != null)
                Wnd.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);

            // At ContextIdle priority a tick runs only after input, layout and rendering are done,
            // so the coloring never competes with the UI.
            _DifferenceTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
            _DifferenceTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _DifferenceTimer.Tick += this.HandleAnimationTick;
            // Starting in the constructor means ticks can come before Loaded fills the lists;
            // EvidenceChanges logs any exception from empty controls.
            _DifferenceTimer.Start();
        }

        /// <summary>
        /// Every tick compares all controls again; nothing is remembered between ticks.
        /// </summary>
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            this.EvidenceChanges();
        }

        /// <summary>
        /// Collapsed, not Hidden, so the buttons also give back their layout space.
        /// </summary>
        private void ShowBtnApplyReset(bool Show)
        {
            try
            {
                if (Show)
                {
                    btnApply.Visibility = Visibility.Visible;
                    btnReset.Visibility = Visibility.Visible;
                }
                else
                {
                    btnApply.Visibility = Visibility.Collapsed;
                    btnReset.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Sets the top header column to _intestWidth (140) or 0, then walks each top-level tree
        /// item through ShowIntestItem. The border turns Hidden rather than Collapsed, keeping its
        /// layout slot while the zero column width removes it from view.
        /// </summary>
        private void ShowAllIntest(bool Show)
        {
            try
            {
                if (Show)
                {
                    bdIntest.Visibility = Visibility.Visible;
                    columnApply.Width = new GridLength(_intestWidth);
                }
                else
                {
                    bdIntest.Visibility = Visibility.Hidden;
                    columnApply.Width = new GridLength(0);
                }
                // A top-level entry that is not a TreeViewItem makes the cast throw; the outer
                // catch logs it and the walk ends there.
                for (int i = 0; i < treeParameters.Items.Count; i++)
                {
					TreeViewItem item = (TreeViewItem)treeParameters.Items[i];
                    ShowIntestItem(item, Show);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Recursive. Each child with a Grid header gets column 0 set to _intestWidth - 20 (120 by
        /// default) or 0, and its own children are handled the same way; then Item's own header
        /// column is set to a fixed 120 or 0. A failing child is logged inside the loop, so the
        /// remaining children are still processed.
        /// </summary>
        private void ShowIntestItem(TreeViewItem Item, bool Show)
        {
            try
            {
                for (int i = 0; i < Item.Items.Count; i++)
                {
                    try
                    {
                        TreeViewItem item = (TreeViewItem)Item.Items[i]; 
                        if (item.Name == "itm_Mode" && Show == false)
                        {
                            item = (TreeViewItem)Item.Items[i];
                        }
                        // The header must be a Grid; otherwise the cast throws and only this child
                        // is skipped.
                        Grid g = (Grid)item.Header;
                        if (Show)
                        {
                            g.ColumnDefinitions[0].Width = new GridLength(_intestWidth - 20);
                        }
                        else
                        {
                            g.ColumnDefinitions[0].Width = new GridLength(0);
                        }
                        if (item.Items.Count > 0)
                        {
                            ShowIntestItem(item, Show);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }
                // Show Item Header
                try
                {
                    // An exact type test, so a header whose type derives from Grid is not changed.
                    if (Item.Header.GetType() == typeof(Grid))
                    {
                        Grid g = (Grid)Item.Header;
                        if (Show)
                        {
                            g.ColumnDefinitions[0].Width = new GridLength(120);
                        }
                        else
                        {
                            g.ColumnDefinitions[0].Width = new GridLength(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// In Advanced mode the display, lock and RSSI detector items are shown, the error item
        /// only while error codes exist, and the TSQ delay and TX battery items only when the
        /// processor supports them. Outside Advanced mode all six items are collapsed.
        /// </summary>
        private void MakeAdvanced()
        {
            try
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;

                if (Advanced)
                {
                    itm_Display.Visibility = Visibility.Visible;
                    // Even in Advanced mode the error item stays collapsed while there are no
                    // codes; Reset and the ERRORS notification update it later.
                    if (_RfRx.Errors == null || _RfRx.Errors.Codes.Count == 0)
                        itm_Errors.Visibility = Visibility.Collapsed;
                    else
                        itm_Errors.Visibility = Visibility.Visible;
                    itm_Locked.Visibility = Visibility.Visible;
                    itm_TsqOnDelay.Visibility = FsProc.IsTsqOnDelaySupported ? Visibility.Visible : Visibility.Collapsed;
                    tviRssiDetector.Visibility = Visibility.Visible;
                    tviTxBattDecEn.Visibility = FsProc.IsTxBattDecodeEnSupported ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    itm_Display.Visibility = Visibility.Collapsed;
                    itm_Errors.Visibility = Visibility.Collapsed;
                    itm_Locked.Visibility = Visibility.Collapsed;
                    itm_TsqOnDelay.Visibility = Visibility.Collapsed;
                    tviRssiDetector.Visibility = Visibility.Collapsed;
                    tviTxBattDecEn.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Shows what Apply would write by coloring each control whose value differs from the
        /// receiver's cached value. Checkboxes use Background, other controls Foreground. Nothing
        /// is sent to the device.
        /// </summary>
        private void EvidenceChanges()
        {
            // Calls from other threads are passed to the UI thread with a blocking Invoke; timer
            // ticks already arrive on that thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => this.EvidenceChanges());
                return;
            }
            try
            {
                // Skipped during a device-data update, so controls caught between two assignments
                // are not marked as changed.
                if (_updating)
                    return;
                // A closed device has no state to compare with.
                if (!_Device.IsOpened)
                    return;

                FSProc FsProc = (FSProc)_Device.MainProcessor;

                // Differences use DarkCyan, held in redBrush; equal values use black, or
                // transparent for checkbox backgrounds. Brushes are created on every tick.
                SolidColorBrush redBrush = new SolidColorBrush(Colors.DarkCyan);
                SolidColorBrush blackBrush = new SolidColorBrush(Colors.Black);

                // Trimmed before comparing, so leading or trailing spaces alone do not mark the
                // name.
                if (txtName.Text.Trim() != _RfRx.Name.Value)
                    txtName.Foreground = redBrush;
                else
                    txtName.Foreground = blackBrush;

                // The stored index of each selected item (-1 if none) is compared with the tuned
                // group and channel, so an empty selection counts as changed unless the tuned
                // value is -1 too.
                int RxFreqChGroup = _RfRx.TunedChannel.Group;
                int RxFreqChChannel = _RfRx.TunedChannel.Channel;
                int cbGroupChGroup = GetSelGroupChannel(cbGroup);
                int cbChannelChChannel = GetSelGroupChannel(cbChannel);
                if (cbGroupChGroup != RxFreqChGroup)
                    cbGroup.Foreground = redBrush;
                else
                    cbGroup.Foreground = blackBrush;
                if (cbChannelChChannel != RxFreqChChannel)
                    cbChannel.Foreground = redBrush;
                else
                    cbChannel.Foreground = blackBrush;

                // FreqHz is converted to double to match the spinner, which holds Hz: 470125000
                // equals a spinner showing 470.125 MHz.
                if (updFrequency.Value != (Double)Convert.ChangeType(_RfRx.TunedFreq.FreqHz, typeof(Double)))
                    updFrequency.Foreground = redBrush;
                else
                    updFrequency.Foreground = blackBrush;

                // Mode Tags are boxed doubles 0.0, 1.0, 2.0, unboxed as Double and compared with
                // the int mode index; a null selection throws and is logged.
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag != (int)_RfRx.TsqConfig.SelectedIndex)
                    cbToneSq.Foreground = redBrush;
                else
                    cbToneSq.Foreground = blackBrush;

                // Only the checkboxes of the selected mode are colored; the collapsed ones of
                // other modes keep their previous color.
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 0)
                {
                    if (chLineOff.IsChecked.Value != _RfRx.TsqConfig.OffLine)
                        chLineOff.Background = redBrush;
                    else
                        chLineOff.Background = Brushes.Transparent;
                    if (chComOff.IsChecked.Value != _RfRx.TsqConfig.OffCom)
                        chComOff.Background = redBrush;
                    else
                        chComOff.Background = Brushes.Transparent;
                }
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 1)
                {
                    if (chLineOn.IsChecked.Value != _RfRx.TsqConfig.OnLine)
                        chLineOn.Background = redBrush;
                    else
                        chLineOn.Background = Brushes.Transparent;
                    if (chComOn.IsChecked.Value != _RfRx.TsqConfig.OnCom)
                        chComOn.Background = redBrush;
                    else
                        chComOn.Background = Brushes.Transparent;
                }
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 2)
                {
                    if (chLinePttPush.IsChecked.Value != _RfRx.TsqConfig.AdvLinePttPush)
                        chLinePttPush.Background = redBrush;
                    else
                        chLinePttPush.Background = Brushes.Transparent;
                    if (chLinePttRel.IsChecked.Value != _RfRx.TsqConfig.AdvLinePttRel)
                        chLinePttRel.Background = redBrush;
                    else
                        chLinePttRel.Background = Brushes.Transparent;
                    if (chComPttPush.IsChecked.Value != _RfRx.TsqConfig.AdvComPttPush)
                        chComPttPush.Background = redBrush;
                    else
                        chComPttPush.Background = Brushes.Transparent;
                    if (chComPttRel.IsChecked.Value != _RfRx.TsqConfig.AdvComPttRel)
                        chComPttRel.Background = redBrush;
                    else
                        chComPttRel.Background = Brushes.Transparent;
                    if (chGpiPttPush.IsChecked.Value != _RfRx.TsqConfig.AdvGpiPttPush)
                        chGpiPttPush.Background = redBrush;
                    else
                        chGpiPttPush.Background = Brushes.Transparent;
                    if (chGpiPttRel.IsChecked.Value != _RfRx.TsqConfig.AdvGpiPttRel)
                        chGpiPttRel.Background = redBrush;
                    else
                        chGpiPttRel.Background = Brushes.Transparent;
                }

                // Expander Tags are unboxed to NR, so every entry in that list must hold an NR
                // value.
                if ((NR)((ComboBoxItem)cbExpander.SelectedItem).Tag != _RfRx.SelectedExpander)
                    cbExpander.Foreground = redBrush;
                else
                    cbExpander.Foreground = blackBrush;

                // Squelch entries were added in table order with Tag equal to position, so
                // SelectedIndex is the squelch index.
                if (cbSquelch.SelectedIndex != _RfRx.SquelchIndex)
                    cbSquelch.Foreground = redBrush;
                else
                    cbSquelch.Foreground = blackBrush;

                // Output-level Tags are ints 0 to 2, compared with the level enum cast to int.
                if ((int)((ComboBoxItem)cbOutLev.SelectedItem).Tag != (int)_RfRx.Output.Level)
                    cbOutLev.Foreground = redBrush;
                else
                    cbOutLev.Foreground = blackBrush;

                // Calibration tone on line and on COM are compared separately.
                if (chLine.IsChecked.Value != _RfRx.Output.IsCalToneActiveOnLine)
                    chLine.Background = redBrush;
                else
                    chLine.Background = Brushes.Transparent;

                if (chCOM.IsChecked.Value != _RfRx.Output.IsCalToneActiveOnCom)
                    chCOM.Background = redBrush;
                else
                    chCOM.Background = Brushes.Transparent;

                // Contrast and timeout come from the model-specific display values: MRK960
                // compares its timeout, MRK950 its backlight, both through updLowTimeout; other
                // models compare neither.
                if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                {
                    if (updContrast.Value != _RfRx.Display960.Contrast)
                        updContrast.Foreground = redBrush;
                    else
                        updContrast.Foreground = blackBrush;

                    if (updLowTimeout.Value != _RfRx.Display960.Timeout)
                        updLowTimeout.Foreground = redBrush;
                    else
                        updLowTimeout.Foreground = blackBrush;
                }
                else if (_Device.DeviceModel == DeviceModel.MRK950_Serie)
                {
                    if (updContrast.Value != _RfRx.Display950.Contrast)
                        updContrast.Foreground = redBrush;
                    else
                        updContrast.Foreground = blackBrush;

                    if (updLowTimeout.Value != _RfRx.Display950.Backlight)
                        updLowTimeout.Foreground = redBrush;
                    else
                        updLowTimeout.Foreground = blackBrush;
                }

                // The display-off timeout exists only on MRK960.
                if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                {
                    if (_RfRx.DisplayOffTimeout != (int)updOffTimeout.Value)
                        updOffTimeout.Foreground = redBrush;
                    else
                        updOffTimeout.Foreground = blackBrush;
                }

                // Diversity is compared on MRK960 only.
                if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                {
                    if (chDiversity.IsChecked.Value != _RfRx.IsFreqDivActive)
                        chDiversity.Background = redBrush;
                    else
                        chDiversity.Background = Brushes.Transparent;
                }

                // The lock is compared in every mode, though Apply writes it only in Advanced
                // mode.
                if (chLocked.IsChecked.Value != _RfRx.IsPanelLocked)
                    chLocked.Background = redBrush;
                else
                    chLocked.Background = Brushes.Transparent;

                // The detector Tag is unboxed to the detector enum; a missing selection throws and
                // is logged.
                RssiDetector.Detector SelectedRssiDetector = (RssiDetector.Detector)((ComboBoxItem)cmbRssiDetector.SelectedItem).Tag;
                if (SelectedRssiDetector != _RfRx.RssiDetector.Value)
                    cmbRssiDetector.Foreground = redBrush;
                else
                    cmbRssiDetector.Foreground = blackBrush;

                // The gains are compared even when unsupported; their items are collapsed then, so
                // the color is not visible.
                if (updAnGain.Value != _RfRx.OutLineAnLevel.Level)
                    updAnGain.Foreground = redBrush;
                else
                    updAnGain.Foreground = blackBrush;

                if (updDigGain.Value != _RfRx.OutLineDigLevel.Level)
                    updDigGain.Foreground = redBrush;
                else
                    updDigGain.Foreground = blackBrush;

                // The TSQ-on delay is compared the same way whether or not its item is shown.
                if (updTsqOnDelay.Value != _RfRx.TsqDelay.Value)
                    updTsqOnDelay.Foreground = redBrush;
                else
                    updTsqOnDelay.Foreground = blackBrush;

                // Battery decode is a checkbox, so it signals through its background.
                if (chkTxBattDec.IsChecked.Value != _RfRx.IsTxBattDecEnabled.Value)
                    chkTxBattDec.Background = redBrush;
                else
                    chkTxBattDec.Background = Brushes.Transparent;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Toggle button: checked expands the whole tree and shows "Collapse"; unchecked collapses
        /// it and shows "Expand".
        /// </summary>
        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            if (btnExpand.IsChecked == false)
            {
                btnExpand.Content = "Expand";
            }
            else
            {
                btnExpand.Content = "Collapse";
            }
            // Each top-level item is handled recursively by ExpandNode; a failure is logged and
            // the remaining items are still processed.
            for (int indexItem = 0; indexItem < treeParameters.Items.Count; indexItem++)
            {
                try
                {
					TreeViewItem item = (TreeViewItem)treeParameters.Items[indexItem];
                    ExpandNode(item, btnExpand.IsChecked.Value);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
        }

        /// <summary>
        /// Enables only the tone-squelch modes the selected noise reduction supports, according to
        /// the processor's NrData. If the selected mode loses support, the selection drops back to
        /// index 0 (OFF). An empty expander selection also resets to OFF. Without NrData, or when
        /// it lacks the selected NR, the tone-squelch list is not changed.
        /// </summary>
        private void cbExpander_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cbExpander.SelectedIndex != -1)
                {
                    FSProc FsProc = (FSProc)_Device.MainProcessor;
                    // NrData can still be null; then nothing is enabled or disabled yet.
                    if (FsProc.NrData == null)
                        return;
                    if (FsProc.NrData.ContainsKey((NR)((ComboBoxItem)cbExpander.SelectedItem).Tag))
                    {
                        NRConfig CfgNR = FsProc.NrData[(NR)((ComboBoxItem)cbExpander.SelectedItem).Tag];
                        Boolean AdvancedEnabled = true;
                        Boolean OnEnabled = true;
                        // The mode falls back to OFF before the ADV item is disabled, so the
                        // selection never sits on a disabled entry.
                        if (CfgNR.TsqAdvSupported == false)
                        {
                            if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 2)
                                if (cbToneSq.Items.Count > 0)
                                    cbToneSq.SelectedIndex = 0;
                            AdvancedEnabled = false;
                        }
                        if (CfgNR.TsqOnSupported == false)
                        {
                            if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 1)
                                if (cbToneSq.Items.Count > 0)
                                    cbToneSq.SelectedIndex = 0;
                            OnEnabled = false;
                        }
                        // Both flags start true, so an expander that supports a mode enables again
                        // an item a previous expander disabled.
                        for (int i = 0; i < cbToneSq.Items.Count; i++)
                        {
                            if ((Double)((ComboBoxItem)cbToneSq.Items[i]).Tag == 2)
                                ((ComboBoxItem)cbToneSq.Items[i]).IsEnabled = AdvancedEnabled;
                            if ((Double)((ComboBoxItem)cbToneSq.Items[i]).Tag == 1)
                                ((ComboBoxItem)cbToneSq.Items[i]).IsEnabled = OnEnabled;
                        }
                    }
                }
                else
                {
                    // No expander selected: the mode is reset to OFF and the item states are left
                    // alone.
                    if (cbToneSq.Items.Count > 0)
                        cbToneSq.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Picks which tone-squelch checkboxes are visible. It tests SelectedIndex, which equals
        /// the Tag since the items were added as OFF, ON, ADV: 0 shows the Off pair, 1 the On pair,
        /// and anything else, -1 included, the six ADV checkboxes. The hardware checks below may
        /// still hide the GPI or COM ones.
        /// </summary>
        private void AudioMatrixSettings()
        {
            try
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;
                string DeviceTypeName = string.Empty;

                if (cbToneSq.SelectedIndex == 0)
                {
                    chLineOff.Visibility = Visibility.Visible;
                    chComOff.Visibility = Visibility.Visible;
                    chLineOn.Visibility = Visibility.Collapsed;
                    chComOn.Visibility = Visibility.Collapsed;
                    chLinePttPush.Visibility = Visibility.Collapsed;
                    chLinePttRel.Visibility = Visibility.Collapsed;
                    chComPttPush.Visibility = Visibility.Collapsed;
                    chComPttRel.Visibility = Visibility.Collapsed;
                    chGpiPttPush.Visibility = Visibility.Collapsed;
                    chGpiPttRel.Visibility = Visibility.Collapsed;
                }
                else if (cbToneSq.SelectedIndex == 1)
                {
                    chLineOff.Visibility = Visibility.Collapsed;
                    chComOff.Visibility = Visibility.Collapsed;
                    chLineOn.Visibility = Visibility.Visible;
                    chComOn.Visibility = Visibility.Visible;
                    chLinePttPush.Visibility = Visibility.Collapsed;
                    chLinePttRel.Visibility = Visibility.Collapsed;
                    chComPttPush.Visibility = Visibility.Collapsed;
                    chComPttRel.Visibility = Visibility.Collapsed;
                    chGpiPttPush.Visibility = Visibility.Collapsed;
                    chGpiPttRel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chLineOff.Visibility = Visibility.Collapsed;
                    chComOff.Visibility = Visibility.Collapsed;
                    chLineOn.Visibility = Visibility.Collapsed;
                    chComOn.Visibility = Visibility.Collapsed;
                    chLinePttPush.Visibility = Visibility.Visible;
                    chLinePttRel.Visibility = Visibility.Visible;
                    chComPttPush.Visibility = Visibility.Visible;
                    chComPttRel.Visibility = Visibility.Visible;
                    chGpiPttPush.Visibility = Visibility.Visible;
                    chGpiPttRel.Visibility = Visibility.Visible;
                }
                if (DeviceTypeName != "BPA42-PTT")
                {
                    chComOff.IsEnabled = false;
                    chComOn.IsEnabled = false;
                    chComPttPush.IsEnabled = false;
                    chComPttRel.IsEnabled = false;
                }
                // With no GPI output, both GPI checkboxes are disabled and hidden in every mode,
                // overriding the visibility set above.
                if (FsProc.Config.GPIOutPresent == false)
                {
                    chGpiPttPush.IsEnabled = false;
                    chGpiPttRel.IsEnabled = false;
                    chGpiPttPush.Visibility = Visibility.Collapsed;
                    chGpiPttRel.Visibility = Visibility.Collapsed;
                }
                // When none of the three COM output types exists, the four COM checkboxes are
                // disabled and hidden, the same override for COM.
                if (FsProc.Config.ComOutTrafo == false && FsProc.Config.ComOutUnbalanced == false && FsProc.Config.ComOutXLRPresent == false)
                {
                    chComOff.IsEnabled = false;
                    chComOn.IsEnabled = false;
                    chComPttPush.IsEnabled = false;
                    chComPttRel.IsEnabled = false;
                    chComPttPush.Visibility = Visibility.Collapsed;
                    chComPttRel.Visibility = Visibility.Collapsed;
                    chComOff.Visibility = Visibility.Collapsed;
                    chComOn.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Lays out the checkboxes on each mode change, including the first selection of index 0 in
        /// InitializeControls.
        /// </summary>
        private void cbToneSq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioMatrixSettings();
        }

        /// <summary>
        /// Depth-first: all descendants change before the node itself. A child that is not a
        /// TreeViewItem is logged and skipped.
        /// </summary>
        private void ExpandNode(TreeViewItem Item, Boolean Expand)
        {
            for (Int32 i = 0; i < Item.Items.Count; i++)
            {
                try
                {
					TreeViewItem item = (TreeViewItem)Item.Items[i];
                    ExpandNode(item, Expand);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            Item.IsExpanded = Expand;
        }

        /// <summary>
        /// The first load builds controls and starts channel-memory reads; every load re-subscribes
        /// and reloads values from the receiver.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_firstTimeLoaded == false)
            {
                InitializeWindow();
                _firstTimeLoaded = true;
            }
            AttachEvents();
            Refresh();
        }

        /// <summary>
        /// Balances AttachEvents in Loaded, so load and unload cycles never leave a duplicate
        /// subscription.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachEvents();
        }

        /// <summary>
        /// Builds the controls, then starts loading the tuned group's channel memory. Without ChMem
        /// it asks for the group read and then the tuned group's channel list; with ChMem it queues
        /// a channel-list re-read only when the tuned group is read but some channel is not.
        /// Example, ChMem null and tuned group 2: the group read starts immediately and the state
        /// turns During, so the channel-list request for group 2 is queued.
        /// </summary>
        private void InitializeWindow()
        {
            // inizializzo i controlli
            InitializeControls();

            // carico la/le lista/e con i canali
            FSProc FsProc = (FSProc)_Device.MainProcessor;
            // The tuned group from the receiver's cached state decides which channels are fetched
            // first.
            int indexGroup = _RfRx.TunedChannel.Group;

            // se la ChMem è nulla devo cominciare ad accendere la macchinetta
            // degli stati per tirare giù tutto quanto
            if (FsProc.ChMem == null)
            {
                // creo un evento di attesa per la prima volta (TunedGroup)
                StartReadingChMem(ChMemOpStatus.WaitRdTunedGroupOperation, indexGroup);
                // creo un evento di attesa per la seconda volta (TunedChList)
                if (indexGroup < FsProc.Config.ChMemGroups && (FsProc.ChMem == null || (FsProc.ChMem.Groups != null && indexGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[indexGroup].IsRead == false)))
                {
                    // The first request has already left Idle or been queued, so this one is
                    // queued and runs after the group read.
                    StartReadingChMem(ChMemOpStatus.WaitRdTunedChListOperation, indexGroup);
                }
            }
            else
            {
                // conterà i canali letti di cui sono già pieno
                int Cont = 0;
                // se c'è un gruppo compreso fra gli indici
                while (FsProc.ChMem.Groups != null && indexGroup < FsProc.ChMem.Groups.Count && Cont < FsProc.ChMem.Groups[indexGroup].Channels.Count && FsProc.ChMem.Groups[indexGroup].Channels[Cont].IsRead == true)
                {
                    // Counts read channels from index 0 to the first unread one; read, read,
                    // unread, read gives 2.
                    Cont++;
                }
                // se il numero di canali letti (quelli di indice minore) è inferiore a quello totale dei canali contenuti nel gruppo indice, creo un re-read
                if (FsProc.ChMem.Groups != null && indexGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[indexGroup].IsRead == true && Cont < FsProc.ChMem.Groups[indexGroup].Channels.Count)
                {
                    // A re-read is queued when the count is short, 2 < 4 above; a group that is
                    // not read yet is skipped here.
                    StartReadingChMem(ChMemOpStatus.WaitRdTunedChListOperation, indexGroup);
                }
            }
        }

        private void DeInitializeWindow()
        {
        }

        /// <summary>
        /// Subscribes to receiver data and error events and to the processor's read and write
        /// completions, both of which advance the loader.
        /// </summary>
        private void AttachEvents()
        {
            _RfRx.DataChanged += OnChannel_DataChanged;
            _RfRx.ErrorResponse += OnRxErrorResponse;

            FSProc FsProc = (FSProc)_Device.MainProcessor;
            FsProc.RdDone += OnProc_RdDone;
            FsProc.WrDone += OnProc_WrDone;
        }

        /// <summary>
        /// Must remove exactly what AttachEvents added; a handler left behind would keep updating
        /// this control after unload.
        /// </summary>
        private void DetachEvents()
        {
            _RfRx.DataChanged -= OnChannel_DataChanged;
            _RfRx.ErrorResponse -= OnRxErrorResponse;

            FSProc FsProc = (FSProc)_Device.MainProcessor;
            FsProc.RdDone -= OnProc_RdDone;
            FsProc.WrDone -= OnProc_WrDone;
        }

        /// <summary>
        /// Public so the constructor can hook it to the owner window's Closing event. It acts only
        /// when no earlier handler cancelled the close; exceptions are logged.
        /// </summary>
        public void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (e.Cancel == false)
                    this.DeInitializeWindow();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Selects the item whose GroupChannelItemCtrl index equals index, so the match does not
        /// rely on list positions. Without a match it clears the selection and returns false; index
        /// 5 in a four-item list selects nothing. Items with other content are logged and skipped.
        /// </summary>
        private Boolean SetGroupChannel(ComboBox cbBox, int index)
        {
            for (int i = 0; i < cbBox.Items.Count; i++)
            {
                try
                {
					ComboBoxItem item = (ComboBoxItem)cbBox.Items[i];
                    GroupChannelItemCtrl c = (GroupChannelItemCtrl)item.Content;
                    if (c.GetIndex() == index)
                    {
                        cbBox.SelectedIndex = i;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            cbBox.SelectedIndex = -1;
            return false;
        }

        /// <summary>
        /// Stored index of the selected item, or -1 when nothing is selected or the cast fails;
        /// callers read -1 as "nothing chosen".
        /// </summary>
        private int GetSelGroupChannel(ComboBox cbBox)
        {
            try
            {
				ComboBoxItem item = (ComboBoxItem)cbBox.SelectedItem;
                if (item != null)
                {
                    GroupChannelItemCtrl ci = (GroupChannelItemCtrl)item.Content;
                    return ci.GetIndex();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
            return -1;
        }

        /// <summary>
        /// Stored index of the item at list position index; an out-of-range position is logged and
        /// returns -1.
        /// </summary>
        private int GetSelGroupChannel(ComboBox cbBox, int index)
        {
            try
            {
				ComboBoxItem item = (ComboBoxItem)cbBox.Items[index];
                GroupChannelItemCtrl ci = (GroupChannelItemCtrl)item.Content;
                return ci.GetIndex();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
            return -1;
        }

        /// <summary>
        /// Rebuilds both lists sized by the configured counts. Read groups show state, name and
        /// description; read channels of the tuned group show their frequency in MHz; everything
        /// else becomes "GRnn" or "CHnn". Each entry stores its position as its index.
        /// </summary>
        private void CreateGroupChannels()
        {
            FSProc FsProc = (FSProc)_Device.MainProcessor;
            int indexGroup = _RfRx.TunedChannel.Group;
            cbGroup.Items.Clear();
            cbChannel.Items.Clear();

            for (int i = 0; i < FsProc.Config.ChMemGroups; i++)
            {
                GroupChannelItemCtrl newGrp = new GroupChannelItemCtrl();
                if (FsProc.ChMem != null && FsProc.ChMem.Groups != null && i < FsProc.ChMem.Groups.Count() && FsProc.ChMem.Groups[i].IsRead == true)
                {
                    if (FsProc.ChMem.Groups[i].IsHidden)
                        newGrp.SetHidden();
                    else if (FsProc.ChMem.Groups[i].IsLocked)
                        newGrp.SetLocked();
                    else
                        newGrp.SetFree();
                    newGrp.SetName(FsProc.ChMem.Groups[i].Name);
                    newGrp.SetDescr(FsProc.ChMem.Groups[i].Descr);
                    newGrp.SetIndex(i);
                }
                else
                {
                    newGrp.SetName(String.Format("GR{0:D2}", i));
                    newGrp.SetDescr("");
                    newGrp.SetIndex(i);
                }
                cbGroup.Items.Add(new ComboBoxItem { Content = newGrp, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
            }
            for (int i = 0; i < FsProc.Config.ChMemChannels; i++)
            {
                GroupChannelItemCtrl newCh = new GroupChannelItemCtrl();
                if (FsProc.ChMem != null && FsProc.ChMem.Groups != null && indexGroup < FsProc.ChMem.Groups.Count() && FsProc.ChMem.Groups[indexGroup].IsRead && FsProc.ChMem.Groups[indexGroup].Channels != null && i < FsProc.ChMem.Groups[indexGroup].Channels.Count() && FsProc.ChMem.Groups[indexGroup].Channels[i].IsRead == true)
                {
                    if (FsProc.ChMem.Groups[indexGroup].Channels[i].IsHidden)
                        newCh.SetHidden();
                    else if (FsProc.ChMem.Groups[indexGroup].Channels[i].IsLocked)
                        newCh.SetLocked();
                    else
                        newCh.SetFree();
                    // Freq is in Hz: 470125000 turns into "470.125" after division by 1e6 and
                    // rounding to 3 decimals.
                    newCh.SetName(String.Format("{0:F3}", Math.Round(FsProc.ChMem.Groups[indexGroup].Channels[i].Freq / 1000000.0, 3)));
                    newCh.DescriptionVisibility(false);
                    newCh.SetIndex(i);
                }
                else
                {
                    newCh.SetName(String.Format("CH{0:D2}", i));
                    newCh.DescriptionVisibility(false);
                    newCh.SetIndex(i);
                }
                cbChannel.Items.Add(new ComboBoxItem { Content = newCh, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
            }
        }

        /// <summary>
        /// Fills lists and sets ranges and visibility once, from the processor's configuration and
        /// the receiver's cached state. An exception not handled locally is logged and shown in a
        /// box titled with model name and serial, and the remaining setup is skipped.
        /// </summary>
        private void InitializeControls()
        {
            try
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;

                // Name
                try
                {
                    // MaxLength keeps the typed name within _RfRx.Name.Size characters.
                    txtName.MaxLength = _RfRx.Name.Size;
                    txtName.Text = _RfRx.Name.Value;
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                // Tuned Channel
                cbGroup.Items.Clear();
                cbChannel.Items.Clear();
                // With ChMem and a tuned group inside the configured range, the lists follow
                // ChMem: styled entries if all is read, placeholders otherwise. The group count
                // here comes from ChMem.Groups, while the fallback branch uses Config.ChMemGroups.
                if (FsProc.ChMem != null && _RfRx.TunedChannel.Group < FsProc.Config.ChMemGroups)
                {
                    // primo giro per capire la situazione della lettura fatta finora
                    int i = 0;
                    // Stops at the first unread group, so i reaches Groups.Count only when all
                    // groups are read.
                    for (i = 0; i < FsProc.ChMem.Groups.Count; i++)
                    {
                        // se per almeno un gruppo non ho ancora letto tutto, esco dal cilo
                        if (FsProc.ChMem.Groups[i].IsRead == false)
                            break;
                    }
                    // se tutti i gruppi sono letti allora coloro la lista per visualizzare esternalità
                    if (i == FsProc.ChMem.Groups.Count)
                    {
                        for (i = 0; i < FsProc.ChMem.Groups.Count; i++)
                        {
                            GroupChannelItemCtrl newGrp = new GroupChannelItemCtrl();
                            if (FsProc.ChMem.Groups[i].IsHidden)
                                newGrp.SetHidden();
                            else if (FsProc.ChMem.Groups[i].IsLocked)
                                newGrp.SetLocked();
                            else
                                newGrp.SetFree();
                            newGrp.SetName(FsProc.ChMem.Groups[i].Name);
                            newGrp.SetDescr(FsProc.ChMem.Groups[i].Descr);
                            newGrp.SetIndex(i);
                            cbGroup.Items.Add(new ComboBoxItem { Content = newGrp, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
                        }
                    }
                    // se non li ho ancora letti tutti coloro la lista con dei valori standard
                    else
                    {
                        // Some group is unread, so all groups get plain "GRnn" names until
                        // RefreshGroupChannel fills in names and marks.
                        for (i = 0; i < FsProc.ChMem.Groups.Count; i++)
                        {
                            GroupChannelItemCtrl newGrp = new GroupChannelItemCtrl();
                            newGrp.SetName(String.Format("GR{0:D2}", i));
                            newGrp.SetDescr("");
                            newGrp.SetIndex(i);
                            cbGroup.Items.Add(new ComboBoxItem { Content = newGrp, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
                        }
                    }
                    // secondo giro per capire la situazione della lettura fatta finora
                    i = 0;
                    // Only the tuned group's channels are listed; other groups load when picked,
                    // through cbGroup_SelectionChanged.
                    for (i = 0; i < FsProc.ChMem.Groups[_RfRx.TunedChannel.Group].Channels.Count; i++)
                    {
                        // se per almeno un gruppo non ho ancora letto tutto, esco dal cilo
                        if (FsProc.ChMem.Groups[_RfRx.TunedChannel.Group].Channels[i].IsRead == false)
                            break;
                    }
                    // se tutti i canali sono letti allora coloro la lista per visualizzare esternalità
                    if (i == FsProc.ChMem.Groups[_RfRx.TunedChannel.Group].Channels.Count)
                    {
                        for (i = 0; i < FsProc.ChMem.Groups[_RfRx.TunedChannel.Group].Channels.Count; i++)
                        {
                            GroupChannelItemCtrl newCh = new GroupChannelItemCtrl();
                            if (FsProc.ChMem.Groups[_RfRx.TunedChannel.Group].Channels[i].IsHidden)
                                newCh.SetHidden();
                            else if (FsProc.ChMem.Groups[_RfRx.TunedChannel.Group].Channels[i].IsLocked)
                                newCh.SetLocked();
                            else
                                newCh.SetFree();
                            newCh.SetName(String.Format("{0:F3}", Math.Round(FsProc.ChMem.Groups[_RfRx.TunedChannel.Group].Channels[i].Freq / 1000000.0, 3)));
                            newCh.DescriptionVisibility(false);
                            newCh.SetIndex(i);
                            cbChannel.Items.Add(new ComboBoxItem { Content = newCh, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
                        }
                    }
                    // se non li ho ancora letti tutti coloro la lista con dei valori standard
                    else
                    {
                        // The placeholder channel list is sized by Config.ChMemChannels, not by
                        // the group's channel count.
                        for (i = 0; i < FsProc.Config.ChMemChannels; i++)
                        {
                            GroupChannelItemCtrl newCh = new GroupChannelItemCtrl();
                            newCh.SetName(String.Format("CH{0:D2}", i));
                            newCh.DescriptionVisibility(false);
                            newCh.SetIndex(i);
                            cbChannel.Items.Add(new ComboBoxItem { Content = newCh, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
                        }
                    }
                }
                else
                {
                    // No ChMem yet or tuned group out of range: both lists are placeholders sized
                    // by configuration.
                    for (int i = 0; i < FsProc.Config.ChMemGroups; i++)
                    {
                        GroupChannelItemCtrl newGrp = new GroupChannelItemCtrl();
                        newGrp.SetName(String.Format("GR{0:D2}", i));
                        newGrp.SetDescr("");
                        newGrp.SetIndex(i);
                        cbGroup.Items.Add(new ComboBoxItem { Content = newGrp, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
                    }
                    for (int i = 0; i < FsProc.Config.ChMemChannels; i++)
                    {
                        GroupChannelItemCtrl newCh = new GroupChannelItemCtrl();
                        newCh.SetName(String.Format("CH{0:D2}", i));
                        newCh.DescriptionVisibility(false);
                        newCh.SetIndex(i);
                        cbChannel.Items.Add(new ComboBoxItem { Content = newCh, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch });
                    }
                }

                // Receiver frequency
                updFrequency.Maximum = (Double)Convert.ChangeType(FsProc.Config.MaxFreqMHz * 1000000.0, typeof(Double));
                // The spinner holds Hz and shows MHz with 3 decimals via Divisor 1e6; MinFreqMHz
                // 470 gives 470000000. It starts at the lower limit until Reset loads the tuned
                // frequency.
                updFrequency.Value = (Double)Convert.ChangeType(FsProc.Config.MinFreqMHz * 1000000.0, typeof(Double));
                updFrequency.Minimum = (Double)Convert.ChangeType(FsProc.Config.MinFreqMHz * 1000000.0, typeof(Double));
                // The step is the PLL step in Hz, so each click moves the frequency by one PLL
                // step.
                updFrequency.Step = (Double)Convert.ChangeType(FsProc.Config.PllStepHz, typeof(Double));
                updFrequency.Divisor = 1000000.0;
                updFrequency.NumDec = 3;
                updFrequency.TextUnMeas = "MHz";
                updFrequency.ShowUnMeas = true;

                // Squelch
                cbSquelch.Items.Clear();
                // Adds 49 squelch entries labelled in dBuV from SQUELCH_TAB, with Tag equal to
                // position.
                for (int i = 0; i < 49; i++)
                    cbSquelch.Items.Add(new ComboBoxItem { Content = FSProc.SQUELCH_TAB[i] + " dBuV", Tag = i });

                // Noise Reduction
                try 
                {
                    int ix;
                    // One expander entry per NR value the processor enables, named by
                    // WDevice.GetNrName and tagged with the NR value.
                    for (ix = 0; ix < FsProc.EnabledNR.NoiseReduction.Count; ix++)
                    {
                        try
                        {
                            cbExpander.Items.Add(new ComboBoxItem { Content = SeldeVo.WDevice.GetNrName(FsProc.EnabledNR.NoiseReduction[ix]), Tag = FsProc.EnabledNR.NoiseReduction[ix] });
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex);
                            // A failed name lookup still adds an entry, keeping the list
                            // one-to-one with EnabledNR; its Tag is null.
                            cbExpander.Items.Add(new ComboBoxItem { Content = "Unknown", Tag = null });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                // Tonesquelch
                cbToneSq.Items.Clear();
                // Mode Tags are doubles, which is why every comparison unboxes them as Double.
                cbToneSq.Items.Add(new ComboBoxItem { Content = "OFF", Tag = 0.0 });
                cbToneSq.Items.Add(new ComboBoxItem { Content = "ON", Tag = 1.0 });
                cbToneSq.Items.Add(new ComboBoxItem { Content = "ADV", Tag = 2.0 });
                // Selecting index 0 raises SelectionChanged, laying out the OFF checkboxes before
                // Reset loads the actual mode.
                cbToneSq.SelectedIndex = 0;

                // Output Level
                cbOutLev.Items.Clear();
                // Tags stay 0 to 2; AddOutLevelOffset only raises the labels by 6 dBu, so Tag 1
                // reads "12 dBu" instead of "6 dBu".
                if (FsProc.AddOutLevelOffset)
                {
                    cbOutLev.Items.Add(new ComboBoxItem { Content = "6 dBu", Tag = 0 });
                    cbOutLev.Items.Add(new ComboBoxItem { Content = "12 dBu", Tag = 1 });
                    cbOutLev.Items.Add(new ComboBoxItem { Content = "18 dBu", Tag = 2 });
                }
                else
                {
                    cbOutLev.Items.Add(new ComboBoxItem { Content = "0 dBu", Tag = 0 });
                    cbOutLev.Items.Add(new ComboBoxItem { Content = "6 dBu", Tag = 1 });
                    cbOutLev.Items.Add(new ComboBoxItem { Content = "12 dBu", Tag = 2 });
                }
                // The COM calibration-tone checkbox is disabled when no COM output hardware
                // exists.
                if (FsProc.Config.ComOutTrafo == false && FsProc.Config.ComOutUnbalanced == false && FsProc.Config.ComOutXLRPresent == false)
                    chCOM.IsEnabled = false;

                //Diversity
                if (_Device.DeviceModel != DeviceModel.MRK960_Serie)
                    itm_Diversity.Visibility = Visibility.Collapsed;

                //Contrast
                updContrast.Minimum = 0;
                // Contrast 0 to 15, step 1, for both models.
                updContrast.Maximum = 15;
                updContrast.Step = 1;

                //LowTimeOut
                updLowTimeout.Minimum = 5;
                // Default timeout 5 to 120 in steps of 5; on MRK950 this becomes 0 to 10 in steps
                // of 1 and the label reads "Light".
                updLowTimeout.Maximum = 120;
                updLowTimeout.Step = 5;

                // Only MRK960 gets a display-off timeout range, 0 to 240 in steps of 5.
                if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                {
                    //Display OffTimeOut
                    updOffTimeout.Minimum = 0;
                    updOffTimeout.Maximum = 240;
                    updOffTimeout.Step = 5;
                }
                else if (_Device.DeviceModel == DeviceModel.MRK950_Serie)
                {
                    lblLowTimeout.Content = "Light";
                    updLowTimeout.Minimum = 0;
                    updLowTimeout.Maximum = 10;
                    updLowTimeout.Step = 1;
                }

                // The display-off timeout item is collapsed on all models but MRK960.
                if (_Device.DeviceModel != DeviceModel.MRK960_Serie)
                    itm_DisplayOffTimeout.Visibility = Visibility.Collapsed;

                // One entry per detector, labelled with the enum name and tagged with the value.
                cmbRssiDetector.Items.Add(new ComboBoxItem { Content = RssiDetector.Detector.Peak.ToString(), Tag = RssiDetector.Detector.Peak });
                cmbRssiDetector.Items.Add(new ComboBoxItem { Content = RssiDetector.Detector.RMS.ToString(), Tag = RssiDetector.Detector.RMS });
                cmbRssiDetector.Items.Add(new ComboBoxItem { Content = RssiDetector.Detector.True_Avarage.ToString(), Tag = RssiDetector.Detector.True_Avarage });

                if (FsProc.IsOutGainSupported == false)
                {
                    // Without output-gain support both gain items are collapsed and no ranges are
                    // set.
                    itm_OutGainAn.Visibility = itm_OutGainDig.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Digital gain also needs an AES output; analog gain stays either way.
                    if (FsProc.Config.AESOutPresent == false)
                        itm_OutGainDig.Visibility = Visibility.Collapsed;
                    InitOutGain();
                    UpdateOutGain();
                }

                if (FsProc.IsTsqOnDelaySupported == false)
                {
                    itm_TsqOnDelay.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Range and step come from the receiver's delay descriptor, then the value is
                    // loaded.
                    InitTsqOnDelay();
                    UpdateTsqOnDelay();
                }

                if (FsProc.IsTxBattDecodeEnSupported == false)
                {
                    // Without TX battery decode support the item is collapsed; otherwise the
                    // checkbox is loaded.
                    tviTxBattDecEn.Visibility = Visibility.Collapsed;
                }
                else
                {
                    InitTxBattDecEn();
                    UpdateTxBattDecEn();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                // Titled with model name and serial so the user knows which device failed.
                System.Windows.MessageBox.Show(ex.Message, String.Format("{0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Makes one error row header: two 120-pixel columns and a 30-pixel row, with the bold
        /// message in column 1, so the empty column 0 takes the place of other rows' header column.
        /// </summary>
        private object AddError(string sError)
        {
            Grid gr = new Grid();
            gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            Label lbl = new Label();
            lbl.FontSize = 13.3;
            lbl.FontWeight = FontWeights.Bold;
            lbl.Height = 30.0;
            lbl.VerticalContentAlignment = VerticalAlignment.Center;
            lbl.Content = sError;
            gr.Children.Add(lbl);
            // Column 1 puts the text next to where other rows show their header.
            Grid.SetColumn(lbl, 1);
            Grid.SetRow(lbl, 0);
            return gr;
        }

        /// <summary>
        /// Same as Reset: unsaved edits are dropped by reloading from the receiver.
        /// </summary>
        public void Refresh()
        {
            this.Reset();
        }

        /// <summary>
        /// Loads every cached receiver value into the controls, lays out the tone-squelch
        /// checkboxes again and updates the out-of-range label. It returns at once while
        /// OnChannel_DataChanged is running; an exception is logged and leaves later controls as
        /// they were.
        /// </summary>
        public void Reset()
        {
            try
            {
                if (_updating == true)
                    return;

                FSProc FsProc = (FSProc)_Device.MainProcessor;
                txtName.Text = _RfRx.Name.Value;

                try
                {
                    // The error list is rebuilt completely, one row per code, text from
                    // Errors.GetErrorDescr.
                    itm_Errors.Items.Clear();
                    if (_RfRx.Errors == null || _RfRx.Errors.Codes.Count == 0)
                        itm_Errors.Visibility = Visibility.Collapsed;
                    else
                        itm_Errors.Visibility = Visibility.Visible;

					// Aggiungo un errore
					if (_RfRx.Errors != null)
					{
						for (int i = 0; i < _RfRx.Errors.Codes.Count; i++)
						{
							itm_Errors.Items.Add(new TreeViewItem { Header = AddError(Errors.GetErrorDescr(_RfRx.Errors.Codes[i])) });
						}
					}
				}
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                int IRxFreqChGroup = _RfRx.TunedChannel.Group;
                int IRxFreqChChannel = _RfRx.TunedChannel.Channel;

                // Selections are matched by stored index rather than position; an index missing
                // from the list clears the selection.
                this.SetGroupChannel(cbGroup, IRxFreqChGroup);
                this.SetGroupChannel(cbChannel, IRxFreqChChannel);

                // Spinner in Hz, converted to double.
                updFrequency.Value = (Double)Convert.ChangeType(_RfRx.TunedFreq.FreqHz, typeof(Double));

                cbSquelch.SelectedIndex = _RfRx.SquelchIndex;

                // iterate over and all elements of expander list then select the item that matches with device current expander state
                for (int i = 0; i < cbExpander.Items.Count; i++)
                {
					// The first entry whose NR Tag matches is selected; without a match the old
					// selection stays.
					ComboBoxItem item = (ComboBoxItem)cbExpander.Items[i];
					NR expID = (NR)item.Tag;
                    if (expID == _RfRx.SelectedExpander)
                    {
                        cbExpander.SelectedIndex = i;
                        break;
                    }
                }

                // iterate over and all elements of Tone/Squelch list then select the item that matches with device current Tone/Squelch state
                for (int i = 0; i < cbToneSq.Items.Count; i++)
                {
					// Same match for the mode: the double Tag against the int mode index.
					ComboBoxItem item = (ComboBoxItem)cbToneSq.Items[i];
                    if ((Double)item.Tag == (int)_RfRx.TsqConfig.SelectedIndex)
                    {
                        cbToneSq.SelectedIndex = i;
                        break;
                    }
                }

                // setup Tone/Squelch
                chLineOff.IsChecked = _RfRx.TsqConfig.OffLine;
                // All ten checkboxes are loaded, not just the active mode's, so switching mode
                // shows device values immediately.
                chComOff.IsChecked = _RfRx.TsqConfig.OffCom;
                chLineOn.IsChecked = _RfRx.TsqConfig.OnLine;
                chComOn.IsChecked = _RfRx.TsqConfig.OnCom;
                chLinePttPush.IsChecked = _RfRx.TsqConfig.AdvLinePttPush;
                chLinePttRel.IsChecked = _RfRx.TsqConfig.AdvLinePttRel;
                chComPttPush.IsChecked = _RfRx.TsqConfig.AdvComPttPush;
                chComPttRel.IsChecked = _RfRx.TsqConfig.AdvComPttRel;
                chGpiPttPush.IsChecked = _RfRx.TsqConfig.AdvGpiPttPush;
                chGpiPttRel.IsChecked = _RfRx.TsqConfig.AdvGpiPttRel;
                // Called explicitly because reselecting the same mode raises no SelectionChanged,
                // yet the layout must match the mode.
                this.AudioMatrixSettings();

                // iterate over and all elements of output level list then select the item that matches with device output level
                for (int i = 0; i < cbOutLev.Items.Count; i++)
                {
					// Output-level Tags are ints compared with the level enum cast to int.
					ComboBoxItem item = (ComboBoxItem)cbOutLev.Items[i];
					if ((Int32)item.Tag == (int)_RfRx.Output.Level)
                    {
                        cbOutLev.SelectedIndex = i;
                        break;
                    }
                }
                chLine.IsChecked = _RfRx.Output.IsCalToneActiveOnLine;
                chCOM.IsChecked = _RfRx.Output.IsCalToneActiveOnCom;

                // Diversity is loaded on MRK960 only.
                if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                    chDiversity.IsChecked = _RfRx.IsFreqDivActive;

                // The lock checkbox is loaded in every mode, even when its item is collapsed.
                chLocked.IsChecked = _RfRx.IsPanelLocked;

                // Display values come from the model-specific fields; other models leave these
                // spinners unchanged.
                if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                {
                    updContrast.Value = _RfRx.Display960.Contrast;
                    updLowTimeout.Value = _RfRx.Display960.Timeout;
                    updOffTimeout.Value = _RfRx.DisplayOffTimeout;
                }
                else if (_Device.DeviceModel == DeviceModel.MRK950_Serie)
                {
                    updContrast.Value = _RfRx.Display950.Contrast;
                    updLowTimeout.Value = _RfRx.Display950.Backlight;
                }

                for (int i = 0; i < cmbRssiDetector.Items.Count; i++)
                {
					// The first detector entry whose Tag matches is selected.
					ComboBoxItem item = (ComboBoxItem)cmbRssiDetector.Items[i];
					if ((RssiDetector.Detector)item.Tag == _RfRx.RssiDetector.Value)
                    {
                        cmbRssiDetector.SelectedIndex = i;
                        break;
                    }
                }

                // Fill OutLevelAn && OutLevelDig field
                this.UpdateOutGain();
                // fill TsqOnDelay field
                this.UpdateTsqOnDelay();
                // fill TxBattDecodeEn field
                this.UpdateTxBattDecEn();

                // Runs after selections and frequency are set, since it reads both.
                this.ControlFrequencyRange();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Handles one receiver notification: e.Command tells which setting changed, and only its
        /// controls are reloaded. Dispatcher.Invoke makes the notifying thread wait for the UI
        /// update. _updating is set for the whole update and cleared in finally, so coloring
        /// resumes even after an exception.
        /// </summary>
        private void OnChannel_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => this.OnChannel_DataChanged(sender, e));
                return;
            }

            FSProc FsProc = (FSProc)_Device.MainProcessor;

            // Set before any control changes, so timer ticks and a Reset raised by these updates
            // do nothing until finally.
            _updating = true;

            try
            {
            switch ((Cmd)e.Command)
            {
                case Cmd.NAME:
                    {
                        txtName.Text = _RfRx.Name.Value;
                    }
                    break;
                // A configuration notice only affects the out-of-range label here.
                case Cmd.CONFIG:
                    {
                        ControlFrequencyRange();
                    }
                    break;
				case Cmd.ERRORS:
					{
						try
						{
							// Same rebuild as in Reset, with its own catch so a failure only logs.
							itm_Errors.Items.Clear();
							if (_RfRx.Errors == null || _RfRx.Errors.Codes.Count == 0)
								itm_Errors.Visibility = Visibility.Collapsed;
							else
								itm_Errors.Visibility = Visibility.Visible;

							// Aggiungo un errore
							if (_RfRx.Errors != null)
							{
								for (int i = 0; i < _RfRx.Errors.Codes.Count; i++)
								{
									itm_Errors.Items.Add(new TreeViewItem { Header = AddError(Errors.GetErrorDescr(_RfRx.Errors.Codes[i])) });
								}
							}
						}
						catch (Exception ex)
						{
							Log.WriteStringToLog(ex);
						}
					}
					break;
				case Cmd.LOCK:
                    {
                        // Only loads the flag; writing it happens through Apply in Advanced mode.
                        chLocked.IsChecked = _RfRx.IsPanelLocked;  
                    }
                    break;

                case Cmd.SQUELCH:
                    {
                        // Squelch position equals the squelch index.
                        cbSquelch.SelectedIndex = _RfRx.SquelchIndex;
                    }
                    break;
                case Cmd.NRSYSTEM:
                    {
                        // Only the NR-select subcommand reselects the expander; other NR
                        // subcommands are ignored.
                        if (e.SubCommand == (int)SubCmd.NRSYSTEM_SELECT)
                        {
                            for (int i = 0; i < cbExpander.Items.Count; i++)
                            {
								ComboBoxItem item = (ComboBoxItem)cbExpander.Items[i];
								NR expID = (NR)item.Tag;
                                if (expID == _RfRx.SelectedExpander)
                                {
                                    cbExpander.SelectedIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case Cmd.DISPLAY:
                    {
                        // Reloads contrast and timeout or backlight for the model; the MRK960 off
                        // timeout has its own notification.
                        if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                        {
                            updContrast.Value = _RfRx.Display960.Contrast;
                            updLowTimeout.Value = _RfRx.Display960.Timeout;
                        }
                        else if (_Device.DeviceModel == DeviceModel.MRK950_Serie)
                        {
                            updContrast.Value = _RfRx.Display950.Contrast;
                            updLowTimeout.Value = _RfRx.Display950.Backlight;
                        }
                    }
                    break;
                case Cmd.DISPLAY_OFF_TIMEOUT:
                    {
                        // Off timeout exists only on MRK960.
                        if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                            updOffTimeout.Value = _RfRx.DisplayOffTimeout;
                    }
                    break;
                case Cmd.AUDIOMATRIX:
                    {
                        // iterate over and all elements of Tone/Squelch list then select the item that matches with device current Tone/Squelch state
                        for (int i = 0; i < cbToneSq.Items.Count; i++)
                        {
							// Reselects the mode, reloads all ten checkboxes and lays them out,
							// the same steps as in Reset.
							ComboBoxItem item = (ComboBoxItem)cbToneSq.Items[i];
							if ((Double)item.Tag == (int)_RfRx.TsqConfig.SelectedIndex)
                            {
                                cbToneSq.SelectedIndex = i;
                                break;
                            }
                        }

                        // setup Tone/Squelch
                        chLineOff.IsChecked = _RfRx.TsqConfig.OffLine;
                        chComOff.IsChecked = _RfRx.TsqConfig.OffCom;
                        chLineOn.IsChecked = _RfRx.TsqConfig.OnLine;
                        chComOn.IsChecked = _RfRx.TsqConfig.OnCom;
                        chLinePttPush.IsChecked = _RfRx.TsqConfig.AdvLinePttPush;
                        chLinePttRel.IsChecked = _RfRx.TsqConfig.AdvLinePttRel;
                        chComPttPush.IsChecked = _RfRx.TsqConfig.AdvComPttPush;
                        chComPttRel.IsChecked = _RfRx.TsqConfig.AdvComPttRel;
                        chGpiPttPush.IsChecked = _RfRx.TsqConfig.AdvGpiPttPush;
                        chGpiPttRel.IsChecked = _RfRx.TsqConfig.AdvGpiPttRel;
                        this.AudioMatrixSettings();
                    }
                    break;
                case Cmd.TUNECHANNEL:
                    {
                        // Both lists are reselected from the tuned group and channel, then the
                        // label is refreshed.
                        int IRxFreqChGroup = _RfRx.TunedChannel.Group;
                        int IRxFreqChChannel = _RfRx.TunedChannel.Channel;
                        this.SetGroupChannel(cbGroup, IRxFreqChGroup);
                        this.SetGroupChannel(cbChannel, IRxFreqChChannel);

                        this.ControlFrequencyRange();
                    }
                    break;

                case Cmd.TUNEFREQUENCY:
                    {
                        // Loads the tuned frequency in Hz; the label check follows since it
                        // depends on it.
                        updFrequency.Value = (Double)Convert.ChangeType(_RfRx.TunedFreq.FreqHz, typeof(Double));

                        this.ControlFrequencyRange();
                    }
                    break;

                case Cmd.FREQ_DIV:
                    {
                        // Diversity exists only on MRK960.
                        if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                            chDiversity.IsChecked = _RfRx.IsFreqDivActive;
                    }
                    break;

                case Cmd.OUTPUT:
                    {
                        // iterate over and all elements of output level list then select the item that matches with device output level
                        for (int i = 0; i < cbOutLev.Items.Count; i++)
                        {
							// Output level and both calibration-tone flags are reloaded together.
							ComboBoxItem item = (ComboBoxItem)cbOutLev.Items[i];
							if ((Int32)item.Tag == (int)_RfRx.Output.Level)
                            {
                                cbOutLev.SelectedIndex = i;
                                break;
                            }
                        }
                        chLine.IsChecked = _RfRx.Output.IsCalToneActiveOnLine;
                        chCOM.IsChecked = _RfRx.Output.IsCalToneActiveOnCom;
                    }
                    break;

                case Cmd.DETECTOR:
                    {
                        for (int i = 0; i < cmbRssiDetector.Items.Count; i++)
                        {
							ComboBoxItem item = (ComboBoxItem)cmbRssiDetector.Items[i];
							if ((RssiDetector.Detector)item.Tag == _RfRx.RssiDetector.Value)
                            {
                                cmbRssiDetector.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                    break;

                case Cmd.AUDIO:
                    {
                        switch ((SubCmd)e.SubCommand)
                        {
                            // Audio subcommands refresh either the gain spinners or the TSQ delay;
                            // others do nothing.
                            case SubCmd.AUDIO_OUT_GAIN:
                                {
                                    this.UpdateOutGain();
                                }
                                break;
                            case SubCmd.AUDIO_TSQ_DELAY:
                                {
                                    this.UpdateTsqOnDelay();
                                }
                                break;
                        }
                    }
                    break;
                case Cmd.BATTERY:
                    {
                        // Only the TX-battery-decode subcommand is handled.
                        if (e.SubCommand == (int)SubCmd.BATTERY_TX_BATT_DEC_EN)
                            this.UpdateTxBattDecEn();
                    }
                    break;
                default:
                    break;
            }
            }
            finally
            {
                // Cleared even after an exception, so one failed update cannot stop the coloring
                // for good.
                _updating = false;
            }
        }

        /// <summary>
        /// Shows receiver errors except reply timeouts. The text is the exception message if
        /// present, else the description of a nonzero response code, else the parse-error
        /// description; a description of the action is appended when the message's runtime type is
        /// exactly NETv2Msg.
        /// </summary>
        private void OnRxErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => this.OnRxErrorResponse(sender, e));
                return;
            }
            // Reply timeouts produce no message box at all.
            if (e.ParseError != ParseError.DeviceReplyTimeout)
            {
                String sHead;
                if (e.Exception != null && e.Exception.Message != null)
                    sHead = e.Exception.Message;
                else if (e.Code != 0)
                    sHead = NetMsg.GetResponseDescr(e.Code);
                else
                    sHead = Norberio.Protocol.Msg.GetParseErrorDescr(e.ParseError);
                String sAction = "";
                // Exact type test: a message of a type derived from NETv2Msg gets no action text.
                if (e.Message != null && typeof(NETv2Msg) == e.Message.GetType())
                {
                    NETv2Msg m = (NETv2Msg)e.Message;
                    sAction = NETv2Msg.GetActionDescr(sender, e.Message);
                }
                sHead += sAction;
                // Captioned with ProductName, which is empty without the product attribute.
                MessageBox.Show(sHead, ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Applies all changes, passing the fixed filter "All" and a null value.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this.Apply("All", null);
        }

        /// <summary>
        /// Sends only the settings whose control differs from the receiver's cached value, one
        /// command or command group each. It shows an error box and returns when the device is
        /// closed. An exception stops the remaining writes and is logged and shown; cached values
        /// change only when the device answers, so EvidenceChanges keeps marking settings until
        /// then.
        /// </summary>
        public void Apply(String sfilter, Object value)
        {
            try
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;

                // A closed device gets an error box titled with model name and serial, and nothing
                // is sent.
                if (_Device.IsOpened == false)
                {
                    System.Windows.MessageBox.Show("Communication Closed!", String.Format("{0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Compared untrimmed, unlike in EvidenceChanges, so a trailing-space edit is still
                // sent.
                if (txtName.Text != _RfRx.Name.Value)
                    _RfRx.SendCmd_WriteName(txtName.Text);

                // Spinner in Hz, command in MHz: 470125000 is sent as 470.125.
                if ((Double)updFrequency.Value != (Double)Convert.ChangeType(_RfRx.TunedFreq.FreqHz, typeof(Double)))
                    _RfRx.SendCmd_WriteTuneFreq((Double)Convert.ChangeType(updFrequency.Value / 1000000.0, typeof(Double)));

                int IRxFreqChGroup = _RfRx.TunedChannel.Group;
                int IRxFreqChChannel = _RfRx.TunedChannel.Channel;
                int cbGroupChGroup = this.GetSelGroupChannel(cbGroup);
                int cbChannelChChannel = this.GetSelGroupChannel(cbChannel);
                // Tuning is sent when either list holds a selection differing from the tuned one;
                // the tuned frequency is then read back, since tuning a channel changes it.
                if ((cbGroupChGroup != -1 && cbGroupChGroup != IRxFreqChGroup) || (cbChannelChChannel != -1 && cbChannelChChannel != IRxFreqChChannel))
                {
                    _RfRx.SendCmd_WriteTuneCh(cbGroupChGroup, cbChannelChChannel);
                    _RfRx.SendCmd_ReadTuneFreq();
                }

                // A mode change alone counts, so a new mode is written even when its checkboxes
                // match the device.
                Boolean Modified = false;
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag != (int)_RfRx.TsqConfig.SelectedIndex)
                    Modified = true;
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 0)
                {
                    if (chLineOff.IsChecked.Value != _RfRx.TsqConfig.OffLine)
                        Modified = true;
                    if (chComOff.IsChecked.Value != _RfRx.TsqConfig.OffCom)
                        Modified = true;
                    if (Modified == true)
                    {
                        // The config always holds all ten flags: the active mode's from the
                        // checkboxes, the rest passed through from the device so they stay as they
                        // are.
                        _RfRx.SendCmd_WriteTsqConfig(TsqConfig.Create(TsqConfig.Type.Off, chLineOff.IsChecked.Value, chComOff.IsChecked.Value, _RfRx.TsqConfig.OnLine, _RfRx.TsqConfig.OnCom, _RfRx.TsqConfig.AdvLinePttRel, _RfRx.TsqConfig.AdvComPttRel, _RfRx.TsqConfig.AdvGpiPttRel, _RfRx.TsqConfig.AdvLinePttPush, _RfRx.TsqConfig.AdvComPttPush, _RfRx.TsqConfig.AdvGpiPttPush));
                        Modified = false;
                    }
                }
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 1)
                {
                    if (chLineOn.IsChecked.Value != _RfRx.TsqConfig.OnLine)
                        Modified = true;
                    if (chComOn.IsChecked.Value != _RfRx.TsqConfig.OnCom)
                        Modified = true;
                    if (Modified == true)
                    {
                        // ON mode takes only the two On flags from the UI.
                        _RfRx.SendCmd_WriteTsqConfig(TsqConfig.Create(TsqConfig.Type.On, _RfRx.TsqConfig.OffLine, _RfRx.TsqConfig.OffCom, chLineOn.IsChecked.Value, chComOn.IsChecked.Value, _RfRx.TsqConfig.AdvLinePttRel, _RfRx.TsqConfig.AdvComPttRel, _RfRx.TsqConfig.AdvGpiPttRel, _RfRx.TsqConfig.AdvLinePttPush, _RfRx.TsqConfig.AdvComPttPush, _RfRx.TsqConfig.AdvGpiPttPush));
                        Modified = false;
                    }
                }
                if ((Double)((ComboBoxItem)cbToneSq.SelectedItem).Tag == 2)
                {
                    if (chLinePttPush.IsChecked.Value != _RfRx.TsqConfig.AdvLinePttPush)
                        Modified = true;
                    if (chLinePttRel.IsChecked.Value != _RfRx.TsqConfig.AdvLinePttRel)
                        Modified = true;
                    if (chComPttPush.IsChecked.Value != _RfRx.TsqConfig.AdvComPttPush)
                        Modified = true;
                    if (chComPttRel.IsChecked.Value != _RfRx.TsqConfig.AdvComPttRel)
                        Modified = true;
                    if (chGpiPttPush.IsChecked.Value != _RfRx.TsqConfig.AdvGpiPttPush)
                        Modified = true;
                    if (chGpiPttRel.IsChecked.Value != _RfRx.TsqConfig.AdvGpiPttRel)
                        Modified = true;
                    if (Modified == true)
                    {
                        // ADV mode takes the six PTT flags from the UI, release flags before push
                        // flags as Create expects; Off and On flags repeat the device values.
                        _RfRx.SendCmd_WriteTsqConfig(TsqConfig.Create(TsqConfig.Type.Advanced, _RfRx.TsqConfig.OffLine, _RfRx.TsqConfig.OffCom, _RfRx.TsqConfig.OnLine, _RfRx.TsqConfig.OnCom, chLinePttRel.IsChecked.Value, chComPttRel.IsChecked.Value, chGpiPttRel.IsChecked.Value, chLinePttPush.IsChecked.Value, chComPttPush.IsChecked.Value, chGpiPttPush.IsChecked.Value));
                        Modified = false;
                    }
                }
                // Modified can only still be true when the selected Tag is none of 0, 1 or 2,
                // since each branch clears it after writing.
                if (Modified == true)
                {
                    _RfRx.SendCmd_WriteTsqConfig(TsqConfig.Create((TsqConfig.Type)((ComboBoxItem)cbToneSq.SelectedItem).Tag, _RfRx.TsqConfig.OffLine, _RfRx.TsqConfig.OffCom, _RfRx.TsqConfig.OnLine, _RfRx.TsqConfig.OnCom, _RfRx.TsqConfig.AdvLinePttRel, _RfRx.TsqConfig.AdvComPttRel, _RfRx.TsqConfig.AdvGpiPttRel, _RfRx.TsqConfig.AdvLinePttPush, _RfRx.TsqConfig.AdvComPttPush, _RfRx.TsqConfig.AdvGpiPttPush));
                }

                // The expander is compared by NR Tag and written as that value.
                if ((NR)((ComboBoxItem)cbExpander.SelectedItem).Tag != _RfRx.SelectedExpander)
                {
                    _RfRx.SendCmd_WriteSelectNr((NR)((ComboBoxItem)cbExpander.SelectedItem).Tag);
                }

                // Squelch position is written as the squelch index.
                if (cbSquelch.SelectedIndex != _RfRx.SquelchIndex)
                {
                    _RfRx.SendCmd_WriteSquelch(cbSquelch.SelectedIndex);
                }

                // Level and both calibration-tone flags go out in one command, so any one change
                // resends all three.
                Modified = false;
                if ((int)((ComboBoxItem)cbOutLev.SelectedItem).Tag != (int)_RfRx.Output.Level)
                    Modified = true;
                if (chLine.IsChecked.Value != _RfRx.Output.IsCalToneActiveOnLine)
                    Modified = true;
                if (chCOM.IsChecked.Value != _RfRx.Output.IsCalToneActiveOnCom)
                    Modified = true;
                if (Modified == true)
                {
                    // The int Tag is cast to the output-level enum the command takes.
                    _RfRx.SendCmd_WriteOutput(chLine.IsChecked.Value, chCOM.IsChecked.Value, (Rx.OutData.OutLevel)((int)((ComboBoxItem)cbOutLev.SelectedItem).Tag));
                }

                // Diversity is written on MRK960 in every mode, not only Advanced.
                if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                {
                    if (chDiversity.IsChecked.Value != _RfRx.IsFreqDivActive)
                        _RfRx.SendCmd_WriteFreqDiv(chDiversity.IsChecked.Value);
                }

                // Display, off-timeout and panel-lock changes are written only in Advanced mode,
                // where those items are shown.
                if (Advanced)
                {
                    Modified = false;
                    if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                    {
                        if (updContrast.Value != _RfRx.Display960.Contrast)
                            Modified = true;
                        if (updLowTimeout.Value != _RfRx.Display960.Timeout)
                            Modified = true;
                        if (Modified == true)
                        {
                            // Timeout goes first, then contrast, both truncated to int.
                            _RfRx.SendCmd_WriteDisplay960((int)updLowTimeout.Value, (int)updContrast.Value);
                        }
                    }
                    else if (_Device.DeviceModel == DeviceModel.MRK950_Serie)
                    {
                        if (updContrast.Value != _RfRx.Display950.Contrast)
                            Modified = true;
                        if (updLowTimeout.Value != _RfRx.Display950.Backlight)
                            Modified = true;
                        if (Modified == true)
                        {
                            // On MRK950 the first argument is the timeout spinner, which holds the
                            // backlight value there.
                            _RfRx.SendCmd_WriteDisplay950((int)updLowTimeout.Value, (int)updContrast.Value);
                        }
                    }
                    // Off timeout exists only on MRK960.
                    if (_Device.DeviceModel == DeviceModel.MRK960_Serie)
                    {
                        if (_RfRx.DisplayOffTimeout != (int)updOffTimeout.Value)
                            _RfRx.SendCmd_WriteDisplayOffTimeout((int)updOffTimeout.Value);
                    }
                    // The lock goes out as the checkbox state.
                    if (chLocked.IsChecked.Value != _RfRx.IsPanelLocked)
                    {
                        _RfRx.SendCmd_WriteRemoteLock(chLocked.IsChecked.Value);
                    }
                }

                // RSSI detector, gains, delay and battery decode are written in every mode when
                // they differ.
                RssiDetector.Detector SelectedRssiDetector = (RssiDetector.Detector)((ComboBoxItem)cmbRssiDetector.SelectedItem).Tag;
                if (SelectedRssiDetector != _RfRx.RssiDetector.Value)
                    _RfRx.SendCmd_WriteRssiDetector(SelectedRssiDetector);

                // Analog gain is written with OutType.Codec, truncated to int.
                if (updAnGain.Value != _RfRx.OutLineAnLevel.Level)
                    _RfRx.SendCmd_WriteOutGain(OutType.Codec, (int)updAnGain.Value);

                // Digital gain is written with OutType.AesEbu.
                if (updDigGain.Value != _RfRx.OutLineDigLevel.Level)
                    _RfRx.SendCmd_WriteOutGain(OutType.AesEbu, (int)updDigGain.Value);

                // The delay is truncated to int before sending.
                if (updTsqOnDelay.Value != _RfRx.TsqDelay.Value)
                    _RfRx.SendCmd_WriteTsqDelay((int)updTsqOnDelay.Value);

                // Battery decode is sent as the checkbox state.
                if (chkTxBattDec.IsChecked.Value != _RfRx.IsTxBattDecEnabled.Value)
                    _RfRx.SendCmd_WriteBatteryTxBattDecEn(chkTxBattDec.IsChecked.Value);
            }
            catch (Exception ex)
            {
                // Logged, then shown in a generic "Error" box.
                Log.WriteStringToLog(ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Drops edits by reloading every control from the receiver.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Warns on the channel label when the tuned channel's stored frequency lies outside the
        /// receiver range and the receiver is tuned to that limit instead. The label is reset first
        /// and only changes when the selected group and channel equal the tuned ones and that
        /// channel is read. Example: MaxFreqMHz 790, stored 800000000 Hz, tuned 790000000 Hz shows
        /// "Channel:790 MHz!" with a tooltip.
        /// </summary>
        private void ControlFrequencyRange()
        {
            FSProc FsProc = (FSProc)_Device.MainProcessor;
            // Reset on every call so the warning goes away once the condition ends; an earlier
            // tooltip is kept.
            lblChannel.Content = "Channel:";
            int indexGroup = _RfRx.TunedChannel.Group;
            int indexChannel = _RfRx.TunedChannel.Channel;
            int selGroup = GetSelGroupChannel(cbGroup);
            int selChannel = GetSelGroupChannel(cbChannel);

            if (FsProc.ChMem != null && (selGroup == indexGroup) && (selChannel == indexChannel) && FsProc.ChMem.Groups != null && selGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[selGroup].Channels != null && selChannel < FsProc.ChMem.Groups[selGroup].Channels.Count && FsProc.ChMem.Groups[selGroup].IsRead && FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].IsRead)
            {
                // Limits are turned into Hz by multiplying the MHz config value by 1000000.
                if ((FsProc.ChMem.Groups[selGroup].Channels[selChannel].Freq < FsProc.Config.MinFreqMHz * 1000000) && _RfRx.TunedFreq.FreqHz == FsProc.Config.MinFreqMHz * 1000000 )
                {
                    lblChannel.ToolTip = String.Format("Channel frequency out of range!\n\rThe tuned frequency is {0} Mhz! (min range level)", FsProc.Config.MinFreqMHz);
                    lblChannel.Content = String.Format("Channel:{0} MHz!", FsProc.Config.MinFreqMHz);
                }
                else if ((FsProc.ChMem.Groups[selGroup].Channels[selChannel].Freq > FsProc.Config.MaxFreqMHz * 1000000) && _RfRx.TunedFreq.FreqHz == FsProc.Config.MaxFreqMHz * 1000000)
                {
                    // The upper-limit case mirrors the lower one with MaxFreqMHz.
                    lblChannel.ToolTip = String.Format("Channel frequency out of range!\n\rThe tuned frequency is {0} Mhz! (max range level)", FsProc.Config.MaxFreqMHz);
                    lblChannel.Content = String.Format("Channel:{0} MHz!", FsProc.Config.MaxFreqMHz);
                }
            }
        }

        /// <summary>
        /// Updates list entries from ChMem after reads. Each group entry is enabled again, then
        /// hidden groups are disabled and marked; names, descriptions and marks come from read
        /// groups only. Channel entries are refreshed only under the selected group's entry. The
        /// label check runs last.
        /// </summary>
        public void RefreshGroupChannel()
        {
            FSProc FsProc = (FSProc)_Device.MainProcessor;
            for (int indexGroup = 0; indexGroup < cbGroup.Items.Count; indexGroup++)
            {
                try
                {
					ComboBoxItem cbItemGr = (ComboBoxItem)cbGroup.Items[indexGroup];
                    // Enabled first so a group that stopped being hidden can be chosen again.
                    cbItemGr.IsEnabled = true;
                    GroupChannelItemCtrl g = (GroupChannelItemCtrl)cbItemGr.Content;
                    int chGroup = g.GetIndex();

                    if (FsProc.ChMem != null && FsProc.ChMem.Groups != null && chGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[chGroup].IsRead)
                    {
                        if (FsProc.ChMem.Groups[chGroup].IsHidden)
                        {
                            // Hidden groups are disabled; cbGroup_SelectionChanged also reverts a
                            // selection of one.
                            cbItemGr.IsEnabled = false;
                            g.SetHidden();
                        }
                        else if (FsProc.ChMem.Groups[chGroup].IsLocked)
                            g.SetLocked();
                        else
                            g.SetFree();
                        g.SetName(FsProc.ChMem.Groups[chGroup].Name);
                        g.SetDescr(FsProc.ChMem.Groups[chGroup].Descr);
                        g.SetIndex(chGroup);
                    }
                    // cbChannel only lists the selected group's channels, so only that group's
                    // channels are refreshed.
                    if (cbItemGr == (ComboBoxItem)cbGroup.SelectedItem)
                    {
                        for (int indexChannel = 0; indexChannel < cbChannel.Items.Count; indexChannel++)
                        {
                            try
                            {
								ComboBoxItem cbItemCh = (ComboBoxItem)cbChannel.Items[indexChannel];
                                cbItemCh.IsEnabled = true;
                                GroupChannelItemCtrl h = (GroupChannelItemCtrl)cbItemCh.Content;
                                int chChannel = h.GetIndex();

                                if (FsProc.ChMem != null && FsProc.ChMem.Groups != null && chGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[chGroup].IsRead && FsProc.ChMem.Groups[chGroup].Channels != null && chChannel < FsProc.ChMem.Groups[chGroup].Channels.Count && FsProc.ChMem.Groups[chGroup].Channels[chChannel].IsRead)
                                {
                                    if (FsProc.ChMem.Groups[chGroup].Channels[chChannel].IsHidden)
                                    {
                                        h.SetHidden();
                                        cbItemCh.IsEnabled = false;
                                    }
                                    else if (FsProc.ChMem.Groups[chGroup].Channels[chChannel].IsLocked)
                                        h.SetLocked();
                                    else
                                        h.SetFree();
                                    // The channel name is its frequency in MHz with 3 decimals, as
                                    // when the list is built.
                                    h.SetName(String.Format("{0:F3}", Math.Round(FsProc.ChMem.Groups[chGroup].Channels[chChannel].Freq / 1000000.0, 3)));
                                    h.DescriptionVisibility(false);
                                    h.SetIndex(chChannel);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            // Runs after the lists change, since the label depends on the selected entries.
            this.ControlFrequencyRange();
        }

        /// <summary>
        /// On a group change: a hidden group is refused by restoring the previous selection. If all
        /// channels of the new group are read, the channel entries are restyled from ChMem.
        /// Otherwise they become placeholders and a channel-list read is requested for the group.
        /// </summary>
        private void cbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FSProc FsProc = (FSProc)_Device.MainProcessor;
            Boolean IsChannelRead = false;

            // Clearing the selection does nothing.
            if (cbGroup.SelectedIndex == -1)
            {
                return;
            }
            int selGroup = this.GetSelGroupChannel(cbGroup);
            if (selGroup == -1)
            {
                return;
            }
            // se la lista dei gruppi è stata caricata
            if (FsProc.ChMem != null)
            {
                int iCh = 0;
                // se il range delle chmem supera la selezione del gruppo corrente
                if (FsProc.ChMem.Groups != null && selGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[selGroup] != null && FsProc.ChMem.Groups[selGroup].IsHidden == true)
                {
                    // Restoring the removed entry raises SelectionChanged again, now for a group
                    // that is not hidden.
                    if (e.RemovedItems.Count > 0)
                    {
                        cbGroup.SelectedItem = e.RemovedItems[0];
                    }
                    return;
                }
                // conterà i canali letti di cui sono già pieno
                int Cont = 0;
                // Counts channel entries, by stored index, that are read in the new group, up to
                // the first unread one.
                for (Cont = 0; Cont < cbChannel.Items.Count; Cont++)
                {
                    iCh = GetSelGroupChannel(cbChannel, Cont);
                    // se c'è un gruppo compreso fra gli indici
                    if (!(iCh >= 0 && FsProc.ChMem.Groups != null && selGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[selGroup] != null && FsProc.ChMem.Groups[selGroup].Channels != null && iCh < FsProc.ChMem.Groups[selGroup].Channels.Count && FsProc.ChMem.Groups[selGroup].Channels[iCh] != null && FsProc.ChMem.Groups[selGroup].Channels[iCh].IsRead == true))
                    {
                        break;
                    }
                }
                // Compared with Config.ChMemChannels: with 16 configured channels all 16 must be
                // read; stopping at 10 counts as not read.
                if (Cont == FsProc.Config.ChMemChannels)
                    IsChannelRead = true;
            }
            if (IsChannelRead == true)
            {
                // All read: entries are restyled from the new group's memory and no read is
                // started.
                for (int i = 0; i < cbChannel.Items.Count; i++)
                {
                    try
                    {
						ComboBoxItem item = (ComboBoxItem)cbChannel.Items[i];
                        GroupChannelItemCtrl c = (GroupChannelItemCtrl)item.Content;
                        int iCh = c.GetIndex();
                        if (FsProc.ChMem != null && FsProc.ChMem.Groups != null && selGroup < FsProc.ChMem.Groups.Count() && FsProc.ChMem.Groups[selGroup].IsRead && FsProc.ChMem.Groups[selGroup].Channels != null && i < FsProc.ChMem.Groups[selGroup].Channels.Count() && FsProc.ChMem.Groups[selGroup].Channels[iCh].IsRead == true)
                        {
                            if (FsProc.ChMem.Groups[selGroup].Channels[iCh].IsHidden)
                            {
                                c.SetHidden();
                            }
                            else if (FsProc.ChMem.Groups[selGroup].Channels[iCh].IsLocked)
                                c.SetLocked();
                            else
                                c.SetFree();
                            c.SetName(String.Format("{0:F3}", Math.Round(FsProc.ChMem.Groups[selGroup].Channels[iCh].Freq / 1000000.0, 3)));
                            c.DescriptionVisibility(false);
                            c.SetIndex(iCh);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }
                return;
            }
            // Not all read: every configured position gets a cleared "CHnn" placeholder; positions
            // missing from the list are logged.
            for (int i = 0; i < FsProc.Config.ChMemChannels; i++)
            {
                try
                {
					ComboBoxItem item = (ComboBoxItem)cbChannel.Items[i];
                    GroupChannelItemCtrl c = (GroupChannelItemCtrl)item.Content;
                    // SetClear removes hidden or locked marks left from the previous group.
                    c.SetClear();
                    c.SetName(String.Format("CH{0:D2}", i));
                    c.DescriptionVisibility(false);
                    c.SetIndex(i);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            // The channel-list request is started or queued depending on the loader state.
            if (selGroup < FsProc.Config.ChMemGroups)
            {
                this.StartReadingChMem(ChMemOpStatus.WaitRdTunedChListOperation, selGroup);
            }
        }

        /// <summary>
        /// Requests a channel-memory read. When Idle with the processor free, the read starts and
        /// the state becomes the matching During value. When Idle but the processor is busy, or
        /// when a read is running, the request is queued unless an identical one waits already. A
        /// null device does nothing.
        /// </summary>
        private void StartReadingChMem(ChMemOpStatus Status, int Group)
        {
            if (_Device != null)
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;

                // se non è in esecuzione
                if (_StatusChOp == ChMemOpStatus.Idle)
                {
                    // Idle with the processor free: read now and move to During, so the next
                    // completion finishes it.
                    if (FsProc.Running == false)
                    {
                        switch (Status)
                        {
                            case ChMemOpStatus.WaitRdTunedGroupOperation:
                                _StatusChOp = ChMemOpStatus.DuringRdTunedGroupOperation;
                                _GroupToRead = Group;
                                // The group read uses fixed arguments; _GroupToRead only records
                                // which group EndReadingChMem checks afterwards.
                                FsProc.ReadChMem(0, -1, 0, 1);
                                break;
                            case ChMemOpStatus.WaitRdTunedChListOperation:
                                _StatusChOp = ChMemOpStatus.DuringRdTunedChListOperation;
                                _GroupToRead = Group;
                                // The channel-list read passes the target group first.
                                FsProc.ReadChMem(_GroupToRead, 1, 0, -1);
                                break;
                        }
                    }
                    else
                    {
                        // controllo se non sto già inserendo la stessa operazione di lettura chMem
                        int i = 0;
                        // Idle but busy processor: the request is queued and EndReadingChMem takes
                        // it once the processor is free.
                        for (i = 0; i < _ChOpList.Count; i++)
                        {
                            // se c'è o lettura del gruppo o scrittura del gruppo, ordini sofferenti e non modificabili
                            if (_ChOpList[i].Operation == Status && _ChOpList[i].Index == Group)
                            {
                                break;
                            }
                        }
                        // creo l'operazione di wait
                        if (i >= _ChOpList.Count)
                        {
                            // Queued only if the search reached the end, so identical requests
                            // never appear twice.
                            _ChOpList.Add(new ChMemOperation(Status, Group));
                        }
                    }
                    return;
                }
                // controllo se non sto già inserendo la stessa operazione di lettura chMem
                int j = 0;
                // A read is already running: queue with the same duplicate check.
                for (j = 0; j < _ChOpList.Count; j++)
                {
                    // se c'è o lettura del gruppo o scrittura del gruppo, ordini sofferenti e non modificabili
                    if (_ChOpList[j].Operation == Status && _ChOpList[j].Index == Group)
                    {
                        break;
                    }
                }
                // creo l'operazione di wait
                if (j >= _ChOpList.Count)
                {
                    _ChOpList.Add(new ChMemOperation(Status, Group));
                }
            }
        }

        /// <summary>
        /// Advances the loader after a processor read or write completes, only while the processor
        /// is not running. When Idle it takes the next queued request, or refreshes the lists if
        /// none. Wait states issue their read if still needed; During states refresh, go Idle and
        /// recurse while requests remain. Example: During group read with [WaitChList 2] queued;
        /// the refresh runs, the recursive call dequeues, finds group 2 read with an unread
        /// channel, starts that read and waits.
        /// </summary>
        private void EndReadingChMem()
        {
            if (_Device != null)
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;

                // se il FsProc non sta più facendo niente
                if (FsProc.Running == false)
                {
                    // controllo se ci stanno altri stati in attesa
                    if (_StatusChOp == ChMemOpStatus.Idle && _ChOpList.Count() > 0)
                    {
                        // The dequeued Wait state and group become current and are handled by the
                        // switch in this same call.
                        _StatusChOp = _ChOpList[0].Operation;
                        _GroupToRead = _ChOpList[0].Index;
                        _ChOpList.RemoveAt(0);

                    }
                    else if (_StatusChOp == ChMemOpStatus.Idle && _ChOpList.Count() == 0)
                    {
                        // Nothing pending: the lists are still refreshed, so results of other
                        // operations, such as a saved channel frequency, show up.
                        this.RefreshGroupChannel();
                    }
                    // Idle has no case, so after a plain refresh the call ends.
                    switch (_StatusChOp)
                    {
                        case ChMemOpStatus.OperationRdTunedGroupEnded:
                            break;
                        case ChMemOpStatus.WaitRdTunedGroupOperation:
                            // The group read is issued only while memory or the target group is
                            // unread; otherwise refresh and return to Idle.
                            if (FsProc.ChMem == null || FsProc.ChMem.Groups[_GroupToRead].IsRead == false)
                            {
                                // A refused read keeps the Wait state, so the next completion
                                // event retries.
                                if (FsProc.ReadChMem(0, -1, 0, 1) == false)
                                    break;
                                _StatusChOp = ChMemOpStatus.DuringRdTunedGroupOperation;
                            }
                            else
                            {
                                this.RefreshGroupChannel();
                                _StatusChOp = ChMemOpStatus.Idle;
                                if (_ChOpList.Count() > 0)
                                {
                                    // Hands over to the next queued request by recursion.
                                    this.EndReadingChMem();
                                }
                            }
                            break;

                        // The issued group read has finished: refresh, go Idle and take the next
                        // request.
                        case ChMemOpStatus.DuringRdTunedGroupOperation:
                            this.RefreshGroupChannel();
                            _StatusChOp = ChMemOpStatus.Idle;
                            if (_ChOpList.Count() > 0)
                            {
                                this.EndReadingChMem();
                            }
                            break;
                        case ChMemOpStatus.WaitRdTunedChListOperation:
                            {
                                // Counts leading read channels of the target group, as
                                // InitializeWindow does.
                                int Cont = 0;
                                for (Cont = 0; FsProc.ChMem != null && Cont < FsProc.ChMem.Groups[_GroupToRead].Channels.Count && FsProc.ChMem.Groups[_GroupToRead].Channels[Cont].IsRead == true; Cont++)
                                {
                                }
                                // Reads when memory is absent, or the group is read with some
                                // channel unread; an unread group falls to the else branch and is
                                // only refreshed.
                                if (FsProc.ChMem == null || (FsProc.ChMem.Groups[_GroupToRead].IsRead == true && Cont < FsProc.ChMem.Groups[_GroupToRead].Channels.Count))
                                {
                                    // A refused read keeps the Wait state for a retry.
                                    if (FsProc.ReadChMem(_GroupToRead, 1, 0, -1) == false)
                                        break;
                                    _StatusChOp = ChMemOpStatus.DuringRdTunedChListOperation;
                                }
                                else
                                {
                                    this.RefreshGroupChannel();
                                    _StatusChOp = ChMemOpStatus.Idle;
                                    if (_ChOpList.Count() > 0)
                                    {
                                        this.EndReadingChMem();
                                    }
                                }
                                break;
                            }

                        // The issued channel-list read has finished: same refresh and hand-over.
                        case ChMemOpStatus.DuringRdTunedChListOperation:
                            this.RefreshGroupChannel();
                            _StatusChOp = ChMemOpStatus.Idle;
                            if (_ChOpList.Count() > 0)
                            {
                                this.EndReadingChMem();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Marshals to the UI thread, blocking the caller, then advances the loader.
        /// </summary>
        private void OnProc_RdDone(object sender, ActivityDoneEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => this.OnProc_RdDone(sender, e));
                return;
            }

            this.EndReadingChMem();
        }

        /// <summary>
        /// Write completions advance the loader too, so a saved channel frequency triggers a list
        /// refresh.
        /// </summary>
        private void OnProc_WrDone(object sender, ActivityDoneEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => this.OnProc_WrDone(sender, e));
                return;
            }

            this.EndReadingChMem();
        }

        /// <summary>
        /// On a channel change: restores the previous entry when the current group or the chosen
        /// channel is hidden in ChMem; otherwise updates the save-frequency button. Clearing the
        /// selection does nothing.
        /// </summary>
        private void cbChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FSProc FsProc = (FSProc)_Device.MainProcessor;
            int chGroup = this.GetSelGroupChannel(cbGroup);
            int chChannel = this.GetSelGroupChannel(cbChannel);
            if (chChannel == -1)
            {
                return;
            }
            if (FsProc.ChMem != null)
            {
                // The group is checked first, so no channel of a hidden group can be picked.
                if (FsProc.ChMem.Groups != null && chGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[chGroup] != null && FsProc.ChMem.Groups[chGroup].IsHidden == true)
                {
                    if (e.RemovedItems.Count > 0)
                        cbChannel.SelectedItem = e.RemovedItems[0];
                    return;
                }
                // Restoring the removed entry raises SelectionChanged again for a channel that is
                // not hidden.
                if (FsProc.ChMem.Groups != null && chGroup < FsProc.ChMem.Groups.Count && FsProc.ChMem.Groups[chGroup] != null && FsProc.ChMem.Groups[chGroup].Channels != null && chChannel < FsProc.ChMem.Groups[chGroup].Channels.Count && FsProc.ChMem.Groups[chGroup].Channels[chChannel].IsHidden == true)
                {
                    if (e.RemovedItems.Count > 0)
                        cbChannel.SelectedItem = e.RemovedItems[0];
                    return;
                }
            }
            // Without ChMem nothing is refused and only the button is updated.
            RefreshTunedChannelFreq();
        }

        /// <summary>
        /// Backing delegate for GlobalItemExpand, reached through the explicit accessors.
        /// </summary>
        private EventHandler _GlobalItemExpand;
        public event EventHandler GlobalItemExpand
        {
            add { _GlobalItemExpand += value; }
            remove { _GlobalItemExpand -= value; }
        }

        /// <summary>
        /// Passes a tree item's Expanded event on to outside listeners, with the item as sender and
        /// EventArgs.Empty.
        /// </summary>
        private void item_Expanded(object sender, RoutedEventArgs e)
        {
            if (_GlobalItemExpand != null)
                _GlobalItemExpand(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Sets every top-level item of this tree that shares item's Name, other than item itself,
        /// to item's expansion state. Matching by Name lets an item from another tree drive this
        /// one; equal empty names also match.
        /// </summary>
        public void ExpandedItem(TreeViewItem item)
        {
            try
            {
				for (int i = 0; i < treeParameters.Items.Count; i++)
				{
					try
					{
						TreeViewItem treeItem = (TreeViewItem)treeParameters.Items[i];
						// Both names must be non-null; the reference test keeps item from matching
						// itself.
						if (treeItem != item && treeItem.Name != null && item.Name != null && treeItem.Name == item.Name)
						{
							treeItem.IsExpanded = item.IsExpanded;
						}
					}
					catch (Exception ex)
					{
						Log.WriteStringToLog(ex);
					}
				}
			}
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Shows the save-frequency button only for a selected channel that is read, neither hidden
        /// nor locked, and whose stored frequency differs from the spinner value truncated to whole
        /// Hz. Example: stored 470125000, spinner 470150000, so the button is shown.
        /// </summary>
        private void RefreshTunedChannelFreq()
        {
            try
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;
                int IRxFreqChGroup = _RfRx.TunedChannel.Group;
                int IRxFreqChChannel = _RfRx.TunedChannel.Channel;
                int selGroup = this.GetSelGroupChannel(cbGroup);
                int selChannel = this.GetSelGroupChannel(cbChannel);
                // Collapsed first, so any failed test or exception leaves it hidden.
                btnSaveFrequency.Visibility = Visibility.Collapsed;
                // Channel data is read by combo box position as well as by stored index; they
                // agree when positions match indexes, as when the lists are built.
                if (FsProc.ChMem != null && FsProc.ChMem.Groups != null && (selGroup >= 0 && selChannel >= 0 && selGroup < FsProc.ChMem.Groups.Count) && FsProc.ChMem.Groups[selGroup].Channels != null && selChannel < FsProc.ChMem.Groups[selGroup].Channels.Count && FsProc.ChMem.Groups[selGroup].IsRead && FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].IsRead && FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].IsHidden == false && FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].IsLocked == false && (int)updFrequency.Value != FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].Freq)
                {
                    btnSaveFrequency.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Saves the spinner frequency into the selected channel of channel memory, under the same
        /// read, not-hidden and not-locked tests that show the button, which is collapsed first.
        /// The write completion then runs EndReadingChMem, which refreshes the lists.
        /// </summary>
        private void btnSaveFrequency_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSProc FsProc = (FSProc)_Device.MainProcessor;
                int IRxFreqChGroup = _RfRx.TunedChannel.Group;
                int IRxFreqChChannel = _RfRx.TunedChannel.Channel;
                int selGroup = this.GetSelGroupChannel(cbGroup);
                int selChannel = this.GetSelGroupChannel(cbChannel);
                btnSaveFrequency.Visibility = Visibility.Collapsed;
                if (FsProc.ChMem != null && FsProc.ChMem.Groups != null && (selGroup >= 0 && selChannel >= 0 && selGroup < FsProc.ChMem.Groups.Count) && FsProc.ChMem.Groups[selGroup].Channels != null && selChannel < FsProc.ChMem.Groups[selGroup].Channels.Count && FsProc.ChMem.Groups[selGroup].IsRead && FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].IsRead && FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].IsHidden == false && FsProc.ChMem.Groups[selGroup].Channels[cbChannel.SelectedIndex].IsLocked == false)
                {
                    // A new ChMem shaped like the current one (group count and the selected
                    // group's channel count), holding just the channel value to write.
                    SeldeVo.ChMem NewChMem = new ChMem(FsProc.ChMem.Groups.Count, FsProc.ChMem.Groups[selGroup].Channels.Count, 0, 100);
                    // Rounded to whole Hz: 470150000.4 becomes 470150000.
                    NewChMem.Groups[selGroup].Channels[selChannel].Freq = Convert.ToInt32(Math.Round(updFrequency.Value, 0));
                    // Written without waiting; the list update comes with the write's completion
                    // event.
                    FsProc.WriteChMem(NewChMem, false);
                }

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Updates the save-frequency button on every change. When the spinner reports
        /// ValueWritten, the frequency is also sent at once, converted to MHz and rounded to 6
        /// decimals, keeping whole Hz: 470125000 is sent as 470.125.
        /// </summary>
        private void updFrequency_ValueChanged(object sender, RoutedEventArgs e)
        {
            this.RefreshTunedChannelFreq();
            try
            {
                if (updFrequency.ValueWritten == true)
                    _RfRx.SendCmd_WriteTuneFreq(Math.Round(updFrequency.Value / 1000000.0, 6));
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Both gains range from -24 to 24; only the analog spinner's step is set here.
        /// </summary>
        private void InitOutGain()
        {
            updAnGain.Minimum = updDigGain.Minimum = -24.0;
            updAnGain.Maximum = updDigGain.Maximum = 24.0;
            updAnGain.Step = 1.0;
        }

        /// <summary>
        /// Loads both gain spinners from the receiver's cached line levels.
        /// </summary>
        private void UpdateOutGain()
        {
            updAnGain.Value = _RfRx.OutLineAnLevel.Level;
            updDigGain.Value = _RfRx.OutLineDigLevel.Level;
        }

        /// <summary>
        /// Range and step come from the receiver's TSQ-delay descriptor, not fixed numbers.
        /// </summary>
        private void InitTsqOnDelay()
        {
            updTsqOnDelay.Minimum = _RfRx.TsqDelay.Minimum;
            updTsqOnDelay.Maximum = _RfRx.TsqDelay.Maximum;
            updTsqOnDelay.Step = _RfRx.TsqDelay.Step;
        }

        private void UpdateTsqOnDelay()
        {
            updTsqOnDelay.Value = _RfRx.TsqDelay.Value;
        }

        private void InitTxBattDecEn()
        {
        }

        /// <summary>
        /// Loads the battery-decode checkbox from the receiver's cached flag.
        /// </summary>
        private void UpdateTxBattDecEn()
        {
            chkTxBattDec.IsChecked = _RfRx.IsTxBattDecEnabled.Value;
        }
    }
}
