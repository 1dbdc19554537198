/*
 * Caches small and big icon bitmaps keyed by the string id of a ShellItemIconIdentifier, guarded
 * by one lock whose read side serves lookups and whose write side serves insertions. Dummy
 * identifiers bypass the dictionary and get one shared 1x1 bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ALLATO.Framework.Threading;

namespace ALLATO.FileSystem.ShellWrappers
{
	internal class ShellFileSystemIconCache
	{
		#region Support Types

		/// <summary>
		/// Holds both sizes for one key; ShellFileSystem.GetIcon stores the same bitmap in both
		/// slots when only one size exists.
		/// </summary>
		private class IconCacheEntry
		{
			public IconCacheEntry(Bitmap smallIcon, Bitmap bigIcon)
			{
				SmallIcon = smallIcon;
				BigIcon = bigIcon;
			}

			public Bitmap SmallIcon { get; private set; }
			public Bitmap BigIcon { get; private set; }
		}

		#endregion

		/// <summary>
		/// Shared by every cache instance and returned for any Dummy identifier without a lookup.
		/// </summary>
		private static readonly Bitmap mDummmyIconBitmap = new Bitmap(1, 1);
		/// <summary>
		/// Keyed by ShellItemIconIdentifier.GetStringId.
		/// </summary>
		private readonly Dictionary<string, IconCacheEntry> IconCache = new Dictionary<string, IconCacheEntry>();
		private readonly IReadWriteLockable CacheLock = LockFactory.DefaultInstance.CreateReadWriteLock(LockFactory.SpecialLockType.Default);

		#region Public members

		/// <summary>
		/// Returns null for a null identifier, a null id or a missing key.
		/// </summary>
		public Bitmap GetIcon(ShellItemIconIdentifier identifier, bool bigIcon)
		{
			if (identifier == null)
				return null;

			if (identifier.Type == ShellItemIconIdentifier.IconType.Dummy)
				return mDummmyIconBitmap;

			string iconID = GetIconID(identifier);
			if (iconID == null)
				return null;

			using (CreateDisposableReadCacheLock())
			{
				IconCacheEntry entry;
				if (!IconCache.TryGetValue(iconID, out entry))
					return null;

				if (entry != null && bigIcon)
					return entry.BigIcon;
				if (entry != null)
					return entry.SmallIcon;
			}

			return null;
		}

		/// <summary>
		/// Leaves an existing entry untouched and returns false; insertion errors are logged and
		/// also give false.
		/// </summary>
		public bool AddIcon(ShellItemIconIdentifier identifier, Bitmap smallIcon, Bitmap bigIcon)
		{
			string iconID = GetIconID(identifier);
			if (iconID == null)
				return false;

			using (CreateDisposableWriteCacheLock())
			{
				try
				{
					if (IconCache.ContainsKey(iconID))
						return false;

					IconCache.Add(iconID, new IconCacheEntry(smallIcon, bigIcon));
					return true;
				}
				catch (Exception ex)
				{
					FileSystemLog.LogLine("WARNING : Failed to cache icon : {0}", ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Replaces an existing entry instead of refusing it; returns false only for a null id or
		/// an insertion error.
		/// </summary>
		public bool AddOrUpdate(ShellItemIconIdentifier identifier, Bitmap smallIcon, Bitmap bigIcon)
		{
			string iconID = GetIconID(identifier);
			if (iconID == null)
				return false;

			using (CreateDisposableWriteCacheLock())
			{
				try
				{
					if (IconCache.ContainsKey(iconID))
					{
						IconCache[iconID] = new IconCacheEntry(smallIcon, bigIcon);
						return true;
					}

					IconCache.Add(iconID, new IconCacheEntry(smallIcon, bigIcon));
					return true;
				}
				catch (Exception ex)
				{
					FileSystemLog.LogLine("WARNING : Failed to cache icon : {0}", ex);
					return false;
				}
			}
		}

		#endregion

		private IDisposable CreateDisposableReadCacheLock()
		{
			return CacheLock.LockDisposable(LockType.Read);
		}

		private IDisposable CreateDisposableWriteCacheLock()
		{
			return CacheLock.LockDisposable(LockType.Write);
		}

		/// <summary>
		/// A null id makes every caller skip the dictionary.
		/// </summary>
		private static string GetIconID(ShellItemIconIdentifier identifier)
		{
			if (identifier == null)
				return null;

			return identifier.GetStringId();
		}

	}
}
