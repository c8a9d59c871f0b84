/*
 * Runs a modal editor for one group and one channel of a frequency table: the caller sets the
 * public properties, the dialog copies them into its controls, and Apply copies the edited control
 * values back before closing with a true result. The constructor fills the expansion combo box
 * from the grid and collapses rows or whole sections according to which keys appear in the
 * show-mode dictionary. Null properties are shown as "-" and that placeholder is filtered out on
 * Apply, so untouched empty fields keep their null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SeldeVo;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Interaction logic for ChEditWnd.xaml
    /// </summary>
    public partial class ChEditWnd : Window
    {
        private const int ROW_FIRST_CH = 2;
        private const int COL_FIRST_CH = 2;
        private const int ROW_GR_NAME = 0;
        private const int ROW_GR_DESCR = 1;
        private const int COL_CH_NAME = 0;
        private const int COL_CH_EXP = 1;
        


        #region properties
        public string GroupName { get { return _GroupName; } set { _GroupName = value; } }
        /// <summary>
        /// Copied to the text box MaxLength on load; left at its default 0, WPF applies no length
        /// limit.
        /// </summary>
        public int GroupNameMaxLength { get { return _GroupNameMaxLength; } set { _GroupNameMaxLength = value; } }
        public string GroupDescr { get { return _GroupDescr; } set { _GroupDescr = value; } }
        public int GroupDescrMaxLength { get { return _GroupDescrMaxLength; } set { _GroupDescrMaxLength = value; } }
        public int? GroupIndex { get { return _GroupIndex; } set { _GroupIndex = value; } }
        /// <summary>
        /// Null shows the checkbox in its undecided state; see the click handlers for how that
        /// state is left.
        /// </summary>
        public bool? IsGroupHidden { get { return _IsGroupHidden; } set { _IsGroupHidden = value; } }
        public bool? IsGroupLocked { get { return _IsGroupLocked; } set { _IsGroupLocked = value; } }

        public string ChannelName { get { return _ChannelName; } set { _ChannelName = value; } }
        /// <summary>
        /// Null leaves the combo box selection untouched on load; after Apply it holds the Key of
        /// the chosen expansion entry, or null when nothing is selected.
        /// </summary>
        public NR? ChannelExpValue { get { return _ChannelExpValue; } set { _ChannelExpValue = value; } }
        public int ChannelNameMaxLength { get { return _ChannelNameMaxLength; } set { _ChannelNameMaxLength = value; } }
        public int? ChannelIndex { get { return _ChannelIndex; } set { _ChannelIndex = value; } }
        public bool? IsChannelHidden { get { return _IsChannelHidden; } set { _IsChannelHidden = value; } }
        public bool? IsChannelLocked { get { return _IsChannelLocked; } set { _IsChannelLocked = value; } }
        public decimal? ChannelFreqValue { get { return _ChannelFreqValue; } set { _ChannelFreqValue = value; } }
        public decimal ChannelFreqMinimum { get { return _ChannelFreqMinimum; } set { _ChannelFreqMinimum = value; } }
        public decimal ChannelFreqMaximum { get { return _ChannelFreqMaximum; } set { _ChannelFreqMaximum = value; } }        
        public decimal ChannelFreqStep { get { return _ChannelFreqStep; } set { _ChannelFreqStep = value; } }
        
        #endregion properties

        #region members
        private string _GroupName = null;
        private int _GroupNameMaxLength;
        private string _GroupDescr = null;
        private int _GroupDescrMaxLength;
        private int? _GroupIndex = null;
        private bool? _IsGroupHidden = null;
        private bool? _IsGroupLocked = null;

        private string _ChannelName = null;
        private NR? _ChannelExpValue = null;
        private int _ChannelNameMaxLength;
        private int? _ChannelIndex = null;
        private bool? _IsChannelHidden = null;
        private bool? _IsChannelLocked = null;
        private decimal? _ChannelFreqValue = null;
        private decimal _ChannelFreqMinimum;
        private decimal _ChannelFreqMaximum;
        /// <summary>
        /// Default increment of the frequency input when the caller sets no step.
        /// </summary>
        private decimal _ChannelFreqStep = 1;
        #endregion members

        public ChEditWnd(FreqTableDataGrid Grid, Dictionary<FreqTableDataGrid.GridContextMenu, int> ShowMode)
        {
            InitializeComponent();

            // Entries of ExpList are bound by their Key as the stored value and their Value as the
            // displayed text, so ChannelExpValue must match a Key to be selected.
            this.cbChExp.ItemsSource = Grid.ExpList;
            this.cbChExp.SelectedValuePath = "Key";
            this.cbChExp.DisplayMemberPath = "Value";

            // Only the presence of keys matters here; the ints stored in ShowMode are not read
            // anywhere in this window.
            if(!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupName) && !ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupDescr))
            {//if both are missing
                this._GridGroup.Visibility = Visibility.Hidden;
                this._RowGroup.Height = new GridLength(0);
                this._RowChannel.Height = new GridLength(100, GridUnitType.Star);
                // Moves each height limit halfway toward 30 to fit the single remaining section,
                // e.g. a MinHeight of 230 becomes 230 - (230 - 30)/2 = 130.
                this.MinHeight = this.MinHeight - (this.MinHeight - 30)/2;
                this.MaxHeight = this.MaxHeight - (this.MaxHeight - 30) / 2;
                this._RowSeparator.Height = new GridLength(0);
            }
            else
            {
                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupName))
                {
                    this.RowGroupName.Height = new GridLength(0);
                }
                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupDescr))
                {
                    this.RowGroupDescr.Height = new GridLength(0);
                }                
            }
            if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsName) &&
                !ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsFreq) &&
                !ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsExp))
            {//if all are missing
                this._GridChannel.Visibility = Visibility.Hidden;
                this._RowChannel.Height = new GridLength(0);
                this._RowGroup.Height = new GridLength(100, GridUnitType.Star);
                // Same halving as for the group section; if both sections are hidden, the limits
                // are moved toward 30 twice, e.g. 230 to 130 to 80.
                this.MinHeight = this.MinHeight - (this.MinHeight - 30) / 2;
                this.MaxHeight = this.MaxHeight - (this.MaxHeight - 30) / 2;
                this._RowSeparator.Height = new GridLength(0);
            }
            else
            {
                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsName))
                {
                    this.RowChannelName.Height = new GridLength(0);
                }
                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsExp))
                {
                    this.RowChannelExp.Height = new GridLength(0);
                }
                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsFreq))
                {
                    this.RowChannelFreq.Height = new GridLength(0);
                    // Without the frequency row the lock and hide checkboxes cannot be changed,
                    // though their loaded values are still written back on Apply.
                    this.chkChLocked.IsEnabled = false;
                    this.chkChHidden.IsEnabled = false;                    
                }
            }           
            // The constructor's LoadValues call runs before any caller can assign a property, so
            // it only shows defaults; the Loaded call is what shows values set between
            // construction and showing.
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
                if (GroupIndex != null) { txtGrIndex.Content = GroupIndex.ToString(); }
                else { txtGrIndex.Content = "-"; }

                // Null is shown as "-", which _btnApply_Click treats as not edited.
                if (GroupName == null) { txtGrName.Text = "-"; }
                else { txtGrName.Text = GroupName; }
                txtGrName.MaxLength = _GroupNameMaxLength;

                if (GroupDescr == null) { txtGrDescr.Text = "-"; }
                else { txtGrDescr.Text = GroupDescr; }
                txtGrDescr.MaxLength = _GroupDescrMaxLength;

                chkGrLocked.IsChecked = IsGroupLocked;
                chkGrHidden.IsChecked = IsGroupHidden;

                //label "hard coded"
                if (ChannelIndex != null) { txtChIndex.Content = ChannelIndex.ToString(); }
                else { txtChIndex.Content = "-"; }

                if (ChannelName != null) { txtChName.Text = ChannelName; }
                else { txtChName.Text = "-"; }

                // A null value leaves the selection as is, so no entry is chosen unless a matching
                // Key was supplied.
                if(_ChannelExpValue != null)
                {
                    cbChExp.SelectedValue = _ChannelExpValue;
                }

                chkChLocked.IsChecked = IsChannelLocked;
                chkChHidden.IsChecked = IsChannelHidden;


                txtChFreq.Minimum = ChannelFreqMinimum;
                txtChFreq.Maximum = ChannelFreqMaximum;
                txtChFreq.Increment = ChannelFreqStep;
                txtChFreq.Value = ChannelFreqValue;
            }
            catch (Exception ex)
            {
                // A failure is logged and reported, but the window still opens with whatever was
                // loaded before the exception.
                Log.WriteStringToLog(ex);
                MessageBox.Show("Error during window initializing", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void _btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text equal to "-" is not copied back, so a field the user left at the
                // placeholder keeps its previous value, null included.
                if (txtGrName.Text != "-") 
                {
                    GroupName = txtGrName.Text; 
                }
                if (txtGrDescr.Text != "-") 
                {
                    GroupDescr = txtGrDescr.Text; 
                }
                IsGroupLocked = chkGrLocked.IsChecked;
                IsGroupHidden = chkGrHidden.IsChecked;
                                
                if (txtChName.Text != "-") 
                { 
                    ChannelName = txtChName.Text; 
                }
                // Unboxes the selected Key; no selection gives null.
                ChannelExpValue = (NR?)cbChExp.SelectedValue;
                IsChannelLocked = chkChLocked.IsChecked;
                IsChannelHidden = chkChHidden.IsChecked;                
                ChannelFreqValue = txtChFreq.Value;

                // Setting DialogResult closes the dialog and makes ShowDialog return true; callers
                // read the properties afterwards.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                MessageBox.Show("Error Apply Values", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Properties already assigned before the failure keep their new values even though
                // the dialog returns false.
                this.DialogResult = false;
            }
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// If a click leaves the box at null, it is set to false instead, so null can come only
        /// from the loaded property, not from the user.
        /// </summary>
        private void chkGrHidden_Click(object sender, RoutedEventArgs e)
        {            
            if (chkGrHidden.IsChecked == null)
            {
                chkGrHidden.IsChecked = false;
            }
        }

        /// <summary>
        /// Same null-to-false rule as chkGrHidden_Click.
        /// </summary>
        private void chkGrLocked_Click(object sender, RoutedEventArgs e)
        {
            if (chkGrLocked.IsChecked == null)
            {
                chkGrLocked.IsChecked = false;
            }
        }

        /// <summary>
        /// Same null-to-false rule as chkGrHidden_Click.
        /// </summary>
        private void chkChHidden_Click(object sender, RoutedEventArgs e)
        {
            if (chkChHidden.IsChecked == null)
            {
                chkChHidden.IsChecked = false;
            }
        }

        /// <summary>
        /// Same null-to-false rule as chkGrHidden_Click.
        /// </summary>
        private void chkChLocked_Click(object sender, RoutedEventArgs e)
        {
            if (chkChLocked.IsChecked == null)
            {
                chkChLocked.IsChecked = false;
            }
        }
    }
}
