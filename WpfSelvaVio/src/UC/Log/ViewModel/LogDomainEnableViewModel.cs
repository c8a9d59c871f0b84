using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Linq;
using static Log.Core.LogDomains;

namespace Wpf_SelvaVio.UC.Log.ViewModel
{
    /// <summary>
    /// Use it for wrap single (boolean) application properties that have to be present in  PropertyGrid
    /// </summary>
    public class LogDomainEnableViewModel : ViewModelBase
    {
        [Reactive]
        public bool IsEnabled { get; set; }
        public string Name { get; }
        /// <summary>
        /// Omitting isEnabled creates the entry enabled. Name is fixed once constructed.
        /// </summary>
        public LogDomainEnableViewModel(string name, bool isEnabled = true) { Name = name; IsEnabled = isEnabled; }
    }
}
