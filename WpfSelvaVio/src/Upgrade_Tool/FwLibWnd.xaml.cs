/*
 * Shows a firmware package library in a WPF window where the user picks a device and can view,
 * import, remove or choose packages. The constructor creates the view model from the IFwLibrary
 * service. On activation it binds controls to view-model properties and commands, answers the view
 * model's interactions with file and message dialogs, and sets up grouped item sources for
 * packages, devices and release notes. ViewMode decides how the window behaves: Admin groups and
 * sorts devices and offers only Close, other modes lock the device box, and Select mode accepts a
 * package on double-click. The view model is disposed when the window closes.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Wpf_SelvaVio.Helper;
using Microsoft.Win32;
using ReactiveUI;
using Splat;
using SeldeVo;
using SeldeVo.FwUpgrade;
using Wpf_SelvaVio.Upgrade_Tool.ViewModels;

#endregion

namespace Wpf_SelvaVio.Upgrade_Tool
{
    /// <summary>
    /// Interaction logic for FwLibWnd.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public partial class FwLibWnd : ReactiveWindow<FwLibWndViewModel>
    {
        /// <summary>
        /// Set by the caller before the window activates; when it is not None, activation selects
        /// the entry in FwLibWndViewModel.Devices whose Model matches it, or null if none does.
        /// </summary>
        public WDevice.Device   SelectedDevice { get; set; }
        /// <summary>
        /// Null when no package is selected; it reads the view model, so it is usable only after
        /// the constructor has run.
        /// </summary>
        public LibraryItem      SelectedItem   => ViewModel.SelectedPackage?.LibItem;

        /// <summary>
        /// The parameterless form opens in Admin mode.
        /// </summary>
        public FwLibWnd() : this(ViewMode.Admin)
        {
        }

        public FwLibWnd(ViewMode viewMode)
        {
            InitializeComponent();
            // The view model must exist before WhenActivated runs, because every binding and
            // interaction handler below reads it.
            ViewModel = new FwLibWndViewModel(Locator.Current.GetService<IFwLibrary>(), viewMode);
            // Everything registered here is added to d and disposed on deactivation, so a later
            // activation binds again without doubled handlers.
            this.WhenActivated(d =>
            {
                this.Bind(ViewModel, vm => vm.SelectedDevice, v => v.cmbFwDevice.SelectedItem).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SelectedPackage, v => v.lvwLib.SelectedItem).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.ViewOnlyMostRecentPackage, v => v.chkShowOnlyRecent.IsChecked)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.ViewOnlyBootUpdatePackage, v => v.chkShowBootPkg.IsChecked).DisposeWith(d);

                // The boot warning is visible only while IsCriticalUpdate is true.
                this.OneWayBind(ViewModel, vm => vm.IsCriticalUpdate, v => v.txtUpdateBootWarning.Visibility,
                                b => b ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.CriticalUpdateMessage, v => v.txtUpdateBootWarning.Text)
                    .DisposeWith(d);


                // Supported IDs
                this.OneWayBind(ViewModel, vm => vm.SupportedIDs, v => v.txtIDs.Text).DisposeWith(d);

                // Version InfoText
                this.OneWayBind(ViewModel, vm => vm.Version, v => v.txtVersion.Text).DisposeWith(d);

                // Date InfoText
                this.OneWayBind(ViewModel, vm => vm.Date, v => v.txtDate.Text).DisposeWith(d);

                // Hw classes InfoText + Visibility
                this.OneWayBind(ViewModel, vm => vm.SupportedHwClassList, v => v.txtHwClass.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SupportedHwClassList, v => v.gridSupportedHwClass.Visibility,
                    x => x?.Length > 0 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);

                // Special warning InfoText + Visibility
                this.OneWayBind(ViewModel, vm => vm.WarningMessage, v => v.txtMessage.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.WarningMessage, v => v.gridWarningMessage.Visibility,
                    x => x?.Length > 0 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);

                // Upgradable Processors and Visiblity
                this.OneWayBind(ViewModel, vm => vm.UpgradableProcessors, v => v.lstUpgradableProcessors.ItemsSource)
                    .DisposeWith(d);
                // With zero or one processor the processor grid stays collapsed; it appears only
                // from two upward.
                this.OneWayBind(ViewModel, vm => vm.UpgradableProcessors.Count, v => v.gridUpgradableProcessors.Visibility,
                    x => x > 1 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);

                //Release Notes and Visiblity
                this.OneWayBind(ViewModel, vm => vm.ReleaseNotes.Count, v => v.gridReleaseNotes.Visibility,
                                x => x > 0 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ReleaseNotesLabel, v => v.txtReleaseNotes.Text).DisposeWith(d);

                this.Bind(ViewModel, vm => vm.SelectedUpgradableProcessor, v => v.lstUpgradableProcessors.SelectedItem)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.ImportPackageCommand, v => v.btnFwAdd).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.RemovePackagesCommand, v => v.btnFwRemove).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.CloseWindowCommand, v => v.btnOk).DisposeWith(d);

                // A cancelled dialog still sets an output, string.Empty, so the interaction always
                // completes.
                ViewModel.SelectNewPackageInteraction.RegisterHandler(interaction =>
                    {
                        var dlg = new OpenFileDialog
                            {
                                Filter      = "Norberio upgrade package (*.xupf)|*.xupf",
                                Multiselect = false
                            };

                        if (dlg.ShowDialog().GetValueOrDefault())
                            interaction.SetOutput(dlg.FileName);
                        else
                            interaction.SetOutput(string.Empty);
                    })
                   .DisposeWith(d);
                // Yes maps to true; No or dismissing the box maps to false.
                ViewModel.AskConfirmOverWriteInteraction.RegisterHandler(interaction =>
                {
                    interaction.SetOutput(MyMessageBox.Show(interaction.Input, MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question) ==
                                          MessageBoxResult.Yes);
                }).DisposeWith(d);
                ViewModel.AskConfirmRemovePackagesInteraction.RegisterHandler(interaction =>
                {
                    interaction.SetOutput(MyMessageBox.Show(interaction.Input, MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question) ==
                                          MessageBoxResult.Yes);
                }).DisposeWith(d);
                // DialogResult true tells the code that opened the window that the user confirmed.
                ViewModel.CloseWindowInteraction.RegisterHandler(interaction =>
                {
                    DialogResult = true;
                    Close();
                    interaction.SetOutput(Unit.Default);
                }).DisposeWith(d);

                // These run after the bindings, so setting the device box's first index pushes
                // through the SelectedItem binding into ViewModel.SelectedDevice; the
                // SelectedDevice preselect further down then overrides that choice.
                InitializePackageList();
                InitializeDeviceSelector();
                // The selection-count subscription below skips its initial value, so
                // FwPackagesSelectedCount changes only when the user actually alters the
                // selection.
                InitializeReleaseNotesList();

                // Number of selected packages info
                this.WhenAnyValue(x => x.lvwLib.SelectedItems.Count)
                      .Skip(1)
                      .Subscribe(x => { ViewModel.FwPackagesSelectedCount = x; })
                      .DisposeWith(d);

                // If a device has been specified via constructor, select it now
                if (SelectedDevice != WDevice.Device.None)
                    ViewModel.SelectedDevice =
                        FwLibWndViewModel.Devices.FirstOrDefault(x => x.Model == SelectedDevice);
            });
        }

        /// <summary>
        /// Admin mode gets a grouped, sorted view; other modes show Devices in their raw order, and
        /// either way the first item is selected.
        /// </summary>
        private void InitializeDeviceSelector()
        {
            // For Admin access open with a categorized and sorted list
            if (ViewModel.ViewMode == ViewMode.Admin)
            {
                // Filling datasource manually to be able to set grouping and sorting easily (WPF CollectionViewSource can only handle static sorting, not live sorting)
                var viewSource = new ListCollectionView(FwLibWndViewModel.Devices);
                // Sorting by Category first, then by Name, keeps the members of each group
                // together and in alphabetical order.
                viewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DeviceSelection.Category)));
                cmbFwDevice.ItemsSource = viewSource;

                viewSource.SortDescriptions.Add(new SortDescription(nameof(DeviceSelection.Category),
                                                                   ListSortDirection.Ascending));
                viewSource.SortDescriptions.Add(new SortDescription(nameof(DeviceSelection.Name),
                                                                   ListSortDirection.Ascending));
            }

            // User access displays the raw device list
            else
                cmbFwDevice.ItemsSource = FwLibWndViewModel.Devices;

            // Live sorting re-sorts when item properties change; with no sort descriptions, as in
            // non-Admin mode, it does not change the order.
            cmbFwDevice.Items.IsLiveSorting = true;

            // Index 0 is the first item in the view's current order, so in Admin mode it is the
            // first device of the first category.
            if (cmbFwDevice.Items.Count > 0)
                cmbFwDevice.SelectedIndex = 0;
        }

        private void InitializePackageList()
        {
            // Grouping is added to the collection's default view; assigning the raw collection to
            // ItemsSource makes the ListView use that same default view, so the grouping by Name
            // shows up.
            var view = CollectionViewSource.GetDefaultView(ViewModel.FwPackages);
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(FwPackageViewModel.Name)));

            lvwLib.ItemsSource = ViewModel.FwPackages;
        }

        private void InitializeReleaseNotesList()
        {
            // Manual creation to be able to display the different categories
            var viewSource = new ListCollectionView(ViewModel.ReleaseNotes);
            // Notes are grouped by Category in their own ListCollectionView, separate from the
            // default view of ReleaseNotes.
            viewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ReleaseNoteViewModel.Category)));

            lstReleaseNotes.ItemsSource = viewSource;
        }

        /// <summary>
        /// In Admin mode the OK button becomes Close and Cancel is hidden; otherwise the device box
        /// is disabled, so the device chosen through SelectedDevice cannot be changed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel.ViewMode == ViewMode.Admin)
            {
                btnOk.Content          = "Close";
                btnCancel.Visibility   = Visibility.Collapsed;
            }
            else
                cmbFwDevice.IsEnabled = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The view model is disposed only after the base close handling has finished.
            ViewModel.Dispose();
        }

        #region Tree button handling

        /// <summary>
        /// Sets IsExpanded on each Expander that FindVisualChildren returns from the package list;
        /// a null result leaves everything unchanged.
        /// </summary>
        private void ExpandAll(bool expand)
        {
            var expanders = lvwLib.FindVisualChildren<Expander>();
            if (expanders != null)
                foreach (var expander in expanders)
                    expander.IsExpanded = expand;
        }

        #endregion


        /// <summary>
        /// Only Select mode treats a double-click as accepting the package; the caller can then
        /// read SelectedItem.
        /// </summary>
        private void LvwLib_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.ViewMode == ViewMode.Select)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Expand All and Collapse All both call ExpandAll, passing true or false.
        /// </summary>
        private void BtnExpandAll_Click(object sender, RoutedEventArgs e) => ExpandAll(true);
        private void BtnCollapseAll_Click(object sender, RoutedEventArgs e) => ExpandAll(false);
    }
}
