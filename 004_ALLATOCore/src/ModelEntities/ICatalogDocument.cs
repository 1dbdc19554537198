/*
 * Extends the document contract with catalog-only parts. These are the standard collections (all
 * images, recent imports, recent captures, trash), the inside folder collection and the referenced
 * folder collections, and a hot folder path. They also include backup with progress and result
 * sinks, image injection, path-based checks against the database, and a catalog-wide switch for
 * showing subfolder contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework.Collections;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities
{
	public interface ICatalogDocument : IBriviVelDocument, IStandardCollectionsProvider
	{
		/// <summary>
		/// This property is get-only here; ToggleShowHideSubfoldersContent is the member declared
		/// for changing it, and the Before/After events are named for either side of that toggle.
		/// </summary>
		bool ShowContentsOfSubfolders { get; }

		event EventHandler ImagesAddedToTheCatalogEvent;
		event EventHandler BeforeToggleShowHideSubfoldersContent;
		event EventHandler AfterToggleShowHideSubfoldersContent;
	
	

		int ImportConflictCounter { get; set; }

		// ReSharper disable once InconsistentNaming
		string CreateSidecarPathForFile(string file, 
										DateTime importDate);

		// ReSharper disable once InconsistentNaming
		bool IsImageAlreadyCreated(string fileSystemPath);
		
		bool ShowImportButtonViewForDocument { get; set; }

		/// <summary>
		/// Both values are nullable, so a missing value has to be handled before they are used.
		/// </summary>
		DateTime? LastBackupDate { get; }
		TimeSpan? TimeSinceLastBackup { get; }
		
		string HotFolderPath { get; set; }

		ThreadSafeHashSet<Guid> GuidsOfQueuedProcessingTasks { get; }

		ICatalogCollection AllImagesCollection { get; }

		IRecentCollection RecentImportsCollection { get; }

		IRecentCollection RecentCapturesCollection { get; }

		ICollection TrashCollection { get; }

		bool GenerateFullCatalogReferencedFolderCollectionsTree { get; set; }

		ICatalogFolderCollection InsideCatalogFolderCollection { get; }

		IP1ReadOnlyObservableCollection<ICatalogReferenceFolderCollection> CatalogReferencedFolderCollections { get; }

		void AddCatalogReferencedFolder(string absoluteFileSystemPath);
		
		/// <summary>
		/// The copy step is supplied by the caller as copyDirectoryFunc, which takes a directory
		/// and a string and returns an IFileSystemOperationResult. Progress, configuration and
		/// results each go to their own sink.
		/// </summary>
		bool Backup(string catalogBackupRootLocation,
					bool shouldTestIntegrityBeforeBackup,
					bool shouldOptimizeBeforeBackup,
					Func<IDirectoryInfo, string, IFileSystemOperationResult> copyDirectoryFunc,
					ICatalogBackupProgressSink progressSink,
					ICatalogBackupConfigurationSink configurationSink,
					ICatalogBackupProcessResultSink resultSink);



		bool InjectImage(IImage newImg);

		void ImagesAddedToTheCatalog(IEnumerable<IImage> images);

		ImageDeletionExecutor GetReferencedFoldersRemovalExecutor(ICatalogFolderCollection collection,
																  IBlockingAction argBlockingAction);

		// ReSharper disable once InconsistentNaming
		bool ImageAlreadyExistsInDatabaseBasedOnPath(string argFullPathName, 
													 bool argLookOnlyForOfflineImages);

		/// <summary>
		/// This is the batch form of the single-path check: it takes a non-null list of
		/// image-to-name pairs and returns one bool for the whole batch.
		/// </summary>
		bool ImagesAlreadyExistInDatabaseBasedOnPath([NotNull] IList<KeyValuePair<IImage, string>> argImageToNameMap);

		void ToggleShowHideSubfoldersContent();
	}
}
