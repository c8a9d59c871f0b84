/*
 * Code-behind for a channel row that shows an index, a name and an optional description, and
 * colours its root grid by state. The four state brushes are built once per instance, and each
 * state method only swaps RootGrid.Background, so the last call sets the colour. The getters cast
 * the label contents back, so they return only what the matching setter stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.MPA221
{
    /// <summary>
    /// Logica di interazione per GroupChannelItemCtrl.xaml
    /// </summary>
    public partial class GroupChannelItemCtrl : UserControl
    {

        #region(dati privati)

        private SolidColorBrush _ClearBrush;
        private SolidColorBrush _FreeBrush;
        private SolidColorBrush _HiddenBrush;
        private SolidColorBrush _LockedBrush;

        #endregion

        #region(costruttore)

        public GroupChannelItemCtrl()
        {

            InitializeComponent();

            // Four opaque fixed colours, one per state method below, created after
            // InitializeComponent.
            _ClearBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            _FreeBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 255, 204));
            _HiddenBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 204, 255));
            _LockedBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 204, 153));

        }

        #endregion

        #region(metodi pubblici)

        public void SetHidden()
        {
            RootGrid.Background = _HiddenBrush;
        }
        public void SetLocked()
        {
            RootGrid.Background = _LockedBrush;
        }
        public void SetFree()
        {
            RootGrid.Background = _FreeBrush;
        }
        public void SetClear()
        {
            RootGrid.Background = _ClearBrush;
        }

        public void SetIndex(int Index)
        {
            lblIndex.Content = Index;
        }
        public int GetIndex()
        {
            // Unboxes the label content, so SetIndex must have run first; with no stored int the
            // cast throws.
            return (int)lblIndex.Content;
        }

        public void SetName(string Name)
        {
            lblName.Content = Name;
        }

        public string GetName()
        {
            // A plain cast: null content gives null, and non-string content throws.
            return (string)lblName.Content;
        }

        public void SetDescr(string Name)
        {
            lblDescr.Content = Name;
        }

        public string GetDescr()
        {
            return (string)lblDescr.Content;
        }

        public void DescriptionVisibility(bool Visible)
        {
            if (Visible)
            {
                lblDescr.Visibility = Visibility.Visible;
                // Showing needs both steps: the label becomes visible and the row switches to Auto
                // sizing so its height follows the label.
                RowDescr.Height = new System.Windows.GridLength(25, System.Windows.GridUnitType.Auto);
            }
            else
            {
                // Hiding collapses the label and also pins the row to zero height, so no gap
                // remains whatever the row's earlier size.
                lblDescr.Visibility = Visibility.Collapsed;
                RowDescr.Height = new System.Windows.GridLength(0);
            }
        }
        /// <summary>
        /// Reads the state from the label's own Visibility rather than a stored flag.
        /// </summary>
        public bool DescriptionVisibility()
        {
            return (lblDescr.Visibility == Visibility.Visible);
        }
        #endregion
    }
}
