using ALLATO.Common;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper;
using System;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using System.IO;

namespace ALLATO.Core.ModelEntities.Internals
{
    /// <summary>
    /// Factory class for constructing BriviVelImage objects.
    /// </summary>
    internal static class BriviVelImageFactory
    {
        /// <summary>
        /// Both services are shared by every image this factory creates.
        /// </summary>
        private static ImageCoreService s_imageCoreService = new();

        private static CapabilitiesProvider s_capabilitiesProvider = new();

        /// <summary>
        /// Creates a new BriviVelImage from a file system path.
        /// </summary>
        /// <param name="argCachedProperties">Cached database properties.</param>
        /// <param name="document">The containing document.</param>
        /// <param name="settingsLoaderCallback">Callback for loading settings.</param>
        /// <param name="absoluteFileSystemPath">Absolute file system path.</param>
        /// <param name="sidecarPath">Optional sidecar path.</param>
        /// <param name="importDate">Import date.</param>
        /// <param name="options">Construction flags.</param>
        /// <param name="argCheckforDuplicate">Whether to check for duplicates.</param>
        /// <param name="fileClassification">File classification.</param>
        /// <returns>A new BriviVelImage.</returns>
        internal static BriviVelImage Create(ImageDBCachedProperties argCachedProperties,
            BriviVelDocument document,
            ImageSettingsLoaderCallback settingsLoaderCallback,
            string absoluteFileSystemPath,
            string? sidecarPath,
            DateTime importDate,
            BriviVelImage.ImageConstructFlags options,
            bool argCheckforDuplicate,
            uint fileClassification)
        {
            // Normalize the sidecar path for internal storage/lookup.
            PathNormalizer.NormalizeDatabaseImageData(null, sidecarPath, out string normalizedSidecar);

            // At this stage, we store the image as a file system object found at a known location.
            ILoadImageSettings? dbImageData = null;
            // No database data exists yet, so the location, file name and management state are all
            // derived from the absolute path and the flags.
            var (folderLocation, imageFileName, isDocumentoManaged) = GetLocationFileNameAndIsDocumentManaged(document, absoluteFileSystemPath, dbImageData, options);

            return new BriviVelImage(argCachedProperties,
                document,
                settingsLoaderCallback,
                normalizedSidecar,
                dbImageData,
                importDate,
                options,
                argCheckforDuplicate,
                fileClassification,
                imageFileName,
                folderLocation,
                isDocumentoManaged,
                document.AuthorInfo.EngineeringName,
                FileSystemProvider.FileInfoProvider,
                EnvironmentCommon.Default.ColorProfileLibrary,
                s_capabilitiesProvider,
                s_imageCoreService);
        }

        /// <summary>
        /// Creates a BriviVelImage from a database record.
        /// </summary>
        /// <param name="document">The containing document.</param>
        /// <param name="settingsLoaderCallback">Callback for loading settings.</param>
        /// <param name="databaseImageData">Database image data.</param>
        /// <param name="options">Construction flags.</param>
        /// <returns>A BriviVelImage.</returns>
        internal static BriviVelImage Create(BriviVelDocument document,
            ImageSettingsLoaderCallback settingsLoaderCallback,
            ILoadImageSettings databaseImageData,
            BriviVelImage.ImageConstructFlags options)
        {
            // The database path passes an empty file-system path; it is never read because the
            // location and file name come from the stored data.
            var (fldLocation, imageFileName, isDocumentManaged) = GetLocationFileNameAndIsDocumentManaged(document, string.Empty, databaseImageData, options);
            // Records loaded from the database start with fresh cached properties, skip the
            // duplicate check and have no file classification; the sidecar path and import date
            // come from the stored data.
            return new BriviVelImage(new(),
                document,
                settingsLoaderCallback,
                databaseImageData.SideCarPath,
                databaseImageData,
                databaseImageData.ImportDate,
                options,
                false, null,
                imageFileName,
                fldLocation,
                isDocumentManaged,
                document.AuthorInfo.EngineeringName,
                FileSystemProvider.FileInfoProvider,
                EnvironmentCommon.Default.ColorProfileLibrary,
                s_capabilitiesProvider,
                s_imageCoreService);
        }

