/*
 * Code-behind for a window that edits an MRK920 device. It shows one device parameter panel, plus
 * one receiver panel and one channel-table tab for each receiver the device returns among indices
 * 0 to 7. The constructor builds these panels once. PositionControls runs on Window_Loaded and on
 * each click of the advanced check box. It clears and rebuilds the root grid and the Apply/Reset
 * button row from the same panels, sizing the columns and the window from each panel's IntestWidth
 * and ParamWidth. Every Reset or Apply button carries its panel in Tag, and the click handlers
 * dispatch on that type. Expanding a tree item in the first receiver panel is passed on to all
 * receiver panels.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using SeldeVo.MRK920;
using System;

namespace Wpf_SelvaVio.MRK920
{
    /// <summary>
    /// Interaction logic for NewAdvParameterWnd.xaml
    /// </summary>
    public partial class NewAdvParameterWnd : Window
    {
        private SeldeVo.MRK920.MRK920 _Device;
        /// <summary>
        /// Receiver panels in ascending receiver index. Their position in this list, not the
        /// receiver index, decides their grid columns.
        /// </summary>
        private List<NewAdvRxChannelParam> _ListChannels;
        /// <summary>
        /// Gray right-edge border that wraps the device panel in column 0 of the root grid.
        /// </summary>
        private Border _bd;
        private NewMRK920DeviceParam _ParamWnd;
        /// <summary>
        /// Set through Advanced or the check box. It is read only by PositionControls, so a change
        /// shows at the next layout.
        /// </summary>
        private bool _Advanced;


        public bool ParamChange
        {
            get { return _ParamChange; }
            set { _ParamChange = value; }
        }
        /// <summary>
        /// Copied into the device panel here in the constructor, and into every panel on each
        /// PositionControls run.
        /// </summary>
        private bool _ParamChange = true; //update param immediately on change

        public bool Advanced
        {
            get { return _Advanced; }
            set { _Advanced = value; }
        }

        public NewAdvParameterWnd(SeldeVo.MRK920.MRK920 Device)
        {
            this.InitializeComponent();

            _Device = Device;

            _ListChannels = new List<NewAdvRxChannelParam>();
            int i = 0;
            for (int j = 0; j < 8; j++)
            {
                // Missing receivers are skipped, so i counts only the receivers found and always
                // indexes the panel just added. Example: receivers at 0 and 2 give panels 0 and 1,
                // with tabs "ChTable Rx1" and "ChTable Rx3".
                if (_Device.GetReceiver(j)!=null)
                {
                    _ListChannels.Add(new NewAdvRxChannelParam(_Device, j, this));
                    

                    // The panels' own buttons are hidden; PositionControls draws a shared
                    // Apply/Reset row beneath them instead.
                    _ListChannels[i].ShowApplyReset = false;

                    DeviceFreqTableCtrl fTable = new DeviceFreqTableCtrl();
                    fTable.Device = _Device;
                    fTable.RfRx = _Device.GetReceiver(j);

                    TabItem fTableTabPage = new TabItem();
                    fTableTabPage.Header = "ChTable Rx" + (j + 1).ToString();
                    fTableTabPage.Content = fTable;
                    ChannelsGroup.Items.Add(fTableTabPage);
                    i++;
                }
            }

            _bd = new Border();
            _bd.BorderBrush = Brushes.Gray;
            _bd.BorderThickness = new Thickness(0, 0, 1, 0);

            // The device panel is wrapped in _bd once here; later layouts only re-add and resize
            // it.
            _ParamWnd = new NewMRK920DeviceParam(_Device, this);
            _ParamWnd.ParamChange = ParamChange;
            _ParamWnd.ShowApplyReset = false;
            _bd.Child = _ParamWnd;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PositionControls();
        }

        private void PositionControls()
        {
            //Clear templates
            m_RootGrid.RowDefinitions.Clear();
            m_RootGrid.ColumnDefinitions.Clear();
            // Clearing Children detaches _bd and the receiver panels so they can be added again
            // below. The panel objects themselves are kept, with their edited values.
            m_RootGrid.Children.Clear();

            _ParamWnd.ParamChange = ParamChange;

            //Show or hide the parameters tab header and the channels tab
            try
            {
                TabItem paramTab = (TabItem)mainTab.Items[0];
                // "Bd" is looked up by name in the tab item's control template. If it is absent,
                // tabBorder is null, the catch logs the failure, and the grid layout below still
                // runs.
                Border tabBorder = paramTab.Template.FindName("Bd", paramTab) as Border;
                TabItem channelsTab = (TabItem)mainTab.Items[1];
                if (_Advanced)
                {
                    lblTabParameters.Visibility = Visibility.Visible;
                    tabBorder.Visibility = Visibility.Visible;
                    channelsTab.Visibility = Visibility.Visible;
                    channelsTab.IsEnabled = true;
                }
                else
                {
                    // The first tab is forced selected because the channels tab is about to be
                    // hidden and disabled.
                    mainTab.SelectedIndex = 0;
                    lblTabParameters.Visibility = Visibility.Collapsed;
                    tabBorder.Visibility = Visibility.Collapsed;
                    channelsTab.Visibility = Visibility.Hidden;
                    channelsTab.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "PositionControls");
            }

            //Create RowDefinition of the Mrk920Param
            RowDefinition rd = new RowDefinition();
            // A single star row gives every panel the full height of the grid.
            rd.Height = new GridLength(100, GridUnitType.Star);
            m_RootGrid.RowDefinitions.Add(rd);

            //Create Column definition of Mrk920Param
            int Width = _ParamWnd.IntestWidth + _ParamWnd.ParamWidth;

            // The local Width adds up the pixel width of every root column for sizing the window.
            // Column 0 holds the device panel, and in basic mode it gets zero width, so the panel
            // stays in the grid but takes no space.
            ColumnDefinition cd = new ColumnDefinition();
            if (_Advanced)
                cd.Width = new GridLength(Width);
            else
                cd.Width = new GridLength(0);
            m_RootGrid.ColumnDefinitions.Add(cd);

            //Iinserisco un Border per delimitare a destra 
            m_RootGrid.Children.Add(_bd);
            Grid.SetColumn(_bd, 0);
            Grid.SetRow(_bd, 0);
            _ParamWnd.Visibility = Visibility.Visible;
            if (_Advanced)
                _bd.Visibility = Visibility.Visible;
            else
            {
                // Reset so that the collapsed device column adds nothing to the window width.
                Width = 0;
                _bd.Visibility = Visibility.Collapsed;
            }

            //Add all channels
            if (_ListChannels.Count > 0)
            {
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    NewAdvRxChannelParam ch = _ListChannels[i];

                    // Columns alternate panel and border: receiver k sits in column 2k+1 and its
                    // separator in 2k+2.
                    cd = new ColumnDefinition();
                    if (i == 0) //Received intestation only on first channel 
                    {
                        Width += ch.IntestWidth + ch.ParamWidth;
                        cd.Width = new GridLength(ch.IntestWidth + ch.ParamWidth);
                    }

                    else
                    {
                        Width += ch.ParamWidth;
                        cd.Width = new GridLength(ch.ParamWidth);
                    }

                    m_RootGrid.ColumnDefinitions.Add(cd);

                    ch.ParamChange = ParamChange;
                    // Only the first panel shows the row headings, which is why its column alone
                    // includes IntestWidth.
                    ch.ShowIntest = i == 0;
                    ch.Advanced = Advanced;
                    m_RootGrid.Children.Add(ch);

                    // Only the first panel's expansions are forwarded. Window_Closing removes
                    // these subscriptions.
                    if (i == 0)
                        ch.GlobalItemExpand += new EventHandler(wndch_GlobalItemExpand);

                    //Add Rx control
                    Grid.SetColumn(ch, i * 2 + 1);
                    Grid.SetRow(ch, 0);

                    //add border
                    cd = new ColumnDefinition();
                    // One-pixel column for the gray separator after each receiver; Width++ counts
                    // it.
                    cd.Width = new GridLength(1.0);
                    m_RootGrid.ColumnDefinitions.Add(cd);

                    Border bd = new Border();
                    bd.BorderBrush = Brushes.Gray;
                    bd.BorderThickness = new Thickness(0, 0, 1, 0);
                    m_RootGrid.Children.Add(bd);
                    Width++;
                    Grid.SetColumn(bd, i * 2 + 2);
                    Grid.SetRow(bd, 0);
                }
            }
            // Example, advanced mode: a device panel 300 wide and two receivers with IntestWidth
            // 120 and ParamWidth 200. Width is 300 + 320 + 1 + 200 + 1 = 822, so the window is 870
            // wide.
            this.Width = Width + 28 + 20; //Add external margin

            // The height depends only on the mode, not on the number of receivers.
            if (Advanced)
                this.Height = 800;
            else
                this.Height = 400;

            //Define apply reset area
            Button b = null;
            // Unhooks the click handlers from the previous layout's controls before they are
            // discarded. Buttons are recognised by their "Apply" or "Reset" text.
            for (int i = 0; i < m_ApplyResetGrid.Children.Count; i++)
            {
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(Button))
                {
                    b = (Button)m_ApplyResetGrid.Children[i];
                    if ((string)b.Content == "Apply")
                        b.Click -= new RoutedEventHandler(btnApply_Click);
                    if ((string)b.Content == "Reset")
                        b.Click -= new RoutedEventHandler(btnReset_Click);
                }
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(System.Windows.Controls.Primitives.ToggleButton))
                    ((System.Windows.Controls.Primitives.ToggleButton)m_ApplyResetGrid.Children[i]).Click -= new RoutedEventHandler(tgl_Click);
            }
            m_ApplyResetGrid.ColumnDefinitions.Clear();
            m_ApplyResetGrid.Children.Clear();

            // e is the next free column of the button row. It has to follow the root grid's panel
            // order so that each Reset/Apply pair sits under its own panel.
            int e = 0;

            if (_Advanced)
            {
                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.IntestWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                e++;

                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.ParamWidth / 2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.ParamWidth / 2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                System.Windows.Controls.Primitives.ToggleButton tgl = new System.Windows.Controls.Primitives.ToggleButton();
                // The toggle swaps between the window resources "Collapse" and "Expand", so both
                // must exist.
                tgl.Content = this.Resources["Collapse"];
                tgl.Click += new RoutedEventHandler(tgl_Click);
                tgl.BorderThickness = new Thickness(0);
                tgl.Margin = new Thickness(2);
                tgl.HorizontalAlignment = HorizontalAlignment.Left;
                tgl.Width = 25; tgl.Height = 25;
                tgl.Padding = new Thickness(0);
                tgl.VerticalContentAlignment = VerticalAlignment.Center;
                tgl.HorizontalContentAlignment = HorizontalAlignment.Center;
                m_ApplyResetGrid.Children.Add(tgl);
                Grid.SetColumn(tgl, 0);

                b = new Button();
                b.Content = "Reset";
                b.Click += new RoutedEventHandler(btnReset_Click);
                b.BorderThickness = new Thickness(0);
                b.Margin = new Thickness(2);
                b.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(b);
                Grid.SetColumn(b, e++);

                b = new Button();
                b.Content = "Apply";
                b.Click += new RoutedEventHandler(btnApply_Click);
                b.BorderThickness = new Thickness(0);
                b.Margin = new Thickness(2);
                b.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(b);
                Grid.SetColumn(b, e++);
            }

            // Example: two receivers in advanced mode. The device takes columns 0 to 2 (toggle,
            // Reset, Apply), and the receivers take 3 to 5 and 6 to 8, with Reset/Apply in 4 to 5
            // and 7 to 8. Each receiver's first column stays empty, under its headings.
            for (int i = 0; i < _ListChannels.Count; i++)
            {
                NewAdvRxChannelParam ch = _ListChannels[i];

                cd = new ColumnDefinition();
                int IW = 0;
                int PW = 0;

                if (ch.ShowIntest)
                {
                    IW = ch.IntestWidth;
                    // Integer halving. For example, a ParamWidth of 201 gives two columns of 100.
                    PW = ch.ParamWidth / 2;
                }
                else
                    PW = ch.ParamWidth / 2;
                e++;
                cd.Width = new GridLength(IW);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(PW);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                cd = new ColumnDefinition();
                cd.Width = new GridLength(PW);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                b = new Button();
                b.Content = "Reset";
                b.Click += new RoutedEventHandler(btnReset_Click);
                b.BorderThickness = new Thickness(0);
                b.Margin = new Thickness(2);
                b.Tag = ch;
                m_ApplyResetGrid.Children.Add(b);
                Grid.SetColumn(b, e++);

                b = new Button();
                b.Content = "Apply";
                b.Click += new RoutedEventHandler(btnApply_Click);
                b.BorderThickness = new Thickness(0);
                b.Margin = new Thickness(2);
                b.Tag = ch;
                m_ApplyResetGrid.Children.Add(b);
                Grid.SetColumn(b, e++);
            }
        }
 
        void tgl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Primitives.ToggleButton tgl = (System.Windows.Controls.Primitives.ToggleButton)sender;
                // Checked means collapsed. Column 0 shrinks to 30 pixels so the toggle stays
                // reachable, and the window gives back the rest. For example, a 300-wide device
                // panel makes the window 270 pixels narrower, and unchecking restores exactly
                // that.
                if (tgl.IsChecked.Value) //Collapse
                {
                    tgl.Content = this.Resources["Expand"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    // The button row's first three columns mirror root column 0, so they are
                    // narrowed together with it.
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(0);
                    _ParamWnd.Visibility = Visibility.Collapsed;
                    this.Width -= _ParamWnd.IntestWidth + _ParamWnd.ParamWidth - 30;
                }
                else
                {
                    tgl.Content = this.Resources["Collapse"];
                    // Restores the same widths that PositionControls sets in advanced mode.
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth + _ParamWnd.ParamWidth);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(_ParamWnd.ParamWidth / 2);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(_ParamWnd.ParamWidth / 2);
                    _ParamWnd.Visibility = Visibility.Visible;
                    this.Width += _ParamWnd.IntestWidth + _ParamWnd.ParamWidth - 30;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "tgl_Click");
            }
        }

        void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            // Dispatch uses the exact runtime type of Tag, so a subclass of either panel type
            // would match neither branch.
            if (btn.Tag.GetType() == typeof(NewMRK920DeviceParam))
                ((NewMRK920DeviceParam)btn.Tag).Reset();

            if (btn.Tag.GetType() == typeof(NewAdvRxChannelParam))
                ((NewAdvRxChannelParam)btn.Tag).Reset();
        }

        void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            if (btn.Tag.GetType() == typeof(NewMRK920DeviceParam))
                ((NewMRK920DeviceParam)btn.Tag).Apply("", null);

            if (btn.Tag.GetType() == typeof(NewAdvRxChannelParam))
                ((NewAdvRxChannelParam)btn.Tag).Apply("", null);
        }

        private void wndch_GlobalItemExpand(object sender, EventArgs e)
        {
            try
            {
                // sender is cast to TreeViewItem, so the first panel must raise the event with the
                // expanded item as sender; any other sender throws and is logged. The sending
                // panel receives ExpandedItem too.
                for (int i = 0; i < _ListChannels.Count; i++)
                    _ListChannels[i].ExpandedItem((TreeViewItem)sender);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "wndch_GlobalItemExpand");
            }
        }

        private void chkAdvanded_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the whole layout for the new mode. The window size is recomputed and a new
            // unchecked toggle is made, which undoes any earlier collapse.
            Advanced = chkAdvanded.IsChecked.Value;
            
            PositionControls();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try //To avoid crash while close the window because trying to free not initialize variables
            {
                // Every panel is unhooked, including panels that never subscribed; removing a
                // handler that was never added does nothing.
                for (int i = 0; i < _ListChannels.Count; i++)
                    _ListChannels[i].GlobalItemExpand -= new EventHandler(wndch_GlobalItemExpand);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Window_Closing");
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
