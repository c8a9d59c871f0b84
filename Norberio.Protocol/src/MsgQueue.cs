/*
 * FIFO of messages shared between threads: Put, Get, Flush and Count each take the same lock
 * around the underlying queue.
 */
using System.Collections.Generic;

namespace Norberio.Protocol
{
    public class MsgQueue
    {
        public enum PriorityLevel
        {
            High,
            Medium,
            Count
        }

        Queue<Msg> _queue;
        object _lock = new object();

        public MsgQueue()
        {
            _queue = new Queue<Msg>();
        }

        public void Put(Msg msg)
        {
            lock (_lock)
            {
                _queue.Enqueue(msg);
            }
        }

        /// <summary>
        /// Returns null instead of blocking or throwing when the queue is empty, so callers have to
        /// poll.
        /// </summary>
        public Msg Get()
        {
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    return _queue.Dequeue();
                }
            }
            return null;
        }

        public void Flush()
        {
            lock (_lock)
            {
                _queue.Clear();
            }
        }

        public int Count
        {
            get
            {
                int cnt;
                lock(_lock)
                {
                    cnt = _queue.Count;
                }
                return cnt;
            }
        }

    }
}
