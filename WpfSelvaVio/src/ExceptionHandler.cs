using System;
using System.Diagnostics;
using System.Windows;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Error handling shared by the windows: Break and Assert stop in an attached debugger only,
    /// Handle and ShowError log the exception and tell the user.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void Break()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        public static void Assert(bool condition, string message = "")
        {
            Debug.Assert(condition, message);
        }

        public static void Handle(Exception ex, bool showMessage = false)
        {
            Norberio.Common.Log.TraceException(ex);
            if (showMessage)
                ShowError(ex);
        }

        public static void ShowError(Exception ex, string message = "")
        {
            Log.WriteStringToLog(ex, message);
            MyMessageBox.Show(string.IsNullOrEmpty(message) ? ex.Message : message + "\n\n" + ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
