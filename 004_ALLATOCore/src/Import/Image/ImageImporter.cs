/*
 * Copies, packs, unpacks or only references one source image per ImportImage call into a
 * destination folder, creates the matching image object in the document, and then optionally backs
 * up and erases the source. ImportImage drives the sequence: existence and format checks, sidecar
 * directory setup, choice of destination and EIP handling, a free-space check, CopyImage, then
 * auto-adjust queueing, album registration and catalog persistence, followed by backup and erase.
 * CopyImage is reused for the backup with backupOnly set, which stops after the file, its sidecars
 * and optionally its settings folders are copied. The sidecar map and a static keyword-library
 * lock are state shared with other callers, so both are accessed under locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.Import.Persistence;
using ALLATO.Core.Import.Statistics;
using ALLATO.Core.Import.Steps;
using ALLATO.Core.Package;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using ALLATO.ModelEntities;
using ALLATO.Common;
using ALLATO.Core.Import.Image;
using ALLATO.Core.Interfaces;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace ALLATO.Core.Import.Image
{
    /// <summary>
    /// Imports images from a source folder to a BriviVel image folder. Consumes the images it imports.
    /// </summary>
    /// <remarks>Only used for image import.</remarks>
    internal class ImageImporter : IImageImporter
    {
        #region Fields
        private readonly bool m_importToCatalog;
        /// <summary>
        /// When null, ImportImage skips the backup stage entirely.
        /// </summary>
        private readonly string m_backupRootPath;
        /// <summary>
        /// Negated before being passed to CopyImage, so a true value switches off the catalog check
        /// that would otherwise throw ImageIsAlreadyReferencedByDatabaseException.
        /// </summary>
        private readonly bool m_alreadyCheckedIfImageReferencedByCatalog;
        private readonly IBriviVelDocument m_document;
        private readonly IFileSystem m_fileSystem;
        private readonly DateTime m_importTime;
        /// <summary>
        /// Shared between callers and locked in ImportImage before SideCarHelper reads or fills it.
        /// </summary>
        private readonly Dictionary<string, string> m_sourceDirToSidecarPath;
        /// <summary>
        /// When null, sources are left in place after import.
        /// </summary>
        private readonly EraseSourceImagesImporterStep m_eraseStep;
        private readonly IImportHelperFunctionsProvider m_functionsProvider;
        private readonly IImportSettings m_settings;
        /// <summary>
        /// Item1 is handed to VerifyImportedFiles as the recent-import album and Item2 as the
        /// destination album; the whole tuple may be null.
        /// </summary>
        private readonly (IImportedCollection, IImportedImageConsumerCollection, string)? m_recentImportCollection;
        private readonly AutoAdjustParameters m_autoAdjustSettings;
        /// <summary>
        /// When null, CopyImageSettingsAndCreateFirstVariant skips loading culling state onto the
        /// new image.
        /// </summary>
        private readonly MetadataProvider m_metadataProvider;
        private readonly IEventLogger m_eventLogger;
        
        /// <summary>
        /// Static, so it serializes keyword-library updates across every ImageImporter instance,
        /// not just within one.
        /// </summary>
        private static readonly object s_documentAccesslock = new object();
               
        #endregion

        #region Constructor
        /// <summary>
        /// Initialize an image importer with source and destination paths
        /// </summary>
        /// <param name="argDocument">Document to import to</param>
        /// <param name="argFunctionsProvider">Functions provider</param>
        /// <param name="argSettings">Import related settings</param>
        /// <param name="argEraseStep">Erase step used by the importer</param>
        /// <param name="argImportToCatalog">Import To Catalog</param>
        /// <param name="argBackupRootPath">Backup root path</param>
        /// <param name="argAlreadyCheckedIfImageReferencedByCatalog">Serves as an indication that image-in-catalog already checked.</param>
        /// <param name="argImportTime">Import time when image is imported.</param>
        /// <param name="argSourceDirToSidecarPath">Source image directory to image path mapping</param>
        /// <param name="argAutoAdjustSettings">Auto adjust settings</param>
        /// <param name="argMetadataProvider">The metadata settings.</param>
        /// <param name="argRecentImportCollection">recently imported album and its album(maybe only id?) and shared album collection.</param>
        public ImageImporter(IBriviVelDocument argDocument, IFileSystem argFileSystem, IImportHelperFunctionsProvider argFunctionsProvider, EraseSourceImagesImporterStep argEraseStep, IImportSettings argSettings, bool argImportToCatalog, string argBackupRootPath, bool argAlreadyCheckedIfImageReferencedByCatalog, DateTime argImportTime, Dictionary<string, string> argSourceDirToSidecarPath, AutoAdjustParameters argAutoAdjustSettings, MetadataProvider argMetadataProvider, (IImportedCollection, IImportedImageConsumerCollection, string)? argRecentImportCollection, IEventLogger argEventLogger)
        {
            m_importToCatalog = argImportToCatalog;
            m_backupRootPath = argBackupRootPath;
            m_alreadyCheckedIfImageReferencedByCatalog = argAlreadyCheckedIfImageReferencedByCatalog;
            m_document = argDocument;
            m_fileSystem = argFileSystem;
            m_importTime = argImportTime;
            m_sourceDirToSidecarPath = argSourceDirToSidecarPath;
            m_eraseStep = argEraseStep;
            m_functionsProvider = argFunctionsProvider;
            m_settings = argSettings;
            m_recentImportCollection = argRecentImportCollection;
            m_autoAdjustSettings = argAutoAdjustSettings;
            m_metadataProvider = argMetadataProvider; //only needs in cull mode.
            m_eventLogger = argEventLogger;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Imports a raw or image.
        /// </summary>
        /// <param name="argSourceFilePath">Full path to the source file.</param>
        /// <param name="destName">Destination path.</param>
        /// <param name="destSubPath">Destination sub path.</param>
        /// <returns>Shows Import Result Status</returns>
        public ImportImageResult ImportImage(string argSourceFilePath, string destName, string? destSubPath)
        {
            // Kept unchanged throughout; any rename only affects the destination name inside
            // CopyImage.
            string sourceImagePath = argSourceFilePath;

            ImportImageResult result;
            
            // Missing files are logged as stage "1." and return before any directory or sidecar
            // work is done.
            if (!CheckIfFileExists(sourceImagePath, m_eventLogger))
            {
                result = ImportImageResult.FileNotFound;
                return result;
            }

            uint fileclassification;
            // The classification returned here is reused later by the settings copy for both the
            // main image and the backup.
            if (!ImageCoreImage.CanHandle(sourceImagePath, out fileclassification))
            {
                result = ImportImageResult.ImageCoreCannotHandle;
                return result;
            }

            string imageSideCarPath;
            // The map is shared, so lookups and inserts for the same source directory must not
            // interleave with other imports.
            lock (m_sourceDirToSidecarPath)
                imageSideCarPath = SideCarHelper.CreateSideCarDirectory(m_document, sourceImagePath, m_sourceDirToSidecarPath, m_importTime);

            // Starts from ToFolder plus the optional sub path; a catalog import then replaces it
            // with the source directory or a dated originals directory.
            string destinationPath = CreateDestinationPath(destSubPath, m_settings); 
            if (m_importToCatalog)
                destinationPath = CreateDestinationPathForCatalog(m_settings, destinationPath, sourceImagePath, m_document, imageSideCarPath);

            // Decided once per image and passed to the main copy only; the backup always preserves
            // the source format.
            EIPHandling eipPacking = ChooseHowToHandleEIPFiles(m_settings, destName, sourceImagePath);

            try
            {
                // Reference imports copy nothing, so the free-space check is only made when bytes
                // will actually be written.
                if (m_settings.ToFolder != "MakeExternalCatalog:\\reference\\" && !EnoughFreeSpace(destinationPath))
                {
                    result = ImportImageResult.OutOfSpace;
                    return result;
                }

                // Do the copying of the image.
                IImage destinationImage = CopyImage(
                    sourceImagePath,
                    destinationPath,
                    destName,
                    m_document,
                    m_settings,
                    fileclassification,
                    m_importTime,
                    eipPacking,
                    false, // normal import
                    (m_settings.ToFolder == "MakeExternalCatalog:\\reference\\"),
                    imageSideCarPath,
                    m_functionsProvider,
                    m_fileSystem,
                    m_functionsProvider,
                    !m_alreadyCheckedIfImageReferencedByCatalog);

                // A null image means CopyImage gave up (for example an unpackable package or a
                // failed document create), so the post-processing below is skipped.
                if (destinationImage != null)
                {
                    // Auto adjust is queued against the final file of the created image, so any
                    // rename from FindFreeFilename or unpacking is reflected.
                    if (m_settings.AutoAdjust && (m_autoAdjustSettings?.IsAnyAutoAdjustOptionEnabled() ?? false))
                    {
                        // The created image's own path is used rather than destName because
                        // CopyImage may have renamed or re-extended the file.
                        string finalImagePath = ((ICoreImage)destinationImage).FullpathFilename;
                        AutoAdjust(m_functionsProvider, Path.GetDirectoryName(finalImagePath) ?? String.Empty, Path.GetFileName(finalImagePath), m_autoAdjustSettings);
                    }

                    // Both parts come from the optional tuple and may be null, which
                    // VerifyImportedFiles tolerates.
                    var recentImportAlbum = m_recentImportCollection?.Item1;
                    var recentImportCollection = m_recentImportCollection?.Item2;
                    // Runs before persistence so the image is writable and already in its albums
                    // when saved.
                    VerifyImportedFiles(destinationImage, m_settings, recentImportCollection, recentImportAlbum);

                    //Save Catalog Changes to Image Library)
                    if (m_document.DocumentType == BriviVelDocumentType.Catalog)
                    {
                        // Only catalogs persist here; other document types keep the image in
                        // memory.
                        m_document.PersistImageAfterImport(destinationImage);
                    }
                }

            }
            catch (ImageIsAlreadyReferencedByDatabaseException)
            {
                // A redundant import is reported as information, not as an error, and the source
                // is neither backed up nor erased.
                if (m_eventLogger != null)
                {
                    string description = String.Format(Resources.I18N.WARN_ABOUT_REDUNDANT_IMPORT_DETAIL ?? String.Empty,
                        sourceImagePath);
                    m_eventLogger.LogInfo(
                        Resources.I18N.WARN_ABOUT_REDUNDANT_IMPORT ?? "",
                        description,
                        false);
                }

                // Returning here also stops the backup and erase stages for this source.
                result = ImportImageResult.ImageAlreadyReferenced;
                return result;
            }
            catch (Exception ex)
            {
                // Any other failure is first checked against disk space, so a full disk is
                // reported as OutOfSpace instead of a generic copy failure.
                if (!EnoughFreeSpace(destinationPath))
                {
                    result = ImportImageResult.OutOfSpace;
                    return result;
                }
                
                // The "2." prefix marks the copy stage, matching "1." for the missing file and
                // "3." for the backup.
                m_eventLogger?.LogError(
                    $"2. Copying of {sourceImagePath} failed during import ({ex.GetType()}).",
                    ex.Message + Environment.NewLine + ex.StackTrace,
                    true);
                // Returning before the erase step means a source is never deleted after its copy
                // failed.
                result = ImportImageResult.CopiesFailed;
                return result;
            }
            // Backup runs only after a successful main copy; BackupImportedImages sets result
            // itself when it returns false.
            if (m_backupRootPath != null &&
                !BackupImportedImages(destSubPath, m_backupRootPath, sourceImagePath, destName, m_document, m_settings, fileclassification, m_importTime,
                        m_functionsProvider, m_fileSystem, m_alreadyCheckedIfImageReferencedByCatalog, out result))
                return result;

            // Erases the source image(s) if wanted.
            if (m_eraseStep != null &&
                !m_eraseStep.Run(sourceImagePath))
            {
                // Erase runs last so that the source is only removed after both the copy and the
                // backup succeeded.
                result = ImportImageResult.DeleteFailed;
                return result;
            }

            // Everything went fine.
            result = ImportImageResult.Success;
            // Also reached when CopyImage returned null without throwing, as long as backup and
            // erase did not fail.
            return result;
        }
        #endregion

        /// <summary>
        /// Builds the same id string the importer's view-model serializer uses, from the file's
        /// modified time and path, so culling state saved before import can be found and applied to
        /// the new image.
        /// </summary>
        private void SetCullingData(string argSourceFilePath, IImage argImg, MetadataProvider argCullingSettings)
        {
            string key = ImporterViewModelStateSerializer.CreateImageIdString(m_fileSystem.GetFile(argSourceFilePath, IntPtr.Zero).DateModified,
                argSourceFilePath);
            argCullingSettings.LoadImageState(argImg, key);
        }

        /// <summary>
        /// Copies the source into the backup root (plus the same sub path) in its original format;
        /// returns false and sets argImportResult on any failure, otherwise returns true with
        /// argImportResult left at Unknown.
        /// </summary>
        private bool BackupImportedImages(string argDestSubpath, string argBackupRootPath, string argSourceFilePath, string argDestName, IBriviVelDocument argDocument, IImportSettings argSettings,
            uint argFileclassification, DateTime argImportTime, IImportHelperFunctionsProvider argFunctionProvider, IFileSystem argFileSystem, bool argAlreadyCheckedIfImageReferencedByCatalog, out ImportImageResult argImportResult)
        {
            argImportResult = ImportImageResult.Unknown;
            try
            {
                //Add path of the image
                string backupPath = CreateBackupPath(argDestSubpath, argBackupRootPath);

                // Space is checked on the backup root rather than on the combined backup path.
                if (!EnoughFreeSpace(argBackupRootPath))
                {
                    argImportResult = ImportImageResult.OutOfSpaceBackup;
                    return false;
                }

                // backupOnly makes CopyImage return right after the file copy, so no image object
                // is created in the document for the backup.
                CopyImage(
                    argSourceFilePath,
                    backupPath,
                    argDestName,
                    argDocument,
                    argSettings,
                    argFileclassification,
                    argImportTime,
                    EIPHandling.preserveFormat,
                    true, // only backup
                    false,
                    null,
                    argFunctionProvider,
                    argFileSystem,
                    argFunctionProvider,
                    !argAlreadyCheckedIfImageReferencedByCatalog);

                return true;
            }
            catch (Exception ex)
            {
                // As in ImportImage, a low-space condition after an exception takes precedence
                // over the generic BackupFailed result.
                if (!EnoughFreeSpace(argBackupRootPath))
                {
                    argImportResult = ImportImageResult.OutOfSpaceBackup;
                    return false;
                }
                m_eventLogger?.LogError(
                    $"3. Backup of {argSourceFilePath} failed during import.", 
                    ex.Message + Environment.NewLine + ex.StackTrace,
                    true);
                argImportResult = ImportImageResult.BackupFailed;
                return false;
            }
        }

        /// <summary>
        /// Writes the file into destDir (unless only referencing), copies sidecars, then creates
        /// the document image and its first variant; returns null for backup-only runs or when
        /// creation fails, and throws ImageIsAlreadyReferencedByDatabaseException for
        /// already-referenced catalog images.
        /// </summary>
        private IImage CopyImage(
            string sourceImagePath,
            string destDir,
            string destImageName,
            IBriviVelDocument document,
            IImportSettings settings,
            uint fileClassification,
            DateTime importDate,
            EIPHandling eipPacking,
            bool backupOnly,
            bool dontCopyJustReferenceFile,
            string sidecarDirectory,
            IImportStyleSetter argStyleSetter,
            IFileSystem argFileSystem,
            IImportWarningsHandler argWarningsHandler,
            bool checkIfImageAlreadyCreated)
        {
            // In reference mode this initial path is never replaced, so the image is created at
            // destDir plus the given name.
            string destImageFilePath = Path.Combine(destDir, destImageName);
            // Assigned only when a copy happens; disposed in finally so the path lock is released
            // on every exit, including early returns and exceptions.
            IDisposable? fileLockScope = null;
            try
            {
                // Lazy so the package check is only paid when unpacking or settings handling
                // actually needs it.
                Lazy<bool> isPackage = new Lazy<bool>(() => PackageManager.IsEip(sourceImagePath));

                if (!dontCopyJustReferenceFile)
                {
                    // Unpacking changes the extension to the raw file inside the package; an empty
                    // result means no raw file was found and nothing is copied.
                    if (eipPacking == EIPHandling.unpack && isPackage.Value)
                    {
                        destImageName = ChangeTheUnpackedFileExtension(sourceImagePath, destImageName);
                        if (String.IsNullOrWhiteSpace(destImageName))
                        {
                            return null;
                        }
                    }

                    // FindFreeFilename may rename the target, so destImageName is refreshed from
                    // the result and later steps use the final name.
                    destImageFilePath = PathHelper.FindFreeFilename(Path.Combine(destDir, destImageName));
                    destImageName = Path.GetFileName(destImageFilePath);

                    // The lock covers the destination path while the directory is created and the
                    // file written.
                    fileLockScope = argFileSystem.LockPaths(ItemLockType.Cover, destImageFilePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(destImageFilePath) ?? String.Empty);
                    CopyImageFromSourceToDestinationLocation(eipPacking, argWarningsHandler, sourceImagePath, destImageFilePath);
                    // When source and destination coincide, copying sidecars onto themselves is
                    // skipped.
                    if (!PathHelper.PathEquals(sourceImagePath, destImageFilePath))
                    {
                        CopyAvaliableSidecars(sourceImagePath, destImageFilePath, destDir);
                    }
                }
                // Settings folders are only copied for backups; for a normal import settings are
                // read into the image object instead.
                if (backupOnly)
                {
                    if (settings.IncludeAdjustments)
                        BackupSettingsFiles(sourceImagePath, destImageFilePath);
                    return null;
                }

                // If sidecarDirectory is not null, then either importToCatalog or importAsSidecars
                string sidecarDirPath = null;
                
                // Example: "C:\Side" and file "IMG_1.CR2" give "C:\Side/IMG_1.CR2", then
                // "C:/Side/IMG_1.CR2" after the slash replacement.
                if (sidecarDirectory != null)
                {
                    sidecarDirPath = sidecarDirectory + @"/" + Path.GetFileName(destImageFilePath);
                    sidecarDirPath = sidecarDirPath.Replace('\\', '/');
                }
                
                // Both flags must be set, so the duplicate check applies only to reference-mode
                // imports into a catalog.
                if (checkIfImageAlreadyCreated & dontCopyJustReferenceFile)
                {
                    if (document.DocumentType == BriviVelDocumentType.Catalog)
                    {
                        if (document is ICatalogDocument catalog && catalog.IsImageAlreadyCreated(destImageFilePath))
                        {
                            throw new ImageIsAlreadyReferencedByDatabaseException();
                        }
                    }
                }

                // Each image created by the document gets fresh ImageSettings bound to its own
                // undo manager.
                ImageSettingsLoaderCallback imageCreationCallBackCallback = new ImageSettingsLoaderCallback(
                    (image) => new ImageSettings(
                        ((IUndo)image).UndoManager,
                        null));
                
                IImage destinationImage = document.CreateImageForPath(
                    destImageFilePath,
                    imageCreationCallBackCallback,
                    false,
                    importDate,
                    sidecarDirPath);

                // A null image logs and fails in debug builds, and the caller treats it as nothing
                // to post-process.
                if (destinationImage == null)
                {
                    Log.LogLineAndDebugFail($"{nameof(CopyImage)}() failed when {nameof(document.CreateImageForPath)}() for {destImageFilePath}");
                    return null;
                }

                // Must finish the adding of the image BEFORE creating variant
                // otherwise the variants RawDataProvider is missing when making the necessary jobs to load the variant

                // Copies settings
                string destImagePath = Path.Combine(destDir, destImageName);
                // destImagePath equals destImageFilePath after renaming, since both are rebuilt
                // from destDir and the final name.
                CopyImageSettingsAndCreateFirstVariant(
                    destinationImage,
                    settings,
                    isPackage,
                    sourceImagePath,
                    argFileSystem,
                    fileClassification,
                    argStyleSetter,
                    destImagePath,
                    settings.CropAspectRatios);

                ((ICoreImage)destinationImage).SourceFilename = ReadRecordedSourceFilename(sourceImagePath, isPackage.Value, argFileSystem)
                                                  ?? Path.GetFileNameWithoutExtension(sourceImagePath);

                // Forces the new image to be saved even if nothing else marks it dirty.
                destinationImage.SetForceSave();
                lock (s_documentAccesslock)
                {
                    // The keyword library belongs to the shared document, so additions from
                    // concurrent imports are serialized by the static lock.
                    ImportProcess.AddVariantKeywordsToLibrary(destinationImage, document.KeywordLibrary);
                }
                return destinationImage;
            }
            finally
            {
                fileLockScope?.Dispose();
            }
        }

        /// <summary>
        /// Example: root "E:\Backup" with sub path "Trip" gives "E:\Backup\Trip"; an empty or
        /// whitespace sub path gives the root alone.
        /// </summary>
        private static string CreateBackupPath(string argDestinationSubpath, string argBackupRootPath)
        {
            return String.IsNullOrWhiteSpace(argDestinationSubpath) ?
                argBackupRootPath :
                Path.Combine(argBackupRootPath, argDestinationSubpath);
        }

        /// <summary>
        /// Keeps the destination base name but takes the raw file's extension, e.g. "IMG_1.eip"
        /// with packaged raw "IMG_1.NEF" gives "IMG_1.NEF"; returns empty when the package names no
        /// raw file.
        /// </summary>
        private static string ChangeTheUnpackedFileExtension(string argSourceImagePath, string argDestinationImageName)
        {
            string rawFile = PackageManager.GetRawFileNameFromPackage(argSourceImagePath);
            return String.IsNullOrWhiteSpace(rawFile) ?
                String.Empty :
                Path.GetFileNameWithoutExtension(argDestinationImageName) + Path.GetExtension(rawFile);
        }

        /// <summary>
        /// File.Copy here does not overwrite, so it relies on CopyImage having chosen a free file
        /// name first.
        /// </summary>
        private static void CopyImageFromSourceToDestinationLocation(EIPHandling argEipPacking, IImportWarningsHandler argWarningsHandler, string argSourceImagePath, string argDestinationImagePath)
        {
            switch (argEipPacking)
            {
                case EIPHandling.pack:
                    // Packing wraps the source into the destination package; the callback reports
                    // an overwrite warning for the destination.
                    PackageManager.PackImage(argDestinationImagePath, argSourceImagePath, null,
                        () => argWarningsHandler.OverwriteWarning(argDestinationImagePath));
                    break;

                case EIPHandling.unpack:
                    {
                        // Unpack mode still copies non-package sources as they are.
                        if (PackageManager.IsEip(argSourceImagePath))
                            PackageManager.UnpackRawFile(argSourceImagePath, argDestinationImagePath);
                        else
                        {
                            File.Copy(argSourceImagePath, argDestinationImagePath);
                        }
                        break;
                    }
                case EIPHandling.preserveFormat:
                    File.Copy(argSourceImagePath, argDestinationImagePath);
                    break;
            }
        }

        /// <summary>
        /// Each sidecar of the source is copied beside the destination image under the
        /// destination's base name with the sidecar's own extension, overwriting existing files.
        /// </summary>
        private static void CopyAvaliableSidecars(string argSourceImagePath, string argDestinationImagePath, string argDestinationDirectory)
        {
            try
            {
                // SideCarHelper may return the image itself among the paths, which the loop skips.
                string[] avaliableSideCarPaths = SideCarHelper.GetSideCarPaths(argSourceImagePath);
                if (avaliableSideCarPaths.Any())
                {
                    // It's okay to not use PathHelper for this file name here because the destination file name
                    // is guaranteed to be generated by PathHelper.FindFreeFilename(); and presumably
                    // found with PathComparison.Path
                    string name = Path.GetFileNameWithoutExtension(argDestinationImagePath);

                    foreach (string sideCar in avaliableSideCarPaths)
                    {
                        if (!PathHelper.PathEquals(argSourceImagePath, sideCar))
                        {
                            // Example: if the image was renamed to "IMG_1_1.CR2", a source
                            // "IMG_1.xmp" becomes "IMG_1_1.xmp".
                            string destinationSidecarPath = Path.Combine(argDestinationDirectory, name + Path.GetExtension(sideCar));
                            File.Copy(sideCar, destinationSidecarPath, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Sidecar failures are only logged, so the image import itself continues without
                // them.
                Log.LogLine(Log.TraceLevel.Zero, Log.TraceTag.Zero, "Import failed copying sidecars: " + e?.ToString()); //Default
            }
        }

        /// <summary>
        /// Create the image object in the C1 data structure.
        /// </summary>
        /// <param name="argDestinationImage">The destination image.</param>
        /// <param name="argSettings">Settings specific for the import task.</param>
        /// <param name="argSourceImageIsPackage">True if the source image is a package file.</param>
        /// <param name="argSourceImagePath">The source image path.</param>
        /// <param name="argFileSystem">The filesystem to find files in.</param>
        /// <param name="argFileClassification">The file classification matching the location of the source image path.</param>
        /// <param name="argStyleSetter">The style setter.</param>
        /// <param name="argDestFullImageFilePath">The destination full image path.</param>
        /// <param name="argCropAspectRatios">The crop aspect ratios.</param>
        private void CopyImageSettingsAndCreateFirstVariant(
            IImage argDestinationImage,
            IImportSettings argSettings,
            Lazy<bool> argSourceImageIsPackage,
            string argSourceImagePath,
            IFileSystem argFileSystem,
            uint argFileClassification,
            IImportStyleSetter argStyleSetter,
            string argDestFullImageFilePath,
            Dictionary<string, float> argCropAspectRatios)
        {

            // Ends up as either the first variant loaded from the source's settings or a newly
            // created default variant; all later adjustments go to it.
            IVariant firstVariantCreated = null;

            // update file system object to point out created image
            if (((ICoreImage)argDestinationImage).ImageFileNode?.Exist == false)
            {
                ((ICoreImage)argDestinationImage).ImageFileNode.Refresh(IntPtr.Zero, System.Threading.CancellationToken.None);
            }

            // Settings are joined into the new image only when requested and when a settings
            // folder or package might hold them.
            if (argSettings.IncludeAdjustments && AnyChanceThisImageHasSettings(argSourceImageIsPackage.Value, argSourceImagePath, argFileSystem))
            {
                ImageSettingsImporter.CopyImageSettings(argSourceImagePath, argDestinationImage, SettingsCopyMethod.Join, argFileSystem, argCropAspectRatios, null, argFileClassification);
            }

            // A non-empty variant list here comes from the settings just copied; otherwise a
            // variant is built from the import settings.
            if (argDestinationImage.Variants.Count > 0) // Check if there's any variants from the IM file
            {
                firstVariantCreated = argDestinationImage.Variants.First();
            }
            else
            {
                firstVariantCreated = argDestinationImage.CreateVariant(
                    engine: argSettings.ProcessingEngineToUse,
                    overrideVariantDefaults: argStyleSetter.OverrideVariantDefaults,
                    disableDefaultLensCorrection: argSettings.DisableDefaultLensCorrection,
                    argCropAspectRatios: argSettings.CropAspectRatios
                );
            }

            // Create new PropertySet to hold our data
            var propertySet = new PropertySet();
            if (!string.IsNullOrWhiteSpace(argSettings.Copyright))
            {
                propertySet.SetValue("IptcStatusCopyRightNotice", argSettings.Copyright);
            }

            if (!string.IsNullOrWhiteSpace(argSettings.Caption))
            {
                propertySet.SetValue("IptcContentDescription", argSettings.Caption);
            }

            // Checking if there are any keys in our PropertySet
            if (propertySet.GetSetKeys().Any())
            {
                // Using the first variant for setting new adjustments on
                ((ICoreVariant)firstVariantCreated).Settings.SetAdjustmentsNotUndo(propertySet);
            }
            // Culling state is applied after settings and variant creation, so it lands on the
            // fully set-up image.
            if (m_metadataProvider != null)
            {
                SetCullingData(argSourceImagePath, argDestinationImage, m_metadataProvider);
            }
            if (argSettings.Styles.Any())
            {
                // If any style depends on the proxy, all styles are deferred together until the
                // proxy is ready instead of being split between now and later.
                if (argSettings.Styles.Any(s => s.IsProxyDependent()))
                {
                    argStyleSetter.ApplyStylesOnProxyReady(
                        firstVariantCreated,
                        argDestFullImageFilePath,
                        argSettings.Styles);
                }
                else
                {
                    // Otherwise each style is applied immediately in list order to the first
                    // variant.
                    foreach (var style in argSettings.Styles)
                    {
                        argStyleSetter.SetStyle(
                            style,
                            firstVariantCreated);
                    }
                }
            }
        }

        /// <summary>
        /// For each candidate settings folder next to the source, copies every file whose name
        /// starts with the source file name into the matching folder next to the backup, swapping
        /// in the backup's file name.
        /// </summary>
        private static void BackupSettingsFiles(string sourceImagePath, string destImagePath)
        {
            // Each folder is handled in its own try, so a failure in one folder is logged and the
            // next folder is still tried.
            foreach (string folder in SessionFileLocationsProvider.GetPossibleSettingsFolderLocations(PackageManager.IsEip(sourceImagePath)))
            {
                try
                {
                    string sourceFolder = Path.Combine(Path.GetDirectoryName(sourceImagePath) ?? String.Empty, folder);
                    // Combine with a single argument returns that argument, so both variables hold
                    // the same folder path.
                    string sourceFolderPath = Path.Combine(sourceFolder);

                    if (Directory.Exists(sourceFolderPath))
                    {
                        string destFolder = Path.Combine(Path.GetDirectoryName(destImagePath) ?? String.Empty, folder);
                        string destName = Path.GetFileName(destImagePath);
                        string sourceName = Path.GetFileName(sourceImagePath);

                        // We need to find any file that have the source file name as part of the file name
                        
                        foreach (var file in Directory.EnumerateFiles(sourceFolderPath, sourceName + "*", SearchOption.TopDirectoryOnly))
                        {
                            if (string.IsNullOrWhiteSpace(file))
                            {
                                continue;
                            }

                            // Work out the suffix ( after the file name). Could be just the extension or also index or name of recipe.
                            string suffix = Path.GetFileName(file).Substring(sourceName.Length);

                            // Create new filename with the suffix added
                            string newDestFileName = destName + suffix;
                            string newDestFilePath = Path.Combine(destFolder, newDestFileName);

                            // Finally copy the settings file to the destination
                            Directory.CreateDirectory(destFolder);
                            // Overwrites, so repeated backups to the same name replace older
                            // settings files.
                            File.Copy(file, newDestFilePath, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogLine(Log.TraceLevel.Zero, Log.TraceTag.Zero, "Import Backup got an unexpected exception: " + ex?.ToString()); //Default
                }
            }
        }
        /// <summary>
        /// Packages are assumed to contain settings; plain files qualify when any candidate
        /// settings folder exists beside them. Any exception also yields true, so errors lead to a
        /// load attempt rather than skipped settings.
        /// </summary>
        private static bool AnyChanceThisImageHasSettings(bool isPackage, string imagePath, IFileSystem argFileSystem)
        {
            string imageDirectory;
            try
            {
                if (isPackage)
                    return true;

                IEnumerable<string> possibleLocations = SessionFileLocationsProvider.GetPossibleSettingsFolderLocations(isPackage);
                imageDirectory = Path.GetDirectoryName(imagePath) ?? String.Empty;

                return possibleLocations.Any(d => argFileSystem.GetDir(Path.Combine(imageDirectory, d), IntPtr.Zero).Exist);
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Loads the source's settings read-only to recover a previously recorded source file name;
        /// returns null when no settings can exist or none were loaded.
        /// </summary>
        private static string ReadRecordedSourceFilename(string argSourceImagePath, bool argIsPackage, IFileSystem argFileSystem)
        {
            if (!AnyChanceThisImageHasSettings(argIsPackage, argSourceImagePath, argFileSystem))
                return null;

            // Read-only prevents the load from writing back to the source; legacy settings are
            // included, and packages add the package flag.
            ImagePersistency.LoadImageSettingsFlags flags = ImagePersistency.LoadImageSettingsFlags.ReadOnlyOperation | ImagePersistency.LoadImageSettingsFlags.LoadLegacySettings;
            if (argIsPackage)
                flags |= ImagePersistency.LoadImageSettingsFlags.PackageFile;

            var version = SessionFileLocationsProvider.NewestSettingsLocationVersion;
            // Parser errors and the migration data are collected into throwaway objects, and a
            // no-undo manager is used, since only SourceFilename is read.
            ImagePersistency.LoadImageSettings(argSourceImagePath, flags, new List<ImagePersistency.SettingsParserError>(), ref version, null, new DocumentMigrationExtraData(new Dictionary<string, float>()), NoUndoManager.CreateForNoUndo("ReadRecordedSourceFilename"), out var loadedSettings);

            return loadedSettings?.SourceFilename;
        }

        /// <summary>
        /// Catalog imports unpack packages only into the internal originals target and keep the
        /// format elsewhere; other documents pack only when packaging is allowed, the destination
        /// name ends in ".eip" and the source does not.
        /// </summary>
        private static EIPHandling ChooseHowToHandleEIPFiles(IImportSettings argSettings, string argDestName, string argSourceFilePath)
        {

            if (argSettings.GetDocument().DocumentType == BriviVelDocumentType.Catalog)
            {
                return argSettings.ToFolder == "internalcatalog:\\originals\\" ?
                    EIPHandling.unpack :
                    EIPHandling.preserveFormat;
            }
            if (argSettings.ImportToPackage != PackagingOption.Never &&
                Path.GetExtension(argDestName) == ".eip" &&
                Path.GetExtension(argSourceFilePath) != ".eip")
            {
                return EIPHandling.pack;
            }
            
            return EIPHandling.preserveFormat;
        }
        
        /// <summary>
        /// Verify that the imported files has the correct attributes.
        /// </summary>
        /// <param name="argDestinationImage">The destination image object.</param>
        /// <param name="argSettings">Associated import settings.</param>
        /// <param name="argDstAlbum">The album to attach the destination image to.</param>
        /// <param name="argRecentImportAlbum">The recentImportAlbum (null on editor)</param>
        private static void VerifyImportedFiles(IImage argDestinationImage, IImportSettings argSettings, IImportedImageConsumerCollection argDstAlbum, IImportedCollection argRecentImportAlbum)
        {
            // This clears the read-only flag from the copy in case it has it set.
            FileInfo destFile = new FileInfo(((ICoreImage)argDestinationImage).FullpathFilename);
            // In reference mode the image remains the original source file, so its attributes are
            // left alone.
            if (argSettings.ToFolder != "MakeExternalCatalog:\\reference\\")
            {
                try
                {
                    // Failures to clear the flag are ignored; the import is still treated as
                    // successful.
                    destFile.Attributes &= ~FileAttributes.ReadOnly;
                }
                catch
                {
                    // Sometimes we get an UnAuthorizedAccess/ArgumentException exception here,
                    // but this is cool, since we only want to mark it as writable to be able to use it.
                }
            }

            if (argDstAlbum != null)
            {
                // Add the image childs to the current importedAlbum
                argDstAlbum.AddImportedImage(argDestinationImage);
            }

            // The reference comparison stops the same collection from receiving the image twice
            // when both roles share one object.
            if (argRecentImportAlbum != null && (object)argDstAlbum != (object)argRecentImportAlbum)
            {
                // Add the image childs to the current importedAlbum
                ((IImportedImageConsumerCollection)argRecentImportAlbum).AddImportedImage(argDestinationImage);
            }
        }
        /// <summary>
        /// Example: ToFolder "D:\Photos" with sub path "Trip" gives "D:\Photos\Trip"; an empty or
        /// whitespace sub path gives ToFolder unchanged.
        /// </summary>
        private static string CreateDestinationPath(string argDestsubPath, IImportSettings argSettings)
        { 
            return string.IsNullOrWhiteSpace(argDestsubPath) ?
                argSettings.ToFolder :
                Path.Combine(argSettings.ToFolder, argDestsubPath);           
        }

        /// <summary>
        /// Reference imports point at the source's own directory; originals imports use a
        /// per-import-date directory under the catalog's originals folder derived from the sidecar
        /// path; any other ToFolder logs a debug failure and keeps the given path.
        /// </summary>
        private static string CreateDestinationPathForCatalog(IImportSettings argSettings, string argDestinationPath, string argSourceFilePath, IBriviVelDocument argDocument, string argSideCarPath)
        {
            string retDestinationPath = argDestinationPath;

            switch (argSettings.ToFolder)
            {
                case "MakeExternalCatalog:\\reference\\":
                    retDestinationPath = Path.GetDirectoryName(argSourceFilePath) ?? String.Empty;
                    break;

                case "internalcatalog:\\originals\\":
                    retDestinationPath = CatalogFileLocationsProvider.GetImportDateDirectory(CatalogFolderPaths.OriginalsDirectory(argDocument.FolderPath), argSideCarPath);
                    break;

                default:
                    Log.LogLineAndDebugFail("unknown import-to-catalog-path?");
                    break;
            }

            return retDestinationPath;
        }

        private static bool CheckIfFileExists(string argSourceFilePath, IEventLogger argEventLogger)
        {
            // The check is made at call time, so a file removed afterwards still fails later
            // inside the copy stage.
            if (!File.Exists(argSourceFilePath))
            {
                argEventLogger?.LogError("1. Copying of " + argSourceFilePath + " failed during import.", "The file could not be found.", true);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejoins the directory and name split by ImportImage and queues auto adjust to run once
        /// the image's proxy is ready.
        /// </summary>
        private static void AutoAdjust(IImportHelperFunctionsProvider argFunctionProvider, string argDestinationPath, string argDestinationName, AutoAdjustParameters argAutoAdjustSettings)
        {
            string destFullPath = Path.Combine(argDestinationPath, argDestinationName);
            argFunctionProvider.AutoAdjustOnProxyReady(destFullPath, argAutoAdjustSettings);
        }

        /// <summary>
        /// Requires strictly more than 3 GiB (3,221,225,472 bytes) free on the drive holding the
        /// path; with 2.5 GiB free it returns false.
        /// </summary>
        private static bool EnoughFreeSpace(string argDirectoryOrFileName)
        {
            try
            {
                DriveInfo d = new DriveInfo(argDirectoryOrFileName);
                const long oneGig = 1024L * 1024L * 1024L;
                return d.AvailableFreeSpace > 3 * oneGig;
            }
            catch (Exception e)
            {
                Log.LogLine(Log.TraceLevel.Zero, Log.TraceTag.DiskSpace, $"Can't get free space on argPath {argDirectoryOrFileName}{e}");
                // When the drive cannot be determined the check passes, so the import proceeds and
                // any real space problem surfaces as a copy exception.
                return true;
            }
        }

    }
}
