using Wpf_SelvaVio.Tools.Service.RemoteService;

namespace Wpf_SelvaVio
{
    public partial class MainWindow
    {
        /// <summary>
        /// Opens the remote service requests window, which signs in with these credentials.
        /// </summary>
        public void ShowRemoteServiceRequestsWindow(string email, string password)
        {
            new RemoteServiceWindow { Email = email, Password = password, Owner = this }.Show();
        }
    }
}
