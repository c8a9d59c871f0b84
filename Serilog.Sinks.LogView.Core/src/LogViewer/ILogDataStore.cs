using DynamicData;
using System;

namespace LogViewer.Core
{
    /// <summary>
    /// Store of the log entries: the DataStoreLoggerSink adds to it, the log viewer watches it.
    /// </summary>
    public interface ILogDataStore
    {
        void AddEntry(LogModel logModel);

        IObservable<IChangeSet<LogModel>> Connect();

        void Clear();

        /// <summary>
        /// The entry added last, or null when the store is empty.
        /// </summary>
        LogModel Last();
    }
}
