/*
 * Code-behind for a channel list entry with index, name and description labels, whose root grid
 * background marks one of four states. The brushes are created once per instance after
 * InitializeComponent, and each state method only swaps the background, so the latest call decides
 * the colour. The Get methods cast the label contents back, so they rely on the matching Set
 * method having stored a value of that type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Logica di interazione per GroupChannelItemCtrl.xaml
    /// </summary>
    public partial class GroupChannelItemCtrl : UserControl
    {
        private SolidColorBrush _ClearBrush;
        private SolidColorBrush _FreeBrush;
        private SolidColorBrush _HiddenBrush;
        private SolidColorBrush _LockedBrush;

        public GroupChannelItemCtrl()
        {
            InitializeComponent();
            // Opaque fixed colours, one per state method below.
            _ClearBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            _FreeBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 255, 204));
            _HiddenBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 204, 255));
            _LockedBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 204, 153));

        }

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
            // Unboxing: throws unless SetIndex has stored an int first.
            return (int)lblIndex.Content;
        }

        public void SetName(string Name)
        {
            lblName.Content = Name;
        }

        public string GetName()
        {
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
                // The label is shown and the row switches to Auto, so its height follows the
                // label.
                RowDescr.Height = new System.Windows.GridLength(25, System.Windows.GridUnitType.Auto);
            }
            else
            {
                lblDescr.Visibility = Visibility.Collapsed;
                // The row is pinned to zero and the label collapsed, leaving no gap.
                RowDescr.Height = new System.Windows.GridLength(0);
            }
        }
        public bool DescriptionVisibility()
        {
            // Answers from the label's Visibility, not from a stored flag.
            return (lblDescr.Visibility == Visibility.Visible);
        }
    }
}
