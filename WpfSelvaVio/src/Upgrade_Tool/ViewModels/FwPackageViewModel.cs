using ReactiveUI;
using SeldeVo.FwUpgrade;

namespace Wpf_SelvaVio.Upgrade_Tool.ViewModels
{
    /// <summary>
    /// One package of the firmware library as listed in FwLibWnd; its data come from the first FW
    /// entry of the package.
    /// </summary>
    public class FwPackageViewModel : ReactiveObject
    {
        private bool _isSelected;

        public LibraryItem LibItem { get; private set; }
        public string Name => LibItem.Package.Upgrade.Device.Name;
        public string Version => LibItem.Package.Upgrade.FW[0].Version?.ToString();
        public string Date => LibItem.Package.Info.Date.ToShortDateString();
        /// <summary>
        /// A package that updates the bootloader carries a BootloaderVersion.
        /// </summary>
        public bool IsCriticalUpdate => LibItem.Package.Upgrade.FW[0].BootloaderVersion != null;

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public FwPackageViewModel(LibraryItem libItem)
        {
            LibItem = libItem;
        }

        public override string ToString() => $"{Name} {Version} ({Date})";
    }
}
