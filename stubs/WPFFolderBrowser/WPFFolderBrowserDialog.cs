// Stand-in for WPFFolderBrowser, written for this project: the folder dialog shown through the
// Windows Forms folder browser.
using System.Windows.Forms;

namespace WPFFolderBrowser
{
    public class WPFFolderBrowserDialog
    {
        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            using (var dlg = new FolderBrowserDialog { SelectedPath = InitialDirectory })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return false;
                FileName = dlg.SelectedPath;
                return true;
            }
        }
    }
}
