/*
 * Shows a caption and a value as two labels, lbIntest and lbText, each with its own setter and
 * getter.
 */
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using System.Windows.Threading;

namespace Wpf_SelvaVio.MRK9x0
{
    ///
    /// Interaction logic for ChannelItem.xaml
    ///
    public partial class ChannelItem : UserControl
    {
        public ChannelItem()
        {
            InitializeComponent();
        }
        public void SetTextIntest(string Intest)
        {
            lbIntest.Content = Intest;
        }
        public string GetTextIntest()
        {
            // The cast expects the label content to be a string, as SetTextIntest stores it; any
            // other content type would throw here.
            return ((string)lbIntest.Content);
        }
        public void SetText(string Text)
        {
            lbText.Content = Text;
        }
        public string GetText()
        {
            return ((string)lbText.Content);
        }
    }
}
