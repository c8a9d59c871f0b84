/*
 * Handles the main window's menus and toolbar: loading, saving and resetting shows, opening the
 * tool windows, the modify lock with its encrypted password file, and the discovery column. The
 * modal tools (upgrade, loader, config load and save) set _AvoidDiscovery before ShowDialog and
 * clear it afterwards. The scan, frequency table and intermodulation windows are modeless, each
 * held in one field: a second request only focuses the open window, and its Closed handler copies
 * its settings back into main-window fields and nulls the field so the next instance starts from
 * them. Loading a show runs NewShow, then LoadShowSettings, then reconnects the devices.
 */
using Abt.Controls.SciChart.Model.DataSeries;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Norberio.Common;
using SeldeVo;
using Wpf_SelvaVio.Frequency_Tool;
using Wpf_SelvaVio.Intermodulation;
using Wpf_SelvaVio.Plugin;
using Path = System.IO.Path;
using Control = System.Windows.FrameworkElement;
using System.Runtime.CompilerServices;
using Log = Wpf_SelvaVio.Log;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Microsoft.Win32;
using System.Windows.Interop;
using Microsoft.Extensions.Logging;
using System.Security.Policy;
using System.Reflection;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ReactiveWindow<ViewModels.MainWindowViewModel>, INotifyPropertyChanged
	{
		/// <summary>
		/// Because this is async void, every failure must be caught inside it. If devices are
		/// connected and the user does not answer Yes, it returns before anything changes;
		/// otherwise the devices are removed from the active set and the method waits
		/// NET_IF_STARTUP_CHECK_TIMEOUT_MS before loading.
		/// </summary>
		private async void LoadShow(string fname)
		{
			if (DevicesManager.Instance.DevicesConnectedCount > 0)
			{
				if (System.Windows.MessageBox.Show("One or more devices are still active.\nLoad a new show anyway?", "Warning",
					MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
					return;

                try
                {
                    DevicesManager.Instance.RemoveAllFromActive();
                    await Task.Delay(NET_IF_STARTUP_CHECK_TIMEOUT_MS);
                }
                catch (Exception e)
                {
                    // A failure while removing devices is only logged, and the load goes ahead
                    // anyway.
                    Log.WriteStringToLog(e, "LoadShow");
                }
            }

            try
            {
                // The current show is cleared before reading the file, so if LoadShowSettings
                // fails the window is left with an empty show and no remembered path.
                this.NewShow();

                // Only a successful load records the path, adds it to the recent files and saves
                // the user settings.
                if (LoadShowSettings(fname))
                {
                    UserSettings.Instance._LastOpenedShowPath = fname;
                    UserSettings.Instance.RecentFiles.AddFile(fname);
                    UserSettings.Instance.Save();
                }

                // NewShow already set this before the load, and it is set again after
                // LoadShowSettings has run.
                _DevicePortToAvoid = GetFixedPort();

                this.ControlSavedConnectionsSettings();

                // This is awaited, so the composite parent registration below runs only after
                // ConnectAll has finished.
                await DevicesManager.Instance.ConnectAll(true, true);

                DevicesManager.Instance.AssureAllActiveCompositeParentDevicesAreRegistered();
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "LoadShow");
            }
        }

        #region File menu
        /// <summary>
        /// Cancelling the dialog does nothing. The path is remembered only when SaveShowSettings
        /// returns true, and unlike LoadShow it is not added to the recent files and the user
        /// settings are not saved.
        /// </summary>
        private void Menu_SaveAsScene_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "Norberio show file (*.wshow)|*.wshow";

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (SaveShowSettings(sfd.FileName))
                {
                    UserSettings.Instance._LastOpenedShowPath = sfd.FileName;
                }
            }
        }
        /// <summary>
        /// With no remembered path this behaves as Save As. Otherwise it overwrites the remembered
        /// file, ignores SaveShowSettings' result, and logs, traces and breaks on an exception.
        /// </summary>
        private void Menu_SaveScene_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(UserSettings.Instance._LastOpenedShowPath))
            {
                Menu_SaveAsScene_Click(sender, e);
                return;
            }

            try
            {
                SaveShowSettings(UserSettings.Instance._LastOpenedShowPath);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Menu_SaveScene_Click");
                Norberio.Common.Log.TraceException(ex);
                ExceptionHandler.Break();
            }
        }
        #endregion
        #region Config menu
        private void Menu_UpgradeTool(object sender, RoutedEventArgs e)
        {
            // This stays true while the modal upgrade window is open.
            _AvoidDiscovery = true;
            Wpf_SelvaVio.Upgrade_Tool.UpgradeMainWnd wndUpgrade = null;
            try
            {
                wndUpgrade = new Wpf_SelvaVio.Upgrade_Tool.UpgradeMainWnd();
                wndUpgrade.Owner = this;
                wndUpgrade.Settings = _settings;

                wndUpgrade.ShowDialog();

                // The returned task is not awaited, so control moves straight on to clearing
                // _AvoidDiscovery.
                DevicesManager.Instance.ConnectAll(true, false);
            }
            catch (Exception ea)
            {
                // The nested try makes sure that a failure while closing the upgrade window still
                // leads to the error box and to the flag reset below.
                try
                {
                    Log.WriteStringToLog(ea, "Menu_UpgradeTool");
                    if (wndUpgrade != null && wndUpgrade.Visibility == Visibility.Visible)
                    {
                        wndUpgrade.Close();
                    }
                }
                catch (Exception eb)
                {
                    Log.WriteStringToLog(eb, "Menu_UpgradeTool");
                }

                System.Windows.MessageBox.Show("Error On Upgrade Tool", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Because the catch swallows the exception, this reset runs after both success and
            // failure.
            _AvoidDiscovery = false;
        }
        #endregion
        #region Tool Menu
        public void ControlToolPluginMenu(Object Plugin)
        {
        }
        #endregion
        #region button events
        private void Menu_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
		/// <summary>
		/// This is a modal loader. Discovery is held off and the toolbar button stays checked until
		/// ShowDialog returns.
		/// </summary>
		private void ShowLoadFreqWindow()
		{
			_AvoidDiscovery = true;
            Wpf_SelvaVio.Wdf_Loader_Tool.WdfMainWnd frmLoaderMainWnd = new Wpf_SelvaVio.Wdf_Loader_Tool.WdfMainWnd();
			frmLoaderMainWnd.Settings = _settings;
			frmLoaderMainWnd.Owner = this;
			// 'Change the button check status 
			btnLoadFreq.IsChecked = true;
			frmLoaderMainWnd.ShowDialog();
			_AvoidDiscovery = false;
			// 'Change the button check status 
			btnLoadFreq.IsChecked = false;
		}
		/// <summary>
		/// This follows the same modal pattern as ShowLoadFreqWindow, for loading a configuration.
		/// </summary>
		private void ShowLoadSettingsWindow()
		{
			_AvoidDiscovery = true;
            Wpf_SelvaVio.Config_Tool.ConfigLoadMainWnd frmLoadConfigMainWnd = new Wpf_SelvaVio.Config_Tool.ConfigLoadMainWnd();
			frmLoadConfigMainWnd.Settings = _settings;
			frmLoadConfigMainWnd.Owner = this;
			// 'Change the button check status 
			btnLoadSettings.IsChecked = true;
			frmLoadConfigMainWnd.ShowDialog();
			// 'Change the button check status 
			btnLoadSettings.IsChecked = false;
			_AvoidDiscovery = false;
		}

        /// <summary>
        /// This follows the same modal pattern, for saving a configuration.
        /// </summary>
        private void ShowSaveSettingsWindow()
		{
            _AvoidDiscovery = true;
			Wpf_SelvaVio.Config_Tool.ConfigSaveMainWnd frmSaveConfigMainWnd = new Wpf_SelvaVio.Config_Tool.ConfigSaveMainWnd();
			frmSaveConfigMainWnd.Settings = _settings;
			frmSaveConfigMainWnd.Owner = this;
			// 'Change the button check status 
			btnSaveSettings.IsChecked = true;
			frmSaveConfigMainWnd.ShowDialog();
			// 'Change the button check status 
			btnSaveSettings.IsChecked = false;
            _AvoidDiscovery = false;
        }
		#endregion

		#region Private Functions
		/// <summary>
		/// The flag is stored in ParamChange and pushed to each device group in _DeviceMap. For a
		/// group whose "MainList" is non-empty, the namespace of the first element's type selects
		/// the plugin device, and only that first element is passed to SetEnableModifyParam.
		/// </summary>
		private void EnableModify(bool EnableModify)
		{
			try
			{
				ParamChange = EnableModify;
				foreach (var item in _DeviceMap)
				{
                    var Devmap = item.Value["MainList"];
					if (Devmap != null)
					{
						if (Devmap.Count() > 0)
						{
							// Because Dev is dynamic, SetEnableModifyParam is bound at run time. A
							// device without that method throws a RuntimeBinderException, which
							// the catch below handles.
							dynamic Dev = PluginMgr.GetDevice(Devmap[0].GetType().Namespace);
							if (Dev != null)
							{
								Dev.SetEnableModifyParam(Devmap[0], ParamChange);
							}
						}
					}
				}
				// The tooltip names the action the next click would perform: "Unlock" when
				// modifying is off, "Lock" when it is on.
				if (!ParamChange)
				{
					LockItem.ToolTip = "Unlock";
				}
				else
				{
					LockItem.ToolTip = "Lock";
				}
			}
			catch (Exception e)
			{
				Log.WriteStringToLog(e, "EnableModify");
				Norberio.Common.Log.TraceException(e);
				ExceptionHandler.Break();
			}
		}
		private void LockItem_Click(object sender, RoutedEventArgs e)
		{
			// The lock state toggles only when the dialog returns true and the entered password
			// equals _PWd by an exact, case-sensitive string comparison.
			PasswordWnd wnd = new PasswordWnd(ParamChange);
			wnd.Owner = this;
			if ((bool)wnd.ShowDialog() && wnd.Pwd == _PWd)
				EnableModify(!ParamChange);
		}
		//Encrypt using AES
		public byte[] Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
		{
			// Key and IV both come from one PBKDF2 stream over passwordBytes, using a fixed salt
			// and 1000 iterations: the first 32 bytes become the key and the next 16 the IV.
			// Decrypt repeats the same sequence, so the same passwordBytes give the same key and
			// IV. With CBC and the default PKCS7 padding the output is the input rounded up to the
			// next multiple of 16, for example 5 bytes give 16 and 16 bytes give 32.
			byte[] encryptedBytes = null;
			// 'Set your salt here, change it to meet your flavor: 
			// 'The salt bytes must be at least 8 bytes. 
			var saltBytes = new byte[]{0,0,0,0,0,0,0,0};
			using (var ms = new MemoryStream())
			{
				using (var AES = new RijndaelManaged())
				{
					AES.KeySize = 256;
					AES.BlockSize = 128;
					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					AES.Key = key.GetBytes(AES.KeySize / 8);
					AES.IV = key.GetBytes(AES.BlockSize / 8);
					AES.Mode = CipherMode.CBC;
					using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
						// Closing writes the final padded block into ms. ToArray still works after
						// the MemoryStream has been closed with it.
						cs.Close();
					}
					encryptedBytes = ms.ToArray();
				}
			}
			return encryptedBytes;
		}
		//Decrypt
		public byte[] Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
		{
			byte[] decryptedBytes = null;
			// 'Set your salt here, change it to meet your flavor: 
			// 'The salt bytes must be at least 8 bytes. 
			var saltBytes = new byte[]{0,0,0,0,0,0,0,0};
			// This mirrors Encrypt with the same salt, iterations and derivation order. A wrong
			// key or damaged data normally throws a CryptographicException when the stream is
			// closed, and that exception goes to the caller.
			using (var ms = new MemoryStream())
			{
				using (var AES = new RijndaelManaged())
				{
					AES.KeySize = 256;
					AES.BlockSize = 128;
					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					AES.Key = key.GetBytes(AES.KeySize / 8);
					AES.IV = key.GetBytes(AES.BlockSize / 8);
					AES.Mode = CipherMode.CBC;
					using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
						// Closing flushes the last block and strips the padding, so ms holds
						// exactly the original plaintext.
						cs.Close();
					}
					decryptedBytes = ms.ToArray();
				}
			}
			return decryptedBytes;
		}
		// 'Write Encrypted Secure Password 
		public void WritePwdFile(string Path)
		{
			try
			{
				// This string is UTF-8 encoded and reduced to 32 bytes with SHA-256, and the hash
				// is what Encrypt uses as its password. ReadPwdFile must derive the same bytes.
				string passwordKey = "PASSWORD_FILE_KEY_PLACEHOLDER"; // 'key for decrypt cfg file
                byte[] Pwdbytes = Encoding.UTF8.GetBytes(_PWd);
                byte[] passwordBytes = Encoding.UTF8.GetBytes(passwordKey);
                // 'the first 2 bytes hold the password length
                byte[] b2bytes = new byte[Pwdbytes.Count() + 2];
                // This is the high byte of the length. For example, a length of 300 is stored as
                // 0x01, 0x2C, and lengths above 65535 lose their upper bits.
                b2bytes[0] = (byte)(_PWd.Length >> 8);
                b2bytes[1] = (byte)(_PWd.Length & 0xFF);
                for (var i = 0; i < Pwdbytes.Count(); i++)
				{
                    b2bytes[i + 2] = Pwdbytes[i];
                }
                passwordBytes = new SHA256Managed().ComputeHash(passwordBytes); // 'Hash converte 32 Byte
                var encryptBytes = Encrypt(b2bytes, passwordBytes);
                if (File.Exists(Path))
                    File.Delete(Path);
                File.WriteAllBytes(Path, encryptBytes);
			}
			catch (Exception e)
			{
				Log.WriteStringToLog(e, "WritePwdFile");
				ExceptionHandler.Handle(e, true);
			}
		}
		// 'Read Encrypted Secure Password
		public void ReadPwdFile(string Path)
		{
			try{
				// If the file is missing, _PWd keeps its current value.
				if (File.Exists(Path))
				{
					string passwordKey = "PASSWORD_FILE_KEY_PLACEHOLDER"; // 'key for decrypt cfg file
                    // Despite its name, passwordBytes holds the encrypted file contents. keyBytes
                    // is the SHA-256 of the key string, as in WritePwdFile.
                    byte[] passwordBytes = File.ReadAllBytes(Path);
					var keyBytes = System.Text.Encoding.UTF8.GetBytes(passwordKey);
					keyBytes = new SHA256Managed().ComputeHash(keyBytes);
					var encryptBytes = Decrypt(passwordBytes, keyBytes);
					string strPwd = "";
					if (encryptBytes != null)
					{
						// This rebuilds the big-endian length, for example 0x01, 0x2C gives 1 << 8
						// = 256, plus 44 = 300.
						int Length;
						Length = encryptBytes[0];
						Length<<=8;
						Length += encryptBytes[1];
						// The loop reads Length bytes after the two header bytes. If the decrypted
						// data is shorter, the index goes out of range and the exception is
						// handled in the catch.
						for (var i = 0;i < Length;i++)
						{
							// Only printable ASCII from 0x20 to 0x7E is kept, so other bytes such
							// as parts of multi-byte UTF-8 characters are dropped.
							if (encryptBytes[i + 2] > 0x1F && encryptBytes[i + 2]<0x7F)
							{
								strPwd += (char)encryptBytes[i + 2];
							}
						}
					}
					// An empty result keeps the existing password.
					if (strPwd.Length>0)
					{
						_PWd = strPwd;
                    }
				}
			}
			catch (Exception e){
				Log.WriteStringToLog(e, "ReadPwdFile");
				Norberio.Common.Log.TraceException(e);
				ExceptionHandler.Break();
			}
		}
		private void LockChangePwd_Click(object sender, RoutedEventArgs e)
		{
			// The new password replaces _PWd in memory only when the dialog returns true. Nothing
			// in this method writes it to the file.
			ChangePasswordWnd wnd = new ChangePasswordWnd(_PWd);
			wnd.Owner = this;
			if ((bool)wnd.ShowDialog())
			{
				_PWd = wnd.Pwd;
			}
		}
		#endregion

		#region Click on Assembly Informations
		private void AssemblyInfo_Click(object sender, RoutedEventArgs e)
		{
			var wnd = new AboutWnd();
			wnd.Owner = this;
			wnd.ShowDialog();
		}
		#endregion

		#region Reset Menu
		private void Menu_ResetAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Only a No answer stops the reset.
				if (System.Windows.MessageBox.Show("Current show will be reset and unsaved settings will be lost.\n" +
					"Do you want to continue?", "Warning",
					MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
					return;
				this.NewShow();
			}
			catch (Exception e1)
			{
				Log.WriteStringToLog(e1, "Menu_ResetAll_Click");
				Norberio.Common.Log.TraceException(e1);
				ExceptionHandler.Break();
			}
		}
		private void NewShow()
		{
			try
			{
				// Scenes are deleted from the last index down to 0, so each deletion leaves the
				// indices still to be deleted unchanged. For example, with three tabs the order is
				// 2, 1, 0.
				for (var i = m_MainTab.Items.Count - 1; i >= 0; i--)
				{
					DeleteScene(i, true);
				}
				// 'Change the title
				UserSettings.Instance._LastOpenedShowPath = "";
				SetTitleText("");

				_DevicePortToAvoid = GetFixedPort();

				// The show manager is resolved through Splat's service locator and marked as
				// having no show loaded.
				Splat.Locator.Current.GetService<IShowManager>().IsShowLoaded = false;
			}
			catch (Exception e)
			{
				Log.WriteStringToLog(e, "NewShow");
				Norberio.Common.Log.TraceException(e);
				ExceptionHandler.Break();
			}
		}
		#endregion

		#region Spectrum/Scan management
		/// <summary>
		/// An open scan window with a non-empty scan refreshes the _LastScanData cache as a side
		/// effect. Otherwise the cached scan is returned, which is null if no scan has ever been
		/// kept.
		/// </summary>
		public XyDataSeries<double,double> GetLastScan()
        {
			if (ScanMainWnd != null)
			{
				var actualScan = ScanMainWnd.GetActualScan();
				if(actualScan != null && actualScan.Count > 0)
					_LastScanData = actualScan;
			}
			return _LastScanData;
		}
		public void ShowScanWnd()
		{
			// Only one scan window exists at a time, and a second request only focuses it.
			if (ScanMainWnd == null)
			{
				// 'Change the button check status 
				btnScanFreq.IsChecked = true;
				// Show returns at once, so unlike the modal tools discovery is held off only while
				// the window is being built and shown.
				_AvoidDiscovery = true;
				try
				{
					ScanMainWnd = new Wpf_SelvaVio.Frequency_Tool.ScanMainWnd();
					// Saved series colours are applied only when there are some, so otherwise the
					// window keeps its own.
					if (UserSettings.Instance._DataSeriesColors != null)
						ScanMainWnd.DataSeriesColors = UserSettings.Instance._DataSeriesColors;

					// The Closed handler is attached before Show, so closing always copies the
					// window's state back and nulls the field.
					ScanMainWnd.Closed += ScanMainWnd_Closed;
					ScanMainWnd.SelRegion = ScanRegion;
					ScanMainWnd.Settings = _settings;
					ScanMainWnd.Owner = this;
					ScanMainWnd.Topmost = false;
					ScanMainWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					ScanMainWnd.Show();
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "ShowScanWnd");
					System.Windows.MessageBox.Show("Error On Scan Tool", "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				finally
				{
					_AvoidDiscovery = false;
				}
			}
			else
			{
				ScanMainWnd.Focus();
			}
		}
		private void Menu_FrequencyTool_Click(object sender, RoutedEventArgs e)
		{
			this.ShowScanWnd();
		}
		private void ScanMainWnd_Closed(object sender, EventArgs e)
		{
			try
			{
				// The sender is compared with the field, so a window that is no longer the current
				// one cannot clear it.
				if ((Wpf_SelvaVio.Frequency_Tool.ScanMainWnd)sender == ScanMainWnd)
				{
					// The region, colours and a non-empty scan are copied back before the field is
					// nulled, so GetLastScan and the next ShowScanWnd can still use them.
					ScanRegion = ScanMainWnd.SelRegion;
					UserSettings.Instance._DataSeriesColors = ScanMainWnd.DataSeriesColors;

					var actualScan = ScanMainWnd.GetActualScan();
					if (actualScan != null && actualScan.Count > 0)
						_LastScanData = actualScan;

					ScanMainWnd = null;
					// 'Change the button check status 
					btnScanFreq.IsChecked = false;
				}
			}
			catch (Exception e1)
			{
				Log.WriteStringToLog(e1, "ScanMainWnd_Closed");
				Norberio.Common.Log.TraceException(e1);
				ExceptionHandler.Break();
			}
			this.Focus();
		}
        #endregion
		#region Freq Editor/Intermodulation management
		private void ShowWdfEditorWindow()
		{
			// Only one editor window exists at a time. It is created with its Closed handler
			// attached and the toolbar button checked, or focused if it is already open.
			if (EditFreqTableWnd == null)
			{
				try
				{
					EditFreqTableWnd = new Wpf_SelvaVio.Frequency_Tool.FreqTableWnd();
					EditFreqTableWnd.Owner = this;
					EditFreqTableWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					EditFreqTableWnd.ShowInTaskbar = true;
					EditFreqTableWnd.Closed += EditFreqTableWnd_Closed;
					// 'Change the button check status 
					btnWdfEditor.IsChecked = true;
					EditFreqTableWnd.Show();
				}
				catch (Exception e)
				{
					Log.WriteStringToLog(e, "ShowWdfEditorWindow");
					System.Windows.MessageBox.Show("Error On Frequencies Calc Tool", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				EditFreqTableWnd.Focus();
			}
		}
		// 'Such as used before form referenced
		public void LoadIntermTableSolutions(ChMem chMem, bool UpgradeSource = true, bool Hidden = true, bool Locked = true, int? FreqHzAdd = null)
		{
			// This reuses the editor window, creating one if none is open. A new window gets the
			// solution list before Show, and an open one is focused first and then loaded. Unlike
			// ShowWdfEditorWindow, this path does not check the toolbar button or centre the
			// window.
			if (EditFreqTableWnd == null)
			{
				try
				{
					EditFreqTableWnd = new Wpf_SelvaVio.Frequency_Tool.FreqTableWnd();
                    EditFreqTableWnd.Owner = this;
                    EditFreqTableWnd.Closed += EditFreqTableWnd_Closed;
					EditFreqTableWnd.LoadIntermListSolution(chMem, UpgradeSource, Hidden, Locked, FreqHzAdd);
					EditFreqTableWnd.Show();
				}
				catch (Exception e)
				{
					Log.WriteStringToLog(e, "LoadIntermTableSolutions");
					System.Windows.MessageBox.Show("Error On Frequencies Calc Tool", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				EditFreqTableWnd.Focus();
				EditFreqTableWnd.LoadIntermListSolution(chMem, UpgradeSource, Hidden, Locked, FreqHzAdd);
			}
		}
		private void ShowCalcFreqWindow()
		{
			if (IntemodulationWnd == null)
			{
				try
				{
					IntemodulationWnd = new Wpf_SelvaVio.Intermodulation.IntermodulationMainWnd();

					IntemodulationWnd.Owner = this;
					IntemodulationWnd.ShowInTaskbar = true;
					IntemodulationWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

					// Geometry saved at the last close is restored. Width and height are applied
					// only when positive, and the column and row sizes only when their Value is
					// positive.
					if(_interModWindowWidth > 0)
						IntemodulationWnd.Width = _interModWindowWidth;
					if (_interModWindowHeight > 0)
						IntemodulationWnd.Height = _interModWindowHeight;
					if(_interModWindowLeftCol.Value > 0)
						IntemodulationWnd.ColLeft.Width = _interModWindowLeftCol;
					if (_interModWindowRowSettings.Value > 0)
						IntemodulationWnd.RowSettings.Height = _interModWindowRowSettings;
					// The position is restored only when both Top and Left are non-negative, and
					// switching to Manual overrides the CenterOwner set above.
					if (_interModWindowTop >= 0 && _interModWindowLeft >= 0)
					{
                        IntemodulationWnd.Left = _interModWindowLeft;
                        IntemodulationWnd.Top = _interModWindowTop;
						IntemodulationWnd.WindowStartupLocation = WindowStartupLocation.Manual;
                    }

                    // These selections were copied back by IntemodulationWnd_Closed, so a reopened
                    // window starts from the previous choices.
                    IntemodulationWnd.SpuriousSelValue = SpuriousSelValue;
					IntemodulationWnd.ProtectionSelValue = ProtectionSelValue;
					IntemodulationWnd.ChCenterIndex = ChCenterIndex;
					IntemodulationWnd.ChCenterSelValue = ChCenterSelValue;
					IntemodulationWnd.ChIncrValue = ChIncrValue;
					IntemodulationWnd.IntergOnly = IntergOnly;
					IntemodulationWnd.IntergFirst = IntergFirst;
					IntemodulationWnd.CenterCh = CenterCh;

					IntemodulationWnd.Owner = this;
					
					IntemodulationWnd.Closed += IntemodulationWnd_Closed;
					// 'Change the button check status 
					btnCalcFreq.IsChecked = true;
					IntemodulationWnd.Show();
				}
				catch (Exception e)
				{
					Log.WriteStringToLog(e, "ShowCalcFreqWindow");
					System.Windows.MessageBox.Show("Error On Frequencies Calc Tool", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				IntemodulationWnd.Focus();
			}
		}
		private void IntemodulationWnd_Closed(object sender, EventArgs e)
		{
			try
			{
				if ((IntermodulationMainWnd)sender == IntemodulationWnd)
				{
					// SaveControls runs before the properties below are read back.
					IntemodulationWnd.SaveControls();

					SpuriousSelValue = IntemodulationWnd.SpuriousSelValue;
					ProtectionSelValue = IntemodulationWnd.ProtectionSelValue;
					ChCenterIndex = IntemodulationWnd.ChCenterIndex;
					ChCenterSelValue = IntemodulationWnd.ChCenterSelValue;
					ChIncrValue = IntemodulationWnd.ChIncrValue;
					IntergOnly = IntemodulationWnd.IntergOnly;
					IntergFirst = IntemodulationWnd.IntergFirst;
					CenterCh = IntemodulationWnd.CenterCh;

					// The size, position and splitter sizes are stored here for ShowCalcFreqWindow
					// to restore.
					_interModWindowWidth = IntemodulationWnd.Width;
					_interModWindowHeight = IntemodulationWnd.Height;
                    _interModWindowLeft = IntemodulationWnd.Left;
					_interModWindowTop = IntemodulationWnd.Top;
                    _interModWindowLeftCol = IntemodulationWnd.ColLeft.Width;
					_interModWindowRowSettings = IntemodulationWnd.RowSettings.Height;

                    IntemodulationWnd = null;
				}
			}
			catch (Exception e1)
			{
				Log.WriteStringToLog(e1, "IntemodulationWnd_Closed");
				Norberio.Common.Log.TraceException(e1);
				ExceptionHandler.Break();
			}
			finally
			{
				// 'Change the button check status 
				btnCalcFreq.IsChecked = false;
			}
			this.Focus();
		}
		public void ControlSolutions(List<double> solKhz, Window owner = null)
		{
			try
			{
                // The spreads for the two- and three-transmitter terms come from the shared
                // IInterModulationData service.
                Intermodulation.Intermodulation interm = new Intermodulation.Intermodulation();
				interm.Spread_Ch32 = Locator.Current.GetService<IInterModulationData>().InterMod2Tx;
                interm.Spread_Ch33 = Locator.Current.GetService<IInterModulationData>().InterMod3Tx;
                
                // This sorts the caller's list in place in ascending order before adding each
                // value as a solution.
                solKhz.Sort();
                foreach (double sol in solKhz)
				{
					interm.AddSolution(sol);
				}
				// The conflicts are calculated once and handed to a new window that no field
				// tracks, so each call opens another window. It is owned by owner, or by this
				// window if owner is null.
				Dictionary<double, List<Intermodulation.Intermodulation.Conflict>> Dict = interm.CalcConflicts2();

                IntermConflictsWnd ConflictsWnd = new IntermConflictsWnd();
                ConflictsWnd.DictCheck = Dict;
                ConflictsWnd.Dstminfreq32 = interm.Spread_Ch32;
                ConflictsWnd.Dstminfreq33 = interm.Spread_Ch33;
                
                ConflictsWnd.Owner = owner ?? this;
                ConflictsWnd.ShowInTaskbar = true;
                ConflictsWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ConflictsWnd.Show();
            }
			catch (Exception e)
			{
				Log.WriteStringToLog(e, "ControlSolutions");
				System.Windows.MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		private void EditFreqTableWnd_Closed(object sender, EventArgs e)
		{
			try
			{
				// The field is cleared only for the current editor, so the next request creates a
				// new one.
				if ((Wpf_SelvaVio.Frequency_Tool.FreqTableWnd)sender == EditFreqTableWnd)
				{
					EditFreqTableWnd = null;
				}
			}
			catch (Exception e1)
			{
				Log.WriteStringToLog(e1, "EditFreqTableWnd_Closed");
				Norberio.Common.Log.TraceException(e1);
				ExceptionHandler.Break();
			}
			finally
			{
				// 'Change the button check status 
				btnWdfEditor.IsChecked = false;
			}
			this.Focus();
		} 
        #endregion

        #region Discovery events
        private void m_btnDiscover_Click(object sender, RoutedEventArgs e)
        {
            if (!DevicesManager.Instance.IsRunning)
            {
                // A new discovery with the argument 6000 starts only when none is running, so
                // repeated clicks do not start a second run.
                StartDiscovery(1000 * 6);
            }
        }

        public void RestartDiscovery()
        {
            // While discovery is running this does nothing. Otherwise it starts
            // _tmrRestartDiscovery rather than starting discovery directly.
            if (!DevicesManager.Instance.IsRunning)
            {
                _tmrRestartDiscovery.Start();
            }
        }

        #endregion
        //--------------------------------------------------------------------------------------------------
        #region Discovery list visibility management
        private void ImgBars_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// This acts only on an Image whose Tag is exactly a DragCanvas. It gives the canvas a
			// new bitmap at the new size, truncated to whole pixels, sets it to be cleared, shows
			// it and renders again.
			if (sender.GetType() == typeof(Image))
			{
				if (((Image)sender).Tag != null && ((Image)sender).Tag.GetType() == typeof(DragCanvas))
				{
					var drg = (DragCanvas)((Image)sender).Tag;
					drg.SrcBmp = BitmapFactory.New((Int32)e.NewSize.Width, (Int32)e.NewSize.Height);
					drg.NeedToClear = true;
					drg.SrcImage.Source = drg.SrcBmp;
					drg.BckRender();
				}
			}
		}

		private void m_btnShowList_Click(object sender, RoutedEventArgs e)
		{
			ShowDiscoveryList(m_btnShowList.IsChecked.Value);
		}

		private void ShowDiscoveryList(bool show, bool loading = false)
        {
            try
            {
				// Showing restores the column widths as star values from the percentages saved
				// when hiding, or 80/20 if none were saved, and gives the splitter 5 pixels.
				if(show)
				{
					GridDrag.Visibility = Visibility.Visible;
					colSplitter.Width = new GridLength(5.0);
                    if (colTab.Tag != null)
					{
						colTab.Width = new GridLength((Double)colTab.Tag, GridUnitType.Star);
					}
					else
					{
						colTab.Width = new GridLength(80, GridUnitType.Star);
                    }
                    if (colDiscovery.Tag != null)
					{
						colDiscovery.Width = new GridLength((Double)colDiscovery.Tag, GridUnitType.Star);
					}
					else
					{
						colDiscovery.Width = new GridLength(20, GridUnitType.Star);
					}
				}
				else
				{
					GridDrag.Visibility = Visibility.Collapsed;
					colSplitter.Width = new GridLength(0);
					// During loading the saved percentages are kept. Otherwise the current widths
					// are stored as percentages of the window width, for example a 300-pixel
					// column in a 1200-pixel window gives 25. A zero window width stores null, so
					// the defaults are used next time.
					if (!loading)
					{
						if (this.ActualWidth > 0)
						{
							colDiscovery.Tag = colDiscovery.ActualWidth / this.ActualWidth * 100;
							colTab.Tag = colTab.ActualWidth / this.ActualWidth * 100;
						}
						else
						{
							colDiscovery.Tag = null;
							colTab.Tag = null;
						}
                    }
                    // The tab column takes all the space and the discovery column collapses to
                    // zero width.
                    colTab.Width = new GridLength(100, GridUnitType.Star);
					colDiscovery.Width = new GridLength(0);
				}
			}
			catch (Exception e)
			{
				Log.WriteStringToLog(e, "ShowDiscoveryList");
				ExceptionHandler.Break();
			}
        }
		#endregion
		//--------------------------------------------------------------------------------------------------
	}
}
