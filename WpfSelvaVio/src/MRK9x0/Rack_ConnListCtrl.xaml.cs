/*
 * Code-behind that only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Logica di interazione per Rack_ConnListCtrl.xaml
    /// </summary>
    public partial class Rack_ConnListCtrl : UserControl
    {

        public Rack_ConnListCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty; loading triggers no code-behind work.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
