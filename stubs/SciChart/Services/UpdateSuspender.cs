// Stand-in for SciChart (Abt.Controls.SciChart.Services.Interfaces), written for this project: the
// token returned by SuspendUpdates on surfaces and data series.
using System;

namespace Abt.Controls.SciChart.Services.Interfaces
{
    public interface IUpdateSuspender : IDisposable
    {
    }

    /// <summary>
    /// Counts nested suspensions; the resume action runs when the outermost one is disposed.
    /// </summary>
    internal class UpdateSuspender : IUpdateSuspender
    {
        private readonly Action _resume;
        private bool _disposed;

        public UpdateSuspender(Action resume)
        {
            _resume = resume;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _resume();
        }
    }
}
