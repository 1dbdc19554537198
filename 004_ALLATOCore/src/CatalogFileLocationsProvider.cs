/*
 * Works out where a catalog keeps the files that belong to its images, and runs the catalog's file
 * operations. ICC and LCC profiles are registered, looked up and written through the shared
 * sidecar directory passed in at construction. Private per-image sidecars (proxy, focus mask,
 * local adjustments, stray hair, denoise) go under the catalog folder: a root directory is joined
 * with the image's relative SideCarPath and a type suffix is added. Rename, move and delete build
 * atomic file operations only after checking that the catalog is writable and owns the resolved
 * image, and copy is refused. Completed deletions and virtual renames are passed back to the
 * catalog or to the image's display name.
 */
using System;
using System.IO;
using ALLATO.Common;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.FileSystem;
using ALLATO.FileSystem.CoreExtensions;
using ALLATO.Framework;
using ALLATO.Core.Interfaces;
using GARTARO.ModelCoreWrapper;
using SideCarType = ALLATO.Core.ModelEntities.Persistency.SideCarEntry.SideCarType;

// ReSharper disable ReplaceAutoPropertyWithComputedProperty
namespace ALLATO.Core {
    public class CatalogFileLocationsProvider : FileLocationsProvidersBase {
        public const string InternalCatalogRootPath = "internalcatalog:\\originals\\";

        private readonly Catalog mCatalog;
        private readonly ALLATO.Core.ModelEntities.SharedSidecarsDirectory mSharedSideCars;

        /// <summary>
        /// Neither argument is checked for null, and the profile lookups below dereference
        /// mSharedSideCars directly.
        /// </summary>
        internal CatalogFileLocationsProvider(Catalog catalog, ALLATO.Core.ModelEntities.SharedSidecarsDirectory sharedSideCars) {
            mCatalog = catalog;
            mSharedSideCars = sharedSideCars;
        }

        /// <summary>
        /// Builds the relative path year/month/day/counter without zero padding, so month 3 gives
        /// "3", not "03". A null document returns an empty string and leaves every counter
        /// untouched.
        /// </summary>
        public static string CreateSideCarDirectory(DateTime argImportTime, ALLATO.Core.ModelEntities.ICatalogDocument argDocument) {
            if(argDocument == null) {
                return string.Empty;
            }
            string year = argImportTime.Year.ToString();
            string month = argImportTime.Month.ToString();
            string day = argImportTime.Day.ToString();

            // Post-increment hands out the current value and advances the document's counter. If
            // the counter is 4, this call returns .../4 and the next call on the same document
            // returns .../5, so each call uses up one number.
            int counter = argDocument.ImportConflictCounter++;

            string importCounter = counter.ToString();

            return Path.Combine(year, month, day, importCounter);
        }

        /// <summary>
        /// Stored sidecar paths may use '/', which is converted to the platform separator before
        /// joining with root. A blank sideCarPath gives an empty string whatever the root is, so
        /// callers that append a suffix get the suffix alone.
        /// </summary>
        public static string GetImportDateDirectory(string root, string sideCarPath) {
            if(string.IsNullOrWhiteSpace(sideCarPath)) {
                return string.Empty;
            }
            return Path.Combine(root, sideCarPath.Replace('/', Path.DirectorySeparatorChar));
        }

        public override string SettingsFile {
            get {
                return null;
            }
        }

        /// <summary>
        /// Has no effect in a catalog; nothing is removed for a single image.
        /// </summary>
        public override void RemoveLocalICCProfile(ICoreImage argImg, string argId) {
        }

        /// <summary>
        /// The id returned for the registered ICC buffer gets ".icm" appended, whereas the LCC
        /// counterpart returns the id unchanged.
        /// </summary>
        public override string RegisterICCProfileDisplayName(byte[] argBuffer, string argDisplayName) {
            return mSharedSideCars.RegisterSidecarDisplayName(argBuffer, SideCarType.ICC, argDisplayName) + ".icm";
        }

        /// <summary>
        /// An unregistered id is reported and then returned as its own display name, so a non-null
        /// id never yields null.
        /// </summary>
        public override string GetICCDisplayName(string argSideCarPersistableId) {
            string displayName = mSharedSideCars.GetSideCarDetails(argSideCarPersistableId, SideCarType.ICC)?.DisplayName;
            if(displayName != null) {
                return displayName;
            }
            Log.LogLineAndDebugFail("The argSideCarPersistableId provided was not registered!!");
            return argSideCarPersistableId;
        }

        /// <summary>
        /// Returns null when no ICC entry is registered under argId.
        /// </summary>
        public override string IccFile(string argId) {
            return mSharedSideCars.GetSideCarDetails(argId, SideCarType.ICC)?.File;
        }

