/*
 * A modal dialog for editing one group and one channel of a frequency table. The caller constructs
 * it with a grid and a dictionary of context-menu keys, assigns the public properties, then shows
 * it. The constructor collapses the group section, the channel section or single rows of them
 * depending on which keys ShowMode contains. On Loaded, LoadValues copies the properties into the
 * controls, showing "-" for missing text and indices. Apply copies the controls back into the same
 * properties and sets DialogResult to true, so the caller reads the edited values from the
 * properties afterwards; Cancel closes without changing them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Логика взаимодействия для ChEditWnd.xaml
    /// </summary>
    public partial class ChEditWnd : Window
    {
        public string GroupName { get; set; }
        /// <summary>
        /// Copied to the name box's MaxLength on load; if never set it stays 0, which a WPF TextBox
        /// treats as no length limit.
        /// </summary>
        public int GroupNameMaxLength { get; set; }
        public string GroupDescr { get; set; }
        public int GroupDescrMaxLength { get; set; }
        /// <summary>
        /// A null index is displayed as "-"; this value is only shown and never read back.
        /// </summary>
        public int? GroupIndex { get; set; }
        public bool? IsGroupHidden { get; set; }
        public bool? IsGroupLocked { get; set; }
        public string ChannelName { get; set; }
        /// <summary>
        /// Matched against the Key of the expansion combo items; after Apply it is null whenever
        /// the combo has no selection.
        /// </summary>
        public byte? ChannelExpValue { get; set; }
        public int ChannelNameMaxLength { get; set; }
        public int? ChannelIndex { get; set; }
        public bool? IsChannelHidden { get; set; }
        public bool? IsChannelLocked { get; set; }

        /// <summary>
        /// Passed to the frequency control on load and replaced on Apply by whatever value that
        /// control then holds, null included.
        /// </summary>
        public double? ChannelFreqValue { get; set; }
        public double ChannelFreqMinimum { get; set; }
        public double ChannelFreqMaximum { get; set; }
        /// <summary>
        /// Defaults to 1 and becomes the frequency control's Interval.
        /// </summary>
        public double ChannelFreqStep { get; set; } = 1;

        #region Const

        const int ROW_FIRST_CH = 2;
        const int COL_FIRST_CH = 2;

        const int ROW_GR_NAME = 0;
        const int ROW_GR_DESCR = 1;

        const int COL_CH_NAME = 0;
        const int COL_CH_EXP = 1;

        #endregion

        #region constructor

        /// <summary>
        /// Only the keys of ShowMode are consulted; their int values are ignored. The expansion
        /// combo is bound to the grid's ExpList, selecting by Key and displaying Value.
        /// </summary>
        public ChEditWnd(FreqTableDataGrid Grid, Dictionary<FreqTableDataGrid.GridContextMenu, int> ShowMode)
        {
            InitializeComponent();

            cbChExp.ItemsSource = Grid.ExpList;
            cbChExp.SelectedValuePath = "Key";
            cbChExp.DisplayMemberPath = "Value";

            // With neither group key present the whole group section is hidden and the channel row
            // takes the full star height; otherwise only the rows whose keys are missing collapse
            // to height zero.
            if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupName) &&
               !ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupDescr))
            {
                _GridGroup.Visibility = Visibility.Hidden;
                _RowGroup.Height = new GridLength(0);
                _RowChannel.Height = new GridLength(100, GridUnitType.Star);
                _RowSeparator.Height = new GridLength(0);
            }
            else
            {
                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupName))
                    RowGroupName.Height = new GridLength(0);

                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.GroupDescr))
                    RowGroupDescr.Height = new GridLength(0);
            }

            // The channel section disappears only when all three channel keys are absent. Because
            // this runs after the group block, if both sections are absent its settings win and
            // _RowGroup ends up as the star row.
            if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsName) &&
               !ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsFreq) &&
               !ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsExp))
            {
                _GridChannel.Visibility = Visibility.Hidden;
                _RowChannel.Height = new GridLength(0);
                _RowGroup.Height = new GridLength(100, GridUnitType.Star);
                _RowSeparator.Height = new GridLength(0);
            }
            else
            {
                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsName))
                    RowChannelName.Height = new GridLength(0);

                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsExp))
                    RowChannelExp.Height = new GridLength(0);

                if (!ShowMode.ContainsKey(FreqTableDataGrid.GridContextMenu.ChannelsFreq))
                    RowChannelFreq.Height = new GridLength(0);
            }

            // Values are pushed into the controls on Loaded rather than here, so the properties
            // assigned after construction and before the window is shown are the ones displayed.
            Loaded += ChEditWnd_Loaded;
        }

        /// <summary>
        /// Mirrors the other constructor for the selection grid, but leaves the expansion combo
        /// without items, so nothing can be selected there and Apply yields a null ChannelExpValue.
        /// </summary>
        public ChEditWnd(FreqSelectionTableDataGrid Grid, Dictionary<FreqSelectionTableDataGrid.GridContextMenu, int> ShowMode)
        {
            InitializeComponent();

            cbChExp.ItemsSource = null;

            if (!ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.GroupName) &&
               !ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.GroupDescr))
            {
                _GridGroup.Visibility = Visibility.Hidden;
                _RowGroup.Height = new GridLength(0);
                _RowChannel.Height = new GridLength(100, GridUnitType.Star);
                _RowSeparator.Height = new GridLength(0);
            }
            else
            {
                if (!ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.GroupName))
                    RowGroupName.Height = new GridLength(0);

                if (!ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.GroupDescr))
                    RowGroupDescr.Height = new GridLength(0);
            }

            if (!ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.ChannelsName) &&
               !ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.ChannelsFreq) &&
               !ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.ChannelsExp))
            {
                _GridChannel.Visibility = Visibility.Hidden;
                _RowChannel.Height = new GridLength(0);
                _RowGroup.Height = new GridLength(100, GridUnitType.Star);
                _RowSeparator.Height = new GridLength(0);
            }
            else
            {
                if (!ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.ChannelsName))
                    RowChannelName.Height = new GridLength(0);

                if (!ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.ChannelsExp))
                    RowChannelExp.Height = new GridLength(0);

                if (!ShowMode.ContainsKey(FreqSelectionTableDataGrid.GridContextMenu.ChannelsFreq))
                    RowChannelFreq.Height = new GridLength(0);
            }

            Loaded += ChEditWnd_Loaded;
        }

        private void ChEditWnd_Loaded(object sender, RoutedEventArgs e)
        {
            LoadValues();
        }

        #endregion


        #region private funcion

        /// <summary>
        /// отображение сохраненных значений на составляющих формы
        /// </summary>
        private void LoadValues()
        {
            // Any exception is logged and reported, and the window stays open with only the
            // controls filled before the failure.
            try
            {
                if (GroupIndex.HasValue)
                    txtGrIndex.Content = GroupIndex.ToString();
                else
                    txtGrIndex.Content = "-";

                // A null name is shown as "-", and Apply skips "-", so the property stays null
                // unless the user types a real name.
                if (GroupName == null)
                    txtGrName.Text = "-";
                else
                    txtGrName.Text = GroupName;

                txtGrName.MaxLength = GroupNameMaxLength;

                if (GroupDescr == null)
                    txtGrDescr.Text = "-";
                else
                    txtGrDescr.Text = GroupDescr;

                txtGrDescr.MaxLength = GroupDescrMaxLength;

                // A null flag leaves the checkbox indeterminate, and Apply copies that null back
                // into the property.
                chkGrLocked.IsChecked = IsGroupLocked;
                chkGrHidden.IsChecked = IsGroupHidden;

                if(ChannelIndex.HasValue)
                    txtChIndex.Content = ChannelIndex.ToString();
                else
                    txtChIndex.Content = "-";

                if (ChannelName != null)
                    txtChName.Text = ChannelName;
                else
                    txtChName.Text = "-";
                               
                // Without a value the combo keeps no selection, so Apply writes null.
                if (ChannelExpValue.HasValue)
                    cbChExp.SelectedValue = ChannelExpValue;

                chkChLocked.IsChecked = IsChannelLocked;
                chkChHidden.IsChecked = IsChannelHidden;

                txtChFreq.Minimum = ChannelFreqMinimum;
                txtChFreq.Maximum = ChannelFreqMaximum;
                txtChFreq.Interval = ChannelFreqStep;

                txtChFreq.Value = ChannelFreqValue;
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, @"LoadValues");
                MessageBox.Show("Error during window initializing", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        #endregion

        #region Event handlers
        private void _btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text equal to "-" is not written back, so the placeholder never reaches the
                // properties; typing exactly "-" keeps the earlier value.
                if (txtGrName.Text != "-") 
                    GroupName = txtGrName.Text;

                if (txtGrDescr.Text != "-") 
                    GroupDescr = txtGrDescr.Text;

                IsGroupLocked = chkGrLocked.IsChecked;
                IsGroupHidden = chkGrHidden.IsChecked;

                if (txtChName.Text != "-") 
                    ChannelName = txtChName.Text;

                // The unboxing cast requires the selected Key to be a byte or null; any other type
                // throws and lands in the catch below.
                ChannelExpValue = (byte?)cbChExp.SelectedValue;

                IsChannelLocked = chkChLocked.IsChecked;
                IsChannelHidden = chkChHidden.IsChecked;

                ChannelFreqValue = txtChFreq.Value;

                // Setting DialogResult closes the window and makes ShowDialog return true.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, @"_btnApply_Click");
                MessageBox.Show("Error Apply Values", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Closes the dialog with false; properties already assigned above before the
                // exception keep their new values.
                DialogResult = false;
            }
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes with false without touching any property, so the caller's assigned values
            // remain.
            DialogResult = false;
        }
        #endregion
    }
}
