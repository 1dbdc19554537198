using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections.Concurrent;

/// <summary>
/// Least-recently-used cache: the front of the list is newest, the tail is evicted first. The
/// dictionary maps each key to its list node so lookups and moves are constant time.
/// </summary>
public class Cache<TKey, TValue>
	where TValue : class
{
	public Cache(uint argMaxNumberOfItems, [CanBeNull] Action<TValue> argValueDisposeAction = null)
	{
		m_maxNumberOfItems = argMaxNumberOfItems;
		m_valueDisposeAction = argValueDisposeAction;
	}

	/// <summary>
	/// A cache without a limit on the number of items.
	/// </summary>
	public Cache() : this(uint.MaxValue)
	{
	}

	private uint m_maxNumberOfItems;

	///<transl><cs>
	/// <summary>
	/// Add an item into the cache. Keys and values cannot be null
	/// </summary>
	/// <param name="argKey">The key for the item. Cannot be null</param>
	/// <param name="argValue">The actual value. Not allowed to be null</param>
	///</cs></transl>
	public void Add([NotNull] TKey argKey, TValue argValue)
	{
		lock (m_sync)
		{
			if (m_dict.TryGetValue(argKey, out LinkedListNode<CacheEntry> cached) && cached != null)
			{
				// Update an existing entry
				m_list.Remove(cached);
				// The node is reused, so the dictionary entry needs no new node; the value is
				// replaced without calling the dispose action on the old one.
				cached.Value.Value = argValue;
			}
			else
			{
				// Create a new entry
				cached = new LinkedListNode<CacheEntry>(new CacheEntry { Key = argKey, Value = argValue });
			}
			// Add first and update dict
			m_list.AddFirst(cached);
			m_dict[argKey] = cached;

			// Remove any extra items
			TrimToMaxCapacity();
		}
	}

	private void TrimToMaxCapacity()
	{
		// A maximum of zero empties the cache after each Add.
		while (m_list.Count > m_maxNumberOfItems)
		{
			LinkedListNode<CacheEntry> cached = m_list.Last;
			m_list.RemoveLast();
			if (cached?.Value != null)
			{
				m_dict.Remove(cached.Value.Key);
				// The dispose action runs inside the lock, so it must not call back into this
				// cache from another thread.
				m_valueDisposeAction?.Invoke(cached.Value.Value);
			}
		}
	}

	///<transl><cs>
	/// <summary>
	///   Tries to retrieve the value from the cache
	/// </summary>
	/// <param name="argKey">the search key</param>
	/// <param name="argValue">The value if found. If not found not altered</param>
	/// <returns>Whether the key was found</returns>
	///</cs></transl>
	public bool TryGet(TKey argKey, bool argRemoveEntryFromCache, out TValue argValue)
	{
		if (argKey == null)
		{
			argValue = default;
			return false;
		}
		lock (m_sync)
		{
			try
			{
				// Get if in cache
				if (m_dict.TryGetValue(argKey, out LinkedListNode<CacheEntry> existing))
				{
					// A hit moves the entry to the front, so reading also counts as use.
					m_list.Remove(existing);
					if (argRemoveEntryFromCache)
					{
						m_dict.Remove(argKey);
					}
					else
					{
						m_list.AddFirst(existing);
					}
					// Returns true even when the stored value is null.
					argValue = existing.Value?.Value;
					return true;
				}
				argValue = default;
				return false;
			}
			catch (ArgumentNullException)
			{
				argValue = default;
				return false;
			}
		}
	}

	public bool Contains(TKey argKey)
	{
		if (argKey == null)
		{
			return false;
		}
		lock (m_sync)
		{
			return m_dict.ContainsKey(argKey);
		}
	}

	/// <transl><cs>
	/// <summary>
	/// Finds the item in the cache. NOTE: This can be slow as it iterates though all items in the cache.
	/// </summary>
	/// <param name="argIsFound">The 'is this item a match' function.</param>
	/// <returns>The value in the cache or null if it wasn't found.</returns>
	/// </cs></transl>
	public TValue FindValue([NotNull] Func<TValue, bool> argIsFound)
	{
		lock (m_sync)
		{
			// Iterates newest first, so the most recently used match wins.
			CacheEntry found = m_list.FirstOrDefault(x => argIsFound(x.Value));
			return found?.Value;
		}
	}

	public void Clear()
	{
		lock (m_sync)
		{
			foreach (KeyValuePair<TKey, LinkedListNode<CacheEntry>> node in m_dict)
			{
				if (node.Value != null)
				{
					// In case something wrong with the double linked list somehow continue, the dictionary is going to be cleared anyway
					try
					{
						// ReSharper disable once InconsistentlySynchronizedField -- okay here as we already hold the lock...
						m_list.Remove(node.Value);
					}
					catch
					{
					}
					if (node.Value.Value != null)
					{
						m_valueDisposeAction?.Invoke(node.Value.Value.Value);
					}
					node.Value.List?.Clear();
				}
			}
			m_dict.Clear();
			m_list.Clear();
		}
	}

	/// <transl><cs>
	/// <summary>
	/// Change the cache size. Please note that if the new size is smaller
	/// than the old, we cannot release memory but only prevent it from being
	/// fetched from the cache.
	/// </summary>
	/// </cs></transl>
	public void ChangeCacheSize(uint argMaxNumberOfItems)
	{
		lock (m_sync)
		{
			m_maxNumberOfItems = argMaxNumberOfItems;
			// Shrinking evicts and disposes the oldest entries at once.
			TrimToMaxCapacity();
		}
	}

	[NotNull]
	private readonly object m_sync = new();
	[NotNull]
	private readonly Dictionary<TKey, LinkedListNode<CacheEntry>> m_dict = new();
	[NotNull]
	private readonly LinkedList<CacheEntry> m_list = new();
	[CanBeNull]
	private readonly Action<TValue> m_valueDisposeAction;

	private class CacheEntry
	{
		[NotNull]
		public TKey Key;
		public TValue Value;
	}
}
