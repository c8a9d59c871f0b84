using System;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using Wpf_SelvaVio.Views;

namespace Wpf_SelvaVio.Services
{
    public static class NotificationService
    {
        public static async Task ShowAsync(string dialogIdentifier, string message, NotificationType type = NotificationType.Info)
        {
            var nv = new NotificationView(message, type);
            var session = DialogHost.GetDialogSession(dialogIdentifier);
            // An open session on this identifier is closed first, because DialogHost cannot show a
            // second dialog while one is open.
            session?.Close();

            // This call is not awaited, so the three-second timer starts right away. After 3000 ms
            // the notification is closed if it is still the open dialog on the identifier.
            DialogHost.Show(nv, dialogIdentifier);

            await Task.Delay(3000);

            if (DialogHost.IsDialogOpen(dialogIdentifier) && DialogHost.GetDialogSession(dialogIdentifier)?.Content == nv)
                DialogHost.Close(dialogIdentifier);  
        }
    }
}
