/*
 * Adapts a console run to the services that the document libraries ask of a host. OpenDocument
 * builds one Host and passes it as most of DocumentFactory.CreateDocument's service arguments,
 * loads the catalog or session, and gives a new session a Capture folder. Work that needs the
 * window program, such as deleting or moving image files or sorting by hand, only prints an error
 * line to standard error, and metadata and progress notifications are ignored. Log calls from the
 * libraries also go to standard error, prefixed by their kind. ImportSettings is the settings and
 * helper object that the import and folder-sync verbs build for each run, calling SetDocument
 * before they hand it on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using ALLATO.Core;
using ALLATO.Core.Components.Library;
using ALLATO.Core.Filters;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Package;
using ALLATO.Core.StylesSupport;
using ALLATO.FileSystem;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Start
{
    /// <summary>
    /// What the window program hands the libraries when it opens a document: its content, settings, metadata,
    /// progress and file operation services. A console has no dialogs, so these report on the console and keep
    /// the defaults.
    /// </summary>
    internal sealed class Host : IDocumentContentProvider, IImageFileSystemOperationsProvider, IAppSettingsProvider,
        IDefaultSortSettingsProvider, IPrioritizedCategoriesProvider, IImageMetadataHandler, IProgressUpdate,
        IErrorWhenManuallySorting, ISessionFoldersAppSettingsBridge, IUserLog
    {
        /// <summary>A document whose file name ends so is a session; any other new document is a catalog.</summary>
        public const string SessionExtension = ".cosessiondb";

        /// <summary>
        /// One author record serves as the document's author, the host's VersionInfo and the
        /// persistence service's author, so all three agree.
        /// </summary>
        private static readonly AuthorInfo s_author = new AuthorInfo("ALLATO", "ALLATO");

        /// <summary>Opens the catalog or session at <paramref name="argPath"/>, or creates it when there is none.</summary>
        public static IBriviVelDocument OpenDocument(string argPath)
        {
            // The same instance fills several service parameters below, so the document sees one
            // host for content, settings, metadata, progress and logging.
            var host = new Host();
            // The type comes from the extension alone, ignoring case: "shoot.COSESSIONDB" opens or
            // creates a session, while "photos.db" or a name with no extension gives a catalog.
            var type = argPath.EndsWith(SessionExtension, StringComparison.OrdinalIgnoreCase) ? BriviVelDocumentType.Session : BriviVelDocumentType.Catalog;
            // Expects a full path, as Program passes through Path.GetFullPath; the parent folder
            // must exist before the factory can create a new database file there.
            Directory.CreateDirectory(Path.GetDirectoryName(argPath));
            // A file that is there is only opened: one that is no catalog or session gives no document.
            IBriviVelDocument document = DocumentFactory.CreateDocument(argPath, host, type, host, FileSystemProvider.FileSystem,
                File.Exists(argPath) ? DocumentFactory.CreationFlags.DontCreateJustOpen : DocumentFactory.CreationFlags.None, false, host, host, s_author,
                new CreateVariantParameters(() => CoProcessingEngine.current, () => false, (v, p) => { }, () => new Dictionary<string, float>()),
                host, d => null, new PersistenceService(s_author), host,
                new DocumentMigrationExtraData(new Dictionary<string, float>()), host);
            // A factory that returns no document is reported as DatabaseNotFound, so a null
            // document and a failed load both take the same error path below.
            var result = document?.LoadDocument() ?? ModelEntitiesErrors.DbResult.DatabaseNotFound;
            if (result != ModelEntitiesErrors.DbResult.Ok)
            {
                // The document may be null here, hence the conditional call; a half-loaded
                // document is released before the exception leaves.
                document?.Dispose();
                // Main's exception filter catches IOException, prints "error: " plus this message
                // and exits with 1.
                throw new IOException("the document could not be opened (" + result + "): " + argPath);
            }
            // Waits so that the collections exist before the capture-folder check and before any
            // verb looks for images.
            document.WaitForDocumentToCompleteCollectionLoading();
            // Only a session with no capture collection yet gets one, so reopening an existing
            // session keeps whatever capture location it already has.
            if (document is ISessionDocument session && session.CaptureFolderCollection == null)
            {
                // A new session captures into the Capture folder beside it, as the window program sets it up.
                string capture = Path.Combine(document.FolderPath, "Capture");
                // The folder is created on disk before it is registered, so the standard location
                // points at a real path.
                Directory.CreateDirectory(capture);
                ((Core.ModelEntities.IStandardLocationsProvider)session).SetStandardLocation(new CrossPlatformPath(capture), StandardLocationType.Capture);
            }
            // The caller owns the returned document and must persist and dispose it, as
            // Program.WithDocument does.
            return document;
        }

        /// <summary>
        /// No destination document manager is offered to the libraries.
        /// </summary>
        public IDestinationDocumentManager DestinationDocumentManager => null;
        public string DocumentName => c_documentName;
        private const string c_documentName = "ALLATO";
        public AuthorInfo VersionInfo => s_author;
        /// <summary>
        /// The host answers its own metadata-sync calls, which are the empty methods further down.
        /// </summary>
        public IImageMetadataHandler SyncMetadataHandler => this;

        /// <summary>
        /// Only reports; no file is touched and the callback is never invoked.
        /// </summary>
        public void DeleteImages(IBriviVelDocument argDocument, IEnumerable<IImage> argImage, PostImageOperationCallback argOperationCallback, SilentModeOptions argSilentModeOptions, bool argChangeSelection) =>
            Console.Error.WriteLine("error: deleting image files is done in the window program");

        /// <summary>
        /// Like DeleteImages, this only reports: nothing is moved and argOnMoveCompleted is never
        /// called.
        /// </summary>
        public void MoveImages(IBriviVelDocument argDocument, IEnumerable<IImage> argImages, SilentModeOptions argSilentModeOptions, PostImageOperationCallback postImageOperationCallback, string destinationDirectoryAbsolutePath, bool argLabelAsTrashing, bool argChangeSelection, Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnMoveCompleted = null) =>
            Console.Error.WriteLine("error: moving image files is done in the window program");

        public IDefaultSortSettingsProvider DefaultSortSettingsProvider => this;
        public IPrioritizedCategoriesProvider PrioritizedCategoriesProvider => this;
        /// <summary>
        /// New collections sort by file name, ascending, with no prioritised filter categories.
        /// </summary>
        public SortedOrder DefaultSortOrder => SortedOrder.filename;
        public bool DefaultSortOrderAscending => true;
        /// <summary>
        /// The prioritised categories never change, so handlers are neither stored nor raised.
        /// </summary>
        public event NotifyCollectionChangedEventHandler PrioritizedCategoriesChanged { add { } remove { } }
        public IEnumerable<FilterCategoryType> PrioritizedCategories => new FilterCategoryType[0];

        /// <summary>
        /// Metadata reload and sync requests are accepted and ignored, so images keep the metadata
        /// they were loaded with.
        /// </summary>
        public void ReloadMetadataWithActivity(IBriviVelDocument argDocument, ICollection argCollection, IImage argImage) { }
        public void ReloadMetadataSilent(IImage argImage) { }
        public void SetTotalNumberOfItemsToReloadMetadata(IBriviVelDocument argSource, long argTotal) { }
        public void NotifyReloadMetadataDone(IBriviVelDocument argSource) { }
        public void SyncMetadataIfNeeded(IImage image) { }

        /// <summary>
        /// Progress reports for trashing and removing images are dropped.
        /// </summary>
        public void UpdateTrashImagesProgress(Core.UndoSupport.IAsyncOperationProgressHandlerArgs argArgs, bool argRestoring) { }
        public void UpdateRemoveReferencedImagesProgress(Core.UndoSupport.IAsyncOperationProgressHandlerArgs argProgress) { }

        /// <summary>
        /// Called when the user tries to sort by hand a collection that does not allow it; here it
        /// only prints the message.
        /// </summary>
        public void Show() => Console.Error.WriteLine("error: this collection can't be sorted by hand");

        /// <summary>
        /// Each of the three log methods ignores argSilent and always writes.
        /// </summary>
        public bool LogError(string argDescription, string argDetails, bool argSilent = false) => Log("error: ", argDescription, argDetails);
        public bool LogInfo(string argDescription, string argDetails = null, bool argSilent = false) => Log(string.Empty, argDescription, argDetails);
        public bool LogWarning(string argDescription, string argDetails, bool argSilent = false) => Log("warning: ", argDescription, argDetails);

        private static bool Log(string argKind, string argDescription, string argDetails)
        {
            // For example, LogWarning("disk low", "C:") prints "warning: disk low (C:)", and a
            // null or empty detail leaves the parentheses out.
            Console.Error.WriteLine(argKind + argDescription + (string.IsNullOrEmpty(argDetails) ? string.Empty : " (" + argDetails + ")"));
            // Reports every message as logged.
            return true;
        }

        /// <summary>
        /// Session folders start enabled, while the output hierarchy starts disabled until a caller
        /// sets it.
        /// </summary>
        public bool SessionFoldersEnabled { get; set; } = true;
        public bool SessionOutputHierarchyEnabled { get; set; }
    }

    /// <summary>The import dialog's settings, as the window program keeps them; the import verb fills in the folders.</summary>
    internal sealed class ImportSettings : IImportSettings, IImportHelperFunctionsProvider, IImportPrepareSessionHelper
    {
        /// <summary>
        /// Set by the verbs through SetDocument before the settings are handed to an importer, and
        /// returned by GetDocument.
        /// </summary>
        private IBriviVelDocument m_document;
        /// <summary>
        /// No property of these settings raises change notifications, so subscribers are dropped.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public string FromFolder { get; set; }
        public bool IncludeSubFolders { get; set; }
        public string ToFolder { get; set; }
        /// <summary>
        /// Imports go to a regular folder unless a caller changes this.
        /// </summary>
        public ImportFolderType ToFolderType { get; set; } = ImportFolderType.RegularFolder;
        public ImportToWhichAlbum ToAlbum { get; set; }
        public string BackupFolder { get; set; }
        public SubfolderCreationMethod SubfolderCreation { get; set; }
        public string SubfolderName { get; set; }
        public string TokenBasedSubfolder { get; set; }
        public string Copyright { get; set; }
        public string Caption { get; set; }
        public bool EjectSourceMedia { get; set; }
        public bool BackUpEnabled { get; set; }
        public bool AlwaysShowFromFolder { get; set; }
        public ImportOpenFolderBehaviour OpenFolderBehavior { get; set; }
        public bool AutoAdjust { get; set; }
        public CoProcessingEngine ProcessingEngineToUse => CoProcessingEngine.current;
        public PackagingOption ImportToPackage => PackagingOption.Never;
        public bool DisableDefaultLensCorrection => false;
        public SerializableDictionary<string, float> CropAspectRatios { get; } = new SerializableDictionary<string, float>();
        public bool IncludeAdjustments { get; set; }
        public string StyleUUIDs { get; set; }
        /// <summary>
        /// Starts as an empty array rather than null, so no style is applied on import.
        /// </summary>
        public IStyleInLibrary[] Styles { get; set; } = new IStyleInLibrary[0];
        public IBriviVelDocument GetDocument() => m_document;
        public void SetDocument(IBriviVelDocument argDocument) => m_document = argDocument;
        /// <summary>
        /// Taken once, when the settings object is created, not when the import runs.
        /// </summary>
        public DateTime ImportTime { get; set; } = DateTime.Now;
        public string BackupPath => BackupFolder;
        /// <summary>
        /// Files that are already in the document are skipped by default.
        /// </summary>
        public bool IgnoreDuplicates { get; set; } = true;

        /// <summary>
        /// Imported files keep their source names: "a.jpg" stays "a", with no naming tokens.
        /// </summary>
        public string RetrieveNameForImportImage(string argDestinationPath, IImage argSourceVariant, string argClipboardData) => argSourceVariant.FileNameWithoutExtension;
        /// <summary>
        /// No per-image subfolder is added under ToFolder.
        /// </summary>
        public string RetrieveSubfolderPathForImportImage(IImage argSourceVariant, string argClipboardData) => string.Empty;
        public string RetrieveClipBoardDataForNamingToken() => string.Empty;
        public void SetStyle(IStyle argStyle, IVariant argVariant) { }
        public void OverrideVariantDefaults(ICoreVariant argV, IPropertySet argTarget) { }
        public void ApplyStylesOnProxyReady(IVariant argVariant, string argImageFullPath, IReadOnlyCollection<IStyleInLibrary> argStyles) { }
        /// <summary>
        /// Answering false declines the overwrite warning's question.
        /// </summary>
        public bool OverwriteWarning(string argPath) => false;
        public void AutoAdjustOnProxyReady(string argImageFullPath, AutoAdjustParameters argSettings) { }

        /// <summary>
        /// Returns no consumer collection, only ToFolder as the destination, so the session import
        /// writes into the folder the import verb set.
        /// </summary>
        public (IImportedImageConsumerCollection, string) PrepareForSessionImport(IImportSettings argImporterSettings) => (null, ToFolder);
    }
}
