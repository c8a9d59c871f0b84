/*
 * Hosts a channel-memory grid (dgvChMem) and forwards each toolbar button to one of the grid's
 * methods. A toggle switches between a read-only selection mode and an edit mode that shows the
 * device, lock and hide buttons. The devices shown in the grid come from a search dialog, and the
 * grid reloads whenever that list changes. On load the grid is filled with all tunable devices,
 * and on unload it is reset.
 */
namespace Wpf_SelvaVio.Frequency_Tool
{
    #region Using
    using MahApps.Metro.Controls;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using SeldeVo;
    using Wpf_SelvaVio.Plugin;
    using Wpf_SelvaVio.Tools;
    #endregion

    public partial class FreqSelectionTableCtrl : UserControl
    {
        #region Defines
        const int ROW_FIRST_CH = 3;
        const int COL_FIRST_CH = 0;

        const int ROW_GR_SEL = 0;
        const int ROW_GR_NAME = 1;
        const int ROW_GR_DESCR = 2;

        const int COL_CH_NAME = 0;
        const int COL_CH_EXP = 1;
        #endregion

        #region Properites
        List<WDevice.Device> _searchingDevices;
        public List<WDevice.Device> SearchingDevices
        {
            get => _searchingDevices; set
            {
                _searchingDevices = value;
            }
        }
        public List<WDevice> SelectedDevices { get; set; }
        #endregion
        /// <summary>
        /// Stored on the grid rather than in this control, so setting it here also sets the owner
        /// that the search dialog uses.
        /// </summary>
        public Window ParentWnd { get => dgvChMem.ParentWnd; set => dgvChMem.ParentWnd = value; }

        public FreqSelectionTableCtrl()
        {
            InitializeComponent();
            _searchingDevices = null;
            dgvChMem.ChTableInit(63);
            // The control starts in selection mode, with a read-only grid and the edit-only
            // buttons hidden.
            SetModify(false);
        }
        private void m_btnModify_Click(object sender, RoutedEventArgs e)
        {
            SetModify(m_btnModify.IsOn);
        }
        /// <summary>
        /// The dialog starts with the current device list, and the list is replaced only if the
        /// dialog is confirmed.
        /// </summary>
        private void btnFindDevices_Click(object sender, EventArgs e)
        {
            var searchingDLG = new DeviceSearchWnd()
            {
                AllowedDevices = PluginMgr.GetTunableDevices(),
                FilteredDevices = PluginMgr.GetOnlineDevices(),
                Owner = Window.GetWindow(this),
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            searchingDLG.SelectedDevices = _searchingDevices;
            // This replaces the owner set in the initializer, so the dialog centers on the grid's
            // ParentWnd instead of the window that holds this control.
            searchingDLG.Owner = dgvChMem.ParentWnd;
            // ShowDialog returns a nullable bool, and .Value reads it directly. A cancelled dialog
            // leaves the list and the grid as they were.
            if (searchingDLG.ShowDialog().Value)
            {
                _searchingDevices = searchingDLG.SelectedDevices;
                // Unlike the load handler, this passes null as the second argument instead of
                // SelectedDevices.
                dgvChMem.ReloadDevices(_searchingDevices, null);
            }
        }

        /// <summary>
        /// The file buttons and the hide-range button are collapsed in both modes. Only edit mode
        /// makes the grid writable and shows the lock, hide and device read/write buttons.
        /// </summary>
        void SetModify(bool EnModify)
        {
            if (EnModify)
            {
                dgvChMem.IsReadOnly = false;
                m_btnReadFile.Visibility = Visibility.Collapsed;
                m_btnWriteFile.Visibility = Visibility.Collapsed;
                m_btnHideRange.Visibility = Visibility.Collapsed;
                m_btnLock.Visibility = Visibility.Visible;
                m_btnHide.Visibility = Visibility.Visible;
                m_btnReadDevice.Visibility = Visibility.Visible;
                m_btnWriteDevice.Visibility = Visibility.Visible;
                m_btnModify.Content = "Edit Mode";
            }
            else
            {
                dgvChMem.IsReadOnly = true;
                m_btnReadFile.Visibility = Visibility.Collapsed;
                m_btnWriteFile.Visibility = Visibility.Collapsed;
                m_btnHideRange.Visibility = Visibility.Collapsed;
                m_btnLock.Visibility = Visibility.Collapsed;
                m_btnHide.Visibility = Visibility.Collapsed;
                m_btnReadDevice.Visibility = Visibility.Collapsed;
                m_btnWriteDevice.Visibility = Visibility.Collapsed;
                m_btnModify.Content = "Selection Mode";
            }
            // Tooltips are refreshed after every mode change, in either direction.
            dgvChMem.RefreshTooltips(null);
        }
        private void m_btnReadFile_Click(object sender, RoutedEventArgs e)
        {
            dgvChMem.ChMemReadFromFile();
        }

        private void m_btnWriteFile_Click(object sender, RoutedEventArgs e)
        {
            dgvChMem.ChMemWriteToFile();
        }

        private void m_btnReadDevice_Click(object sender, RoutedEventArgs e)
        {
            dgvChMem.ChMemReadFromDevice();
        }
        private void m_btnLock_Click(object sender, RoutedEventArgs e)
        {
            // Lock passes only the second argument and leaves the first null. Hide does the
            // reverse.
            dgvChMem.GridFreeSelectedCells(null, true);
        }

        private void m_btnHide_Click(object sender, RoutedEventArgs e)
        {
            dgvChMem.GridFreeSelectedCells(true, null);
        }

        private void m_btnWriteDevice_Click(object sender, RoutedEventArgs e)
        {
            // Writing to the device happens only after the user answers Yes. Answering No leaves
            // the device unchanged.
            if (MessageBox.Show("Do you want to modify the values saved in the device?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                dgvChMem.ChMemWriteToDevice();
            }
        }

        private void m_btnHideRange_Click(object sender, RoutedEventArgs e)
        {
            dgvChMem.GridHideRange();
        }

        /// <summary>
        /// Passes all arguments straight to the grid. By default the loaded channels come in hidden
        /// and locked, and the source is upgraded.
        /// </summary>
        public void LoadIntermListSolution(ChMem chMem, bool UpgradeSource = true, bool Hidden = true, bool Locked = true, int? FreqHzAdd = null)
        {
            dgvChMem.LoadIntermListSolution(chMem, UpgradeSource, Hidden, Locked, FreqHzAdd);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears the grid's state each time the control leaves the visual tree.
            dgvChMem.ResetAll();
        }

        private void UserControl_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load replaces any earlier search result with every tunable device. The grid
            // then reloads those devices together with SelectedDevices.
            _searchingDevices = PluginMgr.GetTunableDevices();
            dgvChMem.ReloadDevices(_searchingDevices, SelectedDevices);
        }
    }
}
