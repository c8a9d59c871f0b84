/*
 * Runs a background thread that polls each registered BackgroundReaderItem every TIME_BASE_MS
 * milliseconds and passes the due items, as one batch, to the Reader delegate supplied by the
 * caller. Items must be registered with AddItem before Start is called. AddItem and Clear throw
 * while the thread is alive, so the list only changes between Stop and Start.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SeldeVo
{
    public class BackgroundReader
    {
        /// <summary>
        /// Runs on the worker thread with the items due in the current tick. The list is reused and
        /// cleared on the next tick, so it should not be kept.
        /// </summary>
        public delegate void Reader(List<BackgroundReaderItem> items);

        public const int TIME_BASE_MS = 100;

        private Thread _threadRd;

        private Reader _readerFunction;

        private List<BackgroundReaderItem> Items { get; set; }

        public BackgroundReader(Reader readerFunction)
        {
            _readerFunction = readerFunction;
            Items = new List<BackgroundReaderItem>();
        }

        /// <summary>
        /// Starts no thread when no items are registered, so IsRunning stays false.
        /// </summary>
        public void Start()
        {
            if (Items.Count > 0)
            {
                if (_threadRd != null)
                {
                    _threadRd = null;
                }
                _threadRd = new Thread(ReadFunctionThread);
                _threadRd.IsBackground = true;
                _threadRd.Start();
            }
        }

        public void Stop()
        {
            if (_threadRd != null)
            {
                try
                {
                    _threadRd.Abort();
                }
                catch
                {
                }
                finally
                {
                    _threadRd = null;
                }
            }
        }

        public void AddItem(byte code, int period, byte[] param = null)
        {
            // The worker enumerates Items without a lock, so changing the list while it runs could
            // break that enumeration. This check refuses changes until the thread has stopped or
            // ended.
            if ((_threadRd == null) || (!_threadRd.IsAlive) )
            {
                var newItem = new BackgroundReaderItem(code, period, param);
                Items.Add(newItem);
            }
            else
            {
                throw new Exception("Read thread must be stopped");
            }
        }

        public void AddItem(byte group, byte code, int period, byte[] param = null)
        {
            if ((_threadRd == null) || (!_threadRd.IsAlive) )
            {
                var newItem = new BackgroundReaderItem(group, code, period, param);
                Items.Add(newItem);
            }
            else
            {
                throw new Exception("Read thread must be stopped");
            }
        }

        public void Clear()
        {
            if ((_threadRd == null) || (!_threadRd.IsAlive))
            {
                Items.Clear();
            }
            else
            {
                throw new Exception("Read thread must be stopped");
            }
        }

        private void ReadFunctionThread()
        {
            var toRead = new List<BackgroundReaderItem>();
            while (true)
            {
                toRead.Clear();
                // Reading IsElapsed counts down an item's prescaler, so each item is queried once
                // per tick. An item with a 300 ms period becomes due on every third pass.
                foreach (var item in Items)
                {
                    if (item.IsElapsed)
                    {
                        toRead.Add(item);
                    }
                }
                if (toRead.Count > 0)
                {
                    _readerFunction(toRead);
                }
                // The sleep sets the tick length. Time spent in the reader function is added to
                // it, so the real periods stretch when reading is slow.
                Thread.Sleep(TIME_BASE_MS);
            }
        }

        public bool IsRunning
        {
            get { return (_threadRd != null) && _threadRd.IsAlive; }
        }
    }
}
