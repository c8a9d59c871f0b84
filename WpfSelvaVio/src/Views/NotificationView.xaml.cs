/*
 * Displays one notification message with an icon and color chosen from its type, and can animate
 * itself away. The constructor fills in the text and icon. DismissAsync plays a half-second slide
 * to the right with a fade-out and finishes only when the storyboard completes, so a caller can
 * await it before removing the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System;
using MaterialDesignThemes.Wpf;

namespace Wpf_SelvaVio.Views
{
    public partial class NotificationView : UserControl
    {
        /// <summary>
        /// Any type other than Success, Warning or Error gets the information icon in light blue.
        /// </summary>
        public NotificationView(string message, NotificationType type)
        {
            InitializeComponent();
            MessageText.Text = message;

            // Устанавливаем иконку и цвет по типу уведомления
            (PackIconKind iconKind, Brush brush) = type switch
            {
                NotificationType.Success => (PackIconKind.CheckCircle, Brushes.LightGreen),
                NotificationType.Warning => (PackIconKind.Warning, Brushes.Orange),
                NotificationType.Error => (PackIconKind.Bug, Brushes.OrangeRed),
                _ => (PackIconKind.Information, Brushes.LightBlue)
            };

            Icon.Kind = iconKind;
            Icon.Foreground = brush;
        }

        // Метод для исчезновения уведомления с анимацией
        public async Task DismissAsync()
        {
            var storyboard = new Storyboard();

            // Moves the Translate element's X from 0 to 200, easing in so the movement starts
            // slowly and speeds up.
            var slideAnimation = new DoubleAnimation
            {
                From = 0,
                To = 200,
                Duration = TimeSpan.FromMilliseconds(500),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            Storyboard.SetTarget(slideAnimation, Translate);
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath("X"));

            // The fade has the same 500 ms duration, so the control becomes fully transparent as
            // it reaches the end of the slide.
            var opacityAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(500)
            };
            Storyboard.SetTarget(opacityAnimation, RootBorder);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("Opacity"));

            storyboard.Children.Add(slideAnimation);
            storyboard.Children.Add(opacityAnimation);

            // The Completed handler sets the task's result, which turns the storyboard's event
            // into something the method can await.
            var tcs = new TaskCompletionSource<bool>();
            storyboard.Completed += (s, e) => tcs.SetResult(true);
            storyboard.Begin();

            await tcs.Task;
        }
    }
}
