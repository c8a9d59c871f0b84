using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Norberio.EmberPlusServer;
using Norberio.RemoteControl;
using Wpf_SelvaVio.Classes;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The program's Ember+ provider and remote control service: started from the user settings
    /// when the window loads and again each time the settings are saved; the remote service is
    /// closed on exit (CloseEmberPlusServer stops the provider).
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The address the remote service is open on, null while it is closed.
        /// </summary>
        private string _remoteServiceIp;

        private void StartServices()
        {
            ApplyServicesSettings(this, EventArgs.Empty);
            UserSettings.Instance.Saved += ApplyServicesSettings;
        }

        /// <summary>
        /// The Ember+ provider runs while it is enabled. The remote service takes the password
        /// settings, and is open on the interface discovery uses while remote managers may monitor
        /// the units.
        /// </summary>
        private void ApplyServicesSettings(object sender, EventArgs e)
        {
            try
            {
                UserSettings.Instance.EmberPlusData.ApplyTo(EmberPlusServer.Instance, DevicesManager.Instance.DiscoveredDevices.Items.Concat(DevicesManager.Instance.ActiveDevices.Items).Select(d => d.Device));
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ApplyServicesSettings");
            }

            RemoteControlData remoteControl = UserSettings.Instance.RemoteControl;
            remoteControl.ApplyTo(RemoteServer.Instance);
            NetworkInterface netIf = GetSelectedNetworkInterface();
            List<IPAddress> addresses = netIf == null ? null : Global.GetIPAddressFromNetIf(netIf);
            string localIp = remoteControl.IsMonitoringEnabled && addresses != null && addresses.Count > 0 ? addresses[0].ToString() : null;
            if (localIp == _remoteServiceIp)
                return;

            RemoteServer.Instance.CloseService();
            RemoteServer.Instance.LocalIp = localIp;
            RemoteServer.Instance.OpenService();
            _remoteServiceIp = localIp;
        }

        private void StopRemoteService()
        {
            UserSettings.Instance.Saved -= ApplyServicesSettings;
            RemoteServer.Instance.CloseService();
            _remoteServiceIp = null;
        }
    }
}
