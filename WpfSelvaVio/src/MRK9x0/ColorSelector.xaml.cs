/*
 * Runs a modal color picker that starts from SelectedColor and, on Apply, stores the picker's
 * color in it and closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Interaction logic for ColorSelector.xaml
    /// </summary>
    public partial class ColorSelector : Window
    {
        #region properties
        public Color SelectedColor { get { return _SelectedColor; } set { _SelectedColor = value; } }
        #endregion properties

        #region members
        /// <summary>
        /// Transparent is what a caller reads if it sets nothing and Apply never succeeds.
        /// </summary>
        private Color _SelectedColor = Colors.Transparent;
        #endregion members

        public ColorSelector()
        {
            InitializeComponent();
        }

        private void _btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _SelectedColor = _ColorSelector.SelectedColor;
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Done here rather than in the constructor so that a SelectedColor assigned after
            // construction is shown in the picker.
            _ColorSelector.SelectedColor = _SelectedColor;
        }
    }
}
