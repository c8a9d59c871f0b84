namespace LogViewer.Core
{
    /// <summary>
    /// A view model that shows the entries of a data store.
    /// </summary>
    public interface ILogDataStoreImpl
    {
        ILogDataStore DataStore { get; }
    }
}
