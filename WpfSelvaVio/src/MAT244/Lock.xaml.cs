/*
 * Shows either m_Locked or m_Unlocked, never both, according to IsLocked; each assignment to
 * IsLocked collapses one element and makes the other visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MAT244
{
	public partial class Lock : UserControl
	{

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
        /// <summary>
        /// Starting at true does not run the setter, so visibility stays as the markup sets it
        /// until IsLocked is first assigned.
        /// </summary>
        private bool _IsLocked = true;

        public Lock()
		{
			this.InitializeComponent();
		}
	}
}
