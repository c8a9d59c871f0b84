namespace Norberio.Discovery
{
    /// <summary>
    /// Marks the probe device that only identifies the model during discovery.
    /// </summary>
    public interface IVirtualDiscoveryDevice
    {
    }
}
