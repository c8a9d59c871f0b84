/*
 * Shows one of the two XAML elements m_Locked and m_Unlocked, chosen by IsLocked, and collapses
 * the other so it takes no layout space.
 */
using System.Windows;
using System.Windows.Controls;

// This user control implements a simple "Lock" icon.

namespace Wpf_SelvaVio.MFLC
{
    public partial class Lock : UserControl
    {


        #region IsLocked

        /// <summary>
        /// Starts true, but this default runs no setter, so until IsLocked is first assigned the
        /// visibility of both elements is whatever the XAML sets.
        /// </summary>
        private bool _IsLocked = true;
        public bool IsLocked
        {
            get
            {
                return _IsLocked;
            }
            set
            {
                _IsLocked = value;
                if (_IsLocked)
                {
                    m_Locked.Visibility = Visibility.Visible;
                    m_Unlocked.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_Locked.Visibility = Visibility.Collapsed;
                    m_Unlocked.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion    



        public Lock()
        {
            this.InitializeComponent();
        }


    }
}
