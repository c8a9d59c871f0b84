/*
 * Holds the settings level shown by the device settings window, and raises change notifications
 * when it is set.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Windows;
using Norberio.Common.Data;

namespace Wpf_SelvaVio.Plugin.ViewModels
{
    public class DeviceSettingsWindowViewModel : ViewModelBase
    {
        #region Properties

        [Reactive]
        public SettingsLevel ViewLevel
        { get; set; }

        #endregion Properties

        #region Constructors

        public DeviceSettingsWindowViewModel()
        {
        }

        #endregion
    }
}
