/*
 * Builds a window that places a device-wide parameter panel beside two transmit-channel panels for
 * one MPA221 device, with a row of Reset and Apply buttons underneath. The constructor creates the
 * panels once. PositionControls rebuilds both grids from scratch when the window loads and
 * whenever the Advanced checkbox changes. The Advanced flag decides whether the device panel and
 * its toggle and buttons get any width. Each button carries its target panel in Tag, which the
 * click handlers use to dispatch, and tree expansions raised by the first channel are passed on to
 * every channel.
 */
using System;
using System.Collections.Generic;


using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


using SeldeVo.MPA221;
using Wpf_SelvaVio.MPA221;


namespace Wpf_SelvaVio.MPA221
{
    /// <summary>
    /// Interaction logic for NewAdvParameterWnd.xaml
    /// </summary>
    public partial class NewAdvParameterWnd : Window
    {
        private bool _HorizontalLayout = true;
        public bool HorizontalLayout
        {
            get { return _HorizontalLayout; }
            set { _HorizontalLayout = value; }
        }

        /// <summary>
        /// The device given to the constructor, shared with every panel built here; its
        /// MainProcessor is cast to FSProc at each layout pass.
        /// </summary>
        private SeldeVo.MPA221.MPA221 _Device;
        private bool _Advanced = false;
        public bool Advanced
        {
            get { return _Advanced; }
            set { _Advanced = value; }
        }

        /// <summary>
        /// Copied to the device panel and to each channel panel on every PositionControls call, so
        /// a change made after construction reaches the panels only at the next layout.
        /// </summary>
        private bool _ParamChange = true;
        public bool ParamChange
        {
            get { return _ParamChange; }
            set { _ParamChange = value; }
        }


        /// <summary>
        /// Channel panels for indices 0 and 1, created once and re-added to the root grid on each
        /// layout pass; their order fixes their grid columns and which one shows headings.
        /// </summary>
        private List<NewAdvTxChannelParam> _ListChannels;

        /// <summary>
        /// Wraps the device panel so a gray 1-unit line marks its right edge; the border, not the
        /// panel, is what sits in root grid column 0.
        /// </summary>
        private Border _bd;
        private NewMPA221DeviceParam _ParamWnd;
        

        public NewAdvParameterWnd(SeldeVo.MPA221.MPA221 Device)
        {
         

            InitializeComponent();

            _Device = Device;

            _ListChannels = new List<NewAdvTxChannelParam>();
            for (int i = 0; i < 2; i++)
            {
                // Each panel receives its channel index and this window as owner.
                _ListChannels.Add(new NewAdvTxChannelParam(_Device, i, this));
            }


            for (int i = 0; i < 2; i++)
            {
                // The window supplies its own Reset and Apply row, so the panels' built-in buttons
                // are hidden.
                _ListChannels[i].ShowApplyReset = false;
            }


            _bd = new Border();
            _bd.BorderBrush = Brushes.Gray;
            _bd.BorderThickness = new Thickness(0.0, 0.0, 1.0, 0.0);

            _ParamWnd = new NewMPA221DeviceParam(_Device, this);
            _ParamWnd.ParamChange = ParamChange;
            _ParamWnd.ShowApplyReset = false;
            _bd.Child = _ParamWnd;
           
            


        }//fine costruttore


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {           
            

            // The grids are first filled here rather than in the constructor; the same method runs
            // again from the Advanced checkbox.
            PositionControls();
           

        }//fine load



