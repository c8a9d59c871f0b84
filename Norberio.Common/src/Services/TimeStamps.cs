namespace Norberio.Common.Services
{
    /// <summary>
    /// Logger time stamps type.
    /// </summary>
    public enum TimeStamps
    {
        None,
        Time,
        Incremental
    }
}
