/*
 * Builds a settings window for an MRK9x0 device. It lays out a device-parameter panel and one
 * NewAdvRxChannelParam panel per channel side by side in m_RootGrid, with a matching row of Reset
 * and Apply buttons in m_ApplyResetGrid. The constructor creates the panels once. PositionControls
 * runs on Window_Loaded and on every click of the Advanced check box; it clears both grids,
 * rebuilds their columns and sizes the window from the panels' IntestWidth and ParamWidth. Each
 * button carries its panel in Tag, so the shared click handlers call Reset or Apply on that panel,
 * and Advanced decides whether the device panel, its collapse toggle and the frequency-table tab
 * are shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SeldeVo.MRK9x0;
using SeldeVo;

namespace Wpf_SelvaVio.MRK9x0
{
    ///
    /// Interaction logic for NewAdvParameterWnd.xaml
    ///
    public partial class NewAdvParameterWnd : Window
    {
        /// <summary>
        /// Shared with every child panel and with _GrChannelCtrl; PositionControls also reads its
        /// MainProcessor.
        /// </summary>
        private SeldeVo.MRK9x0.MRK9x0 _Device;
        private bool _HorizontalLayout = true;
        public bool HorizontalLayout
        {
            set { _HorizontalLayout = value; }
            get { return _HorizontalLayout; }
        }
        /// <summary>
        /// Copied into the device panel and every channel panel each time PositionControls runs, so
        /// a change takes effect only on the next rebuild.
        /// </summary>
        private bool _ParamChange = true;
        public bool ParamChange
        {
            set { _ParamChange = value; }
            get { return _ParamChange; }
        }

        /// <summary>
        /// Created once in the constructor and kept across rebuilds; PositionControls only places
        /// them into fresh grid columns.
        /// </summary>
        private List<NewAdvRxChannelParam> _ListChannels;
        /// <summary>
        /// Wraps _ParamWnd with a gray right-hand line that separates it from the first channel
        /// panel; this wrapper, not _ParamWnd itself, goes into column 0.
        /// </summary>
        private Border _bd;
        private NewMRK9x0DeviceParam _ParamWnd;
        /// <summary>
        /// Chooses between the full layout and the channel-only layout in PositionControls;
        /// chkAdvanded_Click sets it from the check box.
        /// </summary>
        private bool _Advanced = false;
        public bool Advanced
        {
            set { _Advanced = value; }
            get { return _Advanced; }
        }
        public NewAdvParameterWnd(SeldeVo.MRK9x0.MRK9x0 Device)
        {
            InitializeComponent();
            _Device = Device;
            this._GrChannelCtrl.Device = Device;
            _ListChannels = new List<NewAdvRxChannelParam>();
            // One panel per index from 0 up to, but not including, (int)ChannelNumber.Two; each
            // panel gets its index and this window.
            for (int i = 0; i < (int)ChannelNumber.Two; i++)
            {
                _ListChannels.Add(new NewAdvRxChannelParam(_Device, i, this));
            }
            for (int i = 0; i < (int)ChannelNumber.Two; i++)
            {
                // The panels' own Apply/Reset controls are switched off because PositionControls
                // builds one Reset and one Apply button per panel in m_ApplyResetGrid.
                _ListChannels[i].ShowApplyReset = false;
            }

            _bd = new Border();
            _bd.BorderBrush = Brushes.Gray;
            _bd.BorderThickness = new Thickness(0, 0, 1, 0);
            _ParamWnd = new NewMRK9x0DeviceParam(_Device, this);
            _ParamWnd.ParamChange = ParamChange;
            _ParamWnd.ShowApplyReset = false;
            _bd.Child = _ParamWnd;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PositionControls();
        }
        /// <summary>
        /// Rebuilds both grids from scratch, so it can run any number of times. The order of steps
        /// matters: the ShowIntest flags set in the layout loop decide the button-column widths in
        /// the final loop.
        /// </summary>
        private void PositionControls()
        {
            FSProc _FSProc = (FSProc)_Device.MainProcessor;

            // Clearing the children first detaches _bd and the channel panels from their old
            // places; WPF allows an element only one visual parent, so re-adding them without this
            // would throw.
            m_RootGrid.RowDefinitions.Clear();
            m_RootGrid.ColumnDefinitions.Clear();
            m_RootGrid.Children.Clear();

            _ParamWnd.ParamChange = ParamChange;
            // Template parts found by FindName may be absent before the template is applied; any
            // exception here is logged and the grid layout below still runs.
            try
            {
                var resourceKey0 = mainTab.Template.FindName("RowDefinition0", mainTab);
                Border border = (mainTab.Items[(int)MainAdvParamTab.Parameters] as TabItem).Template.FindName("Bd", (mainTab.Items[(int)MainAdvParamTab.Parameters] as TabItem)) as Border;
                if (Advanced)
                {
                    lblTabParameters.Visibility = Visibility.Visible;
                    border.Visibility = Visibility.Visible;
                    (mainTab.Items[(int)MainAdvParamTab.ChannleFrequencyTable] as TabItem).Visibility = Visibility.Visible;
                    (mainTab.Items[(int)MainAdvParamTab.ChannleFrequencyTable] as TabItem).IsEnabled = true;
                }
                else
                {
                    // The Parameters tab is selected first so the control is not left showing the
                    // frequency-table tab that is collapsed next.
                    mainTab.SelectedIndex = (int)MainAdvParamTab.Parameters;
                    lblTabParameters.Visibility = Visibility.Hidden;
                    border.Visibility = Visibility.Hidden;
                    (mainTab.Items[(int)MainAdvParamTab.ChannleFrequencyTable] as TabItem).Visibility = Visibility.Collapsed;
                    (mainTab.Items[(int)MainAdvParamTab.ChannleFrequencyTable] as TabItem).IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e);
            }

            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(100, GridUnitType.Star);
            m_RootGrid.RowDefinitions.Add(rd);

            // width accumulates the pixel width of all root columns and later sets the window
            // width.
            int width = _ParamWnd.IntestWidth + _ParamWnd.ParamWidth;
            ColumnDefinition cd = new ColumnDefinition();
            if (Advanced)
            {
                cd.Width = new GridLength(width);
            }
            else
            {
                // In the basic layout column 0 is kept at zero width, so the channel panels still
                // start at column 1 and the column arithmetic below is the same in both modes.
                cd.Width = new GridLength(0);
            }
            m_RootGrid.ColumnDefinitions.Add(cd);

            m_RootGrid.Children.Add(_bd);
            Grid.SetColumn(_bd, 0);
            Grid.SetRow(_bd, 0);

            _ParamWnd.Visibility = Visibility.Visible;
            if (Advanced)
            {
                _bd.Visibility = Visibility.Visible;
            }
            else
            {
                // Zeroed so the hidden device column adds nothing to the window width.
                width = 0;
                _bd.Visibility = Visibility.Hidden;
            }

            if (_ListChannels.Count > 0)
            {
                for (int i=0;i<_ListChannels.Count;i++)
                {
                    NewAdvRxChannelParam wnd = _ListChannels[i];

                    cd = new ColumnDefinition();
                    // Only the first channel shows its caption column (ShowIntest below), so only
                    // it reserves IntestWidth; the others need only ParamWidth.
                    if (i == 0)
                    {
                        width = width + wnd.IntestWidth + wnd.ParamWidth;
                        cd.Width = new GridLength(wnd.IntestWidth + wnd.ParamWidth);
                    }
                    else
                    {
                        width = width + wnd.ParamWidth;
                        cd.Width = new GridLength(wnd.ParamWidth);
                    }
                    m_RootGrid.ColumnDefinitions.Add(cd);

                    wnd.ParamChange = ParamChange;
                    wnd.ShowIntest = (i == 0) ? true : false;
                    wnd.Advanced = Advanced;
                    m_RootGrid.Children.Add(wnd);
                    if (i == 0)
                    {
                        // Only the first panel's expand event is hooked; wndch_GlobalItemExpand
                        // then passes the expanded item on to every panel.
                        wnd.GlobalItemExpand += new EventHandler(wndch_GlobalItemExpand);
                    }
                    // Each channel takes two root columns: the panel at 2i+1 and a 1-pixel
                    // separator at 2i+2. With two channels, the panels sit in columns 1 and 3 and
                    // the separators in 2 and 4.
                    Grid.SetColumn(wnd, (i * 2) + 1);
                    Grid.SetRow(wnd, 0);

                    cd = new ColumnDefinition();
                    cd.Width = new GridLength(1);
                    m_RootGrid.ColumnDefinitions.Add(cd);

                    Border b = new Border();
                    b.BorderBrush = Brushes.Gray;
                    b.BorderThickness = new Thickness(0, 0, 1, 0);
                    m_RootGrid.Children.Add(b);
                    width = width + 1;
                    Grid.SetColumn(b, (i * 2) + 2);
                    Grid.SetRow(b, 0);
                }
            }
            // Window width is the summed column width plus 48 pixels. In Advanced mode with
            // IntestWidth 200 and ParamWidth 150 everywhere and two channels, 350 + 350 + 1 + 150
            // + 1 = 852, giving 900.
            this.Width = width+28+20;
            if (Advanced)
            {
                this.Height = 800;
            }
            else
            {
                this.Height = 500;
            }

            Button button = null;
            // Old buttons are unhooked from the shared handlers before the grid is cleared, found
            // by type and by their "Apply"/"Reset" text, so discarded buttons keep no delegate
            // pointing at this window.
            for (int i = 0; i < m_ApplyResetGrid.Children.Count; i++)
            {
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(Button))
                {
                    button = (Button)m_ApplyResetGrid.Children[i];
                    if ((string)button.Content == "Apply")
                    {
                        button.Click -= btnApply_Click;
                    }
                    if ((string)button.Content == "Reset")
                    {
                        button.Click -= btnReset_Click;
                    }
                }
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(System.Windows.Controls.Primitives.ToggleButton))
                {
                    System.Windows.Controls.Primitives.ToggleButton tgl = (System.Windows.Controls.Primitives.ToggleButton)m_ApplyResetGrid.Children[i];
                    tgl.Click -= tgl_Click;
                }
            }
            m_ApplyResetGrid.ColumnDefinitions.Clear();
            m_ApplyResetGrid.Children.Clear();
            // cnt_items is the next free column index in m_ApplyResetGrid; every panel owns three
            // columns there (caption, Reset, Apply), matching its width in m_RootGrid.
            int cnt_items = 0;
            if (_Advanced)
            {
                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.IntestWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                // Column 0 holds the toggle in the caption-width slot, and this increment puts
                // Reset in column 1 and Apply in column 2.
                cnt_items++;

                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.ParamWidth / 2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.ParamWidth / 2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                System.Windows.Controls.Primitives.ToggleButton tgl = new System.Windows.Controls.Primitives.ToggleButton();
                // tgl_Click swaps the content between the "Collapse" and "Expand" resources as the
                // toggle changes state.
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

                button = new Button();
                button.Content = "Reset";
                button.Click += new RoutedEventHandler(btnReset_Click);
                button.BorderThickness = new Thickness(0);
                button.Margin = new Thickness(2);
                // Tag links this button to the device panel; the click handlers choose what to
                // call from the Tag's type.
                button.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(button);
                Grid.SetColumn(button, cnt_items++);

                button = new Button();
                button.Content = "Apply";
                button.Click += new RoutedEventHandler(btnApply_Click);
                button.BorderThickness = new Thickness(0);
                button.Margin = new Thickness(2);
                button.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(button);
                Grid.SetColumn(button, cnt_items++);
            }
            for (int i = 0; i < _ListChannels.Count; i++)
            {
                NewAdvRxChannelParam wnd = _ListChannels[i];
                cd = new ColumnDefinition();
                int intestWidth = 0;
                int paramWidth = 0;
                // ShowIntest was set in the layout loop above, so only the first channel gets a
                // non-zero caption column here.
                if (wnd.ShowIntest)
                {
                    intestWidth = wnd.IntestWidth;
                    paramWidth = wnd.ParamWidth / 2;
                }
                else
                {
                    paramWidth = wnd.ParamWidth / 2;
                }
                // Skips the caption column so Reset and Apply go into the two half-width columns.
                // In Advanced mode the first channel uses columns 3, 4 and 5; otherwise it uses 0,
                // 1 and 2.
                cnt_items++;
                cd.Width = new GridLength(intestWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(paramWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(paramWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);

                button = new Button();
                button.Content = "Reset";
                button.Click += new RoutedEventHandler(btnReset_Click);
                button.BorderThickness = new Thickness(0);
                button.Margin = new Thickness(2);
                button.Tag = wnd;
                m_ApplyResetGrid.Children.Add(button);
                Grid.SetColumn(button, cnt_items++);

                button = new Button();
                button.Content = "Apply";
                button.Click += new RoutedEventHandler(btnApply_Click);
                button.BorderThickness = new Thickness(0);
                button.Margin = new Thickness(2);
                button.Tag = wnd;
                m_ApplyResetGrid.Children.Add(button);
                Grid.SetColumn(button, cnt_items++);

            }
        }
        /// <summary>
        /// Collapses or restores the device column without a full rebuild. It writes columns 0 to 2
        /// of m_ApplyResetGrid, which belong to the device panel because the toggle exists only in
        /// Advanced mode.
        /// </summary>
        private void tgl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Primitives.ToggleButton tgl = (System.Windows.Controls.Primitives.ToggleButton)sender;
                if ((bool)tgl.IsChecked)
                {
                    tgl.Content = this.Resources["Expand"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(0);
                    _ParamWnd.Visibility = Visibility.Collapsed;
                    // The window shrinks by the panel width less the 30 pixels kept for the
                    // toggle. With IntestWidth 200 and ParamWidth 150, the column goes from 350 to
                    // 30 and the window loses 320, which the else branch adds back.
                    this.Width = this.Width - (_ParamWnd.IntestWidth + _ParamWnd.ParamWidth-30);
                }
                else {
                    tgl.Content = this.Resources["Collapse"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth + _ParamWnd.ParamWidth);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(_ParamWnd.ParamWidth / 2);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(_ParamWnd.ParamWidth / 2);
                    _ParamWnd.Visibility = Visibility.Visible;
                    this.Width = this.Width + (_ParamWnd.IntestWidth + _ParamWnd.ParamWidth-30);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /// <summary>
        /// The exact runtime type of Tag selects which panel's Reset runs; a Tag of a derived type
        /// would match neither test.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            if(b.Tag.GetType()== typeof(NewMRK9x0DeviceParam))
            {
                ((NewMRK9x0DeviceParam)b.Tag).Reset();
            }
            if (b.Tag.GetType() == typeof(NewAdvRxChannelParam))
            {
                ((NewAdvRxChannelParam)b.Tag).Reset();
            }
        }
        /// <summary>
        /// Same dispatch as btnReset_Click, calling Apply on the tagged panel.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            if (b.Tag.GetType() == typeof(NewMRK9x0DeviceParam))
            {
                ((NewMRK9x0DeviceParam)b.Tag).Apply("", null);
            }
            if (b.Tag.GetType() == typeof(NewAdvRxChannelParam))
            {
                ((NewAdvRxChannelParam)b.Tag).Apply("", null);
            }
        }

        /// <summary>
        /// Raised only by the first channel panel; the sender, a TreeViewItem, is handed to every
        /// panel's ExpandedItem, including the panel that raised it.
        /// </summary>
        private void wndch_GlobalItemExpand(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    _ListChannels[i].ExpandedItem((System.Windows.Controls.TreeViewItem)sender);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Switching mode needs a full rebuild because the column counts, widths and window size
        /// all depend on Advanced.
        /// </summary>
        private void chkAdvanded_Click(object sender, RoutedEventArgs e)
        {
            Advanced = (bool)chkAdvanded.IsChecked;
            PositionControls();
        }

        /// <summary>
        /// Unhooks the expand handler from each channel panel as the window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    _ListChannels[i].GlobalItemExpand -= wndch_GlobalItemExpand;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