        private static (FolderLocation folderLocation, string imageFileName, bool isDocumentManaged) GetLocationFileNameAndIsDocumentManaged(BriviVelDocument document,
            string absoluteFileSystemPath,
            ILoadImageSettings? imageData,
            BriviVelImage.ImageConstructFlags FunctionalFlags)
        {
            FolderLocation folderLocation;
            string imageFileName;
            bool isDocumentManaged;
            // Without database data, TemporaryObject wins over everything else: the record is never
            // document managed and its folder location is built directly instead of being
            // registered through GetOrCreateFolderLocation.
            if (imageData == null && (FunctionalFlags & BriviVelImage.ImageConstructFlags.TemporaryObject) == BriviVelImage.ImageConstructFlags.TemporaryObject)
            {
                isDocumentManaged = false;
                imageFileName = Path.GetFileName(absoluteFileSystemPath);
                folderLocation = new FolderLocation(document, Path.GetDirectoryName(absoluteFileSystemPath)!);
                return (folderLocation, imageFileName, isDocumentManaged);
            }
            if (imageData == null)
            {
                // With no database data, management comes only from the
                // InitializeAsDocumentManaged flag, and a managed image is always a document
                // member regardless of where its file sits.
                isDocumentManaged = (FunctionalFlags & BriviVelImage.ImageConstructFlags.InitializeAsDocumentManaged) == BriviVelImage.ImageConstructFlags.InitializeAsDocumentManaged;
                imageFileName = Path.GetFileName(absoluteFileSystemPath);
                PathType? pathType = null;
                if (isDocumentManaged)
                {
                    pathType = PathType.DocumentMember;
                }
                else if (document.DocumentType == BriviVelDocumentType.Session)
                {
                    // For a session (the document that holds captures), a file under the document folder counts as a
                    // document member and anything else as external; for other document types the
                    // path type stays null and GetOrCreateFolderLocation decides.
                    pathType = FileSystemUtilities.IsParentTo(document.FolderPath, absoluteFileSystemPath, false) ? PathType.DocumentMember : PathType.External;
                }
                folderLocation = document.GetOrCreateFolderLocation(Path.GetDirectoryName(absoluteFileSystemPath)!, pathType);
            }
            else
            {
                isDocumentManaged = imageData.IsDocumentManaged;
                imageFileName = imageData.ImageFileName;
                var storedFolderLocation = imageData.ImageCrossPlatformPath;
                // An unresolved stored cross-platform path is replaced by its corrected form
                // before the folder lookup; a resolved path is used as stored.
                if (!imageData.ImageCrossPlatformPath.IsPathResolved)
                {
                    storedFolderLocation = imageData.ImageCrossPlatformPath.getCorrectedPath();
                }

                // A location stored relative to the document is resolved against the document's
                // folder.
                if (!storedFolderLocation.IsPathResolved && storedFolderLocation.PathType == PathType.RelativeToDocument)
                {
                    storedFolderLocation.GetPersistencyData(out string windowsRoot, out string macRoot, out string subPath, out string fileName,
                                                            out _, out bool isRelative, out string baseFolder, out string baseCatalog);
                    storedFolderLocation = new CrossPlatformPath(windowsRoot, macRoot, subPath, fileName, document.FolderPath, isRelative, baseFolder, baseCatalog);
                }
                // Database records look up their folder by the stored location key together with
                // the path, whereas file-system records look it up by directory name.
                folderLocation = document.GetOrCreateFolderLocation(imageData.ImageLocationPK, storedFolderLocation);
            }
            return (folderLocation, imageFileName, isDocumentManaged);
        }
    }
}
