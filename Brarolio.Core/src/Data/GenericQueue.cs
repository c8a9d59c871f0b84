/*
 * Thread-safe FIFO queue: Put, Get, Count and Flush each hold a monitor on the queue instance
 * while they touch the inner Queue<T>, so calls from different threads never interleave inside it.
 */
using System.Collections.Generic;
using System.Threading;

namespace Brarolio.Core.Data
{
    public class GenericQueue<T>
    {
        private Queue<T> _queue;
        public int Count
        {
            get
            {
                try
                {
                    // The lock is taken on this instance, so outside code that locks the same
                    // GenericQueue object contends with these calls.
                    Monitor.Enter(this);
                    return _queue.Count;
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public GenericQueue()
        {
            _queue = new Queue<T>();
        }

        public void Put(T msg)
        {
            try
            {
                Monitor.Enter(this);
                _queue.Enqueue(msg);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Never blocks or throws on an empty queue.
        /// </summary>
        public T Get()
        {
            try
            {
                Monitor.Enter(this);

                // An empty queue returns default(T), so a caller cannot tell an empty queue from a
                // stored default value such as null or 0.
                if (_queue.Count > 0)
                {
                    return _queue.Dequeue();
                }
                return default(T);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Flush()
        {
            try
            {
                Monitor.Enter(this);
                _queue.Clear();
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
