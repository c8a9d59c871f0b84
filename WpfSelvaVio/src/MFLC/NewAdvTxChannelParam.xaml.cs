/*
 * Shows and edits the settings of one optical transmitter link of an MFLC device as a WPF tree of
 * controls. It loads values from the OptChTx link object and sends write commands for whatever the
 * user changed. Reset loads every control from the link, OnChannel_DataChanged updates only the
 * controls tied to the device reply it receives, and Apply compares each control with the link,
 * sends one write per difference and then a save. A 500 ms dispatcher timer colours controls whose
 * value differs from the device and polls the booster while it is active. The combo boxes must be
 * filled by InitializeControls on the first Loaded event before Reset can select their entries,
 * and the shared _updating flag makes Reset, Apply and EvidenceChanges return early during
 * device-driven updates.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Threading;

using Hardcodet.Wpf.TaskbarNotification;

using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv2Msg;
using EventHandler = System.EventHandler;

using SeldeVo;
using SeldeVo.MFLC;

namespace Wpf_SelvaVio.MFLC
{
    /// <summary>
    /// Interaction logic for NewAdvTxChannelParam.xaml
    /// </summary>
    public partial class NewAdvTxChannelParam : UserControl, INotifyPropertyChanged, ISetting
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscriber the event is null, so the check skips raising it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool _ParamChange = true;
        public bool ParamChange
        {
            get { return _ParamChange; }
            set { _ParamChange = value; OnPropertyChanged("ParamChange"); }
        }

        private bool _Advanced = false;
        /// <summary>
        /// The setter first stores the value, then MakeAdvanced shows or collapses the advanced
        /// tree sections, and only then notifies bindings. The same flag decides whether Apply
        /// writes the booster, fail-safe and external filter attenuation.
        /// </summary>
        public bool Advanced
        {
            get { return _Advanced; }
            set { _Advanced = value; MakeAdvanced(); OnPropertyChanged("Advanced"); }
        }

        private bool _ShowIntest = true;
        /// <summary>
        /// Switching this resizes the left header column of every tree row through ShowAllIntest
        /// before bindings are notified; ShowIntestItem decides each row's width.
        /// </summary>
        public bool ShowIntest
        {
            get { return _ShowIntest; }
            set { _ShowIntest = value; ShowAllIntest(_ShowIntest); OnPropertyChanged("ShowIntest"); }
        }

        /// <summary>
        /// Width given to columnApply while the intest column is shown; child rows use 20 less, so
        /// 120 with this default.
        /// </summary>
        private int _intestWidth = 140;
        public int IntestWidth
        {
            get { return _intestWidth; }
        }

        private bool _ShowApplyReset = true;
        /// <summary>
        /// The buttons are set to Collapsed rather than Hidden, so they take no layout space while
        /// hidden.
        /// </summary>
        public bool ShowApplyReset
        {
            get { return _ShowApplyReset; }
            set { _ShowApplyReset = value; ShowBtnApplyReset(_ShowApplyReset); OnPropertyChanged("ShowApplyReset"); }
        }

        private int _paramWidth = 160;
        public int ParamWidth
        {
            get { return _paramWidth; }
        }

        private int _initialHeight = 200;
        public int InitialHeight
        {
            get { return _initialHeight; }
        }

        /// <summary>
        /// Raised from item_Expanded with the expanded TreeViewItem as sender. A listener can pass
        /// that item to ExpandedItem of this instance or another one to copy its expanded state.
        /// </summary>
        public event System.EventHandler GlobalItemExpand;

        private SeldeVo.MFLC.MFLC _Device;
        /// <summary>
        /// The link of _Device picked by the channel index in the constructor; every read,
        /// comparison and write in this control goes through it.
        /// </summary>
        private OptChTx _RfTx;
        /// <summary>
        /// Runs on this control's dispatcher at ContextIdle priority every 500 ms, so its ticks
        /// arrive on the UI thread after higher-priority work. It is started in the constructor and
        /// stopped only by MainWindow_Closing.
        /// </summary>
        private readonly DispatcherTimer _DifferenceTimer;
        /// <summary>
        /// True only while OnChannel_DataChanged is writing device values into controls; Reset,
        /// Apply and EvidenceChanges return at once while it is set.
        /// </summary>
        private bool _updating = false;
        /// <summary>
        /// Limits InitializeControls to the first Loaded event. Most combo boxes there are filled
        /// with Items.Add, and a second fill would duplicate their entries and their
        /// SelectionChanged subscriptions.
        /// </summary>
        private bool _firstTimeLoaded = false;
        /// <summary>
        /// Set by Apply just before a booster write. The next LINK_BOOST reply copies the device
        /// booster state into chkBoost and clears the flag. Replies to the timer's periodic booster
        /// reads leave the checkbox alone and only refresh the supply label.
        /// </summary>
        private bool _ApplyBooster = false;

        /// <summary>
        /// LINK replies of the filter, band pass and booster settings (the second LINK case of
        /// OnChannel_DataChanged); the other LINK replies go to the first one.
        /// </summary>
        private static readonly SubCmd[] LinkFilterSubCmds = { SubCmd.LINK_FILTER, SubCmd.LINK_BP_FREQ, SubCmd.LINK_BOOST, SubCmd.LINK_EXT_FIL_ATT, SubCmd.LINK_BP_INFO, SubCmd.LINK__EXT_FIL_TUN_BW };

        /// <summary>
        /// Product name taken from the main window's assembly AssemblyProductAttribute and used as
        /// the caption of error message boxes; it stays empty when the attribute is absent.
        /// </summary>
        string ProductName;
        /// <summary>
        /// The channel index is cast to FSProc.Link to fetch the link, and the result is cast to
        /// OptChTx, so the index has to name a transmitter link or the cast throws. When Wnd is
        /// null, no Closing handler is attached.
        /// </summary>
        public NewAdvTxChannelParam(SeldeVo.MFLC.MFLC Device, int IndexCh, Window Wnd)
        {
            InitializeComponent();

            _Device = Device;
            _RfTx = (OptChTx)_Device.GetLink((FSProc.Link)IndexCh);

            //Title
            ProductName = string.Empty;
            // Reads the main window's assembly, not necessarily this control's, so
            // Application.Current.MainWindow has to exist when the control is built.
            object[] customAttributes = (Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true));
            if (customAttributes != null && customAttributes.Length > 0)
            {
                ProductName = (customAttributes[0] as AssemblyProductAttribute).Product;
            }

            if(Wnd != null)
                Wnd.Closing += new CancelEventHandler(this.MainWindow_Closing);

            _DifferenceTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            _DifferenceTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _DifferenceTimer.Tick += new EventHandler(this.HandleAnimationTick);
            _DifferenceTimer.Start();
        }

        /// <summary>
        /// Each tick first recolours the changed controls. While the device reports boost active,
        /// it then asks for a fresh booster reading, whose LINK_BOOST reply arrives through
        /// OnChannel_DataChanged. Finally it writes the currently stored voltage and current into
        /// lblBoostSupply. A failing read request is logged and does not stop the label refresh.
        /// </summary>
        void HandleAnimationTick(object sender, EventArgs e)
        {
            EvidenceChanges();
            try
            {
                if (_RfTx.IsBoostActive)
                {
                    _RfTx.SendCmd_LinkReadBooster();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
            RefreshBoostVoltageandCurrent();
        }

        /// <summary>
        /// Forwards any expansion in the tree to GlobalItemExpand, with the expanded item as
        /// sender; with no handler nothing happens.
        /// </summary>
        private void item_Expanded(object sender,RoutedEventArgs e)
        {
            if (GlobalItemExpand != null)
                GlobalItemExpand(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Copies item.IsExpanded onto each top-level item of treeParameters whose Name equals
        /// item.Name, skipping item itself. Nested items are not searched, and items with a null
        /// name never match. An entry that is not a TreeViewItem fails the cast and is logged
        /// without stopping the loop.
        /// </summary>
        public void ExpandedItem(TreeViewItem item)
        {
            try
            {
                for (int i = 0; i < treeParameters.Items.Count; i++)
                {
                    try
                    {
                        TreeViewItem currentItem = (TreeViewItem)treeParameters.Items[i];
                        if(currentItem != item && currentItem.Name != null && item.Name != null)
                            if(currentItem.Name == item.Name)
                                currentItem.IsExpanded = item.IsExpanded;
                    }
                    catch(Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        private void ShowBtnApplyReset(bool Show)
        {
            try
            {
                if (Show)
                {
                    this.btnApply.Visibility = Visibility.Visible;
                    this.btnReset.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnApply.Visibility = Visibility.Collapsed;
                    this.btnReset.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Shows or hides the bdIntest border and sets columnApply to _intestWidth (140 by default)
        /// or 0. It then passes every top-level tree item to ShowIntestItem.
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
                for (int i = 0; i < treeParameters.Items.Count; i++)
                {
                    TreeViewItem rootItem = (TreeViewItem)treeParameters.Items[i];
                    ShowIntestItem(rootItem, Show);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Recursively sets column 0 of each header Grid. A child row first gets _intestWidth - 20
        /// (120 with the default 140). If that child has children of its own, the recursive call
        /// ends by setting its header to the Col1W resource, so only leaf rows keep 120. Last, the
        /// item's own header gets Col1W, or 0 when hiding. A header that is not a Grid, or a child
        /// that is not a TreeViewItem, throws and is logged for that one row.
        /// </summary>
        private void ShowIntestItem(TreeViewItem Item, bool Show)
        {
            try
            {
                for (int i = 0; i < Item.Items.Count; i++)
                {
                    try
                    {
                        TreeViewItem childItem = (TreeViewItem)Item.Items[i];

                        if(childItem.Name == "itm_Mode" && !Show)
                        {
                            childItem = (TreeViewItem)Item.Items[i];
                        }

                        Grid gridItem = (Grid)childItem.Header;
                        if (Show)
                            gridItem.ColumnDefinitions[0].Width = new GridLength(_intestWidth - 20);
                        else
                            gridItem.ColumnDefinitions[0].Width = new GridLength(0);
                        if (childItem.Items.Count > 0)
                        {
                            ShowIntestItem(childItem, Show);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }
                try
                {
                    Grid itemGrid = (Grid)Item.Header;
                    if (Show)
                        itemGrid.ColumnDefinitions[0].Width = (GridLength)this.Resources["Col1W"];
                    else
                        itemGrid.ColumnDefinitions[0].Width = new GridLength(0);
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
        /// Called only from the Advanced setter; it toggles the seven advanced tree sections
        /// between Visible and Collapsed.
        /// </summary>
        private void MakeAdvanced()
        {
            try
            {
                if (Advanced)
                {
                    itm_FailSafe.Visibility = Visibility.Visible;
                    itm_BoosterItem.Visibility = Visibility.Visible;
                    itm_BPInfoItem.Visibility = Visibility.Visible;
                    itm_InfoItem.Visibility = Visibility.Visible;
                    itm_ExtAttItem.Visibility = Visibility.Visible;
                    itm_OptCorrItem.Visibility = Visibility.Visible;
                    itm_BPFilterItem.Visibility = Visibility.Visible;
                }
                else
                {
                    itm_FailSafe.Visibility = Visibility.Collapsed;
                    itm_BoosterItem.Visibility = Visibility.Collapsed;
                    itm_BPInfoItem.Visibility = Visibility.Collapsed;
                    itm_InfoItem.Visibility = Visibility.Collapsed;
                    itm_ExtAttItem.Visibility = Visibility.Collapsed;
                    itm_OptCorrItem.Visibility = Visibility.Collapsed;
                    itm_BPFilterItem.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Colour-codes each editable control against the device value: DarkCyan when they differ,
        /// black when they match, and gray when the control is disabled, which overrides the other
        /// two. Checkboxes instead get a DarkCyan or transparent background, and disabled ones get
        /// a gray foreground. Each comparison sits in its own try, so one failing control does not
        /// stop the rest.
        /// </summary>
        private void EvidenceChanges()
        {
            // Invoke blocks the calling thread until the UI thread has run the comparison, because
            // the controls can only be read on that thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)(() => { EvidenceChanges(); }));
                return;
            }
            try
            {
                // Skipped while device values are being written into controls and while the device
                // connection is closed, which leaves the last colours in place.
                if (_updating)
                    return;
                if (!_Device.IsOpened)
                {
                    return;
                }

                FSProc fsproc = (FSProc)_Device.MainProcessor;
                // New brushes are made on every call; these three colours stand for changed,
                // matching and disabled below.
                SolidColorBrush chBrush = new SolidColorBrush(Colors.DarkCyan);
                SolidColorBrush compBrush = new SolidColorBrush(Colors.Black);
                SolidColorBrush offBrush = new SolidColorBrush(Colors.Gray);

                    if (txtName.Text.Trim() != _RfTx.Name.Value)
                        txtName.Foreground = chBrush;
                    else
                        txtName.Foreground = compBrush;

                    try
                    {
                        // Relies on cbMode's item order matching the integer values of Mode, as
                        // set up in InitializeControls.
                        if (cbMode.SelectedIndex != (int)_RfTx.Mode)
                            cbMode.Foreground = chBrush;
                        else
                            cbMode.Foreground = compBrush;
                        if (!cbMode.IsEnabled)
                            cbMode.Foreground = offBrush;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        // The selected item's Tag holds the Filter value the entry stands for.
                        // With no selection the cast yields null, the Tag access throws, and the
                        // error is logged.
                        ComboBoxItem SelCbFiltItem = (ComboBoxItem)cbFilter.SelectedItem;
                        if ((Filter)SelCbFiltItem.Tag != _RfTx.Filter)
                            cbFilter.Foreground = chBrush;
                        else
                            cbFilter.Foreground = compBrush;
                        if (!cbFilter.IsEnabled)
                            cbFilter.Foreground = offBrush;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        // The band-pass frequency is compared only when a filter is present and
                        // its info has been validated, the same conditions under which
                        // BandPassFilter is read everywhere else here.
                        if (_RfTx.IsBPFilterPresent)
                            if (_RfTx.BandPassFilter.Info.Validated)
                            {
                                if (updBpFiltFreq.Value != _RfTx.BandPassFilter.Param.FreqMHz)
                                    updBpFiltFreq.Foreground = chBrush;
                                else
                                    updBpFiltFreq.Foreground = compBrush;

                                if (!updBpFiltFreq.IsEnabled)
                                    updBpFiltFreq.Foreground = offBrush;
                            }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        // IsChecked is a nullable bool, so an indeterminate checkbox also counts
                        // as different from the device state.
                        if (chkBoost.IsChecked != _RfTx.IsBoostActive)
                            chkBoost.Background = chBrush;
                        else
                            chkBoost.Background = Brushes.Transparent;
                        if (!chkBoost.IsEnabled)
                            chkBoost.Foreground = offBrush;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        // cbStatus holds OFF at index 0 and ON at index 1, so any index above 0
                        // means on; this control gets no disabled colouring.
                        if ((cbStatus.SelectedIndex > 0) != _RfTx.Status.On)
                            cbStatus.Foreground = chBrush;
                        else
                            cbStatus.Foreground = compBrush;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        if (cbGainMode.SelectedIndex != (int)_RfTx.GainMode)
                            cbGainMode.Foreground = chBrush;
                        else
                            cbGainMode.Foreground = compBrush;

                        if (!cbGainMode.IsEnabled)
                            cbGainMode.Foreground = offBrush;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    // The link gain is converted to double with Convert.ChangeType before
                    // comparing, so the device value is compared in the same type as the spin-box
                    // value.
                    try
                    {
                        //Gain
                        if (updGain.Value != (double)Convert.ChangeType(_RfTx.Gain.Value, typeof(double)))
                            updGain.Foreground = chBrush;
                        else
                            updGain.Foreground = compBrush;

                        if (!updGain.IsEnabled)
                            updGain.Foreground = offBrush;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        if (chkFailSafe.IsChecked != _RfTx.IsFailsafeActive)
                            chkFailSafe.Background = chBrush;
                        else
                            chkFailSafe.Background = Brushes.Transparent;
                        if (!chkFailSafe.IsEnabled)
                            chkFailSafe.Foreground = offBrush;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        // The external filter attenuation gets the same double conversion as the
                        // gain before comparison.
                        if (updExtFiltAtt.Value != (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Value, typeof(double)))
                            updExtFiltAtt.Foreground = chBrush;
                        else
                            updExtFiltAtt.Foreground = compBrush;

                        if (!updExtFiltAtt.IsEnabled)
                            updExtFiltAtt.Foreground = offBrush;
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
        /// Uses the toggle state both to expand or collapse every tree item and to label the
        /// button; the label names what the next click will do.
        /// </summary>
        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            if (!btnExpand.IsChecked.Value)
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
                    TreeViewItem itemNode = (TreeViewItem)treeParameters.Items[i];
                    ExpandNode(itemNode, btnExpand.IsChecked.Value);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
        }
        /// <summary>
        /// Depth-first: children are set before the item itself, and a child that is not a
        /// TreeViewItem is logged and skipped.
        /// </summary>
        private void ExpandNode(TreeViewItem Item,bool Expand)
        {
            for (int i = 0; i < Item.Items.Count; i++)
            {
                try
                {
                    TreeViewItem childItem = (TreeViewItem)Item.Items[i];
                    ExpandNode(childItem, Expand);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            Item.IsExpanded = Expand;
        }

        /// <summary>
        /// Controls are built only once, but events are attached and all values reloaded on every
        /// Loaded, so a control removed from the visual tree and added back shows current device
        /// values.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_firstTimeLoaded)
            {
                this.InitializeWindow();
                _firstTimeLoaded = true;
            }
            AttachEvents();
            Refresh();
        }

        /// <summary>
        /// Unhooks from the link so the control stops handling device replies while it is out of
        /// the visual tree; the timer keeps running.
        /// </summary>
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

        /// <summary>
        /// Each += adds one more subscription, so AttachEvents and DetachEvents must stay paired
        /// through Loaded and Unloaded. Removing with a new delegate works because delegates with
        /// the same target and method compare equal.
        /// </summary>
        private void AttachEvents()
        {
            _RfTx.DataChanged += new DataChangedEventHandler(this.OnChannel_DataChanged);
            _RfTx.ErrorResponse += new ErrorEventHandler(this.OnRxErrorResponse);
        }

        private void DetachEvents()
        {
            _RfTx.DataChanged -= new DataChangedEventHandler(this.OnChannel_DataChanged);
            _RfTx.ErrorResponse -= new ErrorEventHandler(this.OnRxErrorResponse);
        }

        /// <summary>
        /// Stops the timer only when no earlier Closing handler has cancelled the close;
        /// DeInitializeWindow has an empty body.
        /// </summary>
        public void MainWindow_Closing(object sender, CancelEventArgs e)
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
        /// Fills the combo boxes and sets the initial visibility. It must run before Reset, which
        /// selects entries by index or by Tag. The gain-mode and mode handlers are attached here,
        /// so the first-load guard also keeps them single.
        /// </summary>
        private void InitializeControls()
        {
            FSProc fsproc = (FSProc)_Device.MainProcessor;

            try
            {
                // Limits typing in the name box to the size of the link's name field.
                this.txtName.MaxLength = _RfTx.Name.Size;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

            try
            {
                // Entry order must match the GainMode values, because Reset and Apply convert
                // directly between SelectedIndex and GainMode. Index 0 (Manual) is the case that
                // both selection handlers treat specially.
                cbGainMode.Items.Clear();
                cbGainMode.Items.Add(new ComboBoxItem() { Content = "Manual", Tag = SeldeVo.MFL.GainMode.Manual });
                cbGainMode.Items.Add(new ComboBoxItem() { Content = "Low noise", Tag = SeldeVo.MFL.GainMode.LowNoise });
                cbGainMode.Items.Add(new ComboBoxItem() { Content = "Normal", Tag = SeldeVo.MFL.GainMode.Normal });
                cbGainMode.Items.Add(new ComboBoxItem() { Content = "High IP3", Tag = SeldeVo.MFL.GainMode.HighIP3 });
                cbGainMode.SelectionChanged += new SelectionChangedEventHandler(cbGainMode_SelectionChanged);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

            try
            {
                // Mode.ANT is at index 0 and Mode.IFB at index 1; Reset, EvidenceChanges and Apply
                // use the index as the Mode value.
                cbMode.Items.Add(Mode.ANT);
                cbMode.Items.Add(Mode.IFB);
                cbMode.SelectionChanged += new SelectionChangedEventHandler(cbMode_SelectionChanged);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

            try
            {
                // Index 0 is off and index 1 is on; the rest of the code tests SelectedIndex > 0.
                cbStatus.Items.Add("OFF");
                cbStatus.Items.Add("ON");
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

            try
            {
                // Entries carry their Filter value in Tag and are looked up by Tag, not by index,
                // so the list can grow with the optional entries below. The BAND_PASS entry starts
                // collapsed, and ChangeVisibilityStatus shows it when a tunable filter is
                // available. EXTERNAL goes last.
                cbFilter.Visibility = _RfTx.Mode == Mode.ANT ? Visibility.Visible : Visibility.Collapsed;
                cbFilter.Items.Add(new ComboBoxItem() { Content = "150-840", Tag = Filter.INT_1 });
                cbFilter.Items.Add(new ComboBoxItem() { Content = "470-840", Tag = Filter.INT_2 });

                if (IsTunableFilterAvailable())
                {
                    cbFilter.Items.Add(new ComboBoxItem() { Content = "BPF", Tag = Filter.BAND_PASS, Visibility = Visibility.Collapsed });
                }

                if (_RfTx.IsBPFilterPresent)
                    if (_RfTx.BandPassFilter.Info.Validated)
                    {
                        foreach (FixedFilter ff in _RfTx.BandPassFilter.FixedFilters.Values)
                        {
                            // One entry per fixed filter, labelled with its frequency range and
                            // tagged with its code; for example MinFreq 470 and MaxFreq 790 give
                            // "470-790".
                            cbFilter.Items.Add(new ComboBoxItem() { Content = string.Format("{0}-{1}", ff.MinFreq, ff.MaxFreq), Tag = ff.Code });
                        }
                    }
                cbFilter.Items.Add(new ComboBoxItem() { Content = "EXTERNAL", Tag = Filter.EXTERNAL });
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

            try
            {
                // These start collapsed. ChangeVisibilityStatus, reached from Reset, shows them
                // according to the device mode, the filter selection and the booster state.
                updBpFiltFreq.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

            try
            {
                chkBoost.Visibility = Visibility.Collapsed;
                lblBoostSupply.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Only Manual (index 0) allows entering a gain, and only while the link is on; any other
        /// mode disables the gain box.
        /// </summary>
        private void cbGainMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cbGainMode.SelectedIndex != 0)
                {
                    updGain.IsEnabled = false;
                }
                else
                {
                    updGain.IsEnabled = _RfTx.Status.On;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Index 1 is the second entry added in InitializeControls. Selecting it forces the gain
        /// mode to index 0 (Manual), which through cbGainMode_SelectionChanged may enable the gain
        /// box, and it also locks the gain mode combo. CheckEnableWithLinkOn later sets
        /// cbGainMode.IsEnabled from the link status regardless of this.
        /// </summary>
        private void cbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cbMode.SelectedIndex == 1) //HYBRID
                {
                    cbGainMode.SelectedIndex = 0;
                    cbGainMode.IsEnabled = false;
                }
                else
                {
                    cbGainMode.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /// <summary>
        /// Decides which filter-related and booster controls are visible. The filter combo and the
        /// booster checkbox follow the device mode, and only ANT shows them. The frequency box also
        /// needs a filter present and the selected combo entry to be BAND_PASS, and the supply
        /// label also needs boost active. With no filter selection the Items indexer throws, and
        /// the whole pass is logged and skipped.
        /// </summary>
        private void ChangeVisibilityStatus()
        {
            try
            {
                bool modeVisibility = (_RfTx.Mode == Mode.ANT);
                var filterTag = (Filter)((ComboBoxItem)cbFilter.Items[cbFilter.SelectedIndex]).Tag;

                bool isBPF = (filterTag == Filter.BAND_PASS);

                this.cbFilter.Visibility = modeVisibility ? Visibility.Visible : Visibility.Collapsed;

                for (int i = 0; i < cbFilter.Items.Count; i++)
                {
                    var item = (ComboBoxItem)cbFilter.Items[i];
                    // Only the BAND_PASS entry changes; it is visible exactly when
                    // IsTunableFilterAvailable returns true.
                    if ((Filter)item.Tag == Filter.BAND_PASS)
                    {
                        if (IsTunableFilterAvailable())
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                if (modeVisibility && _RfTx.IsBPFilterPresent)
                {
                    if (isBPF)
                    {
                        this.updBpFiltFreq.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.updBpFiltFreq.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.updBpFiltFreq.Visibility = Visibility.Collapsed;
                }

                if (modeVisibility)
                {
                    this.chkBoost.Visibility = Visibility.Visible;

                    if (!_RfTx.IsBoostActive)
                    {
                        this.lblBoostSupply.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.lblBoostSupply.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.chkBoost.Visibility = Visibility.Collapsed;
                    this.lblBoostSupply.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

        }

        /// <summary>
        /// Builds the header for one error row: a two-column Grid whose columns are sized by the
        /// Col1W resource, with one 30-pixel row and the bold error text in the second column.
        /// </summary>
        private object AddError(string sError)
        {
            Grid gGrid = new Grid();
            gGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)this.Resources["Col1W"] });
            gGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)this.Resources["Col1W"] });
            gGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });

            Label lstrText = new Label();
            lstrText.FontSize = 13.3;
            lstrText.FontWeight = FontWeights.Bold;

            lstrText.Height = 30;
            lstrText.VerticalContentAlignment = VerticalAlignment.Center;
            lstrText.Content = sError;

            gGrid.Children.Add(lstrText);
            Grid.SetColumn(lstrText, 1);
            Grid.SetRow(lstrText, 0);

            return gGrid;
        }

        /// <summary>
        /// Refresh and Reset do the same thing: they reload every control from the link and discard
        /// any unapplied edits.
        /// </summary>
        public void Refresh()
        {
            Reset();
        }

        /// <summary>
        /// Loads every control from the link's current values and returns at once while
        /// OnChannel_DataChanged is running. Order matters. The status step runs
        /// CheckEnableWithLinkOn, which enables the gain box whenever the link is on, and the
        /// gain-mode step after it disables the box again for any mode but Manual.
        /// </summary>
        public void Reset()
        {
            try
            {
                if (_updating)
                    return;

                FSProc fsproc = (FSProc)_Device.MainProcessor;

                txtName.Text = _RfTx.Name.Value;

                try
                {
                    // Rebuilds the error list from scratch, one row per error code with its text
                    // from Errors.GetErrorDescr, and hides it when there are no codes.
                    TreeItemErrors.Items.Clear();

                    if (_RfTx.Errors == null || _RfTx.Errors.Codes.Count == 0)
                    {
                        TreeItemErrors.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        TreeItemErrors.Visibility = Visibility.Visible;
                    }

                    if (_RfTx.Errors != null)
                    {
                        for (int i = 0; i < _RfTx.Errors.Codes.Count; i++)
                        {
                            TreeItemErrors.Items.Add(new TreeViewItem() { Header = AddError(Errors.GetErrorDescr(_RfTx.Errors.Codes[i])) });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    // Setting the index raises cbMode_SelectionChanged when the index actually
                    // changes, which may reset and lock the gain mode combo before the later
                    // steps.
                    cbMode.SelectedIndex = (int)_RfTx.Mode;
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }


                try
                {
                    // Selects the first entry whose Tag equals the link's filter; with no match
                    // the previous selection stays.
                    for (int i = 0; i < cbFilter.Items.Count; i++)
                    {
                        ComboBoxItem cbItem = (ComboBoxItem)cbFilter.Items[i];
                        if ((Filter)cbItem.Tag == _RfTx.Filter)
                        {
                            cbFilter.SelectedIndex = i;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                if (_RfTx.IsBPFilterPresent)
                    if (_RfTx.BandPassFilter.Info.Validated)
                    {
                        try
                        {
                            // The spin-box range comes from the filter info limits with a 1 MHz
                            // step. The BAND_PASS entry's text then shows the tuned frequency, for
                            // example "BPF 600 MHz".
                            updBpFiltFreq.Minimum = _RfTx.BandPassFilter.Info.MinFreq;
                            updBpFiltFreq.Maximum = _RfTx.BandPassFilter.Info.MaxFreq;
                            updBpFiltFreq.Step = 1;
                            updBpFiltFreq.Value = _RfTx.BandPassFilter.Param.FreqMHz;

                            UpdateTunableFilterBandWidth();

                            if (_RfTx.IsBPFilterPresent)
                            {
                                for (int i = 0; i < cbFilter.Items.Count; i++)
                                {
                                    ComboBoxItem cbItem = (ComboBoxItem)cbFilter.Items[i];
                                    if ((Filter)cbItem.Tag == Filter.BAND_PASS)
                                    {
                                        cbItem.Content = "BPF " + _RfTx.BandPassFilter.Param.FreqMHz + " MHz";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex);
                        }
                    }

                try
                {
                    // The supply text is written even when boost is off, but the label is
                    // collapsed in that case.
                    chkBoost.IsChecked = _RfTx.IsBoostActive;

                    var s = (OptChTx.TxStatus)_RfTx.Status;
                    lblBoostSupply.Content = string.Format("{0} V / {1} mA", s.BoostVoltage, s.BoostCurrent);
                    if (!_RfTx.IsBoostActive)
                    {
                        this.lblBoostSupply.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.lblBoostSupply.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    if (_RfTx.Status.On)
                    {
                        cbStatus.SelectedIndex = 1;
                    }
                    else
                    {
                        cbStatus.SelectedIndex = 0;
                    }
                    CheckEnableWithLinkOn();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    cbGainMode.SelectedIndex = (int)_RfTx.GainMode;

                    if (_RfTx.GainMode != GainMode.Manual && updGain.IsEnabled)
                    {
                        updGain.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    // The gain limits come from the nominal range in GainRanges, while the step
                    // and value come from Gain; all are converted to double for the spin box.
                    updGain.Minimum = (double)Convert.ChangeType(_RfTx.GainRanges.NominalMin, typeof(double));
                    updGain.Maximum = (double)Convert.ChangeType(_RfTx.GainRanges.NominalMax, typeof(double));
                    updGain.Step = (double)Convert.ChangeType(_RfTx.Gain.Step, typeof(double));
                    updGain.Value = (double)Convert.ChangeType(_RfTx.Gain.Value, typeof(double));
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    updExtFiltAtt.Minimum = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Min, typeof(double));
                    updExtFiltAtt.Maximum = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Max, typeof(double));
                    updExtFiltAtt.Step = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Step, typeof(double));
                    updExtFiltAtt.Value = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Value, typeof(double));

                    // The attenuation box is shown only when the device filter is EXTERNAL, judged
                    // from the link and not from the combo selection.
                    if (_RfTx.Filter == Filter.EXTERNAL)
                    {
                        updExtFiltAtt.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        updExtFiltAtt.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    chkFailSafe.IsChecked = _RfTx.IsFailsafeActive;
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                // The band-pass info labels are filled only for a present, validated filter and
                // cleared otherwise. For TBF01 the bandwidth comes from Info.BandWidth. For TBF04
                // the UpdateTunableFilterBandWidth call that follows writes the tuned
                // Param.Bandwidth into the same label.
                if (_RfTx.IsBPFilterPresent && _RfTx.BandPassFilter.Info.Validated)
                    {
                        lblBPID.Content = _RfTx.BandPassFilter.ID.Model.Trim();
                        lblBPSerial.Content = _RfTx.BandPassFilter.Serial.Value.Trim();
                        lblBPCentFreq.Content = string.Format("{0} - {1} MHz", _RfTx.BandPassFilter.Info.MinFreq, _RfTx.BandPassFilter.Info.MaxFreq);
                        BandPassFilter.Model filterModel = _RfTx.BandPassFilter.FilterModel;
                        if (filterModel == BandPassFilter.Model.TBF01)
                        {
                            lblBPFiltBand.Content = string.Format("{0} MHz", _RfTx.BandPassFilter.Info.BandWidth);
                        }
                        else
                        {
                            lblBPFiltBand.Content = "";
                        }
                    }
                    else
                    {
                        lblBPID.Content = "";
                        lblBPSerial.Content = "";
                        lblBPCentFreq.Content = "";
                        lblBPFiltBand.Content = "";
                    }
                UpdateTunableFilterBandWidth();

                try
                {
                    // Fills the identity and laser calibration labels; a Temperature of -128 is
                    // shown as "-". ChangeVisibilityStatus sits in this same try, so a failure in
                    // the laser data cast skips the visibility pass too.
                    var ldata = (OptChTx.TxLaserCalData)_RfTx.Laser;
                    lblID.Content = _RfTx.ID.Model;
                    lblSerial.Content = _RfTx.Serial.ToString();

                    lblOptPw.Content = string.Format("{0} mW", ldata.OpticalPower);
                    lblCurLimit.Content = string.Format("{0} mA - {1} mA", ldata.CurrentMin, ldata.CurrentMax);
                    if (_RfTx.Temperature != -128)
                        lblTemp.Content = _RfTx.Temperature;
                    else
                        lblTemp.Content = "-";
                    lblOffGain.Content = ldata.Gain;
                    lblWavelength.Content = ldata.WaveLength;
                    // Formats the work time as days, hours and minutes; for example Days 3, Hours
                    // 4, Minutes 5 give "3 d 4 h 5 m".
                    lblLife.Content = string.Format("{0} d {1} h {2} m", _RfTx.WorkTime.Days, _RfTx.WorkTime.Hours, _RfTx.WorkTime.Minutes);

                    ChangeVisibilityStatus();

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
        /// Called by the timer. While boost is active it rewrites the supply label from the link
        /// status, without changing the label's visibility; the values are whatever the last
        /// booster reply stored.
        /// </summary>
        private void RefreshBoostVoltageandCurrent()
        {
            try
            {
                if (_RfTx.IsBoostActive)
                {
                    var s = (OptChTx.TxStatus)_RfTx.Status;
                    lblBoostSupply.Content = string.Format("{0} V / {1} mA", s.BoostVoltage, s.BoostCurrent);
                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }


        /// <summary>
        /// Handles a device reply for the link. It runs on the UI thread, ignores CURRENT commands,
        /// and updates only the controls tied to the command and subcommand received, so controls
        /// unrelated to the reply keep any unapplied edits.
        /// </summary>
        private void OnChannel_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke blocks the sender's thread until the UI thread has finished the update.
                this.Dispatcher.Invoke((Action)(() => { OnChannel_DataChanged(sender, e); }));
                return;
            }

            FSProc fsproc = (FSProc)_Device.MainProcessor;

            // CURRENT replies return before _updating is set and touch no control.
            if (e.Command == (int)NETv2Msg.Cmd.CURRENT)
                return;

            // Set before any control is touched and cleared after the switch; commands with no
            // case below pass straight through.
            _updating = true;

            Cmd Cmd = (Cmd)e.Command;
            SubCmd SubCmd = (SubCmd)e.SubCommand;

            switch (Cmd)
            {
                case Cmd.ID:
                    this.lblID.Content = _RfTx.ID.Model;
                    break;

                case Cmd.SERIAL:
                    this.lblSerial.Content = _RfTx.Serial.ToString();
                    break;

                case Cmd.ERRORS:
                    {
                        try
                        {
                            TreeItemErrors.Items.Clear();

                            if (_RfTx.Errors == null || _RfTx.Errors.Codes.Count == 0)
                            {
                                TreeItemErrors.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                TreeItemErrors.Visibility = Visibility.Visible;
                            }

                            if (_RfTx.Errors != null)
                            {
                                for (int i = 0; i < _RfTx.Errors.Codes.Count; i++)
                                {
                                    TreeItemErrors.Items.Add(new TreeViewItem() { Header = AddError(Errors.GetErrorDescr(_RfTx.Errors.Codes[i])) });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex);
                        }
                    }
                    break;

                case Cmd.NAME:
                    txtName.Text = _RfTx.Name.Value;
                    break;

                case Cmd.WORK_TIME:
                    lblLife.Content = string.Format("{0} d {1} h {2} m", _RfTx.WorkTime.Days, _RfTx.WorkTime.Hours, _RfTx.WorkTime.Minutes);
                    break;

                // Subcommands handled by neither inner switch are ignored.
                case Cmd.LINK when !LinkFilterSubCmds.Contains(SubCmd):
                    switch (SubCmd)
                    {
                        case SubCmd.LINK_ACTIVATE:
                            try
                            {
                                if (_RfTx.Status.On)
                                {
                                    cbStatus.SelectedIndex = 1;
                                }
                                else
                                {
                                    cbStatus.SelectedIndex = 0;
                                }
                                CheckEnableWithLinkOn();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                            break;

                        case SubCmd.LINK_MODE:
                            // A mode change can show or hide the filter, band-pass and booster
                            // controls, so the visibility pass runs after it.
                            cbMode.SelectedIndex = (int)_RfTx.Mode;
                            this.ChangeVisibilityStatus();
                            break;

                        case SubCmd.LINK_GAIN:
                            try
                            {
                                updGain.Minimum = (double)Convert.ChangeType(_RfTx.GainRanges.NominalMin, typeof(double));
                                updGain.Maximum = (double)Convert.ChangeType(_RfTx.GainRanges.NominalMax, typeof(double));
                                updGain.Step = (double)Convert.ChangeType(_RfTx.Gain.Step, typeof(double));
                                updGain.Value = (double)Convert.ChangeType(_RfTx.Gain.Value, typeof(double));
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                            break;

                        case SubCmd.LINK_FAILSAFE:
                            try
                            {
                                chkFailSafe.IsChecked = _RfTx.IsFailsafeActive;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                            break;

                        case SubCmd.LINK_GAIN_MODE:
                            try
                            {
                                cbGainMode.SelectedIndex = (int)_RfTx.GainMode;

                                if (_RfTx.GainMode != GainMode.Manual && updGain.IsEnabled)
                                {
                                    updGain.IsEnabled = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                            break;

                        case SubCmd.LINK_GAIN_RANGE:
                            // A range-only reply updates the limits without touching the value.
                            updGain.Minimum = (double)Convert.ChangeType(_RfTx.GainRanges.NominalMin, typeof(double));
                            updGain.Maximum = (double)Convert.ChangeType(_RfTx.GainRanges.NominalMax, typeof(double));
                            break;

                        case SubCmd.LINK_LASER_CAL_DATA:
                            var ldata = (OptChTx.TxLaserCalData)_RfTx.Laser;

                            lblOptPw.Content = string.Format("{0} mW", ldata.OpticalPower);
                            lblCurLimit.Content = string.Format("{0} mA - {1} mA", ldata.CurrentMin, ldata.CurrentMax);

                            lblOffGain.Content = ldata.Gain;
                            lblWavelength.Content = ldata.WaveLength;
                            break;
                    }
                    break;

                case Cmd.LINK:
                    switch (SubCmd)
                    {
                        // After the matching entry is selected, the band-pass range label and all
                        // filter-dependent visibility are recomputed, because both depend on the
                        // device filter.
                        case SubCmd.LINK_FILTER:
                            try
                            {
                                for (int i = 0; i < cbFilter.Items.Count; i++)
                                {
                                    ComboBoxItem cbItem = (ComboBoxItem)cbFilter.Items[i];
                                    if ((Filter)cbItem.Tag == _RfTx.Filter)
                                    {
                                        cbFilter.SelectedIndex = i;
                                        break;
                                    }
                                }

                                if (_RfTx.Filter == Filter.EXTERNAL)
                                {
                                    updExtFiltAtt.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    updExtFiltAtt.Visibility = Visibility.Collapsed;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                            this.UpdateTunableFilterBandWidth();
                            ChangeVisibilityStatus();
                            
                            break;
                        // Reloads the frequency range and value and relabels the BAND_PASS entry
                        // the same way Reset does, but only for a validated filter.
                        case SubCmd.LINK_BP_FREQ:
                            try
                            {
                                if (_RfTx.IsBPFilterPresent)
                                    if (_RfTx.BandPassFilter.Info.Validated)
                                    {
                                        updBpFiltFreq.Minimum = _RfTx.BandPassFilter.Info.MinFreq;
                                        updBpFiltFreq.Maximum = _RfTx.BandPassFilter.Info.MaxFreq;
                                        updBpFiltFreq.Step = 1;
                                        updBpFiltFreq.Value = _RfTx.BandPassFilter.Param.FreqMHz;

                                        this.UpdateTunableFilterBandWidth();
                                        if (_RfTx.IsBPFilterPresent)
                                        {
                                            for (int i = 0; i < cbFilter.Items.Count; i++)
                                            {
                                                ComboBoxItem cbItem = (ComboBoxItem)cbFilter.Items[i];
                                                if ((Filter)cbItem.Tag == Filter.BAND_PASS)
                                                {
                                                    cbItem.Content = "BPF " + _RfTx.BandPassFilter.Param.FreqMHz + " MHz";
                                                }
                                            }
                                        }
                                    }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                            break;
                        case SubCmd.LINK_BOOST:
                            try
                            {
                                // Only a reply that follows Apply's booster write overwrites
                                // chkBoost; see _ApplyBooster.
                                if (_ApplyBooster)
                                {
                                    chkBoost.IsChecked = _RfTx.IsBoostActive;
                                    _ApplyBooster = false;
                                }

                                var s = (OptChTx.TxStatus)_RfTx.Status;
                                lblBoostSupply.Content = string.Format("{0} V / {1} mA", s.BoostVoltage, s.BoostCurrent);
                                if (!_RfTx.IsBoostActive)
                                {
                                    this.lblBoostSupply.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    this.lblBoostSupply.Visibility = Visibility.Visible;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }

                            break;
                        // Reloads the attenuation limits, step and value; the LINK_FILTER reply
                        // decides whether the box is visible.
                        case SubCmd.LINK_EXT_FIL_ATT:
                            try
                            {
                                updExtFiltAtt.Minimum = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Min, typeof(double));
                                updExtFiltAtt.Maximum = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Max, typeof(double));
                                updExtFiltAtt.Step = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Step, typeof(double));
                                updExtFiltAtt.Value = (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Value, typeof(double));
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex);
                            }
                            break;

                        case SubCmd.LINK_BP_INFO:
                            // Fills the same labels as Reset does and clears them when no
                            // validated filter is present.
                            if (_RfTx.IsBPFilterPresent && _RfTx.BandPassFilter.Info.Validated)
                                {
                                    lblBPID.Content = _RfTx.BandPassFilter.ID.Model.Trim();
                                    lblBPSerial.Content = _RfTx.BandPassFilter.Serial.Value.Trim();
                                    lblBPCentFreq.Content = string.Format("{0} - {1} MHz", _RfTx.BandPassFilter.Info.MinFreq, _RfTx.BandPassFilter.Info.MaxFreq);
                                    BandPassFilter.Model filterModel = _RfTx.BandPassFilter.FilterModel;
                                    if (filterModel == BandPassFilter.Model.TBF01)
                                    {
                                        lblBPFiltBand.Content = string.Format("{0} MHz", _RfTx.BandPassFilter.Info.BandWidth);
                                    }
                                    else
                                    {
                                        lblBPFiltBand.Content = "";
                                    }
                                }
                                else
                                {
                                    lblBPCentFreq.Content = "";
                                    lblBPFiltBand.Content = "";
                                    lblBPID.Content = "";
                                    lblBPSerial.Content = "";
                                }
                            break;

                        case SubCmd.LINK__EXT_FIL_TUN_BW:
                            // A tunable-bandwidth reply only needs the bandwidth labels redrawn.
                            UpdateTunableFilterBandWidth();
                            break;

                    }
                    break;

            }
            _updating = false;
        }

        /// <summary>
        /// Shows a modal error box for any failed request except a timeout. The text is the
        /// exception message if there is one. Otherwise it is the response-code description when
        /// the code is non-zero, and otherwise the parse-error description. An action description
        /// is appended for messages whose exact type is NETv2Msg.
        /// </summary>
        private void OnRxErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)(() => { OnRxErrorResponse(sender, e); }));
                return;
            }

            if (e.ParseError != ParseError.Timeout)
            {
                string s;
                if (e.Exception != null && e.Exception.Message != null)
                    s = e.Exception.Message;
                else if (e.Code != 0)
                    s = NetMsg.GetResponseDescr(e.Code);
                else
                    s = Msg.GetParseErrorDescr(e.ParseError);

                string cs = "";

                if (e.Message != null)
                {
                    // The GetType comparison matches only NETv2Msg itself, not derived types.
                    if (typeof(NETv2Msg) == e.Message.GetType())
                    {
                        NETv2Msg netMsg = (NETv2Msg)e.Message;
                        cs = NETv2Msg.GetActionDescr(sender, e.Message, "");
                    }
                }

                s = s + cs;
                MessageBox.Show(s, ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Enables each editable control only while the link is on, including the gain box; Reset
        /// and the gain-mode reply then disable the gain box again for non-Manual modes. cbStatus
        /// and txtName are not touched, so the link can still be switched on from the status combo.
        /// </summary>
        private void CheckEnableWithLinkOn()
        {
            try
            {
                bool lOn = _RfTx.Status.On;

                this.cbFilter.IsEnabled = lOn;
                this.updBpFiltFreq.IsEnabled = lOn;
                this.chkBoost.IsEnabled = lOn;
                this.updExtFiltAtt.IsEnabled = lOn;
                this.cbMode.IsEnabled = lOn;
                this.cbGainMode.IsEnabled = lOn;

                if (_RfTx.GainMode == GainMode.Manual)
                {
                    updGain.IsEnabled = lOn;
                }
                else
                {
                    updGain.IsEnabled = lOn;
                }
                chkFailSafe.IsEnabled = lOn;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this.Apply("All",null);
        }

        /// <summary>
        /// Sends one write command for each control whose value differs from the link, in this
        /// order: name, mode, filter, band-pass frequency, booster, on/off, gain mode, gain,
        /// fail-safe, external attenuation, then a save. Apart from the name and on/off, a control
        /// must be enabled to be written. Booster, fail-safe and attenuation are written only in
        /// Advanced mode. Each write has its own try, so a failing command is logged and the rest
        /// still go out.
        /// </summary>
        public void Apply(string sfilter, object value)
        {
            try
            {
                if (_updating)
                    return;

                if (!_Device.IsOpened)
                {
                    // The message box caption combines the device model name and the serial.
                    MessageBox.Show("Communication Closed!", string.Format("{0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                FSProc fsproc = (FSProc)_Device.MainProcessor;

                try
                {
                    // The trimmed text is both compared and sent, so leading or trailing spaces
                    // never count as a change.
                    if (txtName.Text.Trim() != _RfTx.Name.Value)
                        _RfTx.SendCmd_WriteName(txtName.Text.Trim());
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    if (cbMode.IsEnabled)
                    {
                        if (cbMode.SelectedIndex != (int)_RfTx.Mode)
                        {
                            _RfTx.SendCmd_LinkWriteMode((Mode)cbMode.SelectedIndex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    if (cbFilter.IsEnabled)
                    {
                        ComboBoxItem cbItem = (ComboBoxItem)cbFilter.SelectedItem;
                        if ((Filter)cbItem.Tag != _RfTx.Filter)
                            _RfTx.SendCmd_LinkWriteFilter((Filter)cbItem.Tag);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                try
                {
                    // The spin-box value is truncated to int for the command, so 600.7 would be
                    // sent as 600.
                    if (_RfTx.IsBPFilterPresent)
                        if (_RfTx.BandPassFilter.Info.Validated)
                            if (updBpFiltFreq.IsEnabled)
                                if (updBpFiltFreq.Value != _RfTx.BandPassFilter.Param.FreqMHz)
                                    _RfTx.SendCmd_LinkWriteBandPassFreq((int)updBpFiltFreq.Value);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }



                if (_Advanced)
                {
                    try
                    {
                        if (chkBoost.IsEnabled)
                        {
                            if (chkBoost.IsChecked != _RfTx.IsBoostActive)
                            {
                                // The flag is set before sending so that the reply to this write
                                // updates chkBoost.
                                _ApplyBooster = true;
                                _RfTx.SendCmd_LinkWriteBooster((bool)chkBoost.IsChecked);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }

                try
                {
                    // An index above 0 means ON; this write has no enabled check.
                    if ((cbStatus.SelectedIndex > 0) != _RfTx.Status.On)
                        _RfTx.SendCmd_LinkWriteOn(cbStatus.SelectedIndex > 0);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }

                // Starts as the device's gain mode and becomes the selected mode only if a
                // gain-mode write is sent, so the gain check below uses the mode the device will
                // have. For example, with the device in Normal, the user picks Manual and types a
                // new gain: the mode write goes out, newGainMode becomes Manual, and the gain
                // write follows in the same Apply.
                GainMode newGainMode = _RfTx.GainMode;

                try
                {
                    if (cbGainMode.IsEnabled)
                    {
                        if (cbGainMode.SelectedIndex != (int)_RfTx.GainMode)
                        {
                            newGainMode = (GainMode)cbGainMode.SelectedIndex;
                            _RfTx.SendCmd_LinkWriteGainMode((GainMode)cbGainMode.SelectedIndex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }


                try
                {
                    if (updGain.IsEnabled)
                    {
                        if (newGainMode == GainMode.Manual)
                        {
                            if (updGain.Value != (double)Convert.ChangeType(_RfTx.Gain.Value, typeof(double)))
                                _RfTx.SendCmd_LinkWriteGain((double)Convert.ChangeType(updGain.Value, typeof(double)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }




                if (_Advanced)
                {
                    try
                    {
                        if (chkFailSafe.IsEnabled)
                        {
                            if (chkFailSafe.IsChecked != _RfTx.IsFailsafeActive)
                                _RfTx.SendCmd_LinkWriteFailsafe((bool)chkFailSafe.IsChecked);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }

                    try
                    {
                        if (updExtFiltAtt.IsEnabled)
                        {
                            if (updExtFiltAtt.Value != (double)Convert.ChangeType(_RfTx.ExtFilterAtt.Value, typeof(double)))
                                _RfTx.SendCmd_LinkWriteExtFillterAtt((double)Convert.ChangeType(updExtFiltAtt.Value, typeof(double)));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }

                // The save command goes out even when nothing above was written.
                _RfTx.SendCmd_SaveParam();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Discards unapplied edits by reloading every control from the link.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Updates the bandwidth labels for a present, validated band-pass filter and leaves them
        /// untouched otherwise. For TBF04 models lblBPFiltBand shows the tuned bandwidth.
        /// lblBpBandWidth shows the pass band centred on the tuned frequency only when the device
        /// filter is BAND_PASS and the bandwidth is positive. Integer division rounds half the
        /// bandwidth down: FreqMHz 600 with Bandwidth 25 gives f1 = 600 - 12 = 588 and f2 = 588 +
        /// 25 = 613, shown as "[588-613]".
        /// </summary>
        private void UpdateTunableFilterBandWidth()
        {
            if (_RfTx.IsBPFilterPresent)
                if (_RfTx.BandPassFilter.Info.Validated)
                {
                    BandPassFilter.Model filterModel = _RfTx.BandPassFilter.FilterModel;
                    if (filterModel == BandPassFilter.Model.TBF04)
                    {
                        lblBPFiltBand.Content = string.Format("{0} MHz", _RfTx.BandPassFilter.Param.Bandwidth);
                    }
                    if (_RfTx.Filter == Filter.BAND_PASS)
                    {
                        if (_RfTx.BandPassFilter.Param.Bandwidth > 0)
                        {
                            int f1 = _RfTx.BandPassFilter.Param.FreqMHz - _RfTx.BandPassFilter.Param.Bandwidth / 2;
                            int f2 = f1 + _RfTx.BandPassFilter.Param.Bandwidth;
                            lblBpBandWidth.Content = string.Format("[{0}-{1}]", f1, f2);
                        }
                        else
                        {
                            lblBpBandWidth.Content = "";
                        }
                    }
                    else
                    {
                        lblBpBandWidth.Content = "";
                    }
                }
        }

        /// <summary>
        /// Marking the request handled stops the enclosing ScrollViewer from scrolling a tree item
        /// into view when it is selected or focused.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The short-circuit order matters: BandPassFilter is read only after IsBPFilterPresent is
        /// true, and the tunable flag is read only after the info is validated.
        /// </summary>
        private bool IsTunableFilterAvailable()
        {
            return _RfTx.IsBPFilterPresent && _RfTx.BandPassFilter.Info.Validated && _RfTx.BandPassFilter.Info.IsTunableFilterAvailable;
        }
    }
}
