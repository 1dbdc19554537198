using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Framework.Collections.Concurrent;

public class MemoryCache<TKey, TValue>
{
	/// <summary>
	/// A count limit of zero means no count limit; the size limit always applies.
	/// </summary>
	public MemoryCache(uint argCacheSizeLimit, uint argCacheCountLimit, Action<TValue> argValueDisposeAction = null)
	{
		m_cacheSizeLimit = argCacheSizeLimit;
		m_cacheCountLimit = argCacheCountLimit;
		m_valueDisposeAction = argValueDisposeAction;
	}

	/// <transl><cs>
	/// <summary>
	///   Add an item into the cache.
	///   Important: The cache size argument is not really verified.
	/// </summary>
	/// <param name="argKey">The key for the item.</param>
	/// <param name="argValue">The actual value.</param>
	/// <param name="argSizeOfValue">The size of the argument in the cache size units</param>
	/// </cs></transl>
	/// <returns>False if the argument was too big and couldn't be inserted into the cache</returns>
	public bool Add(TKey argKey, TValue argValue, uint argSizeOfValue)
	{
		// A value larger than the whole cache is refused without evicting anything.
		if (argSizeOfValue > m_cacheSizeLimit)
		{
			return false;
		}

		lock (m_sync)
		{
			if (m_dict.TryGetValue(argKey, out LinkedListNode<CacheEntry> cached) && cached != null)
			{
				// Update an existing entry
				m_list.Remove(cached);
				if (cached.Value != null)
				{
					// The old size is taken off before the new one is added, so the running total
					// counts each key once. The replaced value is not disposed.
					m_currentCacheSize -= cached.Value.Size;
				}
				cached = new LinkedListNode<CacheEntry>(new CacheEntry(argKey, argValue, argSizeOfValue));
			}
			else
			{
				// Create a new entry
				cached = new LinkedListNode<CacheEntry>(new CacheEntry(argKey, argValue, argSizeOfValue));
			}
			// Add first and update dict
			m_list.AddFirst(cached);
			m_dict[argKey] = cached;
			// Example: with limit 100, entries of 40 and 50 total 90; adding 30 gives 120, so the
			// oldest is evicted until the total is within the limit.
			m_currentCacheSize += argSizeOfValue;

			// Remove any extra items
			EnsureLimitsAreObeyed();
			return true;
		}
	}

	/// <summary>
	/// Ensure we are within limits.
	/// </summary>
	private void EnsureLimitsAreObeyed()
	{
		// Evicts from the oldest end until both the size and count limits hold.
		while (m_currentCacheSize > m_cacheSizeLimit || (m_cacheCountLimit > 0 && m_list.Count > m_cacheCountLimit))
		{
			LinkedListNode<CacheEntry> cached = m_list.Last;
			m_list.RemoveLast();
			if (cached?.Value != null)
			{
				m_dict.Remove(cached.Value.Key);
				m_currentCacheSize -= cached.Value.Size;
				m_valueDisposeAction?.Invoke(cached.Value.Value);
			}
		}
	}

	///<transl><cs>
	/// <summary>
	///   Tries to retrieve the value from the cache
	/// </summary>
	/// <param name="argKey">the search key</param>
	/// <param name="argValue">The value if found, null if not found</param>
	/// <returns>Whether the key was found</returns>
	///</cs></transl>
	public bool TryGet(TKey argKey, bool argRemoveEntryFromCache, [MaybeNullWhen(false)] out TValue argValue)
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
				if (m_dict.TryGetValue(argKey, out LinkedListNode<CacheEntry> cached))
				{
					m_list.Remove(cached);
					if (argRemoveEntryFromCache)
					{
						m_dict.Remove(argKey);
						if (cached.Value != null)
						{
							m_currentCacheSize -= cached.Value.Size;
						}
					}
					else
					{
						m_list.AddFirst(cached);
					}
					argValue = cached.Value != null ? cached.Value.Value : default;
					// A stored null value is reported as not found, though its entry stays cached
					// unless removal was asked for.
					return argValue != null;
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
			// Reset here because entries are dropped without going through eviction.
			m_currentCacheSize = 0;
		}
	}

	private uint m_currentCacheSize;
	private readonly uint m_cacheSizeLimit;
	private readonly uint m_cacheCountLimit;
	private readonly object m_sync = new();
	private readonly Dictionary<TKey, LinkedListNode<CacheEntry>> m_dict = new();
	private readonly LinkedList<CacheEntry> m_list = new();
	private readonly Action<TValue> m_valueDisposeAction;

	private class CacheEntry
	{
		public readonly TKey Key;
		public readonly TValue Value;
		public readonly uint Size;

		public CacheEntry(TKey argKey, TValue argValue, uint argSize)
		{
			Key = argKey;
			Value = argValue;
			Size = argSize;
		}
	}
}
