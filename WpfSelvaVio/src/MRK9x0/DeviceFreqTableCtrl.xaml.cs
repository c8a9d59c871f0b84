/*
 * Hosts a channel-memory grid (dgvChMem) and its toolbar for an MRK9x0 device that is assigned
 * through the public Device field. Loaded subscribes to the device's main processor events and
 * Unloaded removes them, so the handlers are hooked only while the control is in the tree. Each
 * time the control becomes visible, the grid gets Device and starts a read. Processor activity
 * disables the transfer buttons, and a finished read, write or failure enables them again. The
 * Modify toggle makes the grid editable and shows the editing buttons; each other toolbar click
 * forwards to one grid operation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using SeldeVo.MRK9x0;
using Wpf_SelvaVio.Frequency_Tool;


namespace Wpf_SelvaVio.MRK9x0
{
    public partial class DeviceFreqTableCtrl : UserControl
    {
        /// <summary>
        /// May be null; event wiring, Modify and EnableCtrls skip their device-related work when it
        /// is.
        /// </summary>
        public SeldeVo.MRK9x0.MRK9x0 Device;
        /// <summary>
        /// Fixed grid layout indexes: rows 0 and 1 hold the group name and description, and columns
        /// 0 and 1 hold the channel name and COL_CH_EXP, so channel cells start at row 2, column 2.
        /// </summary>
        private const int ROW_FIRST_CH = 2;
        private const int COL_FIRST_CH = 2;
        private const int ROW_GR_NAME = 0;
        private const int ROW_GR_DESCR = 1;
        private const int COL_CH_NAME = 0;
        private const int COL_CH_EXP = 1;

        /// <summary>
        /// Loaded can fire more than once for the same control, so this flag limits
        /// InitializeWindow to the first time.
        /// </summary>
        bool _firstTimeLoaded = false;
        public DeviceFreqTableCtrl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Events are attached on every Loaded because Unloaded detaches them, which keeps one
            // subscription per load.
            AttachEvents();
            if (!_firstTimeLoaded)
            {
                InitializeWindow();
                _firstTimeLoaded = true;
            }
        }

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            dgvChMem.DetachEvents();
            DetachEvents();
        }

        #region Initialization/DeInitialization functions
        private void InitializeWindow()
        {
        }

        private void DeInitializeWindow()
        {
        }
        #endregion

        #region ToolsWindow events
        public void AttachEvents()
        {
            if (Device != null)
            {
                // The cast requires MainProcessor to be an FSProc; any other type throws
                // InvalidCastException here.
                FSProc proc = (FSProc)Device.MainProcessor;
                proc.RdDone += new SeldeVo.ActivityDoneEventHandler(OnProc_RdDone);
                proc.WrDone += new SeldeVo.ActivityDoneEventHandler(OnProc_WrDone);
                proc.Activity += new SeldeVo.ActivityEventHandler(OnProc_Activity);
                proc.Failed += new EventHandler(OnProc_Failed);
            }
        }

        public void DetachEvents()
        {
            if (Device != null)
            {
                FSProc proc = (FSProc)Device.MainProcessor;
                // Removing by method group works because delegate equality compares target and
                // method, so it matches the delegates added in AttachEvents.
                proc.RdDone -= OnProc_RdDone;
                proc.WrDone -= OnProc_WrDone;
                proc.Activity -= OnProc_Activity;
                proc.Failed -= OnProc_Failed;
            }
        }
        #endregion
        

        #region Events
        void OnProc_RdDone(object sender, SeldeVo.ActivityDoneEventArgs e)
        {
            // Processor events may arrive on a worker thread; the handler re-posts itself to the
            // UI thread asynchronously and returns, and the posted call then passes CheckAccess
            // and updates the buttons.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnProc_RdDone(sender, e);
                }));
                return;
            }
            // A finished read re-enables the buttons that OnProc_Activity disabled.
            EnableCtrls(true);
        }

        void OnProc_WrDone(object sender, SeldeVo.ActivityDoneEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnProc_WrDone(sender, e);
                }));
                return;
            }
            EnableCtrls(true);
        }

        void OnProc_Activity(object sender, SeldeVo.ActivityEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnProc_Activity(sender, e);
                }));
                return;
            }
            // Any reported activity disables the transfer buttons, so no new file or device
            // operation can start while one is running.
            EnableCtrls(false);
        }

        void OnProc_Failed(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnProc_Failed(sender, e);
                }));
                return;
            }
            // A failure also re-enables the buttons, so the toolbar is not left disabled after an
            // aborted transfer.
            EnableCtrls(true);
        }

        public void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Deinitializes only if no earlier Closing handler cancelled the close; exceptions
                // are logged so they do not escape into the window's Closing event.
                if (!e.Cancel)
                {
                    DeInitializeWindow();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Acts only on a hidden-to-visible change, so each time the control is shown, the
                // grid gets the current Device and starts a fresh channel-memory read.
                if (!(bool)e.OldValue && (bool)e.NewValue)
                {
                    dgvChMem.Device = this.Device;
                    dgvChMem.StartReadingChMem(FreqTableDataGrid.ChMemOpStatus.WaitRdOperation);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        private void m_btnModify_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked.Value throws if the toggle is ever in its indeterminate (null) state.
            if (m_btnModify.IsChecked.Value)
            {
                dgvChMem.IsReadOnly = false;
                m_btnReadFile.Visibility = System.Windows.Visibility.Visible;
                m_btnWriteFile.Visibility = System.Windows.Visibility.Visible;
                m_btnHideRange.Visibility = System.Windows.Visibility.Visible;
                m_btnLock.Visibility = System.Windows.Visibility.Visible;
                m_btnHide.Visibility = System.Windows.Visibility.Visible;
                if (Device!=null)
                {
                    m_btnReadDevice.Visibility= System.Windows.Visibility.Visible;
                    m_btnWriteDevice.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                dgvChMem.IsReadOnly = true;
                // Hidden keeps the buttons' layout space, unlike Collapsed, so the toolbar does
                // not shift when editing is turned off.
                m_btnReadFile.Visibility= System.Windows.Visibility.Hidden;
                m_btnWriteFile.Visibility = System.Windows.Visibility.Hidden;
                m_btnHideRange.Visibility = System.Windows.Visibility.Hidden;
                m_btnLock.Visibility = System.Windows.Visibility.Hidden;
                m_btnHide.Visibility = System.Windows.Visibility.Hidden;
                if (Device != null)
                {
                    m_btnReadDevice.Visibility = System.Windows.Visibility.Hidden;
                    m_btnWriteDevice.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// m_btnLock and m_btnHide are not changed here, so they stay usable during a transfer.
        /// </summary>
        private void EnableCtrls(bool Enable)
        {
            m_btnReadFile.IsEnabled = Enable;
            m_btnWriteFile.IsEnabled = Enable;
            m_btnHideRange.IsEnabled = Enable;
            if (Device != null)
            {
                m_btnReadDevice.IsEnabled = Enable;
                m_btnWriteDevice.IsEnabled = Enable;
            }
        }
        #endregion events

        #region Channel Memory Operations (ToolBar) handlers

        private void m_btnReadFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dgvChMem.ChMemReadFromFile();
        }

        private void m_btnWriteFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dgvChMem.ChMemWriteToFile();
        }

        private void m_btnReadDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dgvChMem.ChMemReadFromDevice();
        }

        private void m_btnWriteDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The device is written only after a Yes in the confirmation box; No leaves it
            // untouched.
            if (MessageBox.Show("Do you want to modify the values saved in the device?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                dgvChMem.ChMemWriteToDevice();
            }
        }

        private void m_btnHideRange_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dgvChMem.GridHideRange();
        }

        private void m_btnLock_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Lock and Hide share one grid call: Lock passes null and true, and Hide passes true
            // and null.
            dgvChMem.GridFreeSelectedCells(null, true);
        }

        private void m_btnHide_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dgvChMem.GridFreeSelectedCells(true, null);
        }

        #endregion Channel Memory Operations (ToolBar) handlers


    }
}
