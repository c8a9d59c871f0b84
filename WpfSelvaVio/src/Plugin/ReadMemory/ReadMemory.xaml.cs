/*
 * Lets the user choose a .wdm destination file and start a dump of the device's memory content
 * through the main processor's IMemoryReaderProcessor. The Start button is enabled only for a
 * usable path. It is disabled after a read starts and enabled again when ReadCompleted arrives or
 * the start throws. ReadCompleted may fire off the UI thread, so its handler re-enters itself on
 * the dispatcher before touching controls. The processor is fetched in IntilizeControls, and
 * AttachEvents and DetachEvents subscribe to and unsubscribe from it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SeldeVo;
using IO = System.IO;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Plugin.ReadMemory
{
    /// <summary>
    /// Logica di interazione per ReadMemory.xaml
    /// </summary>
    public partial class ReadMemory : DeviceSetting
    {
        #region Members

        private IMemoryReaderProcessor _memoryReaderProcessor;

        #endregion

        #region Contructors

        public ReadMemory()
        {
            InitializeComponent();

            _gridMain = gridMain;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Fetches the processor here rather than in InitDevice. AttachEvents needs it already set.
        /// </summary>
        protected override void IntilizeControls()
        { _memoryReaderProcessor = _device.MainProcessor as IMemoryReaderProcessor; }

        public override void AttachEvents()
        { _memoryReaderProcessor.ReadCompleted += MemoryReaderProcessor_ReadCompleted; }

        public override void DetachEvents()
        { _memoryReaderProcessor.ReadCompleted -= MemoryReaderProcessor_ReadCompleted; }

        protected override void InitDevice() { }

        #endregion

        #region Events (Control)

        private void BtnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // AddExtension appends .wdm when the typed name has no extension.
            var dlg = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = "Norberio device memory content|*.wdm",
                AddExtension = true
            };

            var result = dlg.ShowDialog();

            // Setting the text raises TxtFile_TextChanged, which decides whether Start is enabled.
            if (result == System.Windows.Forms.DialogResult.OK)
            { txtFile.Text = dlg.FileName; }
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _memoryReaderProcessor.ReadMemory(txtFile.Text);

                // Start stays disabled until ReadCompleted re-enables it, which blocks a second
                // read during the first.
                btnStart.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // The exception text is appended to the user-facing message.
                string msg = "Error occurred reading device memories content.\n";
                msg += ex.Message;

                MyMessageBox.Show(this,
                                  msg,
                                  MessageBoxButton.OK, MessageBoxImage.Hand);

                btnStart.IsEnabled = true;
            }
        }

        #endregion

        #region Events (Device)

        private void MemoryReaderProcessor_ReadCompleted(object sender, ActivityDoneEventArgs e)
        {
            // Invoke is synchronous, so the handler finishes on the UI thread before the
            // background caller continues.
            if (!Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                Dispatcher.Invoke(() => { MemoryReaderProcessor_ReadCompleted(sender, e); });
                return;
            }

            // On success a fixed confirmation is shown. Otherwise the message carried by the event
            // args is shown with an error icon.
            bool saved = e.Result == ActivityResultCode.Success;
            MyMessageBox.Show(this,
                              saved ? "Device memory content saved." : e.Message,
                              MessageBoxButton.OK, saved ? MessageBoxImage.Asterisk : MessageBoxImage.Error);

            btnStart.IsEnabled = true;
        }

        #endregion

        #region Events (UI Controls)

        /// <summary>
        /// Start is enabled for an existing file or for a new file whose parent directory exists. A
        /// path such as "C:\\" gives a null directory name, which makes DirectoryInfo throw, and
        /// the catch disables Start. A bare "a.wdm" gives an empty directory name, which also
        /// throws and disables Start.
        /// </summary>
        private void TxtFile_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtFile.Text))
            {
                IO.FileInfo fileInfo;
                try
                {
                    // The FileInfo constructor throws on malformed paths, and that is treated as
                    // unusable.
                    fileInfo = new IO.FileInfo(txtFile.Text);
                }
                catch
                {
                    btnStart.IsEnabled = false;
                    return;
                }

                if (fileInfo.Exists)
                {
                    btnStart.IsEnabled = true;
                }
                else
                {
                    try
                    {
                        IO.DirectoryInfo dirInfo = new IO.DirectoryInfo(IO.Path.GetDirectoryName(txtFile.Text));
                        btnStart.IsEnabled = dirInfo.Exists;
                    }
                    catch
                    {
                        btnStart.IsEnabled = false;
                    }
                }
            }
            else
            {
                btnStart.IsEnabled = false;
            }
        }

        #endregion
    }
}
