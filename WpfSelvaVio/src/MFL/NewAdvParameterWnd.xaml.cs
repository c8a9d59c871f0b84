/*
 * Builds a settings window for a device that places a device-parameter panel and one panel per RX
 * or TX link side by side in m_RootGrid, with a matching row of Reset and Apply buttons in
 * m_ApplyResetGrid. The constructor creates the panels once. PositionControls runs on load and
 * again each time the Advanced check box is clicked; it tears down both grids, rebuilds them from
 * those panels and resizes the window. Each button carries its target panel in Tag, and the click
 * handlers call Reset or Apply on that panel. Tree expansions raised by the first channel panel
 * are passed on to every channel panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using SeldeVo.MFL;

namespace Wpf_SelvaVio.MFL
{
    /// <summary>
    /// Interaction logic for NewAdvParameterWnd.xaml
    /// </summary>
    public partial class NewAdvParameterWnd : Window
    {
        private SeldeVo.MFL.MFL _Device;
        /// <summary>
        /// Channel panels in link order 0 to 3, TX and RX mixed; every entry is also cast to
        /// ISetting, so each panel type must implement it.
        /// </summary>
        private List<UserControl> _ListChannels;
        /// <summary>
        /// Wraps _ParamWnd and draws a gray 1-pixel right edge that separates it from the channel
        /// panels; this border, not _ParamWnd itself, goes into column 0 of the root grid.
        /// </summary>
        private Border _bd;
        private NewMFLDeviceParam _ParamWnd;
        private bool _HorizontalLayout = true;
        /// <summary>
        /// Copied to the device panel and to every channel panel at the start of each
        /// PositionControls, so a change takes effect only at the next layout rebuild.
        /// </summary>
        private bool _ParamChange = true;
        /// <summary>
        /// Chooses between the full layout (device column shown, collapse toggle, height 800) and
        /// the plain one (device column zero wide, height 400).
        /// </summary>
        private bool _Advanced;

        public bool HorizontalLayout
        {
            get { return _HorizontalLayout; }
            set { _HorizontalLayout = value; }
        }
        /// <summary>
        /// Property to determine whether we able to modify the parameter
        /// </summary>
        public bool ParamChange
        {
            get { return _ParamChange; }
            set { _ParamChange = value; }
        }

        public bool Advanced
        {
            get { return _Advanced; }
            set { _Advanced = value; }
        }


        /// <summary>
        /// Creates the panels once; the grids stay empty until PositionControls runs from
        /// Window_Loaded.
        /// </summary>
        public NewAdvParameterWnd(SeldeVo.MFL.MFL Device)
        {
            InitializeComponent();

            _Device = Device;
            _ListChannels = new List<UserControl>(); //AddChannel
            // Only four link indices are probed. A null link, or one whose Type is neither RX nor
            // TX, gets no panel, so positions in _ListChannels match link numbers only when no
            // link is skipped.
            for (int i = 0; i < 4; i++)
            {
                if (_Device.GetLink((SeldeVo.MFL.FSProc.Link)i) != null)
                {
                    if (_Device.GetLink((SeldeVo.MFL.FSProc.Link)i).Type == ChType.RX)
                        _ListChannels.Add(new NewAdvRxChannelParam(_Device, i, this));
                    else if (_Device.GetLink((SeldeVo.MFL.FSProc.Link)i).Type == ChType.TX)
                        _ListChannels.Add(new NewAdvTxChannelParam(_Device, i, this));
                }
            }

            // Each panel's own Apply/Reset buttons are hidden because this window builds its own
            // row of them under the panels.
            for (int i = 0; i < _ListChannels.Count; i++)
            {
                ((ISetting)_ListChannels[i]).ShowApplyReset = false;
            }

            _bd = new Border();
            _bd.BorderBrush = Brushes.Gray;
            _bd.BorderThickness = new Thickness(0, 0, 1, 0);

            _ParamWnd = new NewMFLDeviceParam(_Device, this);
            // ParamChange still holds its default here, since no caller can set it before the
            // constructor runs; PositionControls copies it again.
            _ParamWnd.ParamChange = ParamChange;
            _ParamWnd.ShowApplyReset = false;
            _bd.Child = _ParamWnd;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PositionControls();
        }

        /// <summary>
        /// Dynamically Decide the position of the controls
        /// </summary>
        private void PositionControls()
        {
            FSProc proc = (FSProc)_Device.MainProcessor;
            int WndWidth = 0;

            // Clearing Children detaches the panels, which lets the same elements be added again
            // below without a WPF element having two parents.
            m_RootGrid.RowDefinitions.Clear();
            m_RootGrid.ColumnDefinitions.Clear();
            m_RootGrid.Children.Clear();

            _ParamWnd.ParamChange = ParamChange;

            RowDefinition rd = new RowDefinition();
            // A single star row holds every panel, so all of them stretch to the window height.
            rd.Height = new GridLength(100, GridUnitType.Star);

            m_RootGrid.RowDefinitions.Add(rd);

            // Device column width; for example, IntestWidth 150 and ParamWidth 200 give 350.
            WndWidth = _ParamWnd.IntestWidth + _ParamWnd.ParamWidth;
            ColumnDefinition cd = new ColumnDefinition();
            if (Advanced)
                cd.Width = new GridLength(WndWidth);
            else cd.Width = new GridLength(0);
            m_RootGrid.ColumnDefinitions.Add(cd);
            m_RootGrid.Children.Add(_bd);
            Grid.SetColumn(_bd, 0);
            Grid.SetRow(_bd, 0);

            // The device panel is made visible on every rebuild, which undoes a collapse done by
            // tgl_Click; the toggle created below starts unchecked with its Collapse content, so
            // the two stay in step.
            _ParamWnd.Visibility = Visibility.Visible;
            if (Advanced)
                _bd.Visibility = Visibility.Visible;
            else
            {
                // WndWidth is zeroed so the window width below counts only the channel panels.
                WndWidth = 0;
                _bd.Visibility = Visibility.Collapsed;
            }

            // TX panels are placed first, then RX panels, and each is followed by a 1-pixel
            // separator column. i1 counts placed panels, so panel k lands in column 2k+1 and its
            // separator in 2k+2, with column 0 kept for the device panel.
            if (_ListChannels.Count > 0)
            {
                int index2 = 0;
                int i1 = 0;

                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    if (_ListChannels[i].GetType() == typeof(NewAdvTxChannelParam))
                    {
                        NewAdvTxChannelParam it = (NewAdvTxChannelParam)_ListChannels[i];
                        cd = new ColumnDefinition();
                        // Only the first panel placed shows the Intest area, so only its column
                        // includes IntestWidth; later panels add ParamWidth alone.
                        if (index2 == 0)
                        {
                            WndWidth += it.IntestWidth + it.ParamWidth;
                            cd.Width = new GridLength(it.IntestWidth + it.ParamWidth);
                        }
                        else
                        {
                            WndWidth += it.ParamWidth;
                            cd.Width = new GridLength(it.ParamWidth);
                        }
                        m_RootGrid.ColumnDefinitions.Add(cd);
                        it.ParamChange = ParamChange;
                        it.ShowIntest = index2 == 0;
                        it.Advanced = Advanced;
                        m_RootGrid.Children.Add(it);

                        // Only the first panel's GlobalItemExpand is hooked here;
                        // wndch_GlobalItemExpand then passes its expansions to every panel.
                        if (index2 == 0)
                            it.GlobalItemExpand += new EventHandler(wndch_GlobalItemExpand);

                        Grid.SetColumn(it, i1 * 2 + 1);
                        Grid.SetRow(it, 0);

                        cd = new ColumnDefinition();
                        cd.Width = new GridLength(1);
                        m_RootGrid.ColumnDefinitions.Add(cd);

                        Border bd = new Border();
                        bd.BorderBrush = Brushes.Gray;
                        bd.BorderThickness = new Thickness(0, 0, 1, 0);

                        m_RootGrid.Children.Add(bd);
                        WndWidth++;

                        Grid.SetColumn(bd, i1 * 2 + 2);
                        Grid.SetRow(bd, 0);

                        index2++;
                        i1++;
                    }
                }

                // Same placement as the TX loop. index2 and i1 carry over from it, so an RX panel
                // is placed first only when there are no TX panels.
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    if (_ListChannels[i].GetType() == typeof(NewAdvRxChannelParam))
                    {
                        NewAdvRxChannelParam it = (NewAdvRxChannelParam)_ListChannels[i];
                        cd = new ColumnDefinition();
                        if (index2 == 0)
                        {
                            WndWidth += it.IntestWidth + it.ParamWidth;
                            cd.Width = new GridLength(it.IntestWidth + it.ParamWidth);
                        }
                        else
                        {
                            WndWidth += it.ParamWidth;
                            cd.Width = new GridLength(it.ParamWidth);
                        }
                        m_RootGrid.ColumnDefinitions.Add(cd);
                        it.ParamChange = ParamChange;
                        it.ShowIntest = index2 == 0;
                        it.Advanced = Advanced;
                        m_RootGrid.Children.Add(it);

                        if (index2 == 0)
                            it.GlobalItemExpand += new EventHandler(wndch_GlobalItemExpand);

                        Grid.SetColumn(it, i1 * 2 + 1);
                        Grid.SetRow(it, 0);

                        cd = new ColumnDefinition();
                        cd.Width = new GridLength(1);
                        m_RootGrid.ColumnDefinitions.Add(cd);

                        Border bd = new Border();
                        bd.BorderBrush = Brushes.Gray;
                        bd.BorderThickness = new Thickness(0, 0, 1, 0);

                        m_RootGrid.Children.Add(bd);
                        WndWidth++;

                        Grid.SetColumn(bd, i1 * 2 + 2);
                        Grid.SetRow(bd, 0);

                        index2++;
                        i1++;
                    }
                }
            }

            // Adds a fixed 48 to the summed column widths. For example, in Advanced mode a 350
            // device column, a first TX panel of 150+200 and an RX panel of 200 give
            // 350+350+1+200+1 = 902, so Width becomes 950.
            Width = WndWidth + 28 + 20;
            if (Advanced)
                Height = 800;
            else Height = 400;

            //ApplyResetGrid Code
            Button bt = null;
            // Handlers are removed from the old buttons, matched by their Content text, before the
            // grid is cleared and rebuilt, so discarded buttons keep no subscriptions to this
            // window.
            for (int i = 0; i < m_ApplyResetGrid.Children.Count; i++)
            {
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(Button))
                {
                    bt = (Button)m_ApplyResetGrid.Children[i];
                    if ((string)bt.Content == "Apply")
                        bt.Click -= new RoutedEventHandler(btnApply_Click);
                    if ((string)bt.Content == "Reset")
                        bt.Click -= new RoutedEventHandler(btnReset_Click);
                }
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(ToggleButton))
                    ((ToggleButton)m_ApplyResetGrid.Children[i]).Click -= new RoutedEventHandler(tgl_Click);
            }
            m_ApplyResetGrid.ColumnDefinitions.Clear();
            m_ApplyResetGrid.Children.Clear();

            int index1 = 0;
            // In Advanced mode the first three columns line up with the device column: the toggle
            // sits in an IntestWidth column, and Reset and Apply split ParamWidth, leaving index1
            // at 3. tgl_Click relies on these being columns 0 to 2.
            if (_Advanced)
            {
                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.IntestWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                index1++;
                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.ParamWidth/2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(_ParamWnd.ParamWidth / 2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                ToggleButton tgl = new ToggleButton();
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

                bt = new Button();
                bt.Content = "Reset";
                bt.Click += new RoutedEventHandler(btnReset_Click);
                bt.BorderThickness = new Thickness(0);
                bt.Margin = new Thickness(2);
                // Tag names the panel the button acts on; btnReset_Click and btnApply_Click
                // dispatch on its exact type.
                bt.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(bt);
                Grid.SetColumn(bt, index1);
                index1++;

                bt = new Button();
                bt.Content = "Apply";
                bt.Click += new RoutedEventHandler(btnApply_Click);
                bt.BorderThickness = new Thickness(0);
                bt.Margin = new Thickness(2);
                bt.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(bt);
                Grid.SetColumn(bt, index1);
                index1++;
            }

            // Buttons follow the grid order: Tx channels first, then Rx.
            List<UserControl> ordered = _ListChannels.FindAll(c => c.GetType() == typeof(NewAdvTxChannelParam));
            ordered.AddRange(_ListChannels.FindAll(c => c.GetType() == typeof(NewAdvRxChannelParam)));
            // Reads the ShowIntest values set by the layout loops above, so those loops must run
            // first. Each panel gets three columns, and the first is IntestWidth wide only for the
            // panel that shows Intest; for the others it is zero wide.
            for (int i = 0; i < ordered.Count; i++)
            {
                ISetting it = (ISetting)ordered[i];
                cd = new ColumnDefinition();
                int with1 = 0;
                int with2 = 0;
                if (it.ShowIntest)
                {
                    with1 = it.IntestWidth;
                    with2 = it.ParamWidth / 2;
                }
                else with2 = it.ParamWidth / 2;
                // Skips the first of the three columns, so Reset and Apply fill the two halves of
                // ParamWidth; for example, with index1 at 3, Reset lands in column 4, Apply in
                // column 5, and index1 ends at 6.
                index1++;
                cd.Width = new GridLength(with1);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(with2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(with2);
                m_ApplyResetGrid.ColumnDefinitions.Add(cd);
                bt = new Button();
                bt.Content = "Reset";
                bt.Click += new RoutedEventHandler(btnReset_Click);
                bt.BorderThickness = new Thickness(0);
                bt.Margin = new Thickness(2);
                bt.Tag = it;
                m_ApplyResetGrid.Children.Add(bt);
                Grid.SetColumn(bt, index1);
                index1++;

                bt = new Button();
                bt.Content = "Apply";
                bt.Click += new RoutedEventHandler(btnApply_Click);
                bt.BorderThickness = new Thickness(0);
                bt.Margin = new Thickness(2);
                bt.Tag = it;
                m_ApplyResetGrid.Children.Add(bt);
                Grid.SetColumn(bt, index1);
                index1++;
            }
        }
        /// <summary>
        /// Shrinks the device column to a 30-pixel strip or restores it, and narrows or widens the
        /// window by the same amount; for example, IntestWidth 150 and ParamWidth 200 change Width
        /// by 320. The toggle exists only in Advanced mode, so columns 0 to 2 of both grids are the
        /// device ones.
        /// </summary>
        private void tgl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton tgl = (ToggleButton)sender;
                // IsChecked is true after the click that collapses the column and false after the
                // one that restores it; any exception here is logged, not thrown.
                if ((bool)tgl.IsChecked)
                {
                    tgl.Content = this.Resources["Expand"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(0);
                    _ParamWnd.Visibility = Visibility.Collapsed;
                    Width -= _ParamWnd.IntestWidth + _ParamWnd.ParamWidth - 30;
                }
                else
                {
                    tgl.Content = this.Resources["Collapse"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth + _ParamWnd.ParamWidth);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(this._ParamWnd.IntestWidth);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(_ParamWnd.ParamWidth / 2);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(_ParamWnd.ParamWidth / 2);
                    _ParamWnd.Visibility = Visibility.Visible;
                    Width += _ParamWnd.IntestWidth + _ParamWnd.ParamWidth - 30;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /// <summary>
        /// Each check compares exact types, so a Tag of any other type, including a subclass of a
        /// panel type, does nothing.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            if (btn.Tag.GetType() == typeof(NewMFLDeviceParam))
                ((NewMFLDeviceParam)btn.Tag).Reset();

            if (btn.Tag.GetType() == typeof(NewAdvRxChannelParam))
                ((NewAdvRxChannelParam)btn.Tag).Reset();

            if (btn.Tag.GetType() == typeof(NewAdvTxChannelParam))
                ((NewAdvTxChannelParam)btn.Tag).Reset();
        }
        /// <summary>
        /// Same dispatch as btnReset_Click; every panel type gets Apply with an empty string and
        /// null.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            if (btn.Tag.GetType() == typeof(NewMFLDeviceParam))
                ((NewMFLDeviceParam)btn.Tag).Apply("", null);

            if (btn.Tag.GetType() == typeof(NewAdvRxChannelParam))
                ((NewAdvRxChannelParam)btn.Tag).Apply("", null);

            if (btn.Tag.GetType() == typeof(NewAdvTxChannelParam))
                ((NewAdvTxChannelParam)btn.Tag).Apply("", null);
        }

        /// <summary>
        /// sender is cast to TreeViewItem and passed to ExpandedItem on every channel panel,
        /// including the one that raised the event. A failed cast or a panel error is logged and
        /// stops the remaining calls.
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
                Log.WriteStringToLog(ex);
            }
        }
        /// <summary>
        /// IsChecked.Value throws if IsChecked is null. A full rebuild is needed because Advanced
        /// changes column widths, the button row and the window size.
        /// </summary>
        private void chkAdvanded_Click(object sender, RoutedEventArgs e)
        {
            Advanced = chkAdvanded.IsChecked.Value;
            chkAdvanded.Content = Advanced ? "Exit Advanced" : "Enter Advanced";
            PositionControls();
        }

        /// <summary>
        /// Unsubscribes from every panel, not only the first. A new EventHandler on the same method
        /// and target compares equal to the one added, and removing a handler that was never added
        /// does nothing.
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
                Log.WriteStringToLog(ex);
            }
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
