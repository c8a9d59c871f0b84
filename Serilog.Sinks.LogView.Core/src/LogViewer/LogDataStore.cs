using DynamicData;
using System;
using System.Linq;

namespace LogViewer.Core
{
    /// <summary>
    /// Thread-safe ILogDataStore kept in a DynamicData source list, so entries may be added from
    /// any logging thread while the viewer is connected.
    /// </summary>
    public class LogDataStore : ILogDataStore
    {
        private readonly SourceList<LogModel> _entries = new SourceList<LogModel>();

        public void AddEntry(LogModel logModel)
        {
            _entries.Add(logModel);
        }

        public IObservable<IChangeSet<LogModel>> Connect()
        {
            return _entries.Connect();
        }

        public void Clear()
        {
            _entries.Clear();
        }

        public LogModel Last()
        {
            return _entries.Items.LastOrDefault();
        }
    }
}
