using System;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.UC
{
    /// <summary>
    /// Edits a time span as hours, minutes and seconds.
    /// </summary>
    public partial class SetTime : UserControl
    {
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(TimeSpan), typeof(SetTime),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTimeChanged));

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public SetTime()
        {
            InitializeComponent();
            ShowTime();
        }

        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SetTime)d).ShowTime();
        }

        private void ShowTime()
        {
            txtHours.Text = ((int)Time.TotalHours).ToString();
            txtMinutes.Text = Time.Minutes.ToString("D2");
            txtSeconds.Text = Time.Seconds.ToString("D2");
        }

        /// <summary>
        /// A field that does not hold a whole number of zero or more puts the last valid time back.
        /// </summary>
        private void Field_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(txtHours.Text, out int hours) && int.TryParse(txtMinutes.Text, out int minutes) && int.TryParse(txtSeconds.Text, out int seconds)
                && hours >= 0 && minutes >= 0 && seconds >= 0)
                Time = new TimeSpan(hours, minutes, seconds);
            ShowTime();
        }
    }
}
