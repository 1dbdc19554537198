/*
 * Keeps an image collection in step with one file-system directory. A static cache of weak
 * references, keyed by the upper-cased folder path plus a per-subclass postfix, lets derived
 * factory code reuse a live collection for the same document, and the rename handler moves entries
 * under their new key. A fill enqueues add actions for database variants and for files found in
 * the directory onto a background queue. That queue is started when a fill is requested and
 * stopped when one is cancelled. Directory content events later enqueue an add or a remove for
 * each changed file. Files under a compositing lock are parked with a lock-state handler and
 * queued again once the lock clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.FileSystem;
using ALLATO.Framework.UserAnalytics;

using System.IO;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem.CoreExtensions;
using ALLATO.FileSystem.Enums;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal abstract class FolderCollectionBase : LocationDrivenCollectionBase, IFolderCollectionBase, ILocationBasedCollection
	{
		/// <summary>
		/// Shared by every instance and subclass; values are weak references, so a cached
		/// collection can still be collected and readers must check IsAlive before using Target.
		/// </summary>
		protected static readonly Dictionary<string, WeakReference> folderCache = new Dictionary<string, WeakReference>();
		/// <summary>
		/// Equality is reference identity or IDirectoryInfo.Equals on a non-null x; the hash is the
		/// same for every directory, so a lookup depends only on Equals.
		/// </summary>
		private class FolderCacheComparer : IEqualityComparer<IDirectoryInfo>
		{
			public bool Equals (IDirectoryInfo x, IDirectoryInfo y)
			{
				if (ReferenceEquals(x, y)) return true;
				return x != null && x.Equals(y);
			}

			public int GetHashCode (IDirectoryInfo obj)
			{
				return 0;
			}
		}

		[NotNull]
		private readonly ActionsQueueToProcess m_fileSystemEventsToProcess;
		/// <summary>
		/// Cleared after the first FillCollectionImpl so the directory handlers there are attached
		/// on the first fill only.
		/// </summary>
		private bool m_firstRun = true;
		[NotNull]
		[ItemNotNull]
		private readonly List<IFileInfo> m_fileSystemLockedFiles = new List<IFileInfo>();
		[NotNull]
		private object m_lockedFilesLockObject = new object();
		/// <summary>
		/// Stays false while the base constructor runs, so a call to OnDirectoryChanged from there
		/// attaches no handlers; set at the end of this constructor.
		/// </summary>
		private bool areWeConstructed;

		/// <summary>
		/// Appended to every cache key so collections of different subclasses for the same path get
		/// separate entries.
		/// </summary>
		protected abstract String CacheKeyPostfix { get; }

		/// <summary>
		/// Static, so subscribers hear renames from every folder collection, each raised with this
		/// instance as sender.
		/// </summary>
		public static event EventHandler FolderCollectionPathChanged;

		protected FolderCollectionBase ( IDirectoryInfo argFolderInfo, FolderLocation argFolderLocation, 
			IPersistentDocument argDocument,
			ISearchCriteria argInitialSearch, 
			ISearchCriteria argInitialFilter,
			IFileSystem argFileSystem,
			IBriviVelDocumentSearchStatsEngine argStatsEngine,
			Guid? argUUID = null ) :
				base (argFolderInfo, argFolderLocation, argDocument, true, argInitialSearch, argInitialFilter, argFileSystem, argStatsEngine, argDocument, argUUID)
			{
				m_fileSystemEventsToProcess = new ActionsQueueToProcess();
				
				areWeConstructed = true;
			}

		protected override Boolean CanAlignImagesTrashedState ( IInternalImage argImg )
		{
			return false;
		}
		
		/// <summary>
		/// Detaches from the old directory so events from a replaced directory no longer reach this
		/// collection.
		/// </summary>
		protected override void OnDirectoryChanging(IDirectoryInfo oldValue)
		{
			base.OnDirectoryChanging(oldValue);
			if (oldValue == null)
				return;

			oldValue.ItemChanged -= folder_ItemChanged;
			oldValue.ContentChanged -= DirectoryContentChanged;
		}
		
		protected override void OnDirectoryChanged(IDirectoryInfo newValue)
		{
			base.OnDirectoryChanged(newValue);
			if (newValue == null)
				return;
			
			if (areWeConstructed)
			{
				newValue.ItemChanged += folder_ItemChanged;
				newValue.ContentChanged += DirectoryContentChanged;
			}
		}
		
		/// <summary>
		/// Builds the key with the string overload, so argPath must be the absolute path used when
		/// the entry was added; a null or empty path is ignored.
		/// </summary>
		public void RemoveFromCache ( String argPath )
		{
			if ( string.IsNullOrEmpty ( argPath ) )
				return;
			
			lock (folderCache)
			{
				String key = GetCacheKey(argPath, CacheKeyPostfix);
				folderCache.Remove(key);
			}
		}
		
		/// <summary>
		/// Uses the file-system path for a real directory and the parsing path otherwise,
		/// upper-cases it and trims trailing separators; on Windows "C:\Photos\" with postfix "_F"
		/// gives "C:\PHOTOS_F".
		/// </summary>
		protected static String GetCacheKey ( IDirectoryInfo argDirectoryInfo, String argKeyToAppend )
		{
			String pathToBeNormalized = argDirectoryInfo.IsFileSystemDirectory ? argDirectoryInfo.FileSystemPath : argDirectoryInfo.ParsingPath;
			
			return pathToBeNormalized.ToUpperInvariant().TrimEnd ( global::System.IO.Path.DirectorySeparatorChar ) + argKeyToAppend;
		}
		
		protected static String GetCacheKey ( CrossPlatformPath argCrossPlatformPath, String argKeyToAppend )
		{
			return argCrossPlatformPath.AbsoluteFileSystemPath.ToUpperInvariant().TrimEnd ( global::System.IO.Path.DirectorySeparatorChar ) + argKeyToAppend;
		}
		
		protected static String GetCacheKey ( String argAbsolutePath, String argKeyToAppend )
		{
			return argAbsolutePath.ToUpperInvariant().TrimEnd ( global::System.IO.Path.DirectorySeparatorChar ) + argKeyToAppend;
		}
		
		/// <summary>
		/// Overwrites any entry already stored under the same key.
		/// </summary>
		protected static void AddToCache ( IFolderCollectionBase argCollectionToAdd, String argCacheKey )
		{
			folderCache [ argCacheKey ] = new WeakReference(argCollectionToAdd);
		}
		
		/// <summary>
		/// Throws ArgumentNullException, with no parameter name, at the first null argument; an
		/// empty argument list passes.
		/// </summary>
		protected static void ValidateInputParameters ( params Object[] argParams )
		{
			foreach ( Object item in argParams )
			{
				if (item == null)
					throw new ArgumentNullException();
			}
		}
		
		/// <summary>
		/// Returns default(T) when the key is missing, the reference is dead, the target is not a
		/// T, or it belongs to another document; a hit is logged only for a live, matching,
		/// undisposed collection.
		/// </summary>
		protected static T GetFromCacheIfExists<T> ( IPersistentDocument argDocument, String argCacheKey )
			where T : IFolderCollectionBase
		{
			T retValue = default(T);
			WeakReference weakReference;
			bool bIsFoundInCache = folderCache.TryGetValue( argCacheKey, out weakReference );
			if (bIsFoundInCache && weakReference.IsAlive)
			{
				if (weakReference.Target is T)
				{
					if (((T) weakReference.Target).Document == argDocument)
					{
						retValue = (T) weakReference.Target;
						if ((retValue != null) && !retValue.IsDisposed)
						{
                            ALLATO.Framework.Log.LogLine (Log.TraceLevel.Default, Log.TraceTag.DatabaseOperations, "FolderCollection.Create returned known collection: " + retValue.ToString ());
							return retValue;	
						}
					}
				}
			}
			return retValue;
		}
		
		/// <summary>
		/// Only events about this collection's own directory are handled; events for other items
		/// return at once.
		/// </summary>
		private void folder_ItemChanged ( IFileSystemInfo sender, IFileSystemInfoNotificationEventArgs args )
        {
			if (!sender.Equals(Directory))
				return;
			
			// A rename updates the image-cache paths, raises property changes and then the static
			// FolderCollectionPathChanged event.
			if (args.Operation == FileSystemInfoOperationType.Renamed)
            {
                ImageCachePathChangeNotification.FolderNameChange(args.OldFileSystemPath, args.NewFileSystemPath,
                    Folder.FileSystem);

                OnPropertyChanged("Name", true);
				OnPropertyChanged("AbsoluteFileSystemPath", true);
				
				// Directory is the parent of the new path and the names are the display names,
				// with the new name before the old.
				var e = new RenamedEventArgs(WatcherChangeTypes.Renamed, global::System.IO.Directory.GetParent(args.NewFileSystemPath).ToString(), args.NewDisplayName, args.OldDisplayName);
				
				FolderCollectionPathChanged.RaiseEvent(this, e);
			}
			
			if (args.Operation == FileSystemInfoOperationType.PathChanged)
            {
				OnPropertyChanged("AbsoluteFileSystemPath", true);
                OnPropertyChanged("Folder", true);
            }

            // Moves the cache entry: the old key is built from OldFileSystemPath and the new key
            // from NewParsingPath, and the same weak reference is stored under the new key; if
            // there is no entry, the call logs and fails in debug.
            if (args.HasFileSystemPathChanged || args.HasParsingPathChanged)
            {
				lock (folderCache)
				{
					bool found = false;

					String oldPath = args.OldFileSystemPath;
					oldPath = GetCacheKey(oldPath, CacheKeyPostfix);

					String newPath = args.NewParsingPath;
					newPath = GetCacheKey(newPath, CacheKeyPostfix);

					if (args.HasFileSystemPathChanged)
					{
						//Not known yet how changing the FileSystemPath and not the ParsingPath can affect the Caching, so for now it is treated the same as changing the ParsingPath
						WeakReference weakReference;
						folderCache.TryGetValue(oldPath, out weakReference);
						if (weakReference != null)
						{
							folderCache.Remove(oldPath);
							folderCache [newPath] = weakReference;
							found = true;
						}
					}
					else
					{
						WeakReference weakReference;
						folderCache.TryGetValue(oldPath, out weakReference);
						if (weakReference != null)
						{
							folderCache.Remove(oldPath);
							folderCache [newPath] = weakReference;
							found = true;
						}

					}
					if (!found)
						Log.LogLineAndDebugFail(Log.TraceLevel.Default, Log.TraceTag.DatabaseOperations, @"The Folder collection was not cached, and not updated in the cache. Path: " + args.NewParsingPath);
				}
			}
            // Created, Deleted and Updated on the directory itself can change whether it is
            // reachable, so IsOnline is raised.
            if ( args.Operation == FileSystemInfoOperationType.Created
                || args.Operation == FileSystemInfoOperationType.Deleted
                || args.Operation == FileSystemInfoOperationType.Updated )
				OnPropertyChanged("IsOnline", true);
		}
		
		public bool ContentsFullyPopulated
        {
			// True only after a fill has set m_fillCollectionFinished and every queued add or
			// remove has run.
			get { return m_fillCollectionFinished.IsSet && m_fileSystemEventsToProcess.IsIdle; }
		}
		
		protected override void CollectionFillRequested()
		{
			base.CollectionFillRequested ();
			m_fileSystemEventsToProcess.Start();
		}
		
		protected override void CollectionFillCancelling()
		{
			base.CollectionFillCancelling ();
			// Stopping the queue comes first, then every parked locked file is dropped and
			// unsubscribed.
			m_fileSystemEventsToProcess.Stop();
			ClearLockedFilesList();
		}
		
		private void DirectoryContentChanged( IDirectoryInfo sender, IDirectoryContentsChangeEventArgs args )
		{
			// Only file items are handled; directories and other items are ignored.
			var fileInfo = args.AffectedItem as IFileInfo;
			if (fileInfo == null)
				return;
			switch (args.Operation)
			{
			case FileSystemInfoOperationType.Deleted:
			case FileSystemInfoOperationType.Created:
			case FileSystemInfoOperationType.Updated:
				QueueFile ( fileInfo );
				break;
			case FileSystemInfoOperationType.Renamed:
				//A rename that keeps the extension is not queued; a changed extension is handled like a changed file
				string newFileSystemPathExtension = global::System.IO.Path.GetExtension ( args.Args.NewDisplayName );
				string oldFileSystemPathExtension = global::System.IO.Path.GetExtension ( args.Args.OldDisplayName );
				newFileSystemPathExtension = newFileSystemPathExtension ?? string.Empty;
				oldFileSystemPathExtension = oldFileSystemPathExtension ?? string.Empty;
				// string.Equals is ordinal: "a.jpg" renamed to "b.jpg" is not queued, while
				// "a.jpg" to "a.tif" or "a.JPG" is.
				if ( ! newFileSystemPathExtension.Equals ( oldFileSystemPathExtension ) )
					QueueFile ( fileInfo );
				break;
			case FileSystemInfoOperationType.PathChanged:
			case FileSystemInfoOperationType.Unknown:
				break;
			default:
				// Any other operation value throws on the thread raising the event.
				throw new ArgumentOutOfRangeException();
			}
		}
		
		private void QueueFile ( IFileInfo argFile )
		{
			// Exist is read when the file is queued, not when the action runs, so this choice
			// decides whether it is added or removed.
			if ( argFile.Exist )
				m_fileSystemEventsToProcess.Enqueue(() => AddImage ( argFile ) );
			else
				m_fileSystemEventsToProcess.Enqueue(() => RemoveImage ( argFile ) );
		}
		
		/// <summary>
		/// Runs on the queue; exceptions are logged and tracked rather than rethrown so later
		/// queued actions still run.
		/// </summary>
		private void RemoveImage ( IFileInfo file )
		{
			try
			{
				// A compositing-locked file is parked instead of removed, unless its lock cleared
				// before it could be parked.
				if ( IsLockStateForcingIgnore ( file.Locks ) && AddLockedFileForBeingLookedAtLater ( file ) )
					return;
				// Matches by ImageFileNode equality; an image that is not a BriviVelImage is left
				// in place.
				var image = Images.FirstOrDefault( i => file.Equals( i.ImageFileNode ) ) as BriviVelImage;
				if (image != null)
					RemoveImageCore ( image );
			}
			catch (Exception err)
			{
				Log.LogLine(Log.TraceLevel.CriticalError, Log.TraceTag.DatabaseOperations, "ERROR : Attempt to remove file from the folder collection failed : " + err + " : " + err.Message);
				
				UserAnalyticsMonitor.TrackException(false, err, "Removing file from folder collection (ASYNC)");
			}
		}
		
		private void AddImage ( IFileInfo file )
		{
			try
			{
				AddImageFileIfCanHandle ( file );
			}
			catch (Exception err)
			{
				Log.LogLine(Log.TraceLevel.CriticalError, Log.TraceTag.DatabaseOperations, "ERROR : Attempt to add image to the folder collection failed : " + err + " : " + err.Message);
				
				UserAnalyticsMonitor.TrackException(false, err, "Adding file to folder collection (ASYNC)");
			}
		}

		/// <summary>
		/// Order: reset the finished flag, queue the primary, compare and selected variants from
		/// the database, then directory files not yet present, attach handlers on the first run,
		/// and set the flag; images are only queued here, not added.
		/// </summary>
		protected override void FillCollectionImpl(CancellationToken argToken)
		{
			if (argToken.IsCancellationRequested)
				return;
			
			m_fillCollectionFinished.Reset();

			if(PrimaryVariantDatabaseID!=-1)
			{
				AddImageForVariantId(PrimaryVariantDatabaseID);
			}
			
			// Sets the flag before returning on cancellation so it does not stay reset.
			if (argToken.IsCancellationRequested)
			{
				m_fillCollectionFinished.Set();
				return;
			}
			
			if(InitialCompareVariantIds!=null)
			{
				foreach (var variantId in InitialCompareVariantIds)
				{
					AddImageForVariantId(variantId);
				}
			}

			if(SelectedVariantIds!=null)
			{
				// Skips ids queued above; selected {5,7,9} with primary 5 and compare {7} leaves
				// only 9.
				IEnumerable<long> variantIdsNotAddedYet = SelectedVariantIds.Except(new List<long>{PrimaryVariantDatabaseID});
				if ( InitialCompareVariantIds != null )
					variantIdsNotAddedYet = variantIdsNotAddedYet.Except(InitialCompareVariantIds);
				foreach (var variantId in variantIdsNotAddedYet)
				{
					AddImageForVariantId(variantId);
				}
			}

			// A file is skipped when an image already has exactly the same path string.
			foreach ( IFileInfo file in Directory.GetFiles ( IntPtr.Zero, false ) )
			{
				if (!Images.Any(i => i.AbsoluteFileSystemPath == file.FileSystemPath))
					m_fileSystemEventsToProcess.Enqueue(() => AddImage ( file ) );
			}
			
			if ( m_firstRun )
			{
				// Removing before adding keeps a single ItemChanged subscription even if one was
				// already attached.
				Directory.ItemChanged -= folder_ItemChanged;
				Directory.ItemChanged += folder_ItemChanged;
				Directory.ContentChanged += DirectoryContentChanged;
				m_firstRun = false;
			}

            CounterObject = GetSimpleCounter();

            m_fillCollectionFinished.Set();
		}

		/// <summary>
		/// Queues the variant's file only when its stored path resolves and equals this folder's
		/// path.
		/// </summary>
		private void AddImageForVariantId(long variantId)
		{
			ILoadImageSettings path = Document.GetImageDataFromDbForVariantId(variantId);
			if(path!=null && path.ImageCrossPlatformPath.IsPathResolved)
			{
				if (!FileSystemUtilities.ArePathsEqual(path.ImageCrossPlatformPath.AbsoluteFileSystemPath, AbsoluteFileSystemPath))
				{
					return;
				}

				//We construct the IFileInfo from the path from the Database rather than using an instance of path.ImageFileNode, simply because that will either construct a new file (which is not what we want, we could want to add an image which has been deleted only to have a new variant added) or return an exiting file (the file which was just deleted... not what we want).
				var file = Folder.FileSystem.GetFile(global::System.IO.Path.Combine(path.ImageCrossPlatformPath.AbsoluteFileSystemPath, path.ImageFileName));
				if (file != null)
					m_fileSystemEventsToProcess.Enqueue(() => AddImage ( file ) );
			}
		}
		
		/// <summary>
		/// Subscribes before checking the lock again so a release after the check still raises the
		/// handler; returns true only when the file was parked.
		/// </summary>
		private bool AddLockedFileForBeingLookedAtLater ( [NotNull] IFileInfo file )
		{
			lock (m_lockedFilesLockObject)
			{
				file.LockStateChanged += OnFileLockedStateChanged;
				if ( IsLockStateForcingIgnore ( file.Locks ) )
				{
					m_fileSystemLockedFiles.Add(file);
					return true;
				}
				// The lock has already cleared, so the subscription is undone and the caller goes
				// on with the file.
				file.LockStateChanged -= OnFileLockedStateChanged;
				return false;
			}
		}
		
		private void ClearLockedFilesList()
		{
			lock (m_lockedFilesLockObject)
			{
				// Each parked file is unsubscribed as it leaves the list.
				while (m_fileSystemLockedFiles.Count > 0)
				{
					m_fileSystemLockedFiles[0].LockStateChanged -= OnFileLockedStateChanged;
					m_fileSystemLockedFiles.RemoveAt(0);
				}
			}
		}
		
		/// <summary>
		/// Does nothing while the compositing lock remains; otherwise unparks the file and queues
		/// it, where Exist decides add or remove.
		/// </summary>
		private void OnFileLockedStateChanged ( IFileSystemInfo sender, IFileSystemInfoLockStateChangedArgs args )
		{
			if ( IsLockStateForcingIgnore ( args.CurrentLock ) )
				return;
			lock (m_lockedFilesLockObject)
			{
				// A file absent from the list is logged and debug-failed but still queued.
				Int32 itemIndex = m_fileSystemLockedFiles.IndexOf((IFileInfo)sender);
				if ( itemIndex >=0 )
				{
					m_fileSystemLockedFiles[itemIndex].LockStateChanged -= OnFileLockedStateChanged;
					m_fileSystemLockedFiles.RemoveAt(itemIndex);
				}
				else
					Log.LogLineAndDebugFail (Log.TraceLevel.CriticalError, Log.TraceTag.DatabaseOperations, "ERROR : Unable to find locked file index..." );
				QueueFile ( (IFileInfo)sender );
			}
		}
		
		private static bool IsLockStateForcingIgnore ( ItemLockType lockType )
		{
			// True whenever the Compositing bit is set, whatever other bits are also set.
			return ( lockType & ItemLockType.Compositing ) == ItemLockType.Compositing;
		}
		
		/// <summary>
		/// Runs on the queue and returns early on a null or missing file, an unresolved collection
		/// path, a file outside this folder, a parked locked file, or an image already stacked
		/// here.
		/// </summary>
		private void AddImageFileIfCanHandle ( [NotNull] IFileInfo file )
		{
			if (file == null)
			{
				Log.LogLineAndDebugFail(Log.TraceLevel.CriticalError, Log.TraceTag.DatabaseOperations, "AddImageFileIfCanHandle does not accept null as input argument");
				return;
			}
			if (!file.Exist)
				return;
			
			if (!IsPathResolved)
			{
				Log.LogLineAndDebugFail (Log.TraceLevel.CriticalError, Log.TraceTag.DatabaseOperations, "AddImageFileIfCanHandle argument file path could not be resolved");
				return;
			}
			
			// Only files directly inside this folder are accepted; files in subfolders are
			// ignored.
			if (!FileSystemUtilities.ArePathsEqual( file.Parent.FileSystemPath, AbsoluteFileSystemPath ))
				return;
			
			if (IsLockStateForcingIgnore(file.Locks) && AddLockedFileForBeingLookedAtLater(file))
				return;
			
			String imagePath = file.FileSystemPath;
			BriviVelImage persistencyImage = Document.GetExistingImageForPath(imagePath);
			// An image already in a stack of this collection is not added again.
			if (persistencyImage != null && persistencyImage.Stacks != null && persistencyImage.Stacks.Any(stack => stack != null && stack.Collection == this))
				return;
			
			// With no image for the path, database data found for it is reused, and an image under
			// another path gets a new one for this path.
			if ( persistencyImage == null )
			{//If this is null there is no database entry... try to create entry if we can
				ILoadImageSettings data = Document.GetImageDataFromPath(global::System.IO.Path.GetDirectoryName(imagePath),
				                                                        global::System.IO.Path.GetFileName(imagePath));
				
				if ( data != null )
				{
					persistencyImage = (BriviVelImage)Document.GetImage ( data.ImageDatabaseID );
					// An image found by its database id that belongs to another path gets its own entry for this path
					if ( persistencyImage != null && !FileSystemUtilities.ArePathsEqual ( persistencyImage.AbsoluteFileSystemPath, imagePath ) )
						persistencyImage = Document.GetOrCreateImageForPath ( imagePath, false, ImagePersistency.DefaultImageSettingsLoaderCallback );
					else
						persistencyImage = Document.GetOrCreateImage ( data );
				}
				else
					persistencyImage = Document.GetOrCreateImageForPath ( imagePath, false, ImagePersistency.DefaultImageSettingsLoaderCallback );
			}
			
			// Stops when no image could be made or its file no longer exists.
			if (persistencyImage == null || persistencyImage.ImageFileNode == null || !persistencyImage.ImageFileNode.Exist)
				return;

            //We must update the image settings by asking it to LoadSettings, because we store data in the iCC/metadata chunks so that the information is not always present in the database
            //we only update it when need to to avoid to much overhead, but we need it here in this case so we are currently forcing it
            persistencyImage.LoadSettings();

            // Stack data inserts the image with its stored properties; without it a variant is
            // ensured, metadata reloaded and the image added as new.
            IStackDatabaseData stackData = ImageRelatedDataProvider.FetchDatabaseStackForImage ( persistencyImage, this );
			if (stackData != null)
            {
				ImageCollectionProperties collectionProperties = ImageRelatedDataProvider.GetImageCollectionProperties ( persistencyImage, this );

                InsertLoadedImage ( persistencyImage, stackData, collectionProperties );
            }
			else
            {
				Document.CreateVariantForImageIfNoVariantsInserted ( persistencyImage );
				persistencyImage.ReloadMetadata(new Dictionary<String, float>(), true);
				
				AddImagesCore ( new []{persistencyImage}, false );
			}
		}

		public IDirectoryInfo Folder
		{
			get { return Directory; }
		}
		
		public override bool CanRename { get { return false; } }

		public override bool CanShare
		{
			get
			{
				// True only inside a Session and for any collection other than that session's
				// trash folder collection.
				Session currentSession = Document as Session;
				
				if (currentSession != null && this != currentSession.TrashFolderCollection)
					return true;
				return false;
			}
		}
		
		protected override Stack CreateStackForImage ( [NotNull] IInternalImage argImage, [CanBeNull] IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties )
		{
			return new StackPersistable ( this, argImage, argStackDatabaseData, argImageCollectionProperties );
		}
		
		public override Boolean IsItemsCountKnownEvenOnUnloaded
		{
			get
			{
				return false;
			}
		}
		
		public override Boolean SetCollectionPersistencyData ( IPersistencyCollectionData argData )
		{
			// The base result is returned unchanged; only IsDirty is overridden.
			Boolean isLoadedIntoSession = base.SetCollectionPersistencyData ( argData );
			//For collections which are populated dynamically from the folders, it makes no sense to set them as dirty, they should always reload the data from disk (not from database)
			IsDirty = false;
			
			return isLoadedIntoSession;
		}
		
		/// <summary>
		/// Detaches the directory handlers before the base releases its resources.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			if ( Directory != null )
			{
				Directory.ItemChanged -= folder_ItemChanged;
				Directory.ContentChanged -= DirectoryContentChanged;
			}
			base.ReleaseManagedResources ();
		}
	}
}
