using System.Windows;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    public partial class DeviceSetting
    {
        /// <summary>
        /// Click handler of a page's channel memory button: asks the settings window to show the
        /// channel memory of the unit's main processor in the first view.
        /// </summary>
        protected void ShowChMemView(object sender, RoutedEventArgs e)
        {
            ShowChMemView(0, _device?.MainProcessor as IChMemMgr, _device?.MainProcessor as IChMemProcessor);
        }

        /// <summary>
        /// Asks the settings window to show the channel memory of chMemMgr in view viewIndex (0 or 1).
        /// </summary>
        protected void ShowChMemView(int viewIndex, IChMemMgr chMemMgr, IChMemProcessor chMemProcessor)
        {
            OnChMemShowRequired(new ChMemViewData { ViewIndex = viewIndex, ChMemMgr = chMemMgr, ChMemProcessor = chMemProcessor });
        }
    }
}
