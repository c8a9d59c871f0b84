/*
 * Builds the window from its markup and gives it a new IpRecoveryWindowViewModel as the data
 * context for its bindings.
 */
using System.Windows;
using Wpf_SelvaVio.ViewModels.Service;

namespace Wpf_SelvaVio.Views.Service
{
    /// <summary>
    /// Логика взаимодействия для IpRecoveryWindow.xaml
    /// </summary>
    public partial class IpRecoveryWindow : Window
    {
        public IpRecoveryWindow()
        {
            InitializeComponent();
            DataContext = new IpRecoveryWindowViewModel();
        }
    }
}
