/*
 * Abstract base for MATF settings view models that adds a Processor reference. Initialize stores
 * it, so overrides call base.Initialize before reading Processor.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Norberio.Common.Data;
using SeldeVo.MATF;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.Settings.ViewModels
{
    public abstract class MATFViewModelBase : DeviceSettingsViewModelBase
    {
        #region Public properties

        public Proc Processor { get; protected set; }

        #endregion Public properties

        #region Public methods

        internal virtual void Initialize(Proc processor)
        {
            
            Processor = processor;

        }

        #endregion Public methods
    }
}
