using SeldeVo.FwUpgrade;

namespace SeldeVo
{
    /// <summary>
    /// Contract for devices whose firmware can be checked or upgraded from a package file; callers
    /// learn of progress only through the Done event.
    /// </summary>
    public interface IUpgradable
    {
        /// <summary>
        /// Raised when an upgrade or check step finishes.
        /// </summary>
        event ActivityDoneEventHandler Done;

        /// <summary>
        /// Check or do the update process of the firmware on a device.
        /// </summary>
        /// <output> Done events </output>
        void FwUpgrade(string fileName, Pkg.FileType fileType, bool check, Version updatingVersion);

        /// <summary>
        /// Check if the device is going to reboot during the update process 
        /// </summary>
        bool IsBootRequired { get; set; }
        /// <summary>
        /// Check if the device is busy doing a fw update process
        /// </summary>
        bool IsFwUpdateProcessActive { get; set; }
    }
}
