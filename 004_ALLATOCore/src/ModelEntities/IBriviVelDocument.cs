/*
 * Declares the contract of an open document, which DocumentType marks as either a session or a
 * catalog. It covers the document's file location and read-only state, its message buses, and its
 * capture and import settings. It also covers creating and finding images by path, deleting
 * images, loading variants, bulk keyword edits, persistence and sync-core access. The document
 * inherits a long list of smaller interfaces, so one implementing class answers for all of them
 * together. LoadDocument and PersistDocument both report their outcome as a
 * ModelEntitiesErrors.DbResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Import;
using ALLATO.Core.Keyword;
using ALLATO.Core.Messaging;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Framework.Collections;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper;
using ALLATO.Framework.Messaging;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities
{
	/// <summary>
	/// Each base interface listed here adds members that every document class must implement, so a
	/// change to any of them reaches every implementation.
	/// </summary>
	public interface IBriviVelDocument : IFileLocationProvider, IUndo, IOutputRecipeProvider,
		INotifyPropertyChanged, ISelectedCollectionsProvider, 
		IStandardLocationsProvider, ICollectionsCollection, IDocumentProvider,
		IDisposableEx, ICollectionFactory,
		ICaptureSettingsProvider, IImportSettingsProvider,
		ICapturePilotServerSettingsProvider, IBarcodeProvider, IBarcodeProperty,
		IBarcodeSetter, ICoreImageAvailabilityChecker, ISyncCoreDocumentInstance
	{
		IFileSystem FileSystem { get; }

		string Name { get; }

		// ReSharper disable once InconsistentNaming
		string Path { get; }

		string FolderPath { get; }

		bool IsReadonly { get; }

		//	Unique GlobalId of document
		Guid UUID { get; set; }

		AuthorInfo AuthorInfo { get; }

		IMessageBus MessageBus { get; }

		/// <summary>
		/// Its GlobalBus carries the messages that belong to no document, and GetForDocument can
		/// return the bus of a document other than this one.
		/// </summary>
		IMessageBusProvider MessageBusProvider { get; }

		/// <summary>
		/// The ServedCollection setter itself accepts any ICollection, and this method is the
		/// separate test of whether a given collection qualifies.
		/// </summary>
		bool IsValidServedCollection(ICollection argCollection);

		ICollection ServedCollection { get; set; }

		int OutputCounter { get; set; }

		int OutputCounterIncrement { get; set; }

		bool NextCaptureBackupEnabled { get; set; }

		string NextCaptureBackupDestination { get; set; }

		VariantSettings NextCaptureKeywords { get; set; }

		VariantSettings NextCaptureMetadata { get; set; }

		void NotifyReloadMetadataDone();

		void AutoLoadImageMetadataIfNeededWithActivity(ICollection argCollection, IImage argImage);

		void AutoLoadImageMetadataIfNeededSilent(IImage argImage);

		string GuidesSettings { get; set; }

		void PersistImageAfterImport([NotNull] IImage argImage);

		/// <summary>
		/// The only input is a file length, so any images returned share that length but have not
		/// been compared on content by this signature.
		/// </summary>
		List<IImage> CheckAndFetchDuplicatesFromDB(long argFileLength);

		/// <summary>
		/// Takes variant primary keys as longs; NotNull rules out a null list, while an empty list
		/// still fits the signature.
		/// </summary>
		List<IImage> FetchAndCreateImageForDuplicateCheck([NotNull] List<long> argVariantsPKlist);

		bool ImagesMoveOrCopyInProgress { get; set; }

		// ReSharper disable once InconsistentNaming
		IntPtr BoundWindowHandle { get; }

		IDocumentImageImportManager ImageImportManager { get; }

		/// <summary>
		/// BoundWindowHandle has no setter, so this method is the only member here that supplies
		/// the handle.
		/// </summary>
		void BindWindowHandle(IntPtr handle);

		PartialVariantLoaderThread PartialVariantLoadingQueue { get; }

		void CreateVariantForImageIfNoVariantsInserted(IImage argImg);

		// to be used in the scenario where an image on disk is overwritten: IPTC / XMP changes button should be enabled:
		IImage LastCapturedImage { get; set; }

		IImage SecondToLastCapturedImage { get; set; }

		BriviVelDocumentType DocumentType { get; }

		// ReSharper disable once InconsistentNaming
		ModelEntitiesErrors.DbResult LoadDocument();

		// ReSharper disable once InconsistentNaming
		ModelEntitiesErrors.DbResult PersistDocument(bool argAsync);

		void Optimize();

		// ReSharper disable once InconsistentNaming
		bool SaveTemplate(string argTemplatePath);

		// ReSharper disable once InconsistentNaming
		ICollection CreateTempCullingCollection();

		IImporterTempCollection CreateImporterTempCollection(MetadataProvider argMetadataProvider);

		ISimpleCollection CreateExporterTempCollection([NotNull]IEnumerable<IVariant> argVariants, [NotNull]string argName);

		ISimpleCollection CreateMultiImageTempCollection([NotNull]IEnumerable<IVariant> argVariants, [NotNull]string argName);

		IImage CreateIImage(string argFilename, 
						    bool argIsCaptured);

		/// <summary>
		/// This name has two overloads, and this first one adds a required CanHandle evaluator, so
		/// a call passing only a path and a callback binds to the second. Both overloads default to
		/// not captured, with no creation date, no sidecar path and no GPS data.
		/// </summary>
		IImage GetOrCreateImageForPath(string absolutePath, 
                                       ImageSettingsLoaderCallback settingsLoaderCallback,
									   Internals.Document.CanHandle argHandlingEvaluator,
									   bool isCapturedImage = false, 
									   DateTime? creationDate = null,
									   string sidecarPath = null,
									   GPSCoordinates GpsInfo = null);

		IImage GetOrCreateImageForPath(string absolutePath, 
                                       ImageSettingsLoaderCallback settingsLoaderCallback,
									   bool isCapturedImage = false, 
									   DateTime? creationDate = null,
									   string sidecarPath = null,
									   GPSCoordinates GpsInfo = null);

		IImage CreateImageForPath(string absolutePath,
								  ImageSettingsLoaderCallback settingsLoaderCallback,
								  bool isCapturedImage = false,
								  DateTime? creationDate = null,
								  string sidecarPath = null);

		
		IImage GetExistingLoadedImageForPath(string absolutePath);


		IImage GetImage(string absolutePath);

        IImage GetImageFromDBIfASimilarImgAlreadyExists(IImage argImage);

		ICollection GetFolderCollectionForImage(IImage argImage);

		// ReSharper disable once InconsistentNaming
		ICollection GetCollection(string argCollectionUUID);
		// ReSharper disable once InconsistentNaming
		IImage GetImageInCollection(string argUUID, string argCollectionUUID);
		
		/// <summary>
		/// argCollection may be null. The selection adjuster and completion callback default to
		/// null and silent mode defaults to SilentModeOptions.None, so a minimal call supplies six
		/// arguments: images, collection, handler, token and the two flags.
		/// </summary>
		void DeleteImages(IReadOnlyCollection<IImage> images,
						  [CanBeNull]ICollection argCollection,
						  IImageDeletionMessageHandler messageHandler,
						  object handlerToken,
						  bool forceSkipTrashing, 
						  bool argUnselectImages,
						  SelectionAdjuster argSelectionToAdjust = null,
						  SilentModeOptions argSilentMode = SilentModeOptions.None,
						  Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted = null);

		/// <summary>
		/// Accepts any IEnumerable, where DeleteImages needs an IReadOnlyCollection, and silent
		/// mode has no default here; only the callback is optional.
		/// </summary>
		void DeleteImagesFromDiskAsync(IEnumerable<IImage> argImages,
		                               SilentModeOptions argSilentMode,
		                               bool argUnselectImages,
		                               PostImageOperationCallback argCallback = null);


		/// <summary>
		/// argCollection may be null here, as it may be in DeleteImages.
		/// </summary>
		ImageDeletionOptions GetDeletionOptions(IImage argImg,
												[CanBeNull]ICollection argCollection);

		void SaveDirtyImages(IEnumerable<IImage> images);

		void SaveDirtyImages();

		bool CollectionsLoaded { get; }

		void LoadAllVariants();

		/// <summary>
		/// Cancellation is passed as a Func&lt;bool&gt; here, whereas ImportSession takes a
		/// CancellationToken.
		/// </summary>
		void LoadAllVariantsCancellable(Func<bool> argIsCancellationPending);

		void UpdateImagePathWhenMovedToDifferentLocation(long argImageDBID,
		                                                 string argOldDestination,
		                                                 string argNewDestination);
		
		void LoadAllVariantsWithKeywords(IEnumerable<string> argKeywords);

		/// <summary>
		/// Only the migration data and the session database path are required. The default
		/// CancellationToken equals CancellationToken.None, which can never signal cancellation, so
		/// an import given no token is never asked to stop through it.
		/// </summary>
		void ImportSession(DocumentMigrationExtraData argDocumentMigrationExtraData, string argSessionDatabasePath,
						   IProjectCollection argDestinationProject = null,
						   SessionImportLocalizer? argLocalizer = null,
						   SessionImportFlags argFlags = SessionImportFlags.None,
						   ISessionImportProgressSink argProgressSink = null,
						   ISessionImportConflictResolver argConflictResolver = null,
						   ISessionImportImageProcessor argImageProcessor = null,
						   System.Threading.CancellationToken argCancellationToken = default);



		IKeywordLibrary KeywordLibrary { get; }
		/// <summary>
		/// All three keyword bulk edits return a pair that is marked non-null, holding a
		/// BulkOperationResult and a StringBuilder. Each also takes a non-null predicate over
		/// IVariant, which the parameter name presents as the editability test.
		/// </summary>
		[NotNull]
		Tuple<BulkOperationResult, System.Text.StringBuilder> RemoveKeywordsFromAllLoadedVariants(IEnumerable<string> argKeywords,
																									[NotNull] Func<IVariant, bool> argIsVariantEditable);
		[NotNull]
		Tuple<BulkOperationResult, System.Text.StringBuilder> RenameKeywordInAllLoadedVariants(string argOldPath,
																								 string argNewValue,
																								 [NotNull] Func<IVariant, bool> argIsVariantEditable);
		[NotNull]
		Tuple<BulkOperationResult, System.Text.StringBuilder> MoveKeywordsInAllLoadedVariants(IEnumerable<string> argKeywords,
																							   string argNewParentPath,
																							   [NotNull] Func<IVariant, bool> argIsVariantEditable);

		/// <summary>
		/// The result is marked NotNull, so it needs no null check; the two flags are named for
		/// including trash and for flattening user collections.
		/// </summary>
		[NotNull]
		IEnumerable<ICollection> GetAllCollections(bool argIncludeTrash, bool argFlattenUserCollections);

		
		void WaitForDirtyImageSaving(bool argCompleteAddingOnBlockingCollection = false);

		/// <summary>
		/// It is spelled Catagories here and returns the same type as PrioritizedCategoriesProvider
		/// on IAppSettingsProvider; renaming it breaks every implementation and caller.
		/// </summary>
		IPrioritizedCategoriesProvider PrioritizedCatagoriesProvider { get; }

		ImgCore.SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant);

		ImgCore.Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant);

		string FindFreeFilename(string argFullpathfilename);

		void RemoveVariant(IPersistencyVariant briviVelVariant);

		// ReSharper disable once InconsistentNaming
		event EventHandler CollectionsLoadedEvent;
		/// <summary>
		/// The argument is the lower-level ICoreImage rather than IImage, and it is marked not to
		/// be null.
		/// </summary>
		bool IsImageTrashed([NotNull]ICoreImage argImage);
		
		IEnumerable<IVariantInCollectionLinkDatabaseData> GetVariantInCollectionLinks(ICollection argCollection);

		// ReSharper disable once InconsistentNaming
		IDefaultSortSettingsProvider DefaultSortSettingsProvider { get; }

		bool IsSyncCoreApplyingChange();

		ISyncCoreDocumentManager SyncCoreDocumentManager { get; }

		ISyncCoreStateProvider SyncCoreStateProvider { get; }

		IDocumentObserver DocumentObserver { get; }
	}
}
