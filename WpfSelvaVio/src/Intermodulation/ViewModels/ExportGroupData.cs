/*
 * Holds the settings of one group export as bindable properties; [Reactive] makes each marked
 * setter raise change notifications, and the constructor fills in the default name and
 * description.
 */
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class ExportGroupData : ReactiveObject
    {
        public const string DEFAULT_GR_NAME = "CALC-GR";
        public const string DEFAULT_GR_DESCR = "Calculated frequencies";
        [Reactive] public int GroupIndex { get; set; }
        [Reactive] public string Name { get; set; }
        [Reactive] public string Description { get; set; }
        [Reactive] public bool LockSolutions { get; set; }
        [Reactive] public bool HideRemainingChannels { get; set; }
        /// <summary>
        /// Without [Reactive], setting this raises no change notification of its own.
        /// </summary>
        public bool LockRemainingChannels { get; set; }

        public ExportGroupData()
        {
            Name = DEFAULT_GR_NAME;
            Description = DEFAULT_GR_DESCR;
        }
    }
}
