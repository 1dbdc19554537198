/*
 * Broadcasts image path changes through one process-wide instance. Each static helper calls
 * NotifyPathChanged on DefaultInstance for a folder rename, a file rename or a file deletion. That
 * raises PropertyChanged with a PathChangeEventArgs whose PropertyName selects the case and whose
 * OldPath and NewPath carry the paths, and ImageObjectCache rekeys or drops its entries from it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core;

internal class ImageCachePathChangeNotification : INotifyPropertyChanged
{
	public class PathChangeEventArgs : PropertyChangedEventArgs
	{
		public string NewPath { get; private set; }
		public string OldPath { get; private set; }

		public PathChangeEventArgs(string propertyName, string oldPath, string? newPath) 
			: base(propertyName)
		{
			OldPath = oldPath;
			NewPath = newPath;
		}
	}

	/// <summary>
	/// ExecutionAndPublication lets one thread run the factory, so concurrent first reads of
	/// DefaultInstance share one instance and subscribers never attach to a discarded copy.
	/// </summary>
	private static readonly Lazy<ImageCachePathChangeNotification> sDefaultInstance = new Lazy<ImageCachePathChangeNotification>(() => {
		return new ImageCachePathChangeNotification();
	}, LazyThreadSafetyMode.ExecutionAndPublication);

	public static ImageCachePathChangeNotification DefaultInstance => sDefaultInstance.Value;

	public const string FolderNameChangedEvent = "FolderNameChanged";

	public const string FileRenamedEvent = "FileChange";

	public const string FileDeletedEvent = "FileDeleted";

	public event PropertyChangedEventHandler? PropertyChanged;

	internal static void FolderNameChange(string oldFolderPath, string newFolderPath, ALLATO.FileSystem.IFileSystem fileSystem)
	{
		DefaultInstance.NotifyPathChanged(FolderNameChangedEvent, oldFolderPath, newFolderPath);
	}

	internal static void ImageFileNameChange(string imageFile)
	{
		// No new path is sent, so ImageObjectCache reads the new name from the cached image
		// itself.
		DefaultInstance.NotifyPathChanged(FileRenamedEvent, imageFile, null);
	}

	internal static void ImageFileDeleted(string imageFile)
	{
		DefaultInstance.NotifyPathChanged(FileDeletedEvent, imageFile, null);
	}

	public void NotifyPathChanged(string propertyName, string oldFolderPath, string? newFolderPath)
	{
		this.PropertyChanged.RaiseEvent(this, new PathChangeEventArgs(propertyName, oldFolderPath, newFolderPath));
	}
}
