using System.Windows;
using Wpf_SelvaVio.Classes;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Message box with the application's title, owned by the window that holds the calling
    /// control.
    /// </summary>
    public static class MyMessageBox
    {
        public static MessageBoxResult Show(DependencyObject owner, string text, MessageBoxButton button, MessageBoxImage image)
        {
            Window wnd = owner != null ? Window.GetWindow(owner) : null;
            if (wnd == null)
                return Show(text, button, image);
            return MessageBox.Show(wnd, text, Global.MSG_BOX_TITLE, button, image);
        }

        public static MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(text, Global.MSG_BOX_TITLE, button, image);
        }
    }
}
