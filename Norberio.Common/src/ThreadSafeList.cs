/*
 * Wraps a List<T> behind one private lock object, so adds, removes, clears, counts and
 * enumerations from several threads run one at a time. Enumeration hands out a snapshot copy, so
 * iterating never holds the lock.
 */
namespace Norberio.Common
{
using System;
using System.Collections;
using System.Collections.Generic;

public class ThreadSafeList<T> : IEnumerable<T>
{
    List<T> _list;
    object _locker;
    bool _checkExistanceWhenAdding;

    public ThreadSafeList(bool checkExistanceWhenAdding)
    {
        _list = new List<T>();
        _locker = new object();
        _checkExistanceWhenAdding = checkExistanceWhenAdding;
    }

    public bool Add(T item)
    {
        lock (_locker)
        {
            // Check and insert share one lock, so with the flag set two threads cannot both add an
            // equal item.
            if (_checkExistanceWhenAdding && _list.Contains(item))return false;
            _list.Add(item);
        }

        return true;
    }

    public bool Remove(T item)
    {
        lock (_locker)
        {
            if(_list.Contains(item)) return _list.Remove(item);
        }

        return false;
    }

    public void Clear()
    {
        lock (_locker)
        {
            _list.Clear();
        }
    }

    public int Count
    {
        get
        {
            var c = 0;
            lock (_locker)
            {
                c = _list.Count;
            }

            return c;
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        lock (_locker)
        {
            // The copy is made under the lock, so callers can iterate while other threads change
            // the list and will not see those changes.
            return new List<T>(_list).GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
}
