/*
 * Shows either the locked or the unlocked element, following the IsLocked flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Lógica de interacción para Lock.xaml
    /// </summary>
    public partial class Lock : UserControl
    {
        public bool IsLocked
        {
            get { return _IsLocked; }
            // Each assignment makes exactly one of the two elements visible. Hidden keeps the
            // other's layout space.
            set
            {
                _IsLocked = value;
                if (_IsLocked)
                {
                    this.m_Locked.Visibility = Visibility.Visible;
                    this.m_Unlocked.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.m_Locked.Visibility = Visibility.Hidden;
                    this.m_Unlocked.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Starts true, but the visibilities follow it only after IsLocked is first assigned.
        /// </summary>
        private bool _IsLocked = true;

        public Lock()
        {
            InitializeComponent();
        }
    }
}
