/*
 * Runs a modal dialog for picking a frequency range: the caller sets value, limits and step for a
 * lower and an upper bound, LoadValues pushes them into two numeric inputs, and Apply copies the
 * edited values back only when the lower bound does not exceed the upper one. Reset widens the
 * inputs to their full allowed span without closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Wpf_SelvaVio.Frequency_Tool;


namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Interaction logic for ChRangeEditWnd.xaml
    /// </summary>
    public partial class ChRangeEditWnd : Window
    {
        private const int ROW_FIRST_CH = 2;
        private const int COL_FIRST_CH = 2;
        private const int ROW_GR_NAME = 0;
        private const int ROW_GR_DESCR = 1;
        private const int COL_CH_NAME = 0;
        private const int COL_CH_EXP = 1;

        #region properties
        /// <summary>
        /// Null is a valid result: Apply passes it back unchanged when an input holds no value, and
        /// the order check is skipped.
        /// </summary>
        public decimal? ChannelMinFreqValue { get { return _ChannelMinFreqValue; } set { _ChannelMinFreqValue = value; } }
        public decimal ChannelMinFreqMinimum { get { return _ChannelMinFreqMinimum; } set { _ChannelMinFreqMinimum = value; } }
        public decimal ChannelMinFreqMaximum { get { return _ChannelMinFreqMaximum; } set { _ChannelMinFreqMaximum = value; } }
        public decimal ChannelMinFreqStep { get { return _ChannelMinFreqStep; } set { _ChannelMinFreqStep = value; } }

        public decimal? ChannelMaxFreqValue { get { return _ChannelMaxFreqValue; } set { _ChannelMaxFreqValue = value; } }
        public decimal ChannelMaxFreqMinimum { get { return _ChannelMaxFreqMinimum; } set { _ChannelMaxFreqMinimum = value; } }
        public decimal ChannelMaxFreqMaximum { get { return _ChannelMaxFreqMaximum; } set { _ChannelMaxFreqMaximum = value; } }
        public decimal ChannelMaxFreqStep { get { return _ChannelMaxFreqStep; } set { _ChannelMaxFreqStep = value; } }

        #endregion properties

        #region members
        private decimal? _ChannelMinFreqValue = null;
        private decimal _ChannelMinFreqMinimum;
        private decimal _ChannelMinFreqMaximum;
        /// <summary>
        /// Default increments when the caller supplies no step.
        /// </summary>
        private decimal _ChannelMinFreqStep = 1;
        private decimal? _ChannelMaxFreqValue = null;
        private decimal _ChannelMaxFreqMinimum;
        private decimal _ChannelMaxFreqMaximum;
        private decimal _ChannelMaxFreqStep = 1;
        #endregion members

        public ChRangeEditWnd(Dictionary<FreqTableDataGrid.GridContextMenu, int> ShowMode)
        {
            InitializeComponent();

            // The constructor call can only load defaults; the Loaded call shows properties
            // assigned after construction.
            Loaded += ChEditWnd_Loaded;

            LoadValues();
        }
        private void ChEditWnd_Loaded(object sender, RoutedEventArgs e)
        {
            LoadValues();
        }
        private void LoadValues()
        {
            try
            {
                // Each input gets its own limits, so the lower bound's range need not match the
                // upper bound's.
                txtChMinFreq.Minimum = ChannelMinFreqMinimum;
                txtChMinFreq.Maximum = ChannelMinFreqMaximum;
                txtChMinFreq.Increment = ChannelMinFreqStep;
                txtChMinFreq.Value = ChannelMinFreqValue;

                txtChMaxFreq.Minimum = ChannelMaxFreqMinimum;
                txtChMaxFreq.Maximum = ChannelMaxFreqMaximum;
                txtChMaxFreq.Increment = ChannelMaxFreqStep;
                txtChMaxFreq.Value = ChannelMaxFreqValue;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported; the window still opens.
                Log.WriteStringToLog(ex);
                MessageBox.Show("Error during window initializing", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void _btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Equal bounds pass, e.g. 400 and 400 is accepted while 500 and 400 is refused;
                // with either input empty no comparison is made.
                if(txtChMinFreq.Value > txtChMaxFreq.Value && txtChMinFreq.Value != null && txtChMaxFreq.Value != null)
                {
                    MessageBox.Show("Max Freq value must be greater than Min", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Returning without setting DialogResult keeps the dialog open for correction.
                    return;
                }

                ChannelMinFreqValue = txtChMinFreq.Value;
                
                ChannelMaxFreqValue = txtChMaxFreq.Value;

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                MessageBox.Show("Error Apply Values", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.DialogResult = false;
            }
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void _btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Sets the lower input to its Minimum and the upper one to its Maximum, e.g. limits
            // 100 and 900 give the range 100 to 900; nothing is saved until Apply.
            txtChMinFreq.Value = txtChMinFreq.Minimum;
            txtChMaxFreq.Value = txtChMaxFreq.Maximum;
        }
    }
}
