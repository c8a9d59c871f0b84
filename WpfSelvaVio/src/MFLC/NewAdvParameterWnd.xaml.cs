/*
 * Builds a settings window for an MFLC device that shows a device-level panel and one panel per RX
 * or TX link side by side in a grid, with a matching strip of Reset/Apply buttons underneath. The
 * constructor creates the panels once. `PositionControls`, run on load and whenever the Advanced
 * checkbox changes, rebuilds both grids from scratch, sizes the window and wires each button to
 * the panel stored in its `Tag`. The first channel panel placed relays its tree expansions to
 * every panel, and in advanced mode a toggle folds the device panel down to a narrow strip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using SeldeVo.MFLC;

using FSP = SeldeVo.MFLC.FSProc;

namespace Wpf_SelvaVio.MFLC
{
    /// <summary>
    /// Logica di interazione per NewAdvParameterWnd.xaml
    /// </summary>
    public partial class NewAdvParameterWnd : Window
    {
        #region --- Private Members ---
        
        /// <summary>
        /// Device whose links decide which channel panels exist; the same instance is passed to
        /// every panel.
        /// </summary>
        private SeldeVo.MFLC.MFLC _Device;
        /// <summary>
        /// Channel panels in link order (0 to 3), holding only RX and TX links; `PositionControls`
        /// re-sorts them TX first for display.
        /// </summary>
        private List<UserControl> _ListChannels;
        private bool _HorizontalLayout = true;
        private bool _ParamChange = true;
        /// <summary>
        /// Wraps `_ParamWnd` with a 1-pixel gray right edge so it looks like the separators between
        /// channel panels; this border, not the panel, is what goes into grid column 0.
        /// </summary>
        private Border _bd;
        private NewMFLCDeviceParam _ParamWnd;

        /// <summary>
        /// Must be assigned before the window loads, because `Window_Loaded` hands it to the device
        /// panel and then calls `AssociateAlarms`.
        /// </summary>
        public ObservableCollection<UserAlarm> PwrListAlarms;
        public ObservableCollection<UserAlarm> PwrDeviceListAlarms;
        #endregion

        #region --- Public Methods ---
        public bool HorizontalLayout
        {
            get { return _HorizontalLayout; }
            set { _HorizontalLayout = value; }
        }

        /// <summary>
        /// Passed to the panels only in the constructor and in `PositionControls`, so a change
        /// after loading takes effect at the next rebuild.
        /// </summary>
        public bool ParamChange
        {
            get { return _ParamChange; }
            set {_ParamChange = value;}
        }
        #endregion
        #region --- Constructors ---
        public NewAdvParameterWnd(SeldeVo.MFLC.MFLC Device)
        {
            InitializeComponent();
            
            _Device = Device;

           _ListChannels = new List<UserControl>();
            // Probes links 0 to 3. A missing link, or a link that is neither RX nor TX, gets no
            // panel. For example, if link 0 is TX, link 1 is missing and link 2 is RX, the list
            // holds a TX panel then an RX panel.
            for (int i = 0; i < 4; i++)
            {
                if (_Device.GetLink((FSP.Link)i) != null)
                {
                    if (_Device.GetLink((FSP.Link)i).Type == ChType.RX)
                        _ListChannels.Add(new NewAdvRxChannelParam(_Device, i,this));
                    else if (_Device.GetLink((FSP.Link)i).Type == ChType.TX)
                        _ListChannels.Add(new NewAdvTxChannelParam(_Device, i,this));
                }
            }
            // The panels' own Apply/Reset buttons are hidden, because this window builds a shared
            // button strip for them in `PositionControls`.
            for (int i = 0; i < _ListChannels.Count; i++)
            {
                ((ISetting)_ListChannels[i]).ShowApplyReset = false;
            }

            _bd = new Border();
            _bd.BorderBrush = Brushes.Gray;
            _bd.BorderThickness = new Thickness(0, 0, 1, 0);

            _ParamWnd = new NewMFLCDeviceParam(Device,this);
            _ParamWnd.ParamChange = ParamChange;
            _ParamWnd.ShowApplyReset = false;
            _bd.Child = _ParamWnd;
        }
        #endregion
        /// <summary>
        /// Starts false, so the first layout hides the device panel and uses the 400-pixel height;
        /// the setter alone does not relayout.
        /// </summary>
        bool _Advanced = false;
        public bool Advanced
        {
            get
            {
                return _Advanced;
            }
            set
            {
                _Advanced = value;
            }
        }
        #region --- Controls Event Handlers ---
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The layout is built first, and only then are the alarms linked to the device panel.
            PositionControls();
            this._ParamWnd.PwrListAlarms = this.PwrListAlarms;
            this._ParamWnd.AssociateAlarms();
        }

        /// <summary>
        /// Rebuilds everything on each call: grid column 0 holds the device panel, then each
        /// channel panel takes a column followed by a 1-pixel separator column. `width` sums the
        /// column widths, and the window width is derived from it. The button strip is then rebuilt
        /// so that its columns line up under each panel.
        /// </summary>
        private void PositionControls()
        {
            FSP Proc = (FSP)_Device.MainProcessor;
            // Clearing the children detaches the previously added panels, so adding them again
            // below does not give them two parents.
            m_RootGrid.RowDefinitions.Clear();
            m_RootGrid.ColumnDefinitions.Clear();
            m_RootGrid.Children.Clear();
            this._ParamWnd.ParamChange = ParamChange;
            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(100, GridUnitType.Star);
            m_RootGrid.RowDefinitions.Add(rd);


            int width = _ParamWnd.IntestWidth + _ParamWnd.ParamWidth;
            
            ColumnDefinition cd = new ColumnDefinition();
            
            // In non-advanced mode the device column exists but is 0 wide, which keeps channel
            // panels at column indices 1, 3, 5 in both modes.
            if(Advanced==true)
                cd.Width = new GridLength(width);
            else
                cd.Width = new GridLength(0);
            m_RootGrid.ColumnDefinitions.Add(cd);

            m_RootGrid.Children.Add(_bd);
            Grid.SetColumn(_bd, 0);
            Grid.SetRow(_bd, 0);

            _ParamWnd.Visibility = Visibility.Visible;
            if (Advanced == true)
                _bd.Visibility = Visibility.Visible;
            else
            {
                // Resets the running total so that the hidden device panel adds nothing to the
                // window width.
                width = 0;
                _bd.Visibility = Visibility.Collapsed;
            }


            if (_ListChannels.Count > 0)
            {

                // `n` and `count` rise together and carry on from the TX loop into the RX loop.
                // The first panel placed, whichever type it is, gets the header (`ShowIntest`),
                // the wider column and the expand subscription. Panel k goes in column 2k+1 and
                // its separator in column 2k+2.
                int n = 0;
                int count = 0;
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    if (_ListChannels[i].GetType() == typeof(NewAdvTxChannelParam))
                    {
                        NewAdvTxChannelParam ch = (NewAdvTxChannelParam)_ListChannels[i];

                        cd = new ColumnDefinition();
                        if (n == 0)
                        {
                            // Worked example: with Advanced on, a device panel of 150+100, a first
                            // TX panel of 150+120 and one RX panel of param width 120, `width` =
                            // 250 + 270 + 1 + 120 + 1 = 642.
                            width += ch.IntestWidth + ch.ParamWidth;
                            cd.Width = new GridLength(ch.IntestWidth + ch.ParamWidth);
                        }
                        else
                        {
                            width += ch.ParamWidth;
                            cd.Width = new GridLength(ch.ParamWidth);
                        }


                        m_RootGrid.ColumnDefinitions.Add(cd);

                        ch.ParamChange = ParamChange;
                        ch.ShowIntest = (n == 0 ? true : false);
                        
                        
                        
                        ch.Advanced = Advanced;
                        m_RootGrid.Children.Add(ch);
                        // Only the header-bearing panel raises the event this window relays, so
                        // expanding a row there mirrors the expansion in all panels.
                        if (n == 0)
                            ch.GlobalItemExpand += new EventHandler(wndch_GlobalItemExpand);

                        Grid.SetColumn(ch, count * 2 + 1);
                        Grid.SetRow(ch, 0);
                        cd = new ColumnDefinition();
                        cd.Width = new GridLength(1);
                        m_RootGrid.ColumnDefinitions.Add(cd);

                        Border bd = new Border();
                        bd.BorderBrush = Brushes.Gray;
                        bd.BorderThickness = new Thickness(0, 0, 1, 0);

                        m_RootGrid.Children.Add(bd);

                        width += 1;

                        Grid.SetColumn(bd, count * 2 + 2);
                        Grid.SetRow(bd, 0);
                        n++;
                        count++;
                    }

                }

                // RX panels follow every TX panel, whatever their link order, and are laid out
                // with exactly the same column and separator rules.
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    if (_ListChannels[i].GetType() == typeof(NewAdvRxChannelParam))
                    {
                        NewAdvRxChannelParam ch = (NewAdvRxChannelParam)_ListChannels[i];

                        cd = new ColumnDefinition();
                        if (n == 0)
                        {
                            width += ch.IntestWidth + ch.ParamWidth;
                            cd.Width = new GridLength(ch.IntestWidth + ch.ParamWidth);
                        }
                        else
                        {
                            width += ch.ParamWidth;
                            cd.Width = new GridLength(ch.ParamWidth);
                        }

                        
                        m_RootGrid.ColumnDefinitions.Add(cd);

                        ch.ParamChange = ParamChange;
                        ch.ShowIntest = (n == 0 ? true : false);
                        ch.Advanced = Advanced;
                        m_RootGrid.Children.Add(ch);
                        if (n == 0)
                            ch.GlobalItemExpand += new EventHandler(wndch_GlobalItemExpand);

                        Grid.SetColumn(ch, count * 2 + 1);
                        Grid.SetRow(ch, 0);
                        cd = new ColumnDefinition();
                        cd.Width = new GridLength(1);
                        m_RootGrid.ColumnDefinitions.Add(cd);

                        Border bd = new Border();
                        bd.BorderBrush = Brushes.Gray;
                        bd.BorderThickness = new Thickness(0, 0, 1, 0);

                        m_RootGrid.Children.Add(bd);

                        width += 1;

                        Grid.SetColumn(bd, count * 2 + 2);
                        Grid.SetRow(bd, 0);
                        n++;
                        count++;
                    }
                }
            }


            #region ---   Apply/Reset
            // The window is 48 pixels wider than the summed columns; in the example above, 642 +
            // 48 = 690.
            this.Width = width + 28+20;
            if(Advanced==true)
                this.Height = 800;
            else
                this.Height = 400;


            Button btn = null;
            // Handlers on the old buttons are detached before the strip is cleared. Apply and
            // Reset buttons are told apart only by their text, so renaming the `Content` here
            // requires changing these string tests too.
            for (int i = 0; i < m_ApplyResetGrid.Children.Count; i++)
            {
                
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(Button))
                {
                    
                    btn = (Button)m_ApplyResetGrid.Children[i];
                    if((string)btn.Content =="Apply")
                        btn.Click -= new RoutedEventHandler(btnApply_Click);
                    if ((string)btn.Content == "Reset")
                        btn.Click -= new RoutedEventHandler(btnReset_Click);
                }
                if(m_ApplyResetGrid.Children[i].GetType() ==typeof(ToggleButton))
                    ((ToggleButton)m_ApplyResetGrid.Children[i]).Click -= new RoutedEventHandler(tgl_Click);
            }
            m_ApplyResetGrid.ColumnDefinitions.Clear();
            m_ApplyResetGrid.Children.Clear();
            int count2 = 0;

            // The three device columns (header, half, half) sit under root column 0. The toggle
            // takes column 0, Reset column 1 and Apply column 2, so `count2` is 3 afterward.
            // Without Advanced, no device columns are added at all.
            if (_Advanced)
            {
                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.IntestWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                count2++;
                cd = new ColumnDefinition();
                // Integer halving drops an odd pixel; a `ParamWidth` of 101 gives two columns of
                // 50.
                cd.Width = new GridLength(_ParamWnd.ParamWidth/2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.ParamWidth / 2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);



                ToggleButton tgl = new ToggleButton();
                // The toggle is recreated on every rebuild, so switching Advanced returns it to
                // the unchecked "Collapse" state.
                tgl.Content = this.Resources["Collapse"];
                tgl.Click += new RoutedEventHandler(tgl_Click);
                tgl.BorderThickness = new Thickness(0);
                tgl.Margin = new Thickness(2);
                tgl.HorizontalAlignment = HorizontalAlignment.Left;
                tgl.Width = 25;
                tgl.Height = 25;
                tgl.Padding = new Thickness(0);
                tgl.VerticalContentAlignment = VerticalAlignment.Center;
                tgl.HorizontalContentAlignment = HorizontalAlignment.Center;
                m_ApplyResetGrid.Children.Add(tgl);
                Grid.SetColumn(tgl, 0);

                btn = new Button();
                btn.Content = "Reset";
                btn.Click += new RoutedEventHandler(btnReset_Click);
                btn.BorderThickness = new Thickness(0);
                btn.Margin = new Thickness(2);
                // The `Tag` tells the shared click handlers which panel to reset or apply.
                btn.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(btn);
                Grid.SetColumn(btn, count2++);

                btn = new Button();
                btn.Content = "Apply";
                btn.Click += new RoutedEventHandler(btnApply_Click);
                btn.BorderThickness = new Thickness(0);
                btn.Margin = new Thickness(2);
                btn.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(btn);
                Grid.SetColumn(btn, count2++);
            }

            // Buttons follow the grid order: TX panels first, then RX.
            List<UserControl> ordered = _ListChannels.FindAll(c => c.GetType() == typeof(NewAdvTxChannelParam));
            ordered.AddRange(_ListChannels.FindAll(c => c.GetType() == typeof(NewAdvRxChannelParam)));
            for (int i = 0; i < ordered.Count; i++)
            {
                ISetting parameters = (ISetting)ordered[i];

                cd = new ColumnDefinition();
                int w = 0;
                int w2 = 0;
                // Each panel gets three button columns: a header-width column (0 for panels
                // without a header), then two half-width columns. `count2++` skips the header
                // column so that Reset and Apply land in the two halves. For a first panel of
                // 150+120, that gives columns of 150, 60 and 60.
                if (parameters.ShowIntest == true)
                {
                    w = parameters.IntestWidth;
                    w2 = parameters.ParamWidth / 2;
                }
                else
                {
                    w2 = parameters.ParamWidth / 2;
                }
                count2++;
                cd.Width = new GridLength(w);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                
                cd = new ColumnDefinition();
                cd.Width = new GridLength(w2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                cd = new ColumnDefinition();
                cd.Width = new GridLength(w2); ;
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                btn = new Button();
                btn.Content = "Reset";
                btn.Click += new RoutedEventHandler(btnReset_Click);
                btn.BorderThickness = new Thickness(0);
                btn.Margin = new Thickness(2);
                btn.Tag = parameters;
                m_ApplyResetGrid.Children.Add(btn);
                Grid.SetColumn(btn, count2++);

                btn = new Button();
                btn.Content = "Apply";
                btn.Click += new RoutedEventHandler(btnApply_Click);
                btn.BorderThickness = new Thickness(0);
                btn.Margin = new Thickness(2);
                btn.Tag = parameters;
                m_ApplyResetGrid.Children.Add(btn);
                Grid.SetColumn(btn, count2++);
            }
            #endregion
        }

        /// <summary>
        /// Exists only in advanced mode, and relies on the column order from `PositionControls`:
        /// index 0 of both grids is the device or toggle column, and indices 1 and 2 hold the
        /// device buttons.
        /// </summary>
        private void tgl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton tgl = (ToggleButton)sender;
                if (tgl.IsChecked.Value == true)
                {
                    tgl.Content = this.Resources["Expand"];

                    // The 30-pixel column stays visible so the toggle can be clicked again. The
                    // window shrinks by the panel width minus those 30 pixels; the unchecked
                    // branch adds back exactly the same amount.
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(0);
                    _ParamWnd.Visibility = Visibility.Collapsed;
                    this.Width = this.Width - (_ParamWnd.IntestWidth + _ParamWnd.ParamWidth)+30;
                }
                else
                {
                    tgl.Content = this.Resources["Collapse"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth + _ParamWnd.ParamWidth);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength((_ParamWnd.ParamWidth/2));
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength((_ParamWnd.ParamWidth/2));
                    _ParamWnd.Visibility = Visibility.Visible;
                    this.Width = this.Width + (_ParamWnd.IntestWidth + _ParamWnd.ParamWidth)-30;
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged, not raised, so a failed toggle leaves the layout as it
                // was and the window stays open.
                Log.WriteStringToLog( ex);
            }
        }
        /// <summary>
        /// Dispatch uses the exact runtime type of `Tag`, so a subclass of these panel types would
        /// match none of the checks and the click would do nothing.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Tag.GetType() ==typeof(NewMFLCDeviceParam))
            {
                ((NewMFLCDeviceParam)btn.Tag).Reset();
            }
            if (btn.Tag.GetType() == typeof(NewAdvRxChannelParam))
            {
                ((NewAdvRxChannelParam)btn.Tag).Reset();
            }
            if (btn.Tag.GetType() == typeof(NewAdvTxChannelParam))
            {
                ((NewAdvTxChannelParam)btn.Tag).Reset();
            }
        }
        /// <summary>
        /// Every Apply passes an empty string and null to the panel; the device and each channel
        /// are applied independently of one another.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Tag.GetType() == typeof(NewMFLCDeviceParam))
            {
                ((NewMFLCDeviceParam)btn.Tag).Apply("",null);
            }
            if (btn.Tag.GetType() == typeof(NewAdvRxChannelParam))
            {
                ((NewAdvRxChannelParam)btn.Tag).Apply("",null);
            }
            if (btn.Tag.GetType() == typeof(NewAdvTxChannelParam))
            {
                ((NewAdvTxChannelParam)btn.Tag).Apply("",null);
            }
        }

        /// <summary>
        /// `sender` must be a `TreeViewItem`. It is forwarded to every panel, including the one
        /// that raised the event, and any failure is logged rather than thrown.
        /// </summary>
        private void wndch_GlobalItemExpand(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    ((ISetting)_ListChannels[i]).ExpandedItem((TreeViewItem)sender);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog( ex);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the whole layout, so the window width, its height (800 or 400) and the button
        /// strip all follow the new mode.
        /// </summary>
        private void chkAdvanded_Click(object sender, RoutedEventArgs e)
        {
            Advanced = chkAdvanded.IsChecked.Value;
            PositionControls();
        }

        /// <summary>
        /// Detaches the expand relay from every panel, not only the first one, before the window
        /// goes away.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    ((ISetting)_ListChannels[i]).GlobalItemExpand -= new EventHandler(wndch_GlobalItemExpand);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog( ex);
            }
        }

        /// <summary>
        /// Closing this way also runs `Window_Closing`, so the handlers are detached on this path
        /// too.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
