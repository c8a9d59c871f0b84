// Stand-in for MaterialDesignThemes.Wpf written for this project: only what WpfSelvaVio (043) uses.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows content as a dialog named by an identifier. Each dialog is a plain tool window
    /// over the active window; one dialog at a time is open per identifier.
    /// </summary>
    public static class DialogHost
    {
        private static readonly Dictionary<object, DialogSession> Sessions = new Dictionary<object, DialogSession>();

        /// <summary>
        /// Opens the dialog without blocking; the task ends when it closes. An open dialog on the
        /// same identifier is closed first.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            Close(dialogIdentifier);
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            var window = new Window
            {
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null && owner.IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            if (owner != null && owner.IsVisible)
                window.Owner = owner;
            var session = new DialogSession(window);
            var done = new TaskCompletionSource<object>();
            window.Closed += (s, e) =>
            {
                if (Sessions.TryGetValue(dialogIdentifier, out var open) && open == session)
                    Sessions.Remove(dialogIdentifier);
                done.TrySetResult(null);
            };
            Sessions[dialogIdentifier] = session;
            window.Show();
            return done.Task;
        }

        /// <summary>
        /// The open dialog on the identifier, or null.
        /// </summary>
        public static DialogSession GetDialogSession(object dialogIdentifier)
        {
            return Sessions.TryGetValue(dialogIdentifier, out var session) ? session : null;
        }

        public static bool IsDialogOpen(object dialogIdentifier)
        {
            return Sessions.ContainsKey(dialogIdentifier);
        }

        public static void Close(object dialogIdentifier)
        {
            GetDialogSession(dialogIdentifier)?.Close();
        }
    }

    public class DialogSession
    {
        private readonly Window _window;

        internal DialogSession(Window window)
        {
            _window = window;
        }

        /// <summary>
        /// What the dialog shows.
        /// </summary>
        public object Content => _window.Content;

        public void Close()
        {
            _window.Close();
        }
    }
}
