using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Lists what the program is loading (a show file, ...), one line per activity.
    /// </summary>
    public class SplashWindow : Window
    {
        private readonly StackPanel _activities = new StackPanel { Margin = new Thickness(10) };

        public SplashWindow()
        {
            Title = "SelvaVio";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = _activities;
        }

        public void AddLoadingActivity(string activity)
        {
            _activities.Children.Add(new TextBlock { Text = activity });
        }
    }
}
