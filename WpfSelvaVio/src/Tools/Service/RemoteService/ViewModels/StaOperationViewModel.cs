/*
 * An immutable list item that pairs a StaOperation with its display text and an optional
 * background brush; ToString returns the text so lists and combo boxes show the label.
 */
namespace Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels
{
    using System.Collections.Generic;
    using System.Reactive.Linq;
    using System.Windows.Media;
    using ReactiveUI;

    public class StaOperationViewModel : ViewModelBase
    {
        /// <summary>
        /// Display labels for each operation; the constructor throws KeyNotFoundException for any
        /// StaOperation value missing here.
        /// </summary>
        private static readonly Dictionary<StaOperation, string> _opTexts = new Dictionary<StaOperation, string>()
        {
            { StaOperation.None, "None" },
            { StaOperation.Activate, "Activate" },
            { StaOperation.Deactivate, "Deactivate" },
        };

        public StaOperation Operation { get; private set; }

        public string Text { get; private set; }

        public SolidColorBrush Background { get; private set; }

        public StaOperationViewModel(StaOperation operation, SolidColorBrush background = null)
        {
            this.Operation = operation;
            this.Text = StaOperationViewModel._opTexts[operation];
            // A null brush leaves the item's background to the view.
            this.Background = background;
        }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