        /// <summary>
        /// Rebuilds the root grid and the button grid from nothing, so it can be called repeatedly:
        /// every row, column and child is cleared first, and the window size is recomputed from the
        /// panels' IntestWidth and ParamWidth. The channel loop must run before the button section
        /// because the button columns read ShowIntest, which is set there.
        /// </summary>
        private void PositionControls()
        {

            FSProc wmp = (FSProc)_Device.MainProcessor;

                       
            m_RootGrid.RowDefinitions.Clear();
            m_RootGrid.ColumnDefinitions.Clear();
            m_RootGrid.Children.Clear();

            _ParamWnd.ParamChange = ParamChange;
            

            //unica riga contenente plinnamento , mixer e tx
            RowDefinition tmp_rowdef = new RowDefinition();
            // A single star-sized row holds all panels side by side.
            tmp_rowdef.Height = new GridLength(100, GridUnitType.Star);            
            m_RootGrid.RowDefinitions.Add(tmp_rowdef);

            // add parameter wnd           
            int WndColGardu = _ParamWnd.IntestWidth + _ParamWnd.ParamWidth;
            ColumnDefinition tmp_coldef = new ColumnDefinition();
            // When not Advanced, column 0 still exists at width 0, so channel columns keep
            // starting at index 1.
            if (Advanced == true)
            {                
                tmp_coldef.Width = new GridLength(WndColGardu);                
            }
            else
            {                
                tmp_coldef.Width = new GridLength(0);
            }


            //aggiungo colonna alla griglia e controllo
            m_RootGrid.ColumnDefinitions.Add(tmp_coldef);            
            m_RootGrid.Children.Add(_bd);

            //specifico sempre angolo in alto a sinistra
            Grid.SetColumn(_bd, 0);
            Grid.SetRow(_bd, 0);


            // se non devono essere visualizzati cambio visibilita del controllo
            _ParamWnd.Visibility = Visibility.Visible;
            if (Advanced == true)
            {                
                _bd.Visibility = Visibility.Visible;                              
            }
            else
            {             
                // Zeroed so the hidden device panel adds nothing to the window width below.
                WndColGardu = 0;                
                _bd.Visibility = Visibility.Collapsed;                              
            }

            int TotWidth = WndColGardu;
                        

            // Add tx channel params
            if (_ListChannels.Count > 0)
            {
                
                int idx = 0;
                int ctr = 0;
                // Root grid columns alternate panel and separator; with two channels they are 0
                // device, 1 channel 0, 2 separator, 3 channel 1, 4 separator, which is why a
                // channel goes at ctr*2+1 and its separator at ctr*2+2.
                for (int b = 0; b < _ListChannels.Count; b++)
                    {
                        // Compares the exact runtime type; an item that does not match gets no
                        // root column and does not advance idx or ctr.
                        if (_ListChannels[b].GetType() == typeof(NewAdvTxChannelParam))
                        {
                        NewAdvTxChannelParam child = _ListChannels[b];

                        // primo canalein posizione 1

                                tmp_coldef = new ColumnDefinition();
                                // Only the first channel shows the heading area, so only its
                                // column includes IntestWidth; for example, IntestWidth 150 and
                                // ParamWidth 200 give 350 for channel 0 and 200 for channel 1.
                                if (idx == 0)
                                {                                    
                                    TotWidth = TotWidth + child.IntestWidth + child.ParamWidth;
                                    tmp_coldef.Width = new GridLength(child.IntestWidth + child.ParamWidth);
                                }
                                else
                                {
                                    TotWidth = TotWidth + child.ParamWidth;
                                    tmp_coldef.Width = new GridLength(child.ParamWidth);
                                }

                            //aggiungo alla griglia
                        
                                m_RootGrid.ColumnDefinitions.Add(tmp_coldef);
                                child.ParamChange = ParamChange;
                                child.ShowIntest = (idx == 0); // mostra intestazioni solo per il primo tx
                                child.Advanced = Advanced;
                                m_RootGrid.Children.Add(child);

                                // Only the first channel is listened to; wndch_GlobalItemExpand
                                // forwards its expansions to all channels.
                                if (idx == 0)
                                {
                                 child.GlobalItemExpand += new EventHandler(wndch_GlobalItemExpand);
                                }

                                Grid.SetColumn(child, ctr * 2 + 1);
                                Grid.SetRow(child, 0);

                        //aggiungo spazio fisso
                                tmp_coldef = new ColumnDefinition();
                                tmp_coldef.Width = new GridLength(1);
                                m_RootGrid.ColumnDefinitions.Add(tmp_coldef);

                                Border bd = new Border();
                                bd.BorderBrush = Brushes.Gray;
                                bd.BorderThickness = new Thickness(0.0, 0.0, 1.0, 0.0);
                                m_RootGrid.Children.Add(bd);
                                // Counts the 1-unit separator column so the window width covers
                                // it.
                                TotWidth++; // per lo spazio

                                Grid.SetColumn(bd, ctr * 2 + 2);
                                Grid.SetRow(bd, 0);



                                idx++;
                        
                            //aggiono contatore della pos, roba che va in collisione
                            ctr++;
                    
                    }
                   
                }
            
            }

            //imposto larghezza finestra
            Width = TotWidth + 28 + 20; // 28 width area valori plugins + 20 scrollbar

            //imp[osto altezza, siccome il layout e verticale mantengo altezza costante
            if (Advanced == true)
            {
                // Heights are fixed rather than measured: 800 for the Advanced layout, 400 for the
                // plain one.
                Height = 800;
            }
            else
            {
                Height = 400;
            }
            


            //aggiungo i controlli per il reset
            Button btn = null;
            
            //rimuovo eventi
            for (int i=0;i< m_ApplyResetGrid.Children.Count;i++)
            {                

                // The existing buttons are about to be cleared, so their handlers are detached
                // first, matched by their Content text; a label other than "Apply" or "Reset"
                // would keep its handler.
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(Button))
                {
                    btn = (Button)m_ApplyResetGrid.Children[i];
                    if ((string)btn.Content == "Apply")
                    {
                        btn.Click -= btnApply_Click;
                    }
                    if ((string)btn.Content == "Reset")
                    {
                        btn.Click -= btnReset_Click;
                    }
                    
                }
                if (m_ApplyResetGrid.Children[i].GetType() == typeof(ToggleButton))
                {                    
                    ((ToggleButton)m_ApplyResetGrid.Children[i]).Click -= tgl_Click;
                }
            }

