/*
 * Backs a channel item control with two text labels and a colour rectangle, reached through paired
 * setter and getter methods instead of bindings; the controls come from the XAML, so the
 * constructor's InitializeComponent call must run before any accessor is used.
 */
namespace Wpf_SelvaVio.MFLC
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// This is the logic for UserControl ChannelItem
    /// </summary>
    public partial class ChannelItem : UserControl
    {
        public ChannelItem()
        {
            this.InitializeComponent();
        }

        public void SetTextIntest(string Intest)
        {
            lbIntest.Content = Intest;
        }

        public string GetTextIntest()
        {
            // A null Content returns null, while any non-string content makes this cast throw.
            return (string)lbIntest.Content;
        }

        public void SetText(string Text)
        {
            lbText.Content = Text;
        }

        public string GetText()
        {
            return (string)lbText.Content;
        }

        public void SetColorVisible(bool Visible)
        {
            if (Visible)
            {
                rctColor.Visibility = Visibility.Visible;

            }
            else
            {
                rctColor.Visibility = Visibility.Collapsed;
            }
        }

        public void SetColor(System.Windows.Media.Color clr)
        {
            rctColor.Fill = new System.Windows.Media.SolidColorBrush(clr);
        }
    }
}
