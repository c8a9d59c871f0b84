/*
 * Shows and edits the settings of an MFL device's main processor, which every method casts to
 * FSProc. Editable fields are the name, display brightness and timeout, panel lock, blink and the
 * high optical power alarm. Read-only fields are connectors, network and version data,
 * temperatures, voltages and active errors. Reset copies the processor's cached values into the
 * controls, and Apply sends only the fields that differ, then a save command. A 500 ms timer marks
 * fields edited but not yet applied and polls temperature and voltages, while DataChanged
 * notifications refresh the matching controls. The _updating flag, set while a notification is
 * handled, makes the timer work and Reset skip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Markup;

using Msg = Norberio.Protocol.Msg;
using NetMsg = Norberio.Protocol.NetMsg;
using Cmd = Norberio.Protocol.NETv2Msg.Cmd;
using SubCmd = Norberio.Protocol.NETv2Msg.SubCmd;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;
using ErrorMsgEventArgs = Norberio.Protocol.Msg.ErrorMsgEventArgs;
using ParseError = Norberio.Protocol.Msg.ParseError;
using SeldeVo;
using SeldeVo.MFL;
using System.Linq;

namespace Wpf_SelvaVio.MFL
{
    public partial class NewMFLDeviceParam : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, ISetting
    {
        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name passed in; the setters pass literal strings, so
        /// renaming a property also means editing its string.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        // SETTING props SECTION
        bool _ParamChange = true;
        /// <summary>
        /// The setter only stores the flag and raises the notification; no other work depends on it
        /// in this class.
        /// </summary>
        public bool ParamChange
        {
            get
            {
                return _ParamChange;
            }
            set
            {
                _ParamChange = value;
                OnPropertyChanged("ParamChange");
            }
        }
        private bool _Advanced;
        public bool Advanced
        {
           get
           {
                return _Advanced;
           }
            set
            {
                _Advanced = value;
                MakeAdvanced();

                OnPropertyChanged("Advanced");
            }
        }

        bool _ShowApplyReset = true;
        /// <summary>
        /// The setter applies the visibility to both buttons at once through ShowBtnApplyReset, so
        /// the field and the UI stay in step before listeners are notified.
        /// </summary>
        public bool ShowApplyReset
        {
            get
            {
                return _ShowApplyReset;
            }
            set
            {
                _ShowApplyReset = value;
                ShowBtnApplyReset(_ShowApplyReset);
                OnPropertyChanged("ShowApplyReset");
            }
        }

        bool _ShowIntest = true;
        /// <summary>
        /// Setting this widens or collapses the first header column of every tree node through
        /// ShowAllIntest.
        /// </summary>
        public bool ShowIntest
        {
            get
            {
                return _ShowIntest;
            }
            set
            {
                _ShowIntest = value;
                ShowAllIntest(_ShowIntest);
                OnPropertyChanged("ShowIntest");
            }
        }

        int _intestWidth = 140;
        /// <summary>
        /// Fixed at 140; ShowIntestItem uses IntestWidth - 20, so child header caption columns
        /// become 120 wide when shown.
        /// </summary>
        public int IntestWidth
        {
            get
            {
                return _intestWidth;
            }
        }

        int _paramWidth = 200;
        /// <summary>
        /// Like IntestWidth and InitialHeight, this has no setter, so the value is fixed for the
        /// control's lifetime.
        /// </summary>
        public int ParamWidth
        {
            get
            {
                return _paramWidth;
            }
        }

        int _initialHeight = 200;
        public int InitialHeight
        {
            get
            {
                return _initialHeight;
            }
        }

        public event EventHandler GlobalItemExpand;
        // END SETTING props SECTION


        SeldeVo.MFL.MFL _Device = null;

        /// <summary>
        /// One timer drives both change highlighting and temperature/voltage polling;
        /// MainWindow_Closing stops it.
        /// </summary>
        DispatcherTimer _DifferenceTimer;

        /// <summary>
        /// True only while OnMainProc_DataChanged updates controls. EvidenceChanges, MonitorMeasure
        /// and Reset return early while it is set. A timer tick can still arrive during that time,
        /// for example while the modal reset notice's message loop runs.
        /// </summary>
        bool _updating = false;
        /// <summary>
        /// Makes InitializeControls run only on the first Loaded, since Loaded can fire again each
        /// time the control re-enters the visual tree.
        /// </summary>
        bool _firstTimeLoaded = false;

        /// <summary>
        /// Blink state from the previous tick, so the button colour is reset once when blinking
        /// stops rather than on every tick.
        /// </summary>
        bool _isBlinkingPrec = false;
        /// <summary>
        /// Alternates 0 and 1 while the device blinks. A tick at 0 paints black and moves to 1, and
        /// a tick at 1 paints DarkCyan and returns to 0, so the colour flips every 500 ms.
        /// </summary>
        int _cntBlinking = 0;

        /// <summary>
        /// Caption for the error message box; stays empty if the main window's assembly has no
        /// product attribute.
        /// </summary>
        string ProductName;
        /// <summary>
        /// Wnd may be null, in which case the Closing hook is skipped. The timer starts here,
        /// before Loaded, so ticks can run before InitializeControls and Reset have filled the
        /// controls.
        /// </summary>
        public NewMFLDeviceParam(SeldeVo.MFL.MFL Device, System.Windows.Window Wnd)
        {
            InitializeComponent();

            _Device = Device;

            ProductName = string.Empty;
            // Reads Application.Current.MainWindow, so a main window must already exist when this
            // control is constructed or the constructor throws.
            object[] atts = System.Windows.Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), true);
            if (atts != null && atts.Length > 0)
            {
                ProductName = (atts[0] as System.Reflection.AssemblyProductAttribute).Product;
            }

            if (Wnd != null)
                Wnd.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);

            // ContextIdle makes ticks wait until input and rendering work on this dispatcher is
            // done, so polling yields to the UI.
            _DifferenceTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            _DifferenceTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _DifferenceTimer.Tick += HandleAnimationTick;
            _DifferenceTimer.Start();
        }

        /// <summary>
        /// Highlights first, using the values cached so far, then sends new read requests whose
        /// replies come back through DataChanged.
        /// </summary>
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            EvidenceChanges();

            MonitorMeasure();
        }

        /// <summary>
        /// Copies the expansion state of item to every other top-level node with the same Name.
        /// Names default to an empty string, so unnamed nodes all match each other. A cast failure
        /// on one entry is logged and the loop goes on with the next.
        /// </summary>
        public void ExpandedItem(TreeViewItem item)
        {
            try
            {
                for (int i = 0; i < treeParameters.Items.Count; i++)
                {
                    try
                    {
                        TreeViewItem tv = (TreeViewItem)(treeParameters.Items[i]);

                        if (((tv != item)) && ((tv.Name != null) && ((item.Name != null) && (tv.Name == item.Name))))
                        {
                            tv.IsExpanded = item.IsExpanded;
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
        /// Collapsed rather than Hidden, so the hidden buttons give up their layout space.
        /// </summary>
        public void ShowBtnApplyReset(bool Show)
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

        private void MakeAdvanced()
        {
        }

        /// <summary>
        /// Walks only the top-level nodes and lets ShowIntestItem recurse. A non-TreeViewItem entry
        /// throws here, and the outer catch skips the remaining nodes.
        /// </summary>
        private void ShowAllIntest(bool Show)
        {
            try
            {
                for (int i = 0; i < treeParameters.Items.Count; i++)
                {
                    TreeViewItem tv = (TreeViewItem)(treeParameters.Items[i]);
                    ShowIntestItem(tv, Show);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Recursive. Each child's header Grid gets column 0 set to 120 (IntestWidth - 20) or 0,
        /// then its subtree is handled, and finally the item's own header is set to a literal 120
        /// or 0. A child whose header is not a Grid with columns is logged and skipped without
        /// stopping its siblings.
        /// </summary>
        private void ShowIntestItem(TreeViewItem Item, bool Show)
        {
            try
            {
                for (int i = 0; i < Item.Items.Count; i++)
                {
                    try
                    {
                        TreeViewItem tv = (TreeViewItem)(Item.Items[i]);
                        if (tv.Name == "itm_Mode")
                        {
                            if (!Show)
                                tv = (TreeViewItem)(Item.Items[i]);
                        }

                        Grid grd = (Grid)tv.Header;
                        if (Show)
                        {
                            grd.ColumnDefinitions[0].Width = new GridLength(IntestWidth - 20);
                        }
                        else
                        {
                            grd.ColumnDefinitions[0].Width = new GridLength(0);
                        }

                        if (tv.Items.Count > 0)
                        {
                            ShowIntestItem(tv, Show);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }

                // Separate try so the item's own header is still updated even if a child failed.
                try
                {
                    Grid grd = (Grid)Item.Header;
                    if (Show)
                    {
                        grd.ColumnDefinitions[0].Width = new GridLength(120);
                    }
                    else
                    {
                        grd.ColumnDefinitions[0].Width = new GridLength(0);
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
        /// Each tick requests fresh temperature and voltage readings. The TEMP and V_MONITOR cases
        /// of OnMainProc_DataChanged put the results on the labels. Unlike EvidenceChanges, it does
        /// not check IsOpened, and a failing send is only logged.
        /// </summary>
        void MonitorMeasure()
        {
            if (_updating)
                return;

            try
            {
                FSProc fsProc = (FSProc)_Device.MainProcessor;
                fsProc.SendCmd_ReadTemp();
                fsProc.SendCmd_ReadVoltages();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Colours each editable control DarkCyan when its value differs from the processor's
        /// cached value, and restores black text or a transparent background when it matches. Calls
        /// from another thread are marshalled synchronously through Invoke; timer ticks already run
        /// on the dispatcher thread.
        /// </summary>
        void EvidenceChanges()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.EvidenceChanges();
                });
                return;
            }

            try
            {
                if (_updating)
                    return;

                if (!_Device.IsOpened)
                    return;

                FSProc fsProc = (FSProc)_Device.MainProcessor;
                SolidColorBrush col = new SolidColorBrush(Colors.DarkCyan);
                SolidColorBrush color = new SolidColorBrush(Colors.Black);

                // Only the text box is trimmed. A device name "ABC " against text "ABC " compares
                // "ABC" with "ABC " and stays highlighted, even right after Reset copied it in.
                if (txtName.Text.Trim() != fsProc.Name.Value)
                {
                    txtName.Foreground = col;
                }
                else
                {
                    txtName.Foreground = color;
                }

                if (updDisBrightness.Value != fsProc.Display.Contrast)
                {
                    updDisBrightness.Foreground = col;
                }
                else
                {
                    updDisBrightness.Foreground = color;
                }

                if (updDisTimeout.Value != fsProc.Display.Timeout)
                {
                    updDisTimeout.Foreground = col;
                }
                else
                {
                    updDisTimeout.Foreground = color;
                }
                // IsChecked is a nullable bool, so an indeterminate state differs from either
                // device value and is highlighted.
                if (chLocked.IsChecked != fsProc.IsPanelLocked)
                {
                    chLocked.Background = col;
                }
                else
                {
                    chLocked.Background = System.Windows.Media.Brushes.Transparent;
                }

                // While the device reports blinking, the toggle is forced on, which overrides a
                // user uncheck until the device stops. Its text alternates colour through
                // _cntBlinking.
                if (fsProc.IsBlinking)
                {
                    if (btnBlink.IsChecked != true) btnBlink.IsChecked = true;
                    if (this._cntBlinking == 1)
                    {
                        btnBlink.Foreground = col;
                        this._cntBlinking = 0;
                    }
                    else
                    {
                        btnBlink.Foreground = color;
                        this._cntBlinking++;
                    }
                }
                else
                {
                    // Only on the tick where blinking has just stopped is the text reset to black.
                    // The counter is cleared so the next blink starts from black.
                    if (_isBlinkingPrec)
                    {
                        btnBlink.Foreground = color;
                    }
                    _cntBlinking = 0;
                }
                this._isBlinkingPrec = fsProc.IsBlinking;

                // The alarm checkbox is compared only when supported; otherwise InitializeControls
                // has collapsed it.
                if (fsProc.IsHighOpticalPwrAlarmSupported)
                {
                    if (chkHiOptPwrAlarmEnabled.IsChecked != fsProc.HighOpticalPwrAlarmEnabled.Value)
                    {
                        chkHiOptPwrAlarmEnabled.Background = col;
                    }
                    else
                    {
                        chkHiOptPwrAlarmEnabled.Background = System.Windows.Media.Brushes.Transparent;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /// <summary>
        /// The caption names the action of the next click: checked shows "Collapse", unchecked
        /// shows "Expand". The same checked state then expands or collapses every top-level node
        /// and its whole subtree.
        /// </summary>
        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            if (!(bool)btnExpand.IsChecked)
            {
                btnExpand.Content = "Expand";
            }
            else
            {
                btnExpand.Content = "Collapse";
            }
            for (int i = 0; i < treeParameters.Items.Count; i++)
            {
                try
                {
                    TreeViewItem tv = (TreeViewItem)(treeParameters.Items[i]);

                    ExpandNode(tv, (bool)btnExpand.IsChecked);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
        }

        /// <summary>
        /// Depth first: children are set before the node itself. A child that is not a TreeViewItem
        /// is logged and skipped.
        /// </summary>
        void ExpandNode(TreeViewItem Item, bool Expand)
        {
            for (int i = 0; i < Item.Items.Count; i++)
            {
                try
                {
                    TreeViewItem tv = (TreeViewItem)(Item.Items[i]);
                    ExpandNode(tv, Expand);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            Item.IsExpanded = Expand;
        }

        /// <summary>
        /// One-time setup from the processor's capabilities. Name length is limited to the name
        /// field's size, and link names for indexes 0 to 3 label the four optical temperature rows.
        /// A link that GetLink returns as null keeps its label from the markup.
        /// </summary>
        private void InitializeControls()
        {
            FSProc fsProc = (FSProc)_Device.MainProcessor;
            txtName.MaxLength = fsProc.Name.Size;
            for (int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        if (_Device.GetLink((FSProc.Link)(i)) != null)
                        {
                            lblOpt1Temp.Content = _Device.GetLink((FSProc.Link)(i)).Name;
                        }
                        break;
                    case 1:
                        if (_Device.GetLink((FSProc.Link)(i)) != null)
                        {
                            lblOpt2Temp.Content = _Device.GetLink((FSProc.Link)(i)).Name;
                        }
                        break;
                    case 2:
                        if (_Device.GetLink((FSProc.Link)(i)) != null)
                        {
                            lblOpt3Temp.Content = _Device.GetLink((FSProc.Link)(i)).Name;
                        }
                        break;
                    case 3:
                        if (_Device.GetLink((FSProc.Link)(i)) != null)
                        {
                            lblOpt4Temp.Content = _Device.GetLink((FSProc.Link)(i)).Name;
                        }
                        break;
                }
            }

            // These ranges keep both values inside what Apply's byte casts can carry: brightness 1
            // to 15 and timeout 5 to 120.
            updDisBrightness.Minimum = 1;
            updDisBrightness.Maximum = 15;
            updDisBrightness.Step = 1;
            updDisTimeout.Minimum = 5;
            updDisTimeout.Maximum = 120;
            updDisTimeout.Step = 1; 
            // Targets without blink support lose the blink row; otherwise GetBlink is called on
            // the processor at setup.
            if (!fsProc.IsBlinkSupportedByTarget)
            {
                itm_Blink.Visibility = Visibility.Collapsed;
            }
            else
            {
                fsProc.GetBlink();
            }
            // The alarm row is visible only when the processor supports the high optical power
            // alarm, matching the checks in EvidenceChanges, Reset and Apply.
            tviHiOptPwrEn.Visibility = fsProc.IsHighOpticalPwrAlarmSupported ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Each ComboBoxItem's Tag holds the control tied to that choice. Only the control of the
        /// selected item is made visible and the rest are collapsed. An item without a Control in
        /// Tag throws, and the catch ends the loop for the remaining items.
        /// </summary>
        private void cbParamValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = (ComboBox)sender;
                for (int i = 0; i < cb.Items.Count; i++)
                {
                    ComboBoxItem cbItem = (ComboBoxItem)cb.Items[i];
                    Control resCtrl = (Control)cbItem.Tag;

                    if (cbItem == (ComboBoxItem)cb.SelectedItem)
                        resCtrl.Visibility = Visibility.Visible;
                    else
                        resCtrl.Visibility = Visibility.Collapsed;
                }
            }

            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /// <summary>
        /// Builds a tree header for one error: two 120-wide columns and one 30-high row. Column 0
        /// is left empty and the bold description label sits in column 1.
        /// </summary>
        object AddError(string sError)
        {
            Grid grd = new Grid();

            grd.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(120) });
            grd.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(120) });
            grd.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(30) });

            // Add Label
            Label lbl = new Label();
            lbl.FontSize = 13.3;
            lbl.FontWeight = FontWeights.Bold;
            lbl.Height = 30.0;
            lbl.VerticalContentAlignment = VerticalAlignment.Center;
            lbl.Content = sError;
            grd.Children.Add(lbl);
            Grid.SetColumn(lbl, 1);
            Grid.SetRow(lbl, 0);

            return grd;
        }
        /// <summary>
        /// Same as Reset; both reload controls from the processor's cached values.
        /// </summary>
        public void Refresh()
        {
            Reset();
        }
        /// <summary>
        /// Overwrites every control with the processor's cached values, discarding unapplied edits.
        /// It does nothing while a DataChanged update is in progress.
        /// </summary>
        public void Reset()
        {
            try
            {
                if (_updating)
                    return;

                FSProc fsProc = (FSProc)_Device.MainProcessor;
                txtName.Text = fsProc.Name.Value;
                // For each of the five connectors, the user entry is shown when UserSelected is
                // true for that index, otherwise the factory entry. NUL characters are removed
                // from the name before display.
                if (fsProc.OpticalConnectors.UserSelected[0])
                {
                    lblCONN1Descr.Content = fsProc.OpticalConnectors.User[0].Name.Value.Replace("\0", "");
                    lblCONN1Att.Content = fsProc.OpticalConnectors.User[0].Attenuation;
                }
                else
                {
                    lblCONN1Descr.Content = fsProc.OpticalConnectors.Factory[0].Name.Value.Replace("\0", "");
                    lblCONN1Att.Content = fsProc.OpticalConnectors.Factory[0].Attenuation;
                }
                if (fsProc.OpticalConnectors.UserSelected[1])
                {
                    lblCONN2Descr.Content = fsProc.OpticalConnectors.User[1].Name.Value.Replace("\0", "");
                    lblCONN2Att.Content = fsProc.OpticalConnectors.User[1].Attenuation;
                }
                else
                {
                    lblCONN2Descr.Content = fsProc.OpticalConnectors.Factory[1].Name.Value.Replace("\0", "");
                    lblCONN2Att.Content = fsProc.OpticalConnectors.Factory[1].Attenuation;
                }
                if (fsProc.OpticalConnectors.UserSelected[2])
                {
                    lblCONN3Descr.Content = fsProc.OpticalConnectors.User[2].Name.Value.Replace("\0", "");
                    lblCONN3Att.Content = fsProc.OpticalConnectors.User[2].Attenuation;
                }
                else
                {
                    lblCONN3Descr.Content = fsProc.OpticalConnectors.Factory[2].Name.Value.Replace("\0", "");
                    lblCONN3Att.Content = fsProc.OpticalConnectors.Factory[2].Attenuation;
                }
                if (fsProc.OpticalConnectors.UserSelected[3])
                {
                    lblCONN4Descr.Content = fsProc.OpticalConnectors.User[3].Name.Value.Replace("\0", "");
                    lblCONN4Att.Content = fsProc.OpticalConnectors.User[3].Attenuation;
                }
                else
                {
                    lblCONN4Descr.Content = fsProc.OpticalConnectors.Factory[3].Name.Value.Replace("\0", "");
                    lblCONN4Att.Content = fsProc.OpticalConnectors.Factory[3].Attenuation;
                }
                if (fsProc.OpticalConnectors.UserSelected[4])
                {
                    lblCONN5Descr.Content = fsProc.OpticalConnectors.User[4].Name.Value.Replace("\0", "");
                    lblCONN5Att.Content = fsProc.OpticalConnectors.User[4].Attenuation;
                }
                else
                {
                    lblCONN5Descr.Content = fsProc.OpticalConnectors.Factory[4].Name.Value.Replace("\0", "");
                    lblCONN5Att.Content = fsProc.OpticalConnectors.Factory[4].Attenuation;
                }
                lblIP.Content = _Device.ConnectionData.Eth.RemoteIP.ToString().Trim();
                lblSerial.Content = _Device.Serial.Value.Trim();
                lblOptions.Content = _Device.DeviceID.Option.ToString();
                lblHWrev.Content = _Device.DeviceID.HWRev.ToString();
                lblVersion.Content = _Device.ProductVer.ToString();
                // A missing bootloader version shows "N.A." instead of throwing on ToString.
                if (_Device.MainProcessor.DeviceData.BLVer != null)
                    lblBoot.Content = _Device.MainProcessor.DeviceData.BLVer.ToString();
                else
                    lblBoot.Content = "N.A.";
                lblApp.Content = fsProc.AppVersion.ToString();
                // Date is day/month/year hour:minute. The format string adds no zero padding, so a
                // value of 7 minutes prints as "7", not "07".
                lblDate.Content = String.Format("{0}/{1}/{2} {3}:{4}", fsProc.DateTime.Days, fsProc.DateTime.Months, fsProc.DateTime.Years, fsProc.DateTime.Hours, fsProc.DateTime.Minutes);
                lblLife.Content = String.Format("{0} days {1} hours {2} min", fsProc.WorkTime.Days, fsProc.WorkTime.Hours, fsProc.WorkTime.Minutes);
                // Index 0 is the main board and 1 to 4 are the optical temperatures. Values beyond
                // five are ignored, and with fewer values the later labels keep their old text.
                for (int i = 0; i < fsProc.DeviceTemp.Values.Count(); i++)
                {
                    switch (i)
                    {
                        case 0:
                            lbltxtMainBoardTemp.Content = fsProc.DeviceTemp.Values[i];
                            break;
                        case 1:
                            lbltxtOpt1Temp.Content = fsProc.DeviceTemp.Values[i];
                            break;
                        case 2:
                            lbltxtOpt2Temp.Content = fsProc.DeviceTemp.Values[i];
                            break;
                        case 3:
                            lbltxtOpt3Temp.Content = fsProc.DeviceTemp.Values[i];
                            break;
                        case 4:
                            lbltxtOpt4Temp.Content = fsProc.DeviceTemp.Values[i];
                            break;
                    }
                }
                // Inner try so a failure while building the error list does not skip the supply,
                // voltage and display fields below.
                try
                {
                    // The list is rebuilt from scratch each time. It is collapsed when there are
                    // no errors or no error data.
                    TreeItemErrors.Items.Clear();

                    if ((fsProc.Errors == null) || (fsProc.Errors.Codes.Count == 0))
                    {
                        TreeItemErrors.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        TreeItemErrors.Visibility = Visibility.Visible;
                    }

                    if (fsProc.Errors != null)
                    {
                        for (int i = 0; i < fsProc.Errors.Codes.Count; i++)
                        {
                            TreeItemErrors.Items.Add(new TreeViewItem { Header = AddError(Errors.GetErrorDescr(fsProc.Errors.Codes[i], null)) });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                // Built from the two supply LEDs: both on gives "AC DC ", neither gives an empty
                // label.
                lblSupply.Content = "";
                if (fsProc.Status.LedAC)
                {
                    lblSupply.Content += "AC ";
                }

                if (fsProc.Status.LedDC)
                {
                    lblSupply.Content += "DC ";
                }
                lblExtDC.Content = fsProc.VoltMonitor.ExtDc.ToString();
                lblMainRaw.Content = fsProc.VoltMonitor.Pos12Raw.ToString();
                lblMainDig.Content = fsProc.VoltMonitor.Pos5Dig.ToString();
                lblMainAn.Content = fsProc.VoltMonitor.Pos5Ana.ToString();
                lblLaserSupply.Content = fsProc.VoltMonitor.Neg5Raw.ToString();

                updDisBrightness.Value = fsProc.Display.Contrast;
                updDisTimeout.Value = fsProc.Display.Timeout;
                chLocked.IsChecked = fsProc.IsPanelLocked;

                // The alarm checkbox is loaded only when supported, so it keeps its previous state
                // otherwise.
                if (fsProc.IsHighOpticalPwrAlarmSupported)
                    chkHiOptPwrAlarmEnabled.IsChecked = fsProc.HighOpticalPwrAlarmEnabled.Value;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Controls are configured once. Each load subscribes to DataChanged and reloads the
        /// values, and Unloaded removes the subscription, so repeated load/unload cycles keep
        /// exactly one handler attached.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_firstTimeLoaded)
            {
                InitializeWindow();
                _firstTimeLoaded = true;
            }
            AttachEvents();
            Refresh();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachEvents();
        }
        private void InitializeWindow()
        {
            this.InitializeControls();
        }

        private void DeInitializeWindow()
        {
        }

        private void AttachEvents()
        {
            FSProc fsProc = (FSProc)_Device.MainProcessor;
            fsProc.DataChanged += this.OnMainProc_DataChanged;
        }

        private void DetachEvents()
        {
            FSProc fsProc = (FSProc)_Device.MainProcessor;
            fsProc.DataChanged -= this.OnMainProc_DataChanged;
        }

        /// <summary>
        /// Later Closing handlers see e.Cancel as set by earlier ones. If the close is already
        /// cancelled, the timer keeps running.
        /// </summary>
        public void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!e.Cancel)
                {
                    _DifferenceTimer.Stop();

                    this.DeInitializeWindow();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Applies one processor notification to the controls it affects. Invoke is synchronous, so
        /// a caller on another thread waits until the UI update ends.
        /// </summary>
        private void OnMainProc_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.OnMainProc_DataChanged(sender, e);
                });
                return;
            }

            FSProc fsProc = (FSProc)_Device.MainProcessor;

            // BLINK notifications are ignored before _updating is set; blink state reaches the UI
            // only through the timer reading IsBlinking.
            if (e.Command == (byte)Cmd.BLINK)
            {
                return;
            }
            // Cases other than ERRORS have no try/catch of their own. Commands not listed in the
            // switch leave the controls unchanged.
            _updating = true;

            switch ((Cmd)e.Command)
            {
                // Same rebuild of the error list as in Reset, so both paths show errors
                // identically.
                case Cmd.ERRORS:
                    try
                    {
                        TreeItemErrors.Items.Clear();

                        if ((fsProc.Errors == null) || (fsProc.Errors.Codes.Count == 0))
                        {
                            TreeItemErrors.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            TreeItemErrors.Visibility = Visibility.Visible;
                        }

                        if (fsProc.Errors != null)
                        {
                            for (int i = 0; i < fsProc.Errors.Codes.Count; i++)
                            {
                                TreeItemErrors.Items.Add(new TreeViewItem { Header = AddError(Errors.GetErrorDescr(fsProc.Errors.Codes[i], null)) });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                    break;

                // Same supply and voltage mapping as in Reset, fed by the reads sent from
                // MonitorMeasure.
                case Cmd.V_MONITOR:
                    lblSupply.Content = "";
                    if (fsProc.Status.LedAC)
                    {
                        lblSupply.Content += "AC ";
                    }

                    if (fsProc.Status.LedDC)
                    {
                        lblSupply.Content += "DC ";
                    }
                    lblExtDC.Content = fsProc.VoltMonitor.ExtDc.ToString();
                    lblMainRaw.Content = fsProc.VoltMonitor.Pos12Raw.ToString();
                    lblMainDig.Content = fsProc.VoltMonitor.Pos5Dig.ToString();
                    lblMainAn.Content = fsProc.VoltMonitor.Pos5Ana.ToString();
                    lblLaserSupply.Content = fsProc.VoltMonitor.Neg5Raw.ToString(); break;

                case Cmd.BOOTLOADER:
                    // Only the reset subcommand of a bootloader reply shows the power-cycle notice.
                    if (e.SubCommand == (byte)SubCmd.BL_RESET)
                    {
                        // The modal box runs its own message loop until dismissed, and _updating
                        // stays true all that time.
                        System.Windows.MessageBox.Show("Reset completed.\r\nSwitch off and on the device", "Info");
                    }
                    break;

                // Same index-to-label mapping as in Reset: 0 is the main board, 1 to 4 the optical
                // temperatures.
                case Cmd.TEMP:
                    for (int i = 0; i < fsProc.DeviceTemp.Values.Count(); i++)
                    {
                        switch (i)
                        {
                            case 0:
                                lbltxtMainBoardTemp.Content = fsProc.DeviceTemp.Values[i];
                                break;
                            case 1:
                                lbltxtOpt1Temp.Content = fsProc.DeviceTemp.Values[i];
                                break;
                            case 2:
                                lbltxtOpt2Temp.Content = fsProc.DeviceTemp.Values[i];
                                break;
                            case 3:
                                lbltxtOpt3Temp.Content = fsProc.DeviceTemp.Values[i];
                                break;
                            case 4:
                                lbltxtOpt4Temp.Content = fsProc.DeviceTemp.Values[i];
                                break;
                        }
                    }
                    break;

                case Cmd.NAME:
                    // Overwrites any unapplied edit of the name with the device value; the DISPLAY
                    // and LOCK cases do the same for their controls.
                    txtName.Text = fsProc.Name.Value;
                    break;

                case Cmd.DISPLAY:
                    updDisBrightness.Value = fsProc.Display.Contrast;
                    updDisTimeout.Value = fsProc.Display.Timeout;
                    break;

                case Cmd.LOCK:
                    chLocked.IsChecked = fsProc.IsPanelLocked;
                    break;

                case Cmd.ALARM:
                    //value 0 (QueryHighOpticalPowerSettings)
                    if ((SubCmd)e.SubCommand == SubCmd.ALARM_ENABLE)
                    {
                        if (fsProc.IsHighOpticalPwrAlarmSupported)
                            chkHiOptPwrAlarmEnabled.IsChecked = fsProc.HighOpticalPwrAlarmEnabled.Value;
                    }
                    break;
            }
            _updating = false;

        }

        /// <summary>
        /// Picks the text by error kind. With no parse error, the response code is described;
        /// otherwise the parse error is. The text is shown with the product name as caption and an
        /// error icon.
        /// </summary>
        private void OnMTK_ErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.OnMTK_ErrorResponse(sender, e);
                });
                return;
            }
            string sMsg;
            if (e.ParseError == ParseError.NONE)
            {
                sMsg = NetMsg.GetResponseDescr(e.Code);
            }
            else
            {
                sMsg = Msg.GetParseErrorDescr(e.ParseError);
            }

            System.Windows.MessageBox.Show(sMsg, this.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this.Apply("All", null);
        }

        /// <summary>
        /// Does nothing but warn when the connection is closed; the caption is the model name and
        /// serial. Otherwise it writes only the fields that differ from the cached values, then
        /// always sends a save. Failures are logged and shown in a message box.
        /// </summary>
        public void Apply(string sFilter, object value)
        {
            try
            {
                FSProc fsProc = (FSProc)_Device.MainProcessor;
                if (!_Device.IsOpened)
                {
                    System.Windows.MessageBox.Show("Communication Closed!", string.Format("{0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);

                    return;
                }
                if (txtName.Text.Trim() != fsProc.Name.Value)
                {
                    fsProc.SendCmd_WriteName(txtName.Text.Trim());
                }

                // Brightness and timeout go out in one command if either differs. For example,
                // brightness changed from 8 to 10 with timeout still 30 sends
                // SendCmd_WriteDisplay(30, 10), timeout first.
                bool f_applyDisplayParams = false;
                if (updDisBrightness.Value != fsProc.Display.Contrast)
                    f_applyDisplayParams = true;  
                
                if (updDisTimeout.Value != fsProc.Display.Timeout)
                    f_applyDisplayParams = true;

                if (f_applyDisplayParams)
                    fsProc.SendCmd_WriteDisplay((byte)updDisTimeout.Value, (byte)updDisBrightness.Value);

                // The comparison treats a null IsChecked as a difference, while the cast below
                // needs a non-null value.
                if (chLocked.IsChecked != fsProc.IsPanelLocked)
                {
                    fsProc.SendCmd_WriteRemoteLock((bool)chLocked.IsChecked);
                }

                if (fsProc.IsHighOpticalPwrAlarmSupported)
                {
                    if (chkHiOptPwrAlarmEnabled.IsChecked != fsProc.HighOpticalPwrAlarmEnabled.Value)
                        fsProc.SendCmd_WriteEnableHiOpticalPwr((bool)chkHiOptPwrAlarmEnabled.IsChecked);
                }

                // Sent even when no field changed, after every write above has been issued.
                fsProc.SendCmd_SaveParam();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);

                System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Discards unapplied edits by reloading the controls from the processor's cached values,
        /// without querying the device.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Uses the same closed-connection check and message as Apply before sending the erase
        /// command.
        /// </summary>
        private void btnResetEvents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSProc fsProc = (FSProc)_Device.MainProcessor;
                if (!_Device.IsOpened)
                {
                    System.Windows.MessageBox.Show("Communication Closed!", string.Format("{0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);

                    return;
                }

                // Only event memory of the Event type is erased.
                fsProc.SendCmd_EvMemEraseAll(EvMem.Type.Event);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);

                System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Sends the toggle's new checked state. If the device still reports blinking after an
        /// uncheck, the next EvidenceChanges tick checks the toggle again.
        /// </summary>
        private void btnBlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSProc fsProc = (FSProc)_Device.MainProcessor;
                if (fsProc != null && fsProc.IsBlinkSupportedByTarget)
                {
                    fsProc.Blink((bool)btnBlink.IsChecked);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);

                System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

    }

}
