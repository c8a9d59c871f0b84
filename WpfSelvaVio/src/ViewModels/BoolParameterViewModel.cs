/*
 * Exposes a BoolParameter to the view by handing it unchanged to the generic ParameterViewModel
 * base.
 */
using Norberio.Common.Data;

namespace Wpf_SelvaVio.ViewModels
{
    /// <summary>
    /// Bool параметр
    /// </summary>
    public class BoolParameterViewModel : ParameterViewModel<bool>
    {
        public BoolParameterViewModel(BoolParameter parameter) : base(parameter) { }
    }
}
