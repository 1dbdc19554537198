/*
 * Holds one catalog document, whose images either sit in the catalog's own originals folder or are
 * referenced where they are on disk. The constructor only records settings and paths.
 * InitializeDatabase must then run: it opens or creates the database, builds the shared
 * file-location provider, adds the standard collections for a new catalog and loads the keyword
 * library. When saving and loading, GetCollectionsToPersist, InsertLoadedCollection and
 * GetCollectionIndex must agree: standard collections come first, then referenced folders, then
 * the project tree. Trashing sets a flag and moves images to the trash collection, while keyword
 * edits and session import walk every loaded collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ALLATO.Common.ImageCore;
using ALLATO.Core.Filters;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.Messaging;
using ALLATO.Core.ModelEntities.CatalogBackupHelpers;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document.ImportExport;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.Core.Selection;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Threading;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ImgCore;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	using File = System.IO.File;
	using Directory = System.IO.Directory;

	/// <summary>
	/// A catalog: a document that keeps its images in its own folder (the internal originals) or
	/// references them in place, with the standard collections all images, recent imports, recent
	/// captures and trash, referenced folders, shared ICC and LCC sidecars, and backups.
	/// </summary>
	internal sealed class Catalog : ProjectBasedDocument<CatalogRootProjectCollection>, IPersistentCatalog
	{
		/// <summary>
		/// Only the LCC handle cache is given this five-minute span; the ICC cache below is built
		/// with the TimedCache's own default.
		/// </summary>
		private static readonly TimeSpan SideCarLifeSpan = TimeSpan.FromMinutes(5);

		/// <summary>
		/// Handed to every CatalogFolderCollection the catalog builds, both added and loaded ones.
		/// </summary>
		private readonly IErrorWhenManuallySorting m_showError;
		/// <summary>
		/// Every availability query below (available, offline, processable, editable, writable) is
		/// answered by this checker, with only read-only and trash checks added here.
		/// </summary>
		private readonly CatalogImageAvailabilityChecker m_imageAvailabilityChecker = new CatalogImageAvailabilityChecker();
		/// <summary>
		/// Referenced folders live outside the root project tree. AddCatalogReferencedFolder
		/// refuses a path already present, while AddLoadedFolderCollection appends whatever the
		/// database hands it.
		/// </summary>
		private readonly P1ObservableCollection<ICatalogReferenceFolderCollection> m_referencedFolders = new P1ObservableCollection<ICatalogReferenceFolderCollection>();
		/// <summary>
		/// Keyed by sidecar id and passed to the base lookups in GetLccHandle and GetIccDescriptor;
		/// both caches are disposed in ReleaseManagedResources.
		/// </summary>
		private readonly TimedCache<McSideCarID, SafeLCCSideCarHandle> m_lccHandlesCache = new TimedCache<McSideCarID, SafeLCCSideCarHandle>(SideCarLifeSpan);
		private readonly TimedCache<McSideCarID, Utf8Marshaled_IC_MAX_PATH> m_iccHandlesCache = new TimedCache<McSideCarID, Utf8Marshaled_IC_MAX_PATH>();
		/// <summary>
		/// The catalog only holds this set and exposes the same instance through
		/// GuidsOfQueuedProcessingTasks, so callers add and remove entries themselves.
		/// </summary>
		private readonly ThreadSafeHashSet<Guid> m_guidsOfQueuedProcessingTasks = new ThreadSafeHashSet<Guid>();
		/// <summary>
		/// Stays null until InitializeDatabase runs; CanGetLocations reports false while it is
		/// null.
		/// </summary>
		private CatalogFileLocationsProvider m_fileLocations;
		/// <summary>
		/// Created for a new catalog, restored by InsertLoadedCollection, or made empty by
		/// VerifyMandatoryCollections when neither happened.
		/// </summary>
		private CatalogInternalsFolderCollection m_insideCatalogFolderCollection;
		private bool m_showContentsOfSubfolders;
		/// <summary>
		/// The three role collections are stored as given by their setters; whether a collection
		/// may take a role is checked separately by the CanSet methods.
		/// </summary>
		private ICollection m_selectsCollection;
		private ICollection m_outputsCollection;
		private ICollection m_captureCollection;

		/// <summary>
		/// Does not touch the database. The document name is the file name without extension, so a
		/// path ending in "Photos.db" gives "Photos". FolderPath is the containing folder, from
		/// which the sidecar and originals folders are derived later.
		/// </summary>
		public Catalog(string argPath, DocumentPersistency argPersistence, IFileSystem argFileSystem, bool argOpenAsReadOnly,
			bool argGenerateFullReferencedFoldersTree, bool argShowContentsOfSubfolders,
			IImageFileSystemOperationsProvider argOperationsProvider, IAppSettingsProvider argAppSettingsProvider,
			IMessageBusRegistry argMessageBusRegistry, IImageMetadataHandler argMetadataHandler, AuthorInfo argAuthor,
			CreateVariantParameters argCreateVariantParameters, IProgressUpdate argProgressUpdate,
			Func<IBriviVelDocument, ISyncCoreDocumentManager> argSyncCoreDocumentManagerFactory, IErrorWhenManuallySorting argShowError)
			: base(System.IO.Path.GetFileNameWithoutExtension(argPath), argFileSystem, argOperationsProvider, argAppSettingsProvider,
				argMessageBusRegistry, argMetadataHandler, argAuthor, argCreateVariantParameters, argProgressUpdate, argSyncCoreDocumentManagerFactory)
		{
			m_showError = argShowError;
			documentPersistency = argPersistence;
			IsReadonly = argOpenAsReadOnly;
			GenerateFullCatalogReferencedFolderCollectionsTree = argGenerateFullReferencedFoldersTree;
			m_showContentsOfSubfolders = argShowContentsOfSubfolders;
			Path = argPath;
			FolderPath = System.IO.Path.GetDirectoryName(argPath);
		}

		/// <summary>
		/// The base initialisation runs before the collection-filling thread is started.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			StartCollectionFillingThread();
		}

		/// <summary>
		/// Opens the catalog's database, creating it (with the standard collections) when there is
		/// none, and loads the keyword library and the shared sidecars.
		/// </summary>
		internal void InitializeDatabase(bool argSkipValidation, DocumentMigrationExtraData argDocumentMigrationExtraData)
		{
			// The first attempt never creates a database. Creation is tried only when the first
			// attempt reports DatabaseNotFound and the catalog is writable, so a missing read-only
			// catalog ends in the exception below.
			var retCode = documentPersistency.OpenDatabase(Path, false, argDocumentMigrationExtraData, argSkipValidation);
			bool created = false;
			if (retCode == ModelEntitiesErrors.DbResult.DatabaseNotFound && !IsReadonly)
			{
				retCode = documentPersistency.OpenDatabase(Path, true, argDocumentMigrationExtraData, argSkipValidation);
				// Counts as created only when the second, creating attempt succeeds; any other
				// result falls through to the throw.
				created = retCode == ModelEntitiesErrors.DbResult.Ok;
			}

			if (retCode != ModelEntitiesErrors.DbResult.Ok)
			{
				throw new DocumentCreationException(Path, retCode);
			}

			// Path locations are fetched before the sidecar directory and file-location provider
			// are built from the opened database.
			documentPersistency.FetchPathLocations();
			var sharedSideCars = new SharedSidecarsDirectory(CatalogFolderPaths.SidecarsDirectory(FolderPath), documentPersistency.SideCarStore);
			m_fileLocations = new CatalogFileLocationsProvider(this, sharedSideCars);

			// Only a newly created database gets fresh standard collections and counters of 1; an
			// existing one gets its collections through InsertLoadedCollection.
			if (created)
			{
				AddCollectionsForNewDocument();
				CaptureNamingCounterIncrement = 1;
				ImportNamingCounterIncrement = 1;
			}

			// The library is loaded read-only when the catalog is. Its Updated event marks the
			// catalog dirty until ReleaseManagedResources unsubscribes.
			KeywordLibrary = KeywordLibraryFactory.LoadDocumentLibraryFromDatabase(Path, Name, I18N.KEYWORD_LIBRARY_NAME_CATALOG, IsReadonly);
			KeywordLibrary.Updated += OnKeywordLibraryUpdated;
		}

		private void OnKeywordLibraryUpdated(object argSender)
		{
			IsDirty = true;
		}

		/// <summary>
		/// The standard collections of a new catalog: all images, recent imports and captures, the
		/// trash, and the folder of the images inside the catalog.
		/// </summary>
		private void AddCollectionsForNewDocument()
		{
			AllImagesCollection = new CatalogAllImagesCollection(this, SearchEngine);
			RecentImportsCollection = new CatalogRecentImportsCollection(this, null, null, SearchEngine);
			RecentCapturesCollection = new CatalogRecentCapturesCollection(this, null, null, SearchEngine);
			TrashCollection = new CatalogTrashCollection(this, SearchEngine);
			m_insideCatalogFolderCollection = new CatalogInternalsFolderCollection(this, null, null, SearchEngine);
			// Marking dirty makes the new, still unsaved collections get written on the next save.
			IsDirty = true;
		}

		#region Standard collections

		/// <summary>
		/// These four setters are used by AddCollectionsForNewDocument, VerifyMandatoryCollections
		/// and InsertLoadedCollection; each replaces any earlier instance.
		/// </summary>
		public CatalogAllImagesCollection AllImagesCollection { get; internal set; }

		public CatalogRecentImportsCollection RecentImportsCollection { get; internal set; }

		public CatalogRecentCapturesCollection RecentCapturesCollection { get; internal set; }

		public CatalogTrashCollection TrashCollection { get; internal set; }

		ICatalogCollection ICatalogDocument.AllImagesCollection => AllImagesCollection;

		IRecentCollection ICatalogDocument.RecentImportsCollection => RecentImportsCollection;

		IRecentCollection ICatalogDocument.RecentCapturesCollection => RecentCapturesCollection;

		ICollection ICatalogDocument.TrashCollection => TrashCollection;

		public ICatalogFolderCollection InsideCatalogFolderCollection => m_insideCatalogFolderCollection;

		public IP1ReadOnlyObservableCollection<ICatalogReferenceFolderCollection> CatalogReferencedFolderCollections => m_referencedFolders;

		public bool GenerateFullCatalogReferencedFolderCollectionsTree { get; set; }

		public ICollection SelectsCollection => m_selectsCollection;

		public ICollection OutputsCollection => m_outputsCollection;

		public ICollection CaptureCollection => m_captureCollection;

		/// <summary>
		/// Null is always accepted, which clears the role; any other collection must be one this
		/// document knows through IsKnownCollection.
		/// </summary>
		public bool CanSetSelectsCollection(ICollection collection) => collection == null || IsKnownCollection(collection);

		public bool CanSetOutputsCollection(ICollection collection) => collection == null || IsKnownCollection(collection);

		public bool CanSetCaptureCollection(ICollection collection) => collection == null || IsKnownCollection(collection);

		/// <summary>
		/// Each setter raises PropertyChanged for its own property but does not mark the catalog
		/// dirty.
		/// </summary>
		public void SetSelectsCollection(ICollection collection)
		{
			m_selectsCollection = collection;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectsCollection)));
		}

		public void SetOutputsCollection(ICollection collection)
		{
			m_outputsCollection = collection;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(OutputsCollection)));
		}

		public void SetCaptureCollection(ICollection collection)
		{
			m_captureCollection = collection;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(CaptureCollection)));
		}

		/// <summary>
		/// Paths are compared with ArePathsEqual against folders already referenced, and a match
		/// returns without change. Otherwise an absolute folder location is found or made, wrapped
		/// in a folder collection, appended, and the catalog is marked dirty.
		/// </summary>
		public void AddCatalogReferencedFolder(string absoluteFileSystemPath)
		{
			if (m_referencedFolders.Any(f => FileSystemUtilities.ArePathsEqual(f.AbsoluteFileSystemPath, absoluteFileSystemPath)))
			{
				return;
			}

			var location = GetOrCreateFolderLocation(absoluteFileSystemPath, PathType.Absolute);
			var folder = new CatalogFolderCollection(location, this, true, null, null, FileSystem, SearchEngine, m_showError,
				new FolderCollectionImageRelatedDataProvider(this, this));
			m_referencedFolders.Add(folder);
			IsDirty = true;
		}

		/// <summary>
		/// Used while loading, so it does not mark the catalog dirty. A record without folder
		/// location data yields a folder collection with a null location.
		/// </summary>
		public ICatalogFolderCollection AddLoadedFolderCollection(IPersistencyCollectionData data)
		{
			var location = data.FolderLocationData != null ? GetOrCreateFolderLocation(data.FolderLocationData) : null;
			var folder = new CatalogFolderCollection(data, location, this, FileSystem, SearchEngine, m_showError,
				new FolderCollectionImageRelatedDataProvider(this, this));
			m_referencedFolders.Add(folder);
			return folder;
		}

		#endregion

		#region Catalog properties

		public override BriviVelDocumentType DocumentType => BriviVelDocumentType.Catalog;

		public bool ShowContentsOfSubfolders => m_showContentsOfSubfolders;

		public event EventHandler ImagesAddedToTheCatalogEvent;

		public event EventHandler BeforeToggleShowHideSubfoldersContent;

		public event EventHandler AfterToggleShowHideSubfoldersContent;

		public int ImportConflictCounter { get; set; }

		public bool ShowImportButtonViewForDocument { get; set; }

		/// <summary>
		/// Set only by a successful Backup in this session, so TimeSinceLastBackup is null before
		/// that. A backup taken 2 h 30 min ago gives 2:30:00, measured in UTC on both sides.
		/// </summary>
		public DateTime? LastBackupDate { get; private set; }

		public TimeSpan? TimeSinceLastBackup => LastBackupDate.HasValue ? DateTime.UtcNow - LastBackupDate.Value : (TimeSpan?)null;

		public string HotFolderPath { get; set; }

		public ThreadSafeHashSet<Guid> GuidsOfQueuedProcessingTasks => m_guidsOfQueuedProcessingTasks;

		/// <summary>
		/// Subscribers to the Before event still see the old value and those to the After event see
		/// the new one, with the property change raised in between.
		/// </summary>
		public void ToggleShowHideSubfoldersContent()
		{
			BeforeToggleShowHideSubfoldersContent?.Invoke(this, EventArgs.Empty);
			m_showContentsOfSubfolders = !m_showContentsOfSubfolders;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowContentsOfSubfolders)), false);
			AfterToggleShowHideSubfoldersContent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The relative folder of the private sidecars of a file imported now (import date and a counter).
		/// </summary>
		public string CreateSidecarPathForFile(string file, DateTime importDate)
		{
			// The sidecar folder for the import date is combined with the file name stripped of
			// its extension, so "IMG_0001.CR3" ends in a folder segment "IMG_0001".
			return System.IO.Path.Combine(CatalogFileLocationsProvider.CreateSideCarDirectory(importDate, this), System.IO.Path.GetFileNameWithoutExtension(file));
		}

		public bool IsImageAlreadyCreated(string fileSystemPath)
		{
			return GetExistingImageForPath(fileSystemPath) != null;
		}

		/// <summary>
		/// The path is split into folder and file name for the database lookup, and no row gives
		/// false. With argLookOnlyForOfflineImages set, a known image counts only while its file is
		/// missing from disk.
		/// </summary>
		public bool ImageAlreadyExistsInDatabaseBasedOnPath(string argFullPathName, bool argLookOnlyForOfflineImages)
		{
			var data = GetImageDataFromPath(System.IO.Path.GetDirectoryName(argFullPathName), System.IO.Path.GetFileName(argFullPathName));
			if (data == null)
			{
				return false;
			}

			return !argLookOnlyForOfflineImages || !System.IO.File.Exists(argFullPathName);
		}

		/// <summary>
		/// Uses All, so an empty list yields true.
		/// </summary>
		public bool ImagesAlreadyExistInDatabaseBasedOnPath(IList<KeyValuePair<IImage, string>> argImageToNameMap)
		{
			return argImageToNameMap.All(pair => ImageAlreadyExistsInDatabaseBasedOnPath(pair.Value, false));
		}

		/// <summary>
		/// Puts an image made elsewhere into the catalog: into all images and, when it is new to the
		/// catalog, the document's image cache.
		/// </summary>
		public bool InjectImage(IImage newImg)
		{
			// Refuses images of other types, read-only catalogs, and a catalog whose all-images
			// collection does not exist yet. Otherwise the image is injected, persisted, and then
			// reported, which marks the catalog dirty and raises the event.
			if (!(newImg is BriviVelImage image) || IsReadonly || AllImagesCollection == null)
			{
				return false;
			}

			AllImagesCollection.InjectImages(new[] { image });
			PersistImageAfterImport(image);
			ImagesAddedToTheCatalog(new[] { newImg });
			return true;
		}

		/// <summary>
		/// The catalog is marked dirty and ImagesAddedToTheCatalogEvent is raised whatever the list
		/// holds, even when it is empty.
		/// </summary>
		public void ImagesAddedToTheCatalog(IEnumerable<IImage> images)
		{
			IsDirty = true;
			ImagesAddedToTheCatalogEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Database ids are captured now, while the removal itself is deferred into the executor's
		/// callback. There the folder leaves the referenced list, its images are deleted and the
		/// collection is deleted, all inside the blocking action; with no blocking action the
		/// callback does nothing.
		/// </summary>
		public ImageDeletionExecutor GetReferencedFoldersRemovalExecutor(ICatalogFolderCollection collection, IBlockingAction argBlockingAction)
		{
			var imageIds = collection.Images.OfType<IPersistencyImage>().Select(i => i.DataBaseId).ToList();
			return new ImageDeletionExecutor(imageIds, ids =>
			{
				argBlockingAction?.ExecuteBlockingAction(() =>
				{
					if (collection is CatalogFolderCollection folder)
					{
						m_referencedFolders.Remove(folder);
						DeleteImagesSynchronously(folder.Images.OfType<IPersistencyImage>().ToList());
						DeleteCollection(folder);
					}
				});
			});
		}

		/// <summary>
		/// Copies the catalog's database to a dated folder under the backup root, after an optional
		/// integrity check and optimisation, and reports progress, the folder and the result.
		/// </summary>
		public bool Backup(string catalogBackupRootLocation, bool shouldTestIntegrityBeforeBackup, bool shouldOptimizeBeforeBackup,
			Func<IDirectoryInfo, string, IFileSystemOperationResult> copyDirectoryFunc, ICatalogBackupProgressSink progressSink,
			ICatalogBackupConfigurationSink configurationSink, ICatalogBackupProcessResultSink resultSink)
		{
			// The folder name is the catalog name, a space and the UTC start time in yyyy-MM-dd
			// HHmmss form, placed under the backup root; the stopwatch times the whole run.
			var watch = Stopwatch.StartNew();
			var backupDate = DateTime.UtcNow;
			var backupFolder = System.IO.Path.Combine(catalogBackupRootLocation, Name + " " + backupDate.ToString("yyyy-MM-dd HHmmss"));
			// The configuration sink learns the target folder before it exists on disk.
			configurationSink?.CatalogBackupFolderPathSetBeforeBackingUp(backupFolder);

			bool ok;
			// An exception from creating the folder or from the database backup is logged and
			// turned into a false result instead of propagating.
			try
			{
				System.IO.Directory.CreateDirectory(backupFolder);
				ok = documentPersistency.BackupDatabase(backupFolder, shouldTestIntegrityBeforeBackup, shouldOptimizeBeforeBackup, progressSink);
			}
			catch (Exception ex)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Catalog, "Catalog backup failed: " + ex.Message);
				ok = false;
			}

			// The last backup date and its persisted record change only on success, so a failed
			// run leaves the previous backup as the latest.
			if (ok)
			{
				LastBackupDate = backupDate;
				documentPersistency.PersistBackupInfo(backupDate, catalogBackupRootLocation, backupFolder);
			}

			// The result sink is always told the outcome, the intended folder and the elapsed
			// time, including after a failure.
			resultSink?.SetCatalogBackupResult(new CatalogBackupResultInfo
			{
				Result = ok ? CatalogBackupResult.Success : CatalogBackupResult.Error,
				CatalogBackupFolderLocation = backupFolder,
				CatalogBackupExecutionTime = watch.Elapsed
			});
			return ok;
		}

		#endregion

		#region Collections

		protected override CatalogRootProjectCollection CreateRootProject()
		{
			return new CatalogRootProjectCollection(this, SearchEngine);
		}

		/// <summary>
		/// Fills any standard collection still missing after loading with an empty one. Unlike
		/// AddCollectionsForNewDocument it leaves the dirty flag alone.
		/// </summary>
		protected override void VerifyMandatoryCollections()
		{
			if (AllImagesCollection == null)
			{
				AllImagesCollection = new CatalogAllImagesCollection(this, SearchEngine);
			}
			if (RecentImportsCollection == null)
			{
				RecentImportsCollection = new CatalogRecentImportsCollection(this, null, null, SearchEngine);
			}
			if (RecentCapturesCollection == null)
			{
				RecentCapturesCollection = new CatalogRecentCapturesCollection(this, null, null, SearchEngine);
			}
			if (TrashCollection == null)
			{
				TrashCollection = new CatalogTrashCollection(this, SearchEngine);
			}
			if (m_insideCatalogFolderCollection == null)
			{
				m_insideCatalogFolderCollection = new CatalogInternalsFolderCollection(this, null, null, SearchEngine);
			}
		}

		/// <summary>
		/// A catalog also makes smart collections, groups (virtual folders) and the imported and captured albums; the callers
		/// list the latter two in the recent imports or captures themselves.
		/// </summary>
		protected override bool CanCreateCollectionInternal(Type argRequestedType, ICollectionCreationParameters arg)
		{
			// For smart collections and virtual folders, creation is possible only with parameters
			// carrying a non-blank name; other types are left to the base.
			if (argRequestedType == typeof(ISmartCollection) || argRequestedType == typeof(ICatalogSmartCollection) || argRequestedType == typeof(IVirtualFolderCollection))
			{
				return arg != null && !string.IsNullOrWhiteSpace(arg.Name);
			}

			return base.CanCreateCollectionInternal(argRequestedType, arg);
		}

		protected override ICollection CreateCollectionInternal(Type argRequestedType, ICollectionCreationParameters arg)
		{
			// Null parameters always throw. Imported and captured albums need no name and are
			// returned without a parent.
			if (arg == null)
			{
				throw new ArgumentNullException(nameof(arg));
			}

			if (argRequestedType == typeof(IImportedCollection))
			{
				return new ImportedAlbumCollection(this, null, arg.InitialSearchCriteria, arg.InitialFilterCriteria, SearchEngine);
			}

			if (argRequestedType == typeof(ICapturedCollection))
			{
				return new CapturedAlbumCollection(this, null, arg.InitialSearchCriteria, arg.InitialFilterCriteria, SearchEngine);
			}

			if (argRequestedType == typeof(ISmartCollection) || argRequestedType == typeof(ICatalogSmartCollection))
			{
				// Blank names throw ArgumentException, the same case in which
				// CanCreateCollectionInternal answers false.
				if (string.IsNullOrWhiteSpace(arg.Name))
				{
					throw new ArgumentException("Name");
				}

				return new CatalogSmartCollection(arg.Name, arg.SmartCriteria, this, arg.InitialSearchCriteria, arg.InitialFilterCriteria, SearchEngine);
			}

			if (argRequestedType == typeof(IVirtualFolderCollection))
			{
				if (string.IsNullOrWhiteSpace(arg.Name))
				{
					throw new ArgumentException("Name");
				}

				return new VirtualFolderCollection(this, arg.Name, arg.InitialSearchCriteria, arg.InitialFilterCriteria, SearchEngine);
			}

			return base.CreateCollectionInternal(argRequestedType, arg);
		}

		/// <summary>
		/// Besides the base set, the five standard collections and the referenced folders count as
		/// known, which is what the CanSet role checks rely on.
		/// </summary>
		protected override bool IsKnownCollection(ICollection argCollection)
		{
			return base.IsKnownCollection(argCollection)
			       || argCollection == AllImagesCollection
			       || argCollection == RecentImportsCollection
			       || argCollection == RecentCapturesCollection
			       || argCollection == TrashCollection
			       || argCollection == m_insideCatalogFolderCollection
			       || m_referencedFolders.Contains(argCollection as ICatalogReferenceFolderCollection);
		}

		/// <summary>
		/// The standard collections first, then the referenced folders, then the root tree.
		/// </summary>
		public override IEnumerable<ICollection> GetCollectionsToPersist()
		{
			// Standard collections that are still null stay in the list for now and are filtered
			// out by the final Where.
			var cols = new List<ICollection> { AllImagesCollection, RecentImportsCollection, RecentCapturesCollection, TrashCollection, m_insideCatalogFolderCollection };
			cols.AddRange(m_referencedFolders);
			// The recent albums are written in full with their recent collection: one made before
			// the recent collection had its row was first written without its parent's key.
			if (RecentImportsCollection != null)
			{
				foreach (var recentAlbum in RecentImportsCollection.Collections)
				{
					recentAlbum.IsDirty = true;
				}
				cols.AddRange(RecentImportsCollection.Collections);
			}
			if (RecentCapturesCollection != null)
			{
				foreach (var recentAlbum in RecentCapturesCollection.Collections)
				{
					recentAlbum.IsDirty = true;
				}
				cols.AddRange(RecentCapturesCollection.Collections);
			}
			if (RootCollection != null)
			{
				// The root's row names the standard collections by key (recent imports and captures
				// are both virtual folders in the database); it comes after them, so their keys are
				// known, and is written in full every time.
				RootCollection.IsDirty = true;
				cols.AddRange(GetAllCollectionsWIthChildrenRecursive(RootCollection));
			}
			// Removes the null entries, such as a standard collection that was never created.
			return cols.Where(c => c != null);
		}

		/// <summary>
		/// Trash is included only on request. The project collections are the top level alone, or
		/// every nested one when argFlattenCollections is set.
		/// </summary>
		public override IEnumerable<ICollection> GetAllCollections(bool argIncludeTrash, bool argFlattenCollections)
		{
			IEnumerable<ICollection> cols = new ICollection[] { AllImagesCollection, m_insideCatalogFolderCollection, RecentImportsCollection, RecentCapturesCollection };
			if (argIncludeTrash)
			{
				cols = cols.Concat(new ICollection[] { TrashCollection });
			}

			cols = cols.Concat(m_referencedFolders);
			if (Collections != null)
			{
				cols = cols.Concat(argFlattenCollections ? Collections.FlattenAllCollections() : Collections);
			}

			return cols.Where(c => c != null);
		}

		/// <summary>
		/// Accepts the standard and folder types and the imported and captured albums; any other
		/// type passes only if CanContainCollection allows it.
		/// </summary>
		protected override bool CanInsertLoadedCollection<T>(IPersistencyCollectionData collectionData)
		{
			var t = typeof(T);
			return t == typeof(ICatalogAllImagesCollection) || t == typeof(ITrashCollection) || t == typeof(ICatalogRecentImportsCollection)
			       || t == typeof(ICatalogRecentCapturesCollection) || t == typeof(ICatalogInternalsFolderCollection)
			       || t == typeof(ICatalogReferenceFolderCollection) || t == typeof(ICatalogFolderCollection)
			       || t == typeof(IImportedCollection) || t == typeof(ICapturedCollection) || CanContainCollection(t);
		}

		/// <summary>
		/// Each loaded record is routed by its requested type. Standard collections replace the
		/// matching property, folders join the referenced list, imported and captured albums join
		/// their recent collection, and albums, smart collections and virtual folders go under
		/// their parent. A type accepted above but matched by no branch returns null.
		/// </summary>
		protected override T InsertLoadedCollection<T>(IPersistencyCollectionData collectionData)
		{
			if (!CanInsertLoadedCollection<T>(collectionData))
			{
				throw new ArgumentException("Collection Type");
			}

			var t = typeof(T);
			ICollection newCollection = null;
			if (t == typeof(ICatalogAllImagesCollection))
			{
				newCollection = AllImagesCollection = new CatalogAllImagesCollection(collectionData, this, SearchEngine);
			}
			else if (t == typeof(ITrashCollection))
			{
				newCollection = TrashCollection = new CatalogTrashCollection(collectionData, this, SearchEngine);
			}
			else if (t == typeof(ICatalogRecentImportsCollection))
			{
				newCollection = RecentImportsCollection = new CatalogRecentImportsCollection(collectionData, this, SearchEngine);
			}
			else if (t == typeof(ICatalogRecentCapturesCollection))
			{
				newCollection = RecentCapturesCollection = new CatalogRecentCapturesCollection(collectionData, this, SearchEngine);
			}
			else if (t == typeof(ICatalogInternalsFolderCollection))
			{
				// This collection is built empty and then given its stored data, unlike the
				// others, which take the data in their constructor.
				newCollection = m_insideCatalogFolderCollection = new CatalogInternalsFolderCollection(this, null, null, SearchEngine);
				((IPersistencyCollection)newCollection).SetCollectionPersistencyData(collectionData);
			}
			else if (t == typeof(ICatalogReferenceFolderCollection) || t == typeof(ICatalogFolderCollection))
			{
				newCollection = AddLoadedFolderCollection(collectionData);
			}
			else if (t == typeof(IImportedCollection))
			{
				newCollection = new ImportedAlbumCollection(collectionData, this, SearchEngine);
				// Skipped when the recent imports collection is not loaded yet; the album is still
				// returned.
				RecentImportsCollection?.AddRecentCollection((Collection)newCollection, false, true);
			}
			else if (t == typeof(ICapturedCollection))
			{
				newCollection = new CapturedAlbumCollection(collectionData, this, SearchEngine);
				RecentCapturesCollection?.AddRecentCollection((Collection)newCollection, false, true);
			}
			else if (t == typeof(IAlbumCollection))
			{
				newCollection = new AlbumCollection(collectionData, this, SearchEngine);
				AddLoadedCollectionToParent(newCollection, collectionData);
			}
			else if (t == typeof(ISmartCollection))
			{
				newCollection = new CatalogSmartCollection(collectionData, this, SearchEngine);
				AddLoadedCollectionToParent(newCollection, collectionData);
			}
			else if (t == typeof(IVirtualFolderCollection))
			{
				newCollection = new VirtualFolderCollection(collectionData, this, SearchEngine);
				AddLoadedCollectionToParent(newCollection, collectionData);
			}

			return newCollection as T;
		}

		/// <summary>
		/// A record without a parent lands directly under the root project collection.
		/// </summary>
		private void AddLoadedCollectionToParent(ICollection argCollection, IPersistencyCollectionData argData)
		{
			if (argData.ParentCollection != null)
			{
				argData.ParentCollection.InsertLoadedCollection(argCollection);
			}
			else
			{
				((IPersistencyCollection)RootCollection).InsertLoadedCollection(argCollection);
			}
		}

		/// <summary>
		/// The standard collections take the first indexes, then the top-level collections, then
		/// children after their parents.
		/// </summary>
		internal override long GetCollectionIndex(Collection collection)
		{
			// The root is 0 and the standard collections 1 to 5. A top-level collection at
			// position 2 gets 6 + 2 = 8; its child at child index 1 gets 1 + 8 = 9. A collection
			// outside all of these gets long.MaxValue.
			if (collection == RootCollection)
			{
				return 0;
			}
			if (collection == AllImagesCollection)
			{
				return 1;
			}
			if (collection == RecentImportsCollection)
			{
				return 2;
			}
			if (collection == RecentCapturesCollection)
			{
				return 3;
			}
			if (collection == TrashCollection)
			{
				return 4;
			}
			if (collection == m_insideCatalogFolderCollection)
			{
				return 5;
			}
			if (Collections.Contains(collection))
			{
				return 6 + Collections.IndexOf(collection);
			}
			if (collection.ParentCollection != null)
			{
				return collection.ParentCollection.GetChildCollectionIndex(collection) + GetCollectionIndex((Collection)collection.ParentCollection);
			}
			return long.MaxValue;
		}

		/// <summary>
		/// The target collection takes the image before the base handles it.
		/// </summary>
		public override void InsertLoadedImageIntoCollection(ICollection argCollectionToAddImageTo, IPersistencyImage argImage, IStackDatabaseData argStack,
			ImageCollectionProperties argImageCollectionProperties)
		{
			argCollectionToAddImageTo.InsertLoadedImage(argImage, argStack, argImageCollectionProperties);
			base.InsertLoadedImageIntoCollection(argCollectionToAddImageTo, argImage, argStack, argImageCollectionProperties);
		}

		public override void GetSearchStatsAsync(ICollection argCollection)
		{
			SearchEngine.GetSearchStatsFastAsync(argCollection);
		}

		#endregion

		#region Images

		/// <summary>
		/// Catalog images are built without any extra construction flags.
		/// </summary>
		protected override BriviVelImage.ImageConstructFlags ImageConstructFlags => BriviVelImage.ImageConstructFlags.None;

		/// <summary>
		/// Images in the catalog's own originals folder are managed by the catalog.
		/// </summary>
		protected override bool IsImageInPathDocumentManaged(string imageAbsoluteFileSystemPath)
		{
			// Both paths are made absolute and compared as a case-insensitive prefix, so any file
			// under the originals folder counts as managed; a null path never does.
			var originals = CatalogFolderPaths.OriginalsDirectory(FolderPath);
			return imageAbsoluteFileSystemPath != null
			       && System.IO.Path.GetFullPath(imageAbsoluteFileSystemPath).StartsWith(System.IO.Path.GetFullPath(originals), StringComparison.OrdinalIgnoreCase);
		}

		public override IImage CreateIImage(string argFilename, bool argIsCaptured)
		{
			// One UTC timestamp serves as both the import date and the date of the sidecar folder,
			// so the two always agree.
			var importDate = DateTime.UtcNow;
			return ((IBriviVelDocument)this).CreateImageForPath(argFilename, ImageSettings.CreateEmpty, argIsCaptured, importDate,
				CreateSidecarPathForFile(argFilename, importDate));
		}

		/// <summary>
		/// False until InitializeDatabase has built the provider, and for images of other
		/// documents.
		/// </summary>
		public override bool CanGetLocations(IImage argImage)
		{
			return m_fileLocations != null && argImage != null && argImage.Document == this;
		}

		public override ALLATO.Core.IFileLocationInfo LocationsFromRawFile(IImage argImage)
		{
			// One shared provider answers for every image; the image argument is not consulted.
			return m_fileLocations;
		}

		/// <summary>
		/// A catalog keeps image settings in its database; saving writes the dirty images there.
		/// </summary>
		public override void SaveDirtyImages(IEnumerable<IImage> images)
		{
			// Nothing is written for read-only catalogs or while the catalog is disposing or
			// disposed.
			if (IsReadonly || IsDisposing || IsDisposed)
			{
				return;
			}

			foreach (var image in images.OfType<IPersistencyImage>())
			{
				// Each image is persisted by its own synchronous call; images that are not
				// persistency images are skipped.
				documentPersistency.PersistImagesSynchronously(new[] { image });
			}
		}

		public override SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant)
		{
			// The variant's LCC sidecar id keys the cache lookup.
			return GetLccHandle(argVariant, argVariant.Lccid, m_lccHandlesCache);
		}

		public override Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant)
		{
			// The ICC sidecar id is read from the variant's "ColorProfileForPersistency" value.
			return GetIccDescriptor(argVariant, argVariant.GetValue<McSideCarID>("ColorProfileForPersistency"), m_iccHandlesCache);
		}

		public override void MoveImagesToSelectsCollection(IEnumerable<IImage> argImages)
		{
			// The pattern match also rejects a null selects collection; when no selects collection
			// is set or it refuses the images, nothing happens.
			if (!(m_selectsCollection is ICollection selects) || !selects.CanAddImages(argImages))
			{
				return;
			}

			selects.AddImages(argImages);
		}

		public override void MoveSelectedImagesToSelectsCollection(bool argEditMultiple, Action argSelectNextCallback)
		{
			// Does nothing when no selects collection is set or it is already the primary selected
			// collection.
			if (m_selectsCollection == null || PrimarySelectedCollection == m_selectsCollection)
			{
				return;
			}

			// Several selected variants of one image collapse to a single image. The callback runs
			// even if the selects collection refused the images.
			var images = SelectionHelper.GetAffectedVariants(this, argEditMultiple, false).Select(v => v.Image).Distinct().ToList();
			MoveImagesToSelectsCollection(images);
			argSelectNextCallback?.Invoke();
		}

		#endregion

		#region Deletion and trash

		public override bool IsImageTrashed(ICoreImage argImage)
		{
			// Either the trashed flag or membership in the trash collection is enough.
			return (argImage as BriviVelImage)?.HasTrashedFlag == true
			       || (argImage is IImage image && TrashCollection != null && TrashCollection.Images.Contains(image));
		}

		/// <summary>
		/// Foreign images, a null image or a read-only catalog give None. In the trash, managed
		/// images may be deleted from disk and referenced ones only removed. In albums and smart
		/// collections they may be removed or trashed.
		/// </summary>
		public override ImageDeletionOptions GetDeletionOptions(IImage argImg, ICollection argCollection)
		{
			if (argImg == null || argImg.Document != this || IsReadonly)
			{
				return ImageDeletionOptions.None;
			}

			if (argCollection is ITrashCollection)
			{
				return argImg.IsDocumentManaged ? ImageDeletionOptions.DeleteFromDisk : ImageDeletionOptions.RemoveFromCollectionOnly;
			}

			if (argCollection is IAlbumCollection || argCollection is ISmartCollection)
			{
				return ImageDeletionOptions.RemoveFromCollectionOnly | ImageDeletionOptions.Trash;
			}

			// A referenced image may also lose its reference (Trash still comes first unless trashing is skipped).
			return argImg.IsDocumentManaged ? ImageDeletionOptions.Trash : ImageDeletionOptions.Trash | ImageDeletionOptions.RemoveReference;
		}

		/// <summary>
		/// The deletion runs synchronously on the calling thread over the images that are
		/// persistency images.
		/// </summary>
		protected override void DeleteReferencedImagesAsync(IEnumerable<IImage> argImages, SilentModeOptions argSilentModeOptions, bool argChangeSelection) =>
			DeleteImagesSynchronously(argImages.OfType<IPersistencyImage>().ToList());

		/// <summary>
		/// Trashing in a catalog keeps the files where they are: the images leave every collection
		/// (undoably) and go to the trash collection.
		/// </summary>
		protected override void TrashImages(List<BriviVelImage> argImages, bool argChangeSelection, SilentModeOptions argSilentModeOptions,
			Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted = null)
		{
			// The caller's list is emptied after being copied, and each image gets its own
			// RemoveImageFromAllCollectionsAction through the undo manager.
			var images = argImages.ToArray();
			argImages.Clear();
			foreach (var image in images)
			{
				UndoManager.Do(new RemoveImageFromAllCollectionsAction(image));
			}

			// The trashed flag is what the trash collection follows and what the image row keeps
			// (ZISTRASHED), so the image is in the trash again after reopening.
			foreach (var image in images)
			{
				image.HasTrashedFlag = true;
			}
			TrashCollection?.AddImages(images);
			// Only images that already have a database row (id above 0) are marked trashed in the
			// database. The completion callback gets the file paths and no file operations, since
			// no files move.
			documentPersistency?.TrashImages(images.Cast<IPersistencyImage>().Where(i => i.DataBaseId > 0).ToList());
			IsDirty = true;
			argOnDeletionCompleted?.Invoke(images.Select(i => i.FullpathFilename), Enumerable.Empty<KeyValuePair<IFileSystemAtomicOperation, bool>>());
		}

		#endregion

		#region Availability

		public override bool IsImageAvailable(ICoreImage argImage) => m_imageAvailabilityChecker.IsImageAvailable(argImage);

		public override bool IsImageOffline(ICoreImage argImage) => m_imageAvailabilityChecker.IsImageOffline(argImage);

		public override bool IsImagePackageProcessable(ICoreImage argImage) => m_imageAvailabilityChecker.IsImagePackageProcessable(argImage);

		public override bool IsImageEditable(ICoreImage argImage, FilteredFileTypes argFilter)
		{
			// Read-only catalogs and trashed images are never editable, whatever the checker says.
			return !IsReadonly && !IsImageTrashed(argImage) && m_imageAvailabilityChecker.IsImageEditable(argImage, argFilter);
		}

		public override bool IsImageProcessableToDisk(ICoreImage argImage, FilteredFileTypes argFilter, DeveloperQuality argRequiredQuality = DeveloperQuality.High)
		{
			return m_imageAvailabilityChecker.IsImageProcessableToDisk(argImage, argFilter, argRequiredQuality);
		}

		public override bool IsImageWritable(ICoreImage argImage) => !IsReadonly && m_imageAvailabilityChecker.IsImageWritable(argImage);

		#endregion

		#region Variants and keywords

		public override void LoadAllVariants()
		{
			// A cancellation check that always answers false, so every variant is loaded.
			LoadAllVariantsCancellable(() => false);
		}

		public override void LoadAllVariantsCancellable(Func<bool> argIsCancellationPending)
		{
			// Every non-trash collection, flattened, is walked variant by variant only to make
			// each one load. Cancellation is checked after each variant and stops the whole load
			// at once.
			foreach (var collection in GetAllCollections(false, true))
			{
				using (var variantsEnumerator = new FullICollectionVariantEnumerator(collection))
				{
					while (variantsEnumerator.GetNext(out _))
					{
						if (argIsCancellationPending())
						{
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the variants that carry any of the keywords, as the database names them.
		/// </summary>
		public override void LoadAllVariantsWithKeywords(IEnumerable<string> argKeywords)
		{
			// The database answers which variants carry the keywords; partial loading runs only
			// when it finds at least one.
			var ids = documentPersistency.GetIdsForVariantsWithKeywords(argKeywords);
			if (ids.Count > 0)
			{
				LoadPartialContentForAllCollections(ids);
			}
		}

		public override IKeywordLibrary KeywordLibrary { get; protected set; }

		public override Tuple<BulkOperationResult, StringBuilder> RemoveKeywordsFromAllLoadedVariants(IEnumerable<string> argKeywords, Func<IVariant, bool> argIsVariantEditable)
		{
			// No keywords means nothing to do: NoneModified with no name list.
			if (argKeywords == null || !argKeywords.Any())
			{
				return new Tuple<BulkOperationResult, StringBuilder>(BulkOperationResult.NoneModified, null);
			}

			// Keywords are "|"-separated paths. Removing "Travel" skips a variant holding only
			// "Nature" but edits one holding "Travel" or "Travel|Paris".
			return BulkOperation(v => ExtensionMethodsForKeyword.RemoveKeywordsAndDescendants(v, argKeywords),
				v => v.Keywords == null || !v.Keywords.Any(k => argKeywords.Any(l => k.Equals(l) || k.StartsWith(l + "|"))), argIsVariantEditable);
		}

		public override Tuple<BulkOperationResult, StringBuilder> RenameKeywordInAllLoadedVariants(string argOldPath, string argNewValue, Func<IVariant, bool> argIsVariantEditable)
		{
			// An empty old path or new value returns NoneModified at once.
			if (string.IsNullOrEmpty(argOldPath) || string.IsNullOrEmpty(argNewValue))
			{
				return new Tuple<BulkOperationResult, StringBuilder>(BulkOperationResult.NoneModified, null);
			}

			return BulkOperation(v => ExtensionMethodsForKeyword.RenameKeywordAndDescendants(v, argOldPath, argNewValue),
				v => v.Keywords == null || !v.Keywords.Any(k => k.Equals(argOldPath) || k.StartsWith(argOldPath + "|")), argIsVariantEditable);
		}

		public override Tuple<BulkOperationResult, StringBuilder> MoveKeywordsInAllLoadedVariants(IEnumerable<string> argKeywords, string argNewParentPath, Func<IVariant, bool> argIsVariantEditable)
		{
			if (argKeywords == null || !argKeywords.Any())
			{
				return new Tuple<BulkOperationResult, StringBuilder>(BulkOperationResult.NoneModified, null);
			}

			// Variants without any of the moved keywords or their descendants are skipped before
			// the edit is tried.
			return BulkOperation(v => ExtensionMethodsForKeyword.MoveKeywordsAndDescendants(v, argKeywords, argNewParentPath),
				v => v.Keywords == null || !v.Keywords.Any(k => argKeywords.Any(l => k.Equals(l) || k.StartsWith(l + "|"))), argIsVariantEditable);
		}

		/// <summary>
		/// Applies the operation once to every loaded variant that is not skipped; the names of
		/// variants that could not be edited come back comma separated.
		/// </summary>
		private Tuple<BulkOperationResult, StringBuilder> BulkOperation(Func<IVariant, bool> argOperation, Func<IVariant, bool> argSkipVariant, Func<IVariant, bool> argIsVariantEditable)
		{
			// A variant shown in several collections is handled once, deduplicated by
			// PersistentId. A variant fails when it is not editable or the operation returns
			// false. With 3 modified and 1 failed the result is SomeModified plus that one name;
			// with 0 failed it is AllModified and no list, even when no variant matched at all.
			var modified = 0;
			var failed = 0;
			var nonEditable = new StringBuilder();
			var processed = new HashSet<long>();
			foreach (var collection in GetAllCollections(false, true))
			{
				foreach (IVariant variant in collection.GetAllVariants())
				{
					if (variant == null || !processed.Add(variant.PersistentId) || argSkipVariant(variant))
					{
						continue;
					}

					if (argIsVariantEditable(variant) && argOperation(variant))
					{
						modified++;
					}
					else
					{
						failed++;
						if (nonEditable.Length > 0)
						{
							nonEditable.Append(", ");
						}
						nonEditable.Append(variant.Image?.DisplayNameWithExtension);
					}
				}
			}

			var result = failed == 0 ? BulkOperationResult.AllModified : modified == 0 ? BulkOperationResult.NoneModified : BulkOperationResult.SomeModified;
			return new Tuple<BulkOperationResult, StringBuilder>(result, failed == 0 ? null : nonEditable);
		}

		#endregion

		#region Session import

		/// <summary>
		/// Imports a session's albums, smart albums and images into the catalog (by reference).
		/// </summary>
		public override void ImportSession(DocumentMigrationExtraData argDocumentMigrationExtraData, string argSessionDatabasePath,
			IProjectCollection argDestinationProject = null, SessionImportLocalizer? argLocalizer = default, SessionImportFlags argFlags = SessionImportFlags.None,
			ISessionImportProgressSink argProgressSink = null, ISessionImportConflictResolver argConflictResolver = null,
			ISessionImportImageProcessor argImageProcessor = null, CancellationToken argCancellationToken = default)
		{
			// The finally block always deletes the fixed temporary folder under the system temp
			// path and terminates the handler, including when cancellation throws.
			var operationHandler = new SessionToCatalogImportOperationHandler(this, argProgressSink, argConflictResolver, argImageProcessor, argLocalizer, argCancellationToken);
			var tempDirPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BriviVel");
			try
			{
				var contents = new SessionImportContents();
				var progressToken = operationHandler.StartStage(SessionImportStage.Initialization);
				// The reader is disposed as soon as the session's contents are read, before any
				// image is imported.
				using (var reader = SessionContentsReader.InitializeSessionReader(argSessionDatabasePath, progressToken, operationHandler.CancellationToken, tempDirPath,
					       documentPersistency.VersionContentProvider, argDocumentMigrationExtraData))
				{
					progressToken = operationHandler.StartStage(SessionImportStage.DatabaseReadout);
					reader.ReadSessionContents(contents, progressToken, operationHandler, argDocumentMigrationExtraData);
				}

				// The images are referenced where they are: each one joins the catalog (all images),
				// and each album of the session becomes an album of the destination with its images.
				var destination = (ICollectionsCollection)(argDestinationProject ?? (IProjectCollection)RootCollection);
				using (var imagesToken = operationHandler.StartStage(SessionImportStage.ImportOfImages))
				{
					foreach (var album in contents.Albums.Where(a => !a.Skip))
					{
						operationHandler.CancellationToken.ThrowIfCancellationRequested();
						// Images of a smart album are still brought into the catalog, but no album
						// is made for it. Images that cannot be imported drop out of the album's
						// list.
						var images = contents.GetImagesInCollection(album).Where(i => !i.Skip).Select(i => ImportSessionImage(i, operationHandler, argDocumentMigrationExtraData)).Where(i => i != null).ToList();
						if (album.CollectionType == SessionImportContents.Collection.Type.SmartAlbum)
						{
							continue;
						}

						// Each album is created under the destination and recorded on the session
						// album as its catalog counterpart; images are added only if the album
						// accepts them.
						var albumCollection = new AlbumCollection(album.Name, this, null, null, SearchEngine);
						destination.AddCollection(albumCollection);
						album.InCatalogCollection = albumCollection;
						if (albumCollection.CanAddImages(images))
						{
							albumCollection.AddImages(images);
						}
					}

					// A folder of the session (capture, selects, output, favourites, session folders;
					// not its trash) holds the images on disk in it.
					var trash = contents.GetSpecialFolder(SessionImportContents.SessionFolderType.Trash);
					// Distinct stops a favourite that is also a session folder from being
					// processed twice; skipped folders and the trash folder are left out.
					foreach (var folder in contents.Folders.Concat(contents.Favorites).Distinct().Where(f => !f.Skip && f != trash))
					{
						foreach (var image in contents.GetImagesInCollection(folder).Where(i => !i.Skip))
						{
							ImportSessionImage(image, operationHandler, argDocumentMigrationExtraData);
						}

						// A folder whose path is unresolved or missing still had its listed images
						// imported above; only the disk scan is skipped.
						var folderPath = folder.Path?.IsPathResolved == true ? folder.Path.AbsoluteFileSystemPath : null;
						if (folderPath == null || !System.IO.Directory.Exists(folderPath))
						{
							continue;
						}

						// GetFiles lists only the folder's top level, sorted by name ignoring
						// case, and only files ImageCoreImage can handle are imported.
						foreach (var file in System.IO.Directory.GetFiles(folderPath).OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
						{
							operationHandler.CancellationToken.ThrowIfCancellationRequested();
							if (ALLATO.Common.ImageCore.ImageCoreImage.CanHandle(file, out _))
							{
								ImportSessionImage(file, operationHandler, argDocumentMigrationExtraData);
							}
						}
					}
				}
			}
			finally
			{
				if (System.IO.Directory.Exists(tempDirPath))
				{
					System.IO.Directory.Delete(tempDirPath, true);
				}

				operationHandler.Terminate();
			}
		}

		/// <summary>
		/// The catalog's image for a session image that exists on disk (made and put into all images
		/// when it is new to the catalog).
		/// </summary>
		private IImage ImportSessionImage(SessionImportContents.Image argImage, SessionImportOperationHandler argHandler, DocumentMigrationExtraData argExtraData)
		{
			// The file path is the session image's location plus its file name. HasBeenImported is
			// set only when a catalog image came back.
			var image = ImportSessionImage(System.IO.Path.Combine(argImage.Location.AbsoluteFileSystemPath, argImage.FileName), argHandler, argExtraData);
			if (image != null)
			{
				argImage.HasBeenImported = true;
			}
			return image;
		}

		private IImage ImportSessionImage(string argPath, SessionImportOperationHandler argHandler, DocumentMigrationExtraData argExtraData)
		{
			// A file missing from disk yields null, and an image the catalog already has is
			// returned unchanged.
			if (!System.IO.File.Exists(argPath))
			{
				return null;
			}

			var existing = GetExistingImageForPath(argPath) ?? GetImage(argPath);
			if (existing != null)
			{
				return existing;
			}

			// The host's processor (when one is handed in) gives the image the session's settings;
			// without them the image comes with its variant, as an imported one does.
			var image = CreateIImage(argPath, false);
			// Post-processing comes before the variant fallback, so a processor that inserts
			// variants prevents a default one; InjectImage then adds the image to all images.
			argHandler.PostProcessImage(image, argPath, true, SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, FileSystem, argExtraData.AspectRatioDictionary);
			CreateVariantForImageIfNoVariantsInserted(image);
			InjectImage(image);
			return image;
		}

		#endregion

		protected override void ReleaseManagedResources()
		{
			if (KeywordLibrary != null)
			{
				KeywordLibrary.Updated -= OnKeywordLibraryUpdated;
			}

			// The list is copied first, and every collection, trash included and flattened, is
			// disposed before the caches and the base release.
			foreach (var collection in GetAllCollections(true, true).ToList())
			{
				collection?.Dispose();
			}

			m_lccHandlesCache.Dispose();
			m_iccHandlesCache.Dispose();
			base.ReleaseManagedResources();
		}
	}
}
