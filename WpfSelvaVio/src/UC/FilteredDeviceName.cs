using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Wpf_SelvaVio.UC
{
    /// <summary>
    /// Text box for a device or channel name: accepts only the printable ASCII characters a unit can
    /// store and show, typed or pasted.
    /// </summary>
    public class FilteredDeviceName : TextBox
    {
        public FilteredDeviceName()
        {
            DataObject.AddPastingHandler(this, OnPasting);
        }

        private static bool IsAllowed(string text)
        {
            return text.All(c => c >= ' ' && c <= '~');
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!IsAllowed(e.Text))
                e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(typeof(string)) as string;
            if (text == null || !IsAllowed(text))
                e.CancelCommand();
        }
    }
}
