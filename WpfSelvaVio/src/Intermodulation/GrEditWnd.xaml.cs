/*
 * A dialog for editing one group's settings: a group number from 00 to 39 and three flags (inside
 * locked, outside locked, outside hidden). The caller fills the public properties, and LoadValues
 * copies them into the combo box and checkboxes. Apply copies the controls back into the same
 * properties and closes with DialogResult true, and Cancel closes with false. The properties
 * therefore act as both input and output of the dialog. The caller reads them back only after a
 * true result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static Wpf_SelvaVio.Frequency_Tool.FreqSelectionTableDataGrid;

namespace Wpf_SelvaVio.Intermodulation
{
    public partial class GrEditWnd : Window
    {
        #region PropertiesPublic
        /// <summary>
        /// The flags are nullable: null means no value was supplied, and LoadValues hands it
        /// straight to the checkbox as its indeterminate state; a null index falls back to entry
        /// 00.
        /// </summary>
        private int? _GroupIndex = null;
        private bool? _IsGroupInsideHidden = null;
        private bool? _IsGroupInsideLocked = null;
        private bool? _IsGroupOutsideHidden = null;
        private bool? _IsGroupOutsideLocked = null;
        private string _GroupName;
        private int _GroupNameMaxLength = 0;
        private string _GroupDescr;
        private int _GroupDescrMaxLength = 0;

        public string GroupName
        {
            get { return _GroupName; }
            set { _GroupName = value; }
        }

        public int GroupNameMaxLength
        {
            get { return _GroupNameMaxLength; }
            set { _GroupNameMaxLength = value; }
        }

        public string GroupDescr
        {
            get { return _GroupDescr; }
            set { _GroupDescr = value; }
        }

        public int GroupDescrMaxLength
        {
            get { return _GroupDescrMaxLength; }
            set { _GroupDescrMaxLength = value; }
        }

        public int? GroupIndex
        {
            get { return _GroupIndex; }
            set { _GroupIndex = value; }
        }

        public bool? IsGroupInsideHidden
        {
            get { return _IsGroupInsideHidden; }
            set { _IsGroupInsideHidden = value; }
        }

        public bool? IsGroupInsideLocked
        {
            get { return _IsGroupInsideLocked; }
            set { _IsGroupInsideLocked = value; }
        }

        public bool? IsGroupOutsideHidden
        {
            get { return _IsGroupOutsideHidden; }
            set { _IsGroupOutsideHidden = value; }
        }

        public bool? IsGroupOutsideLocked
        {
            get { return _IsGroupOutsideLocked; }
            set { _IsGroupOutsideLocked = value; }
        }
        #endregion

        #region PublicMethods

        public GrEditWnd(Dictionary<GridContextMenu, int> ShowMode)
        {
            InitializeComponent();

            // LoadValues runs now with the field defaults and again on Loaded, so values a caller
            // assigns after construction (for example in an object initializer) still reach the
            // controls before the window shows.
            this.Loaded += new RoutedEventHandler(ChEditWnd_Loaded);
            LoadValues();
        }
        #endregion

        #region PrivateMethods
        private void ChEditWnd_Loaded(object sender, RoutedEventArgs e)
        {
            LoadValues();
        }

        /// <summary>
        /// Updates form values
        /// </summary>
        private void LoadValues()
        {
            try
            {
                #region  0 row group
                // Clearing first stops the second LoadValues call from doubling the list to 80
                // entries.
                this.cbnGrIndex.Items.Clear();
                // The entries are zero-padded to two digits, so 0 becomes "00" and 39 becomes
                // "39", and each item's position equals the number it shows.
                for (int i = 0; i < 40; i++)
                {
                    this.cbnGrIndex.Items.Add(string.Format("{0:D2}", i));
                }
                // Because position equals number, a GroupIndex of 7 selects the entry "07".
                this.cbnGrIndex.SelectedIndex = GroupIndex ?? 0;

                this.chkGrInsideLocked.IsChecked = IsGroupInsideLocked;
                this.chkGrOutsideLocked.IsChecked = IsGroupOutsideLocked;
                this.chkGrOutsideHidden.IsChecked = IsGroupOutsideHidden;
                #endregion
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "LoadValues");
                MessageBox.Show("Error during window initializing",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        
        private void _btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The index stored is the list position, which is also the number shown in the
                // combo box.
                GroupIndex = cbnGrIndex.SelectedIndex; 
                IsGroupInsideLocked = chkGrInsideLocked.IsChecked;
                IsGroupOutsideLocked = chkGrOutsideLocked.IsChecked;
                IsGroupOutsideHidden = chkGrOutsideHidden.IsChecked;

                // Setting DialogResult closes a window opened with ShowDialog and makes that call
                // return true, after which the caller reads the properties.
                this.DialogResult = true;
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex, "_btnApply_Click");
                MessageBox.Show("Error Apply Values", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                // After a failed apply the dialog closes as cancelled, though properties assigned
                // before the exception keep their new values.
                this.DialogResult = false;
            }  
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// If a click leaves the box indeterminate (null), it is forced to false, so a box the user
        /// has clicked yields only true or false, while a null loaded from a property stays until
        /// clicked.
        /// </summary>
        private void chkGrOutsideHidden_Click(object sender, RoutedEventArgs e)
        {
            if (!chkGrOutsideHidden.IsChecked.HasValue)
            {
                chkGrOutsideHidden.IsChecked = false;
            }
        }

        private void chkGrOutsideLocked_Click(object sender, RoutedEventArgs e)
        {
            if (!chkGrOutsideLocked.IsChecked.HasValue)
            {
                chkGrOutsideLocked.IsChecked = false;
            }
        }

        private void chkGrInsideLocked_Click(object sender, RoutedEventArgs e)
        {
            if (!chkGrInsideLocked.IsChecked.HasValue)
            {
                chkGrInsideLocked.IsChecked = false;
            }
        }
        #endregion

    }
}
