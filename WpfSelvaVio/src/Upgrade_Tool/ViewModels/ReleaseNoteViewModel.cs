using static SeldeVo.FwUpgrade.Pkg.UpgradeInfo;

namespace Wpf_SelvaVio.Upgrade_Tool.ViewModels
{
    /// <summary>
    /// One release note; FwLibWnd groups the notes by Category.
    /// </summary>
    public class ReleaseNoteViewModel
    {
        public string Text { get; private set; }
        public string Category { get; private set; }

        public ReleaseNoteViewModel(RelNote note)
        {
            Text = note.Text;
            Category = note.IsBugFix ? "Bug fixes" : "Changes";
        }

        public override string ToString() => Text;
    }
}
