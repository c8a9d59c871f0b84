using Norberio.EmberPlusServer;

namespace Wpf_SelvaVio
{
    public partial class UserSettings
    {
        /// <summary>
        /// The user's settings of the program's Ember+ provider.
        /// </summary>
        public EmberPlusData EmberPlusData { get; set; } = new EmberPlusData();
    }

    public class EmberPlusData
    {
        /// <summary>
        /// The user enabled the program's Ember+ provider.
        /// </summary>
        public bool IsProviderEnabled { get; set; }

        /// <summary>
        /// Starts the program's Ember+ provider when it is enabled, stops it when not.
        /// </summary>
        public void ApplyTo(EmberPlusServer server)
        {
            if (IsProviderEnabled)
                server.StartServer();
            else
                server.StopServer();
        }
    }
}
