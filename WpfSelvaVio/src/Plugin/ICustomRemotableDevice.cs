using Norberio.RemoteControl;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// A remotely controllable unit that a master controls only in its own (custom) way, like the
    /// custom transmitters: the settings window gives it no master remote control page.
    /// </summary>
    public interface ICustomRemotableDevice : IRemotableDevice
    {
    }
}