        /// <summary>
        /// A read-only catalog or a null or empty profile returns false. A profile that is not
        /// local returns true without writing anything, so callers count it as success. For a local
        /// profile the raw bytes are written to the shared sidecar entry under the profile's
        /// display name. Any exception is logged and turned into false.
        /// </summary>
        public override bool WriteLocalICCProfile(McICCProfile argProfile) {
            if(mCatalog.IsReadonly) {
                return false;
            }
            if(argProfile == null || argProfile.Empty) {
                return false;
            }

            // Don't write built-in profiles to the catalog
            // Please note that an ICC that is a local built-in profile, will still register itself in the catalog ICC directory and not in the image slot
            if(!(argProfile.isLocal)) {
                return true;
            }

            try {
                byte[] buffer = argProfile?.rawData;
                mSharedSideCars.WriteAlreadyRegisteredSideCar(buffer, SideCarType.ICC, argProfile.displayName);
                return true;
            }
            catch(Exception e) {
                string name = argProfile?.displayName ?? "ICC null";
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.Default, e, "Catalog: Failed " + name);
                return false;
            }
        }

        public override void RemoveLocalLCCProfile(ICoreImage argImage, string argLccId) {
        }

        /// <summary>
        /// Same read-only and empty checks as the ICC write, but there is no local/built-in filter,
        /// so every non-empty LCC profile is written. Failures are reported together with the
        /// exception text and return false.
        /// </summary>
        public override bool WriteLocalLCCProfile(McLCCProfile argSidecar) {
            if(mCatalog.IsReadonly) {
                return false;
            }
            if(argSidecar == null || argSidecar.Empty) {
                return false;
            }

            try {
                mSharedSideCars.WriteAlreadyRegisteredSideCar(argSidecar.rawData, SideCarType.LCC, argSidecar.displayName);
                return true;
            }
            catch(Exception e) {
                Log.LogLineAndDebugFail("Catalog: Failed WriteLocalLCCProfile: " + e);
                return false;
            }
        }


        /// <summary>
        /// A blank id returns null before any lookup is made.
        /// </summary>
        public override string LccFile(string argLccid) {
            if(string.IsNullOrWhiteSpace(argLccid)) {
                return null;
            }
            return mSharedSideCars.GetSideCarDetails(argLccid, SideCarType.LCC).SafeGetChild(d => d.File);
        }

        public override string RegisterLCCProfileDisplayName(byte[] argBuffer, string argDisplayName) {
            return mSharedSideCars.RegisterSidecarDisplayName(argBuffer, SideCarType.LCC, argDisplayName);
        }

        /// <summary>
        /// Mirrors GetICCDisplayName for LCC entries: when the id is not registered, it is reported
        /// and the id itself is returned.
        /// </summary>
        public override string GetLCCDisplayName(string argSideCarPersistableId) {
            string displayName = mSharedSideCars.GetSideCarDetails(argSideCarPersistableId, SideCarType.LCC)?.DisplayName;
            if(displayName != null) {
                return displayName;
            }
            Log.LogLineAndDebugFail("The argSideCarPersistableId provided was not registered!!");
            return argSideCarPersistableId;
        }

