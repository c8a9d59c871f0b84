/*
 * Turns one processor entry of a firmware package into display text: its name, its version as text
 * and its release notes wrapped as ReleaseNoteViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using static SeldeVo.FwUpgrade.Pkg.UpgradeInfo;

namespace Wpf_SelvaVio.Upgrade_Tool.ViewModels
{
    /// <summary>
    /// One FW entry (processor) of a package with its release notes.
    /// </summary>
    public class UpgradableProcessorViewModel
    {
        public string Name { get; private set; }
        public string Version { get; private set; }
        public List<ReleaseNoteViewModel> ReleaseNotes { get; private set; }

        public UpgradableProcessorViewModel(FwData fw)
        {
            Name = fw.ProcessorName;
            // A missing version stays null, and ToString then gives the name with a trailing
            // space; missing notes leave ReleaseNotes null, not empty.
            Version = fw.Version?.ToString();
            ReleaseNotes = fw.RelNotes?.Select(x => new ReleaseNoteViewModel(x)).ToList();
        }

        public override string ToString() => $"{Name} {Version}";
    }
}
