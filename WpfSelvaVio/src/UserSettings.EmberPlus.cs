using System.Collections.Generic;
using System.Linq;
using Norberio.EmberPlusServer;
using SeldeVo;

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
        /// Starts the program's Ember+ provider when it is enabled, and attaches the units whose
        /// EMBER+ page asks for it (AttchRequired, also when applied while it was off); stops it
        /// when not.
        /// </summary>
        public void ApplyTo(EmberPlusServer server, IEnumerable<WDevice> units)
        {
            if (IsProviderEnabled)
            {
                server.StartServer();
                foreach (var device in units.OfType<IEmberPlusDevice>().Where(d => d.AttchRequired))
                    device.AttachToProvider();
            }
            else
                server.StopServer();
        }
    }
}
