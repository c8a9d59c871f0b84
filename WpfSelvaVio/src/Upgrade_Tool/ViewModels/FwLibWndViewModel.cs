/*
 * Drives a firmware library window. It lists the packages held by an IFwLibrary, filtered by
 * device, by newest-only and by bootloader-update-only, and shows the details of the chosen
 * package and the release notes of the chosen processor. Import and removal ask the view for a
 * file path and for confirmations through interactions. Data moves in a chain: a filter change
 * rebuilds FwPackages and selects its first entry. That selection refreshes the detail properties
 * and the processor list, whose first entry then loads the release notes. The static Devices list
 * is built once per process and shared by every instance.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SeldeVo.FwUpgrade;
using static SeldeVo.FwUpgrade.Pkg.UpgradeInfo;
using static SeldeVo.WDevice;
using Wpf_SelvaVio.Plugin;
using System.Reactive.Disposables;

namespace Wpf_SelvaVio.Upgrade_Tool.ViewModels
{
    /// <summary>
    /// Each public property marked [Reactive] raises change notifications, and the constructor's
    /// WhenAnyValue subscriptions react to them to keep the lists and detail fields in step.
    /// </summary>
    public class FwLibWndViewModel : ViewModelBase, IDisposable
    {
        #region Private data

        /// <summary>
        /// Source of package data and the target of the import, remove and duplicate-check calls.
        /// </summary>
        private IFwLibrary _fwLibrary;
        /// <summary>
        /// Only read by CanExecuteRemovePackages, where Select mode makes removal depend on a
        /// selected package.
        /// </summary>
        public ViewMode ViewMode { get; private set; }

        /// <summary>
        /// Filled once by the static constructor; its first entry is the Device.None choice, which
        /// lists packages for all devices.
        /// </summary>
        public static List<DeviceSelection> Devices { get; private set; } = new List<DeviceSelection>();

        #endregion

        #region Public properties

        [Reactive]
        public DeviceSelection SelectedDevice { get; set; }
        /// <summary>
        /// Detail fields are filled only when this equals 1 and SelectedPackage is set; for any
        /// other count they are blanked.
        /// </summary>
        [Reactive]
        public int FwPackagesSelectedCount { get; set; }
        /// <summary>
        /// When true, only the newest matching package is shown, or the newest per device name when
        /// no specific device is chosen.
        /// </summary>
        [Reactive]
        public bool ViewOnlyMostRecentPackage { get; set; }
        /// <summary>
        /// Chooses between bootloader-update packages (first FW entry has a BootloaderVersion) and
        /// regular packages (it has none); the two sets never mix.
        /// </summary>
        [Reactive]
        public bool ViewOnlyBootUpdatePackage { get; set; }


        /// <summary>
        /// Cleared and rebuilt on every filter change, newest package first.
        /// </summary>
        public ObservableCollection<FwPackageViewModel> FwPackages { get; private set; }
        [Reactive] public FwPackageViewModel SelectedPackage { get; set; }
        [Reactive] public UpgradableProcessorViewModel SelectedUpgradableProcessor { get; set; }

        #region Package data
        /// <summary>
        /// Device IDs of the package joined with "; ", empty unless exactly one package is
        /// selected.
        /// </summary>
        [Reactive]
        public string SupportedIDs { get; private set; }
        [Reactive]
        public string Version { get; private set; }
        [Reactive]
        public string Date { get; private set; }
        [Reactive]
        public string SupportedHwClassList { get; private set; }
        /// <summary>
        /// Copied from the selected package; it is false whenever the selection is not exactly one
        /// package.
        /// </summary>
        [Reactive]
        public bool IsCriticalUpdate { get; private set; }
        [Reactive]
        public string CriticalUpdateMessage { get; private set; }
        [Reactive]
        public string WarningMessage { get; private set; }

        /// <summary>
        /// Set only when a processor with non-null release notes is chosen; clearing the notes
        /// leaves the previous text in place.
        /// </summary>
        [Reactive]
        public string ReleaseNotesLabel { get; private set; }

        /// <summary>
        /// One entry per FW element of the selected package; rebuilt on each selection change.
        /// </summary>
        public ObservableCollection<UpgradableProcessorViewModel> UpgradableProcessors { get; private set; }
        public ObservableCollection<ReleaseNoteViewModel> ReleaseNotes { get; private set; }

        #endregion

        public ReactiveCommand<Unit, Unit> ImportPackageCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> RemovePackagesCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; private set; }

        #endregion

        #region Interaction

        /// <summary>
        /// The view must register a handler for each interaction, since a ReactiveUI Handle call
        /// with no handler throws. This one returns a file path, and a null or empty path cancels
        /// the import.
        /// </summary>
        public Interaction<Unit, string> SelectNewPackageInteraction { get; private set; }
        /// <summary>
        /// Input is the prompt text; the bool answer decides whether the action goes ahead.
        /// </summary>
        public Interaction<string, bool> AskConfirmOverWriteInteraction { get; private set; }
        public Interaction<string, bool> AskConfirmRemovePackagesInteraction { get; private set; }
        public Interaction<Unit, Unit> CloseWindowInteraction { get; private set; }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Runs once before first use and reads PluginMgr, so the plugin data must be available by
        /// the time this type is first touched.
        /// </summary>
        static FwLibWndViewModel() => InitializeDeviceSelectionsList();

        public FwLibWndViewModel(IFwLibrary fwLibrary, ViewMode viewMode)
        {
            _fwLibrary = fwLibrary;
            ViewMode = viewMode;

            FwPackages = new ObservableCollection<FwPackageViewModel>();
            UpgradableProcessors = new ObservableCollection<UpgradableProcessorViewModel>();
            ReleaseNotes = new ObservableCollection<ReleaseNoteViewModel>();

            SelectNewPackageInteraction = new Interaction<Unit, string>();
            AskConfirmOverWriteInteraction = new Interaction<string, bool>();
            AskConfirmRemovePackagesInteraction = new Interaction<string, bool>();
            CloseWindowInteraction = new Interaction<Unit, Unit>();

            ImportPackageCommand = ReactiveCommand.CreateFromTask(ImportPackage);
            // Enabled state follows SelectedPackage through CanExecuteRemovePackages, re-evaluated
            // on every change of that property.
            RemovePackagesCommand = ReactiveCommand.CreateFromTask(RemovePackages,
                this.WhenAnyValue(x => x.SelectedPackage).Select(CanExecuteRemovePackages));
            CloseWindowCommand = ReactiveCommand.CreateFromTask(CloseWindow);

            // WhenAnyValue emits the current values at subscription, so the list is built here
            // already; with SelectedDevice still null that build yields an empty list.
            this.WhenAnyValue(x => x.SelectedDevice, x => x.ViewOnlyMostRecentPackage, x => x.ViewOnlyBootUpdatePackage)
                .Subscribe(OnFilterChanged).DisposeWith(_disposables);
            // Fires on a change to either value, so checking a second package blanks the details
            // even while SelectedPackage stays the same.
            this.WhenAnyValue(x => x.SelectedPackage, x => x.FwPackagesSelectedCount)
                .Subscribe(UpdatePackageDetails).DisposeWith(_disposables);
            // Setting SelectedUpgradableProcessor in UpdateUpgradableProcessorsList reaches
            // UpdateReleaseNotes through this subscription.
            this.WhenAnyValue(x => x.SelectedUpgradableProcessor)
                .Subscribe(UpdateReleaseNotes).DisposeWith(_disposables);
        }

        #endregion

        #region Private methods

        private static void InitializeDeviceSelectionsList()
        {
            // Copied once so the lookup below searches a stable list.
            var deviceFeatures = new List<DeviceFeature>(PluginMgr.DeviceFeatures);

            Devices.Add(new DeviceSelection(Device.None, "-"));

            foreach (Device device in PluginMgr.UpgradabledDevice)
            {
                // Upgradable devices with no matching feature entry are left out of Devices.
                var x = deviceFeatures.FirstOrDefault(x => x.Model == device);

                if (x != null)
                {
                    // The switch filters by model; the continue skips the Add below for the two
                    // listed models.
                    switch (x.Model)
                    {
                        // MRT3000R and MRT3100R devices are not listed here.
                        case Device.MRT3000R:
                        case Device.MRT3100R:
                            continue;
                    }

                    // The device family string from the feature entry becomes the selection's
                    // display text.
                    Devices.Add(new DeviceSelection(device, x.Family));
                }
            }
        }

        /// <summary>
        /// Rebuilds FwPackages for a (device, newest-only, boot-only) filter and selects the first
        /// result, which starts the detail refresh chain.
        /// </summary>
        private void UpdateFwPackagesList((DeviceSelection, bool, bool) filter)
        {
            var (device, showRecentOnly, showBootUpdate) = filter;

            // Cleared before the null check so a missing device leaves an empty list.
            FwPackages.Clear();

            if (device == null)
                return;

            try
            {
                // Newest-first order is what lets Take(1) and the per-group FirstOrDefault calls
                // below pick the most recent package.
                IEnumerable<LibraryItem> query = _fwLibrary.Packages.OrderByDescending(x => x.Package.Info.Date);

                if (device.Model != Device.None)
                {
                    var deviceName = GetCommercialName(device.Model);

                    // A package matches when its device name equals the commercial name or its ID
                    // list contains that name.
                    var queryResult = query.Where(x => SelectFwByDeviceNameOrSupportedId(x, deviceName));

                    // Only the first FW element decides whether a package counts as a bootloader
                    // update.
                    if (showBootUpdate)
                    {
                        // Bootloader update package always contains BootloaderVersion element
                        queryResult = queryResult.Where(x => x.Package.Upgrade.FW[0].BootloaderVersion != null);
                    }
                    else
                    {
                        // Regular FW update package doesn't contains BootloaderVersion element
                        queryResult = queryResult.Where(x => x.Package.Upgrade.FW[0].BootloaderVersion == null);
                    }

                    // If view only most recent package then filter it
                    if (showRecentOnly)
                        queryResult = queryResult.Take(1);

                    // The deferred query runs here, so errors raised while filtering are thrown
                    // inside the try and caught below.
                    FwPackages.AddRange(queryResult.Select(x => new FwPackageViewModel(x)));
                }
                else
                {
                    // Device.None branch: packages of every device are shown.
                    if (showRecentOnly)
                    {
                        if (showBootUpdate)
                        {
                            // GroupBy keeps source order inside each group, so FirstOrDefault
                            // returns the newest boot package per device name. Example: device A
                            // with packages dated 3 (regular), 2 (boot) and 1 (boot) yields the
                            // package dated 2. A group with no boot package yields nothing,
                            // because the null is filtered out.
                            var bootPackageQuery = query
                                .GroupBy(x => x.Package.Upgrade.Device.Name, (key, group) => new { key, group })
                                .SelectMany(g =>
                                {
                                    var item = g.group.FirstOrDefault(x => x.Package.Upgrade.FW[0].BootloaderVersion != null);

                                    return new FwPackageViewModel[]
                                    {
                                        item != null ? new(item) : null
                                    }
                                    .Where(vm => vm != null);
                                });

                            FwPackages.AddRange(bootPackageQuery);
                        }
                        else
                        {
                            // Same per-device grouping as above, but picking the newest regular
                            // package of each device name.
                            var fwPackageQuery = query
                                .GroupBy(x => x.Package.Upgrade.Device.Name, (key, group) => new { key, group })
                                .SelectMany(g =>
                                {
                                    var item = g.group.FirstOrDefault(x => x.Package.Upgrade.FW[0].BootloaderVersion == null);

                                    return new FwPackageViewModel[]
                                    {
                                        item != null ? new(item) : null
                                    }
                                    .Where(vm => vm != null);
                                });

                            FwPackages.AddRange(fwPackageQuery);
                        }
                    }
                    else
                    {
                        // Without newest-only, every package of the chosen kind is listed across
                        // all devices.
                        if (showBootUpdate)
                        {
                            // Bootloader update package always contains BootloaderVersion element
                            query = query.Where(x => x.Package.Upgrade.FW[0].BootloaderVersion != null);
                        }
                        else
                        {
                            // Regular FW update package doesn't contains BootloaderVersion element
                            query = query.Where(x => x.Package.Upgrade.FW[0].BootloaderVersion == null);
                        }
                        FwPackages.AddRange(query.Select(x => new FwPackageViewModel(x)));
                    }
                }

                // Selection happens only when something was listed; it raises the SelectedPackage
                // change that refreshes the details.
                if (FwPackages.Count > 0)
                    SelectedPackage = FwPackages[0];
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, and any items added before the failure
                // stay in the list.
                Console.WriteLine($"Error updating FW packages list: {ex.Message}");
            }
        }

        /// <summary>
        /// Exact name match or membership in the package's supported ID list; either is enough.
        /// </summary>
        private bool SelectFwByDeviceNameOrSupportedId(LibraryItem item, string deviceName)
        {
            return item.Package.Upgrade.Device.Name == deviceName || 
                item.Package.Upgrade.Device.ID.Contains(deviceName);
        }

        /// <summary>
        /// Builds a predicate from a device selection and a newest-only flag. A null device rejects
        /// everything. In newest-only mode an item is admitted only while FwPackages (captured
        /// live, not copied) holds no entry whose Name equals the selection's name.
        /// </summary>
        private Func<FwPackageViewModel, bool> FilterPackages((DeviceSelection, bool) filter)
        {
            var (device, mostRecentOnly) = filter;
            var items = FwPackages;

            if (device == null)
                return x => false;

            if (mostRecentOnly)
            {
                if (device.Model == Device.None)
                {
                    return x =>
                    {
                        bool add = items.FirstOrDefault(b => b.Name == device.Name) == null;

                        LogFilterAdded(x, add);

                        return add;
                    };
                }
                else
                {
                    return x =>
                    {
                        bool add = x.Name == device.Name;

                        if (add)
                            add = items.FirstOrDefault(b => b.Name == device.Name) == null;

                        LogFilterAdded(x, add);

                        return add;
                    };
                }
            }
            else
            {
                if (device.Model == Device.None)
                {
                    return x =>
                    {
                        bool add = true;

                        LogFilterAdded(x, add);

                        return add;
                    };
                }
                else
                {
                    return x =>
                    {
                        bool add = x.Name == device.Name;

                        LogFilterAdded(x, add);

                        return add;
                    };
                }
            }
        }

        /// <summary>
        /// Writes a console line only for admitted items.
        /// </summary>
        private void LogFilterAdded(FwPackageViewModel x, bool add)
        {
            if (add)
                Console.WriteLine($"{x.Name}: {x.Version}, {x.Date}. Add = {add}");
        }
        /// <summary>
        /// Example: one package checked and selected gives its Version and Date; two checked gives
        /// two empty strings.
        /// </summary>
        private void UpdateVersionAndDate((FwPackageViewModel, int) selection)
        {
            if (selection.Item1 != null && selection.Item2 == 1)
            {
                Version = selection.Item1.Version;
                Date = selection.Item1.Date;
            }
            else
            {
                Version = string.Empty;
                Date = string.Empty;
            }
        }

        /// <summary>
        /// Each ID is appended with "; " and the trailing two characters are cut. Example: IDs A
        /// and B give "A; B; ", which becomes "A; B". An empty builder fails the length check and
        /// stays empty.
        /// </summary>
        private void UpdateSupportedIDs((FwPackageViewModel, int) selection)
        {
            var builder = new StringBuilder();

            if (selection.Item1 != null && selection.Item2 == 1)
            {
                foreach (var id in selection.Item1.LibItem.Package.Upgrade.Device.ID)
                    builder.Append(id + "; ");
            }

            var list = builder.ToString();

            if (list.Length > 2)
                list = list.Substring(0, list.Length - 2);

            SupportedIDs = list;
        }
        /// <summary>
        /// Entries that do not parse as int are skipped, and numbers are padded to two digits.
        /// Example: "3" and "12" give "03; 12".
        /// </summary>
        private void UpdateSupportedHwClass((FwPackageViewModel, int) selection)
        {
            var builder = new StringBuilder();

            if (selection.Item1 != null && selection.Item2 == 1)
            {
                foreach (var hwClass in selection.Item1.LibItem.Package.Upgrade.Device.HW_Class)
                    if (int.TryParse(hwClass, out int number))
                        builder.Append($"{number:D2}; ");
            }

            var list = builder.ToString();

            if (list.Length > 2)
                list = list.Substring(0, list.Length - 2);

            SupportedHwClassList = list;
        }
        /// <summary>
        /// The message reports the package Version as the bootloader version it will install.
        /// </summary>
        private void UpdateCriticalUpdateData((FwPackageViewModel, int) selection)
        {
            var message = string.Empty;

            if (selection.Item1 != null && selection.Item2 == 1)
            {
                IsCriticalUpdate = selection.Item1.IsCriticalUpdate;

                if (IsCriticalUpdate)
                    message = $"This is a special FW package which will update bootloader to version {selection.Item1.Version}.";
            }
            else
            {
                IsCriticalUpdate = false;
            }

            CriticalUpdateMessage = message;
        }
        /// <summary>
        /// The finally block sets WarningMessage to whatever was built, even if reading the first
        /// FW element's Message throws.
        /// </summary>
        private void UpdateWarningMessage((FwPackageViewModel, int) selection)
        {
            var builder = new StringBuilder();

            try
            {
                if (selection.Item1 != null && selection.Item2 == 1)
                {
                    foreach (var line in selection.Item1.LibItem.Package.Upgrade.FW[0].Message)
                    {
                        var trimedLine = line.Trim();

                        // Lines are trimmed and blank ones dropped; each kept line ends with a
                        // newline.
                        if (!string.IsNullOrEmpty(trimedLine) && 
                            !string.IsNullOrWhiteSpace(trimedLine))
                        {
                            builder.AppendLine(trimedLine);
                        }
                    }
                }
            }
            finally
            {
                WarningMessage = builder.ToString();
            }
        }

        /// <summary>
        /// Clearing first means a blank selection leaves no processors and sets
        /// SelectedUpgradableProcessor to null, which then clears the release notes.
        /// </summary>
        private void UpdateUpgradableProcessorsList((FwPackageViewModel, int) selection)
        {
            UpgradableProcessors.Clear();

            if (selection.Item1 != null && selection.Item2 == 1)
            {
                UpgradableProcessors.AddRange(selection.Item1.LibItem.Package.Upgrade.FW
                    .Select(x => new UpgradableProcessorViewModel(x)));
            }

            SelectedUpgradableProcessor = UpgradableProcessors.Count > 0 ? UpgradableProcessors[0] : null;
        }

        /// <summary>
        /// The processor list is updated last because its selection change starts the release-notes
        /// refresh.
        /// </summary>
        private void UpdatePackageDetails((FwPackageViewModel, int) selection)
        {
            UpdateSupportedIDs(selection);
            UpdateVersionAndDate(selection);
            UpdateSupportedHwClass(selection);
            UpdateCriticalUpdateData(selection);
            UpdateWarningMessage(selection);
            UpdateUpgradableProcessorsList(selection);
        }

        private void OnFilterChanged((DeviceSelection, bool, bool) filter)
        {
            UpdateFwPackagesList(filter);
        }

        /// <summary>
        /// Acts on packages whose IsSelected flag is set, not on SelectedPackage. The prompt uses
        /// the plural when more than one is checked.
        /// </summary>
        private async Task<Unit> RemovePackages(CancellationToken cancellationToken)
        {
            var selectedPackages = FwPackages.Where(x => x.IsSelected).ToList();

            if (selectedPackages != null)
            {
                var builder = new StringBuilder();

                builder.Append("Selected package");
                if (selectedPackages.Count > 1)
                    builder.Append("s");

                builder.AppendLine(" will be removed from library.");
                builder.Append("Are you sure?");

                // Waits for the view's answer; nothing is removed unless it returns true.
                bool isConfirmed = await AskConfirmRemovePackagesInteraction.Handle(builder.ToString());

                if (isConfirmed)
                {
                    try
                    {
                        // Any exception here is swallowed; packages removed before it stay
                        // removed, and the list is not refreshed.
                        foreach (var package in selectedPackages)
                        {
                            _fwLibrary.Remove(package.LibItem);
                        }

                        // Rebuilds with the current filter so removed packages disappear from
                        // view.
                        UpdateFwPackagesList((
                            SelectedDevice,
                            ViewOnlyMostRecentPackage,
                            ViewOnlyBootUpdatePackage));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return Unit.Default;
        }

        private async Task ImportPackage()
        {
            var filePath = await SelectNewPackageInteraction.Handle(Unit.Default);

            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    // Reads the package from the chosen file, asks before overwriting a package
                    // already in the library, then imports it and refreshes the list.
                    var newPackage = new Pkg();
                    var performImort = true;

                    // Inspect opens the package without extracting it, which is enough to read
                    // the metadata used for the duplicate check and the prompt.
                    newPackage.Open(filePath, Pkg.OpenMode.Inspect);

                    // Without a duplicate, performImort stays true and the import proceeds without
                    // a prompt.
                    if (_fwLibrary.ContainsPkg(newPackage))
                    {
                        var builder = new StringBuilder();

                        builder.AppendLine(string.Format("FW library already contains a package {0} for {1} device.",
                            newPackage.Upgrade.FW[0].Version, newPackage.Upgrade.Device.Name));
                        builder.Append("Do you want to overwrite it?");

                        performImort = await AskConfirmOverWriteInteraction.Handle(builder.ToString());
                    }

                    // Short-circuit: a declined overwrite skips ImportPkg entirely, and the list
                    // is refreshed only when ImportPkg reports success.
                    if (performImort && _fwLibrary.ImportPkg(newPackage, filePath))
                    {
                        UpdateFwPackagesList((
                            SelectedDevice,
                            ViewOnlyMostRecentPackage,
                            ViewOnlyBootUpdatePackage));
                    }

                    newPackage = null;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Shows the chosen processor's release notes, or leaves the list empty for a null
        /// processor or null notes.
        /// </summary>
        private void UpdateReleaseNotes(UpgradableProcessorViewModel processor)
        {
            ReleaseNotes.Clear();

            if (processor != null)
            {
                if (processor.ReleaseNotes != null)
                {
                    ReleaseNotes.AddRange(processor.ReleaseNotes);
                    ReleaseNotesLabel = $"FW {processor.Name} {processor.Version} release notes:";
                }
            }
        }

        private async Task CloseWindow()
        {
            await CloseWindowInteraction.Handle(Unit.Default);
        }

        /// <summary>
        /// In Select mode removal needs a selected package; in every other mode the command stays
        /// enabled.
        /// </summary>
        private bool CanExecuteRemovePackages(FwPackageViewModel arg)
        {
            if (ViewMode == ViewMode.Select)
                return (arg != null);

            return true;
        }
        #endregion
    }
}
