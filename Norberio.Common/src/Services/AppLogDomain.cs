namespace Norberio.Common.Services
{
    /// <summary>
    /// Application log domain.
    /// </summary>
    public enum AppLogDomain
    {
        Discovery,
        Gui,
        Communication,
        Remote
    }
}
