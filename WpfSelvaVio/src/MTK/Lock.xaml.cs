/*
 * Shows a lock or unlock image and picks one of four image resources from the lock state and the
 * Dark flag. Either property's setter reapplies the image, and any exception while setting it is
 * logged under "IsLocked" instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.MTK {
    /// <summary>
    /// Interaktionslogik für Lock.xaml
    /// </summary>
    public partial class Lock : UserControl {

        #region Fields
        /// <summary>
        /// Starts locked, so a new control shows a lock image until told otherwise.
        /// </summary>
        private bool _IsLocked = true;
        private bool _Dark;
        #endregion

        #region Dependency properties
        public bool IsLocked {
            get { return _IsLocked; }
            set {
                _IsLocked = value;
                try {
                    if (_IsLocked) {
                        if (Dark)
                            m_Locked.Source = (ImageSource)Resources["lockdark"];
                        else
                            m_Locked.Source = (ImageSource)Resources["lock"];
                    } else {
                        if (Dark)
                            m_Locked.Source = (ImageSource)Resources["unlockdark"];
                        else
                            m_Locked.Source = (ImageSource)Resources["unlock"];
                    }
                } catch (Exception ex) { Log.WriteStringToLog(ex, "IsLocked"); }
            }
        }
        public bool Dark {
            get { return _Dark; }
            set {
                _Dark = value;
                // Reassigning the unchanged lock state makes the IsLocked setter pick the dark or
                // light image for the new Dark value.
                IsLocked = _IsLocked;
            }
        }
        #endregion

        public Lock() {
            InitializeComponent();

            // init with default value
            IsLocked = IsLocked;  // this init the image
        }
    }
}