        /// <summary>
        /// Looks up by file name rather than by persistable id, for whichever sidecar type is
        /// passed. It gives an empty string, not null, when the name is blank or no entry matches.
        /// </summary>
        public override string GetSharedSidecarDisplayName(string argLccid, SideCarType argType) {
            if(!string.IsNullOrWhiteSpace(argLccid)) {
                SideCarEntry sideCar = mSharedSideCars.SideCarEntryFromFileName(argLccid, argType);
                if(sideCar != null) {
                    return sideCar.DisplayName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// An image without a SideCarPath is logged and gets null. Otherwise the type selects a
        /// catalog root and suffix: SideCarPath "Y/M/D/2" with ProxyFile becomes &lt;previews
        /// dir&gt;\Y\M\D\2.cop.
        /// </summary>
        public override string GetPrivateSideCarPath(IImage argImg, PrivateSideCarType argType) {
            string sidecarPath = argImg.SideCarPath;
            if(string.IsNullOrWhiteSpace(sidecarPath)) {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Default, "The image " + argImg.FullpathFilename +
                                                                       " does not have a SideCarPath and therefore GetPrivateSideCarPath cannot create a meaningfull path");
                return null;
            }

            switch(argType) {
                case PrivateSideCarType.ProxyFile:
                    return GetPrivateProxyFileDirectory(sidecarPath);
                case PrivateSideCarType.FocusMaskFile:
                    return GetPrivateFocusMaskFileDirectory(sidecarPath);
                case PrivateSideCarType.LocalAdjustmentsFile:
                    return GetPrivateLocalAdjustmentsFileDirectory(sidecarPath);
                case PrivateSideCarType.StrayHairRemovalFile:
                    return GetPrivateStrayHairRemovalFileDirectory(sidecarPath);
                case PrivateSideCarType.XMPFile:
                    // XMP files sit beside the image itself, e.g. shot.xmp in the image's
                    // directory, rather than in the catalog. An unresolved path gives null.
                    return argImg.IsPathResolved ? Path.Combine(argImg.PathToImageDirectory, argImg.FileNameWithoutExtension + ".xmp") : null;
                case PrivateSideCarType.DenoiseFile:
                    return GetPrivateDenoiseFileDirectory(sidecarPath);
                default:
                    // We need to implement all types that we subscribe to! - If we're missing a type then warn about it.
                    Log.LogLineAndDebugFail("GetPrivateSideCarPath can't handle type: " + argType);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Local adjustments (.comask) and stray hair data (.cohair) share the local adjustments
        /// directory and differ only by suffix.
        /// </summary>
        internal string GetPrivateLocalAdjustmentsFileDirectory(string sidecarPath) {
            return GetImportDateDirectory(CatalogFolderPaths.LocalAdjustmentsDirectory(mCatalog.FolderPath), sidecarPath) + ".comask";
        }

        internal string GetPrivateStrayHairRemovalFileDirectory(string sidecarPath) {
            return GetImportDateDirectory(CatalogFolderPaths.LocalAdjustmentsDirectory(mCatalog.FolderPath), sidecarPath) + ".cohair";
        }

        /// <summary>
        /// Focus mask, proxy and denoise files all live under the previews directory, each with its
        /// own suffix.
        /// </summary>
        internal string GetPrivateFocusMaskFileDirectory(string sidecarPath) {
            return GetImportDateDirectory(CatalogFolderPaths.PreviewsDirectory(mCatalog.FolderPath), sidecarPath) + ".cof";
        }

        internal string GetPrivateProxyFileDirectory(string sidecarPath) {
            return GetImportDateDirectory(CatalogFolderPaths.PreviewsDirectory(mCatalog.FolderPath), sidecarPath) + ".cop";
        }

        internal string GetPrivateDenoiseFileDirectory(string sidecarPath) {
            return GetImportDateDirectory(CatalogFolderPaths.PreviewsDirectory(mCatalog.FolderPath), sidecarPath) + ".conoisereduced";
        }

        /// <summary>
        /// Always refuses: the callback is set to null and an empty transaction is returned, so no
        /// file is touched.
        /// </summary>
        public IFileSystemTransaction Copy(IImage img, string newRawFilePath, Func<string, IFileInfo> iFileInfoCreationFunction, out PostFileOperationHandler onCompletedCallback) {
            Log.LogLineAndDebugFail("Warning: Copy isn't supported in Catalogs");
            onCompletedCallback = null;
            return FileLocationsProvidersBase.SimpleFileSystemTransaction.Empty;
        }

        /// <summary>
        /// The new path keeps the image's directory and replaces only the file name. For
        /// document-managed images it still returns true, but argOperations stays null and the
        /// source path stays empty, so no file operations are produced.
        /// </summary>
        protected override bool RenameCore(IImage argImg, string argNewNameWithExtension, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath) {
            argOperations = null;
            argRawFileSourcePath = string.Empty;
            if(!CanPerformOperation(argImg)) {
                return false;
            }

            string fileSystemPath = argImg.AbsoluteFileSystemPath;
            if(string.IsNullOrWhiteSpace(fileSystemPath)) {
                return false;
            }
            PathHelper.PathInfo pathInfo = PathHelper.SplitPath(fileSystemPath, preserveLeadingSlash: true);
            pathInfo.FileNameWithExtension = argNewNameWithExtension;
            if(!argImg.IsDocumentManaged) {
                argRawFileSourcePath = fileSystemPath;
                // Builds the operations that move the file from its current path to the renamed
                // path, resolving files through the catalog's file system.
                argOperations = SessionFileLocationsProvider.MoveCopyDeleteOperations(fileSystemPath, pathInfo.FullPath, false, path => mCatalog.FileSystem.GetFile(path),
                    mCatalog.AuthorInfo.EngineeringName);
            }
            return true;
        }

        /// <summary>
        /// Rejects an invalid target, a failed ownership check, a missing current path, a target
        /// equal to the current path, and a target in the same directory. Moving a\x.raw to a\y.raw
        /// returns false, while moving it to b\x.raw builds operations.
        /// </summary>
        protected override bool MoveCore(IImage argImg, string argNewRawFilePath, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath) {
            argOperations = null;
            argRawFileSourcePath = string.Empty;
            if(!argNewRawFilePath.IsValidFileSystemPath()) {
                return false;
            }

            if(!CanPerformOperation(argImg)) {
                return false;
            }
            string fileSystemPath = argImg.AbsoluteFileSystemPath;
            if(string.IsNullOrWhiteSpace(fileSystemPath)) {
                return false;
            }

            if(FileSystemUtilities.ArePathsEqual(fileSystemPath, argNewRawFilePath)) {
                return false;
            }
            // Don't allow moving localized images
            if(FileSystemUtilities.ArePathsEqual(Path.GetDirectoryName(fileSystemPath), Path.GetDirectoryName(argNewRawFilePath))) {
                return false;
            }

            argRawFileSourcePath = fileSystemPath;
            argOperations = SessionFileLocationsProvider.MoveCopyDeleteOperations(fileSystemPath, argNewRawFilePath, false, s => mCatalog.FileSystem.GetFile(s),
                mCatalog.AuthorInfo.EngineeringName);
            return true;
        }

        /// <summary>
        /// Refused in catalogs: the failure is reported and no operations are produced.
        /// </summary>
        protected override bool CopyCore(IImage argImg, string argNewRawFilepath, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath) {
            Log.LogLineAndDebugFail("Warning: Copy isn't supported in Catalogs");
            argOperations = null;
            argRawFileSourcePath = string.Empty;
            return false;
        }

        /// <summary>
        /// Once the shared checks pass, delete operations are built with an empty target path and
        /// true is returned.
        /// </summary>
        protected override bool DeleteCore(IImage argImg, out IFileSystemAtomicOperation[] argOperations) {
            argOperations = null;
            if(!CanPerformOperation(argImg)) {
                return false;
            }
            argOperations = MoveCopyDeleteOperations(argImg, string.Empty, true, true, false);
            return true;
        }

        /// <summary>
        /// Requires a writable catalog, a non-null image that belongs to this very catalog instance
        /// (reference comparison) and a resolved path. The null test comes before argImg.Document,
        /// so a null image short-circuits to false.
        /// </summary>
        private bool CanPerformOperation(IImage argImg) {
            return !mCatalog.IsReadonly && argImg != null && (mCatalog == argImg.Document) && argImg.IsPathResolved;
        }

        /// <summary>
        /// Base handling runs before the catalog is notified.
        /// </summary>
        protected override void OnImageDeleteComplete(bool argResult, IImage argImage) {
            base.OnImageDeleteComplete(argResult, argImage);
            // The catalog is told about a deletion only when it succeeded and the image is a
            // BriviVelImage.
            if(argResult && argImage is BriviVelImage) {
                mCatalog.OnImageDeleted(argImage as BriviVelImage);
            }
        }

        protected override void OnImageRenameComplete(bool result, IImage image, string newName, bool wasVirtualRenameOnly) {
            base.OnImageRenameComplete(result, image, newName, wasVirtualRenameOnly);
            // virtual rename path changed
            if(result && wasVirtualRenameOnly) {
                // Only the display name changes, and it drops the extension: "shot.raw" becomes
                // "shot".
                image.SetDisplayName(Path.GetFileNameWithoutExtension(newName));
            }
        }

        /// <summary>
        /// Temporary task images load the full LCC straight from the variant's sidecar and skip the
        /// catalog. Otherwise the catalog supplies the handle, and the result falls back to Empty
        /// when the catalog is null or returns nothing.
        /// </summary>
        public override ImgCore.SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant) {
            if(argVariant.CoreImage.TempImageForTask) {
                return ALLATO.Core.Lens.LccLoader.LoadFullLCC(argVariant.LCCSideCar, argVariant.CoreImage);
            }
            return mCatalog?.GetLccHandle(argVariant) ?? ImgCore.SafeLCCSideCarHandle.Empty;
        }

        public override ImgCore.Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant) {
            if(argVariant.CoreImage.TempImageForTask) {
                return ALLATO.Core.ICC.ColorProfileLoader.LoadICC(argVariant);
            }
            // A null catalog also produces null here, which falls through to the embedded
            // descriptor below, so ret always has a value when ret.Value is read.
            ImgCore.Utf8Marshaled_IC_MAX_PATH? ret = mCatalog?.GetIccDescriptor(argVariant);
            if(ret == null) {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Default, "Warning: GetIccDescriptor has nothing to return - returning embedded");
                ret = ALLATO.Core.ICC.ColorProfileLoader.EmbeddedICC;
            }

            return ret.Value;
        }
    }
}
