using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ALLATO.Core;

/// <summary>
/// Keeps a weak reference to each image that we give out.
/// 
/// We'll just go by filename for now.
/// </summary>
internal class ImageObjectCache : IWeakEventListener
{
	/// <summary>
	/// Keys are always lower-invariant full paths, so lookups and renames match regardless of case.
	/// </summary>
	private readonly Dictionary<string, WeakReference> imageCacheFilenameLookup = [];

	public ImageObjectCache()
	{
		// WindowsBase's PropertyChangedEventManager is not implemented under Mono. The one cache
		// (the document images' shared core images) lives as long as the process, so a plain
		// subscription delivers what the weak one did.
		ImageCachePathChangeNotification.DefaultInstance.PropertyChanged += (argSender, argArgs) =>
			ReceiveWeakEvent(typeof(System.ComponentModel.PropertyChangedEventManager), argSender, argArgs);
	}

	public void AddImageToCache(Image image)
	{
		if (image == null)
		{
			return;
		}
		// Images with a null or blank path are never cached; a later add for the same path
		// replaces the earlier entry.
		WeakReference value = new WeakReference(image);
		string fullpathFilename = image.FullpathFilename;
		if (string.IsNullOrWhiteSpace(fullpathFilename))
		{
			return;
		}
		lock (imageCacheFilenameLookup)
		{
			imageCacheFilenameLookup[fullpathFilename.ToLowerInvariant()] = value;
		}
	}

	public void RemoveImageFromCache(string file)
	{
		lock (imageCacheFilenameLookup)
		{
			imageCacheFilenameLookup.Remove(file.ToLowerInvariant());
		}
	}

	public Image? GetImageFromCache(string file)
	{
		lock (imageCacheFilenameLookup)
		{
			// A hit needs a live target that is neither disposed nor missing its file; any other
			// entry yields null but stays in the dictionary.
			if (imageCacheFilenameLookup.TryGetValue(file.ToLowerInvariant(), out var value) && value.IsAlive && value.Target is Image { IsDisposed: false, IsFileAvailable: true } result)
			{
				return result;
			}
		}
		return null;
	}

	public bool ReceiveWeakEvent(Type managerType, object? sender, EventArgs e)
	{
		// Only events from the shared notifier are handled, matched by PropertyName against its
		// event constants; anything else returns false.
		if (managerType == typeof(System.ComponentModel.PropertyChangedEventManager) && sender.GetType() == typeof(ImageCachePathChangeNotification))
		{
			ImageCachePathChangeNotification.PathChangeEventArgs pathChangeEventArgs = (ImageCachePathChangeNotification.PathChangeEventArgs)e;
			switch (pathChangeEventArgs.PropertyName)
			{
			case "FolderNameChanged":
				RefreshAllImagePaths(pathChangeEventArgs.OldPath);
				return true;
			case "FileChange":
				UpdateImagePath(pathChangeEventArgs.OldPath);
				return true;
			case "FileDeleted":
				RemoveImageFromCache(pathChangeEventArgs.OldPath);
				return true;
			}
		}
		return false;
	}

	private void UpdateImagePath(string imageFile)
	{
		string imageFileAsLowerInvariant = imageFile.ToLowerInvariant();
		lock (imageCacheFilenameLookup)
		{
			if (!imageCacheFilenameLookup.TryGetValue(imageFileAsLowerInvariant, out var value))
			{
				return;
			}
			imageCacheFilenameLookup.Remove(imageFileAsLowerInvariant);
			// The entry is re-keyed under the image's current path, which must already be updated.
			// If the image is collected or its path is blank, the entry is simply dropped.
			if (((ICoreImage)(value.Target as IImage))?.FullpathFilename is { } fullpathFilename && !string.IsNullOrWhiteSpace(fullpathFilename))
			{
				imageCacheFilenameLookup[fullpathFilename.ToLowerInvariant()] = value;
			}
		}
	}

	private void RefreshAllImagePaths(string oldPath)
	{
		lock (imageCacheFilenameLookup)
		{
			string oldPathAsLowerInvariant = oldPath.ToLowerInvariant();
			// Only refresh the keys that have images inside the old path
			foreach (string item in imageCacheFilenameLookup.Keys.Where(k => (Path.GetDirectoryName(k) ?? string.Empty).ToLowerInvariant() == oldPathAsLowerInvariant).ToArray())
			{
				// Re-entering the same lock is fine because Monitor locks are reentrant.
				UpdateImagePath(item);
			}
		}
	}
}
