/*
 * Keeps a caller-supplied Dictionary and a DynamicData SourceCache in step, so the same items can
 * be read directly and also watched as a change stream. Each write through the adapter goes to the
 * dictionary first and then to the cache. Reads come from the dictionary, and subscribers get
 * cache changes through Connect. If the dictionary is edited directly, SyncFromDictionary must be
 * called to bring the cache back in line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;

namespace Wpf_SelvaVio.Data
{
	
		public class ObservableDictionaryAdapter<TKey, TValue>:IDisposable
		{
			private readonly Dictionary<TKey, TValue> _dictionary;
			private readonly SourceCache<TValue, TKey> _cache;
			private readonly Func<TValue, TKey> _keySelector;

			public ObservableDictionaryAdapter(Dictionary<TKey, TValue> dictionary, Func<TValue, TKey> keySelector)
			{
				_dictionary = dictionary;
				_keySelector = keySelector;
				_cache = new SourceCache<TValue, TKey>(_keySelector);
				_cache.AddOrUpdate(_dictionary.Values);
			}

			public IObservable<IChangeSet<TValue, TKey>> Connect()
			{
				return _cache.Connect();
			}

			public IEnumerable<TValue> Items => _dictionary.Values;
			public int Count => _dictionary.Count;

			public void AddOrUpdate(TKey key, TValue value)
			{
				_dictionary[key] = value;
				// The cache takes this value's key from the key selector, so the key argument only
				// affects the dictionary.
				_cache.AddOrUpdate(value);
			}

			public bool Remove(TKey key)
			{
				// The cache is touched only when the dictionary held the key, so a missing key
				// publishes no change.
				if (_dictionary.Remove(key))
				{
					_cache.RemoveKey(key);
					return true;
				}
				return false;
			}

			public bool TryGetValue(TKey key, out TValue value)
			{
				return _dictionary.TryGetValue(key, out value);
			}

			public void Clear()
			{
				_dictionary.Clear();
				_cache.Clear();
			}

			public void SyncFromDictionary()
			{
				// Edit batches the upserts and removals into one change set for subscribers.
				_cache.Edit(updater =>
				{
					updater.AddOrUpdate(_dictionary.Values);

					// Remove any keys that are no longer in the dictionary
					var keysToRemove = _cache.Keys.Except(_dictionary.Keys).ToList();
					updater.RemoveKeys(keysToRemove);
				});
			}

			public void Dispose()
			{
				_cache.Dispose();
			}
		}
	
}