            m_ApplyResetGrid.ColumnDefinitions.Clear();
            m_ApplyResetGrid.Children.Clear();

            int ctr2 = 0;
            // The button row mirrors the root grid in three-column groups: heading width, then two
            // halves of ParamWidth for Reset and Apply. With Advanced on, the device group takes
            // columns 0 to 2, with the toggle in 0, Reset in 1 and Apply in 2.
            if (_Advanced == true)
            {
                //istanzio la colonna per i controlli
                tmp_coldef = new ColumnDefinition();
                tmp_coldef.Width = new GridLength(_ParamWnd.IntestWidth);
                m_ApplyResetGrid.ColumnDefinitions.Add(tmp_coldef);
                ctr2++;

                tmp_coldef = new ColumnDefinition();
                // Integer division, so an odd ParamWidth such as 201 gives two columns of 100, and
                // the row ends up one unit narrower than the panel.
                tmp_coldef.Width = new GridLength(_ParamWnd.ParamWidth/2);
                m_ApplyResetGrid.ColumnDefinitions.Add(tmp_coldef);

                tmp_coldef = new ColumnDefinition();
                tmp_coldef.Width = new GridLength(_ParamWnd.ParamWidth / 2);
                m_ApplyResetGrid.ColumnDefinitions.Add(tmp_coldef);

                //aggiungo controllo currentitem al grid per expand/collapse
                ToggleButton tgl = new ToggleButton();

                // The label comes from the window resources; tgl_Click swaps it between the
                // "Collapse" and "Expand" entries.
                tgl.Content = Resources["Collapse"];
                tgl.Click += tgl_Click;
                tgl.BorderThickness = new Thickness(0.0);
                tgl.Margin = new Thickness(2);
                tgl.HorizontalAlignment = HorizontalAlignment.Left;
                // 25 wide plus a margin of 2 on each side makes 29, which still fits when
                // tgl_Click narrows column 0 to 30.
                tgl.Width = 25;
                tgl.Height = 25;
                tgl.Padding = new Thickness(0);
                tgl.VerticalContentAlignment = VerticalAlignment.Center;
                tgl.HorizontalContentAlignment = HorizontalAlignment.Center;
                    
                    
                //aggiungo
                m_ApplyResetGrid.Children.Add(tgl);

                Grid.SetColumn(tgl, 0);


                //aggiguno controlli per il reset
                btn = new Button();
                btn.Content = "Reset";
                btn.Click += btnReset_Click;
                btn.BorderThickness = new Thickness(0.0);
                btn.Margin = new Thickness(2);
                // Tag is the panel that btnReset_Click and btnApply_Click act on.
                btn.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(btn);

                Grid.SetColumn(btn, ctr2);
                ctr2++;

                btn = new Button();
                btn.Content = "Apply";
                btn.Click += btnApply_Click;
                btn.BorderThickness = new Thickness(0.0);
                btn.Margin = new Thickness(2);
                btn.Tag = _ParamWnd;
                m_ApplyResetGrid.Children.Add(btn);

                Grid.SetColumn(btn, ctr2);
                ctr2++;



            }//fine wmp not collapsed

            // add col for each Tx
            for (int i = 0; i < _ListChannels.Count; i++)
            {
                
                ISetting child = _ListChannels[i];

                //istanzio la colonna per i controlli
                tmp_coldef = new ColumnDefinition();
                int ShowTitles = 0;
                int DataArea = 0;
                // Only a channel showing headings gets a heading column of nonzero width; the
                // others keep a zero-width column so every group still has three.
                if (child.ShowIntest == true)
                {
                    ShowTitles = child.IntestWidth;
                    DataArea = child.ParamWidth / 2;
                }
                else
                {
                    DataArea = child.ParamWidth / 2;
                }

                // Incremented before the columns are added so ctr2 skips each group's heading
                // column. With Advanced on, channel 0 gets columns 3 to 5 (Reset at 4, Apply at 5)
                // and channel 1 gets 6 to 8 (Reset at 7, Apply at 8); with Advanced off, the same
                // groups start at 0 and 3.
                ctr2++;

                tmp_coldef.Width = new GridLength(ShowTitles);
                m_ApplyResetGrid.ColumnDefinitions.Add(tmp_coldef);
                tmp_coldef = new ColumnDefinition();
                tmp_coldef.Width = new GridLength(DataArea);
                m_ApplyResetGrid.ColumnDefinitions.Add(tmp_coldef);

                tmp_coldef = new ColumnDefinition();
                tmp_coldef.Width = new GridLength(DataArea);
                m_ApplyResetGrid.ColumnDefinitions.Add(tmp_coldef);

                //aggiguno controlli per il reset
                btn = new Button();
                btn.Content = "Reset";
                btn.Click += btnReset_Click;
                btn.BorderThickness = new Thickness(0.0);
                btn.Margin = new Thickness(2);
                btn.Tag = child;
                m_ApplyResetGrid.Children.Add(btn);

                Grid.SetColumn(btn, ctr2);
                ctr2++;

                btn = new Button();
                btn.Content = "Apply";
                btn.Click += btnApply_Click;
                btn.BorderThickness = new Thickness(0.0);
                btn.Margin = new Thickness(2);
                btn.Tag = child;
                m_ApplyResetGrid.Children.Add(btn);

                Grid.SetColumn(btn, ctr2);
                ctr2++;

            
            }//fine aggiunta channel   



        }//fine position control



