/*
 * Event argument that carries one exception to event handlers; the exception is set only through
 * the constructor.
 */
using System;

namespace Brarolio.Core.Data
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception
        {
            get;
            private set;
        }

        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
