/*
 * A user control that hosts the channel memory grid dgvChMem and the buttons that drive it. The
 * first time the control goes from hidden to visible, it copies Device and RfRx into the grid and
 * starts a channel memory read, so both must be assigned before then. While subscribed, RfRx
 * activity disables the buttons, and read done, write done or failure re-enables them, each event
 * being moved onto the UI thread first. The Modify toggle switches the grid between read-only and
 * editable and shows or hides the file, range and device buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MRK920;
using Wpf_SelvaVio.Frequency_Tool;


namespace Wpf_SelvaVio.MRK920 {
	/// <summary>
	/// Interaktionslogik für DeviceFreqTableCtrl.xaml
	/// </summary>
	public partial class DeviceFreqTableCtrl : UserControl {
		#region Constants
		private const int ROW_FIRST_CH = 2;
		private const int COL_FIRST_CH = 2;

		private const int ROW_GR_NAME = 0;
		private const int ROW_GR_DESCR = 1;
		
		private const int COL_CH_NAME = 0;
		private const int COL_CH_EXP = 1;
		#endregion

		#region Attributes
		public SeldeVo.MRK920.MRK920 Device;
		public Rx RfRx;
		
		/// <summary>
		/// Limits InitializeWindow to the first Loaded, while AttachEvents runs on every Loaded
		/// because Unloaded removes the subscriptions.
		/// </summary>
		private bool _firstTimeLoaded = false;
		/// <summary>
		/// Set once the first channel memory read has been started, so later visibility changes do
		/// not start another one.
		/// </summary>
		private bool _firstTimeRead = false; 
		#endregion

		public DeviceFreqTableCtrl() {
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			AttachEvents();

			if (!_firstTimeLoaded) {
				InitializeWindow();
				_firstTimeLoaded = true;
			}
		}

		/// <summary>
		/// Removes both the grid's subscriptions and this control's own, undoing what Loaded
		/// attached.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
			dgvChMem.DetachEvents();

			DetachEvents();
		}

		private void InitializeWindow() {}

		private void DeInitializeWindow() {}
		
		#region Events and Delegates
		public void AttachEvents() {
			// Does nothing when RfRx is null, so RfRx has to be assigned before the control loads
			// for the buttons to follow device activity.
			if (RfRx != null) {
				RfRx.RdDone += OnProc_RdDone;
				RfRx.WrDone += OnProc_WrDone;
				((Processor)RfRx).Activity += OnProc_Activity;
				RfRx.Failed += OnProc_Failed;
			}
		}

		/// <summary>
		/// Removes the same handlers AttachEvents added, so it has to see the same RfRx instance to
		/// unsubscribe them.
		/// </summary>
		public void DetachEvents() {
			if (RfRx != null) {
				RfRx.RdDone -= OnProc_RdDone;
				RfRx.WrDone -= OnProc_WrDone;
				((Processor)RfRx).Activity -= OnProc_Activity;
				RfRx.Failed -= OnProc_Failed;
			}
		}

		private void OnProc_RdDone(object sender, ActivityDoneEventArgs e) {
			// RfRx may raise events on another thread, and button state may only be changed on the
			// UI thread. Off that thread, the handler queues a call to itself on the Dispatcher,
			// and the else branch then runs there.
			if (!Dispatcher.CheckAccess()) {
				Dispatcher.BeginInvoke((Action)(() => {
					OnProc_RdDone(sender, e);
				}));
			} else {
				EnableCtrls(true);
			}
		}
		private void OnProc_WrDone(object sender, ActivityDoneEventArgs e) {
			if (!Dispatcher.CheckAccess()) {
				Dispatcher.BeginInvoke((Action)(() => {
					OnProc_WrDone(sender, e);
				}));
			} else {
				EnableCtrls(true);
			}
		}
		/// <summary>
		/// Any reported activity disables the buttons until RdDone, WrDone or Failed enables them
		/// again.
		/// </summary>
		private void OnProc_Activity(object sender, ActivityEventArgs e) {
			if (!Dispatcher.CheckAccess()) {
				Dispatcher.BeginInvoke((Action)(() => {
					OnProc_Activity(sender, e);
				}));
			} else {
				EnableCtrls(false);
			}
		}
		private void OnProc_Failed(object sender, EventArgs e) {
			if (!Dispatcher.CheckAccess()) {
				Dispatcher.BeginInvoke((Action)(() => {
					OnProc_Failed(sender, e);
				}));
			} else {
				EnableCtrls(true);
			}
		}
		#endregion

		public void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			try {
				// Teardown is skipped when an earlier handler has already cancelled the close.
				if (!e.Cancel) {
					DeInitializeWindow();
				}
			} catch (Exception ex) {
				Log.WriteStringToLog(ex, "MainWindow_Closing");
			}
		}

		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			try {
				// Acts only on a hidden-to-visible change and only until a read has started. For
				// example, shown, hidden and shown again starts a single read.
				if (((bool)e.OldValue == false) && ((bool)e.NewValue == true) && (!_firstTimeRead)) {
					dgvChMem.Device = this.Device;
					dgvChMem.RfRx = this.RfRx;
					dgvChMem.StartReadingChMem(FreqTableDataGrid.ChMemOpStatus.WaitRdOperation);

					// Set after the start call, so if StartReadingChMem throws, the flag stays
					// false and the next show tries again.
					_firstTimeRead = true;
				}
			} catch (Exception ex) {
				Log.WriteStringToLog(ex, "UserControl_IsVisibleChanged");
			}
		}

		private void m_btnModify_Click(object sender, RoutedEventArgs e) {
			// Reads IsChecked.Value, so the toggle must be checked or unchecked, not null.
			if (m_btnModify.IsChecked.Value) {
				this.dgvChMem.IsReadOnly = false;
				this.m_btnReadFile.Visibility = System.Windows.Visibility.Visible;
				this.m_btnWriteFile.Visibility = System.Windows.Visibility.Visible;
				this.m_btnHideRange.Visibility = System.Windows.Visibility.Visible;

				// The device buttons are only touched when a Device is set. Without one, they keep
				// whatever visibility they already had.
				if (Device != null) {
					this.m_btnReadDevice.Visibility = System.Windows.Visibility.Visible;
					this.m_btnWriteDevice.Visibility = System.Windows.Visibility.Visible;
				}
			} else {
				this.dgvChMem.IsReadOnly = true;
				this.m_btnReadFile.Visibility = System.Windows.Visibility.Collapsed;
				this.m_btnWriteFile.Visibility = System.Windows.Visibility.Collapsed;
				this.m_btnHideRange.Visibility = System.Windows.Visibility.Collapsed;

				if (Device != null) {
					this.m_btnReadDevice.Visibility = System.Windows.Visibility.Collapsed;
					this.m_btnWriteDevice.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Enable always applies to the file and range buttons, and to the device buttons only when
		/// Device is set, the same condition m_btnModify_Click uses.
		/// </summary>
		private void EnableCtrls(bool Enable) {
			this.m_btnReadFile.IsEnabled = Enable;
			this.m_btnWriteFile.IsEnabled = Enable;
			this.m_btnHideRange.IsEnabled = Enable;

			if (Device != null) {
				this.m_btnReadDevice.IsEnabled = Enable;
				this.m_btnWriteDevice.IsEnabled = Enable;
			}
		}
		
		private void m_btnReadFile_Click(object sender, RoutedEventArgs e) {
			dgvChMem.ChMemReadFromFile();
		}

		private void m_btnWriteFile_Click(object sender, RoutedEventArgs e) {
			dgvChMem.ChMemWriteToFile();
		}

		private void m_btnReadDevice_Click(object sender, RoutedEventArgs e) {
			dgvChMem.ChMemReadFromDevice();
		}
		private void m_btnWriteDevice_Click(object sender, RoutedEventArgs e) {
			// Writing to the device needs a Yes in the confirmation box, and any other answer
			// leaves the device unchanged.
			if (MessageBox.Show("Do you want to modify the values saved in the device?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
				dgvChMem.ChMemWriteToDevice();
			}
		}

		private void m_btnHideRange_Click(object sender, RoutedEventArgs e) {
			dgvChMem.GridHideRange();
		}
	}
}