        /// <summary>
        /// Shrinks or restores the device-panel column in both grids; the fixed indices 0 to 2
        /// refer to the device group because the toggle exists only when Advanced is on. Checked
        /// hides the panel and narrows column 0 to 30: for IntestWidth 150 and ParamWidth 200 the
        /// window loses 350 - 30 = 320, and unchecking adds the same back. Failures are logged, not
        /// thrown.
        /// </summary>
        void tgl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
                ToggleButton tgl = (ToggleButton)sender;
              
                if (tgl.IsChecked.Value == true)
                {
                    tgl.Content = Resources["Expand"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(30);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(0);
                    // Only the inner panel is collapsed; the border keeps its right-edge line in
                    // the 30-wide column.
                    _ParamWnd.Visibility = Visibility.Collapsed;

                    this.Width = this.Width - (_ParamWnd.IntestWidth + _ParamWnd.ParamWidth - 30);

                }
                else
                {
                    tgl.Content = Resources["Collapse"];
                    m_RootGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth + _ParamWnd.ParamWidth);
                    m_ApplyResetGrid.ColumnDefinitions[0].Width = new GridLength(_ParamWnd.IntestWidth);
                    m_ApplyResetGrid.ColumnDefinitions[1].Width = new GridLength(_ParamWnd.ParamWidth/2);
                    m_ApplyResetGrid.ColumnDefinitions[2].Width = new GridLength(_ParamWnd.ParamWidth / 2);
                    _ParamWnd.Visibility = Visibility.Visible;

                    this.Width = this.Width + (_ParamWnd.IntestWidth + _ParamWnd.ParamWidth-30);

                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }//fine tgl

        /// <summary>
        /// Calls Reset on whichever panel the button's Tag holds, comparing exact runtime types.
        /// </summary>
        void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;

            if (bt.Tag.GetType() == typeof(NewMPA221DeviceParam))
            {
                ((NewMPA221DeviceParam)bt.Tag).Reset();
            }

            if (bt.Tag.GetType() == typeof(NewAdvTxChannelParam))
            {
                ((NewAdvTxChannelParam)bt.Tag).Reset();
            }

        }//fine click button

        /// <summary>
        /// Same dispatch as btnReset_Click, calling Apply with an empty string and null.
        /// </summary>
        void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;

            if (bt.Tag.GetType() == typeof(NewMPA221DeviceParam))
            {
                ((NewMPA221DeviceParam)bt.Tag).Apply("",null);
            }

            if (bt.Tag.GetType() == typeof(NewAdvTxChannelParam))
            {
                ((NewAdvTxChannelParam)bt.Tag).Apply("", null);
            }
        }
        /// <summary>
        /// The sender is the tree item expanded in the first channel, and it is passed to
        /// ExpandedItem on every channel, including the one that raised the event. A sender that is
        /// not a TreeViewItem makes the cast fail, and that failure is only logged.
        /// </summary>
        void wndch_GlobalItemExpand(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    _ListChannels[i].ExpandedItem((TreeViewItem)sender);
                }

                
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /// <summary>
        /// Re-reads the checkbox and rebuilds the whole layout, which also resets the window size
        /// and recreates the collapse toggle unchecked.
        /// </summary>
        private void chkAdvanded_Click(object sender, RoutedEventArgs e)
        {
            Advanced = chkAdvanded.IsChecked.Value;
            PositionControls();
        }

        /// <summary>
        /// Detaches the expansion handler from every channel before the window goes away;
        /// exceptions are logged so closing continues.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                for (int i = 0; i < _ListChannels.Count; i++)
                {
                    _ListChannels[i].GlobalItemExpand -= wndch_GlobalItemExpand;
                }
            }catch(Exception ex)
            {
                Log.WriteStringToLog(ex);
            }

        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }//fine classe
}//fine namespace
