/*
 * Keeps one folder-backed collection per folder path and document, and creates it on demand. Every
 * overload ends in one of two lookups that take the lock on folderCache, build a key from the path
 * plus the "Folder" postfix, and either return the cached instance or create, cache and relativize
 * a new one. The string overload wraps the path as location data. The persistency overload
 * delegates to the location overload, then applies its data. Locations whose path is unresolved
 * skip the cache entirely.
 */
using System;
using ALLATO.FileSystem;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// The collection of the images of one disk folder in a session. One instance is shared per
    /// folder through the CreateOrGetExistingFromCache overloads.
    /// </summary>
    internal class FolderCollection : FolderCollectionBase, IFolderCollection
    {
        /// <summary>
        /// Used as the key postfix in both cached lookups and exposed through CacheKeyPostfix, so
        /// both agree on one key format.
        /// </summary>
        private const string c_cacheKeyPostfix = "Folder";

        protected override string CacheKeyPostfix
        {
            get { return c_cacheKeyPostfix; }
        }

        /// <summary>
        /// argUUID defaults to null; only the location-based overloads pass a caller's id through.
        /// </summary>
        private FolderCollection(IDirectoryInfo argFolderInfo, FolderLocation argFolderLocation, IPersistentDocument argDocument,
            IFileSystem argFileSystem, IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null)
            : base(argFolderInfo, argFolderLocation, argDocument, null, null, argFileSystem, argStatsEngine, argUUID)
        {
        }

        /// <summary>
        /// Returns null when nothing is cached for the folder and argCreateIfNotAlreadyCached is
        /// false.
        /// </summary>
        internal static IFolderCollection CreateOrGetExistingFromCache(IDirectoryInfo argDirectoryInfo, IPersistentDocument argDocument,
            IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argCreateIfNotAlreadyCached = true)
        {
            // Validation runs before the lock is taken.
            ValidateInputParameters(argDirectoryInfo, argDocument);
            lock (folderCache)
            {
                string cacheKey = GetCacheKey(argDirectoryInfo, c_cacheKeyPostfix);
                var myColl = GetFromCacheIfExists<FolderCollection>(argDocument, cacheKey);
                // A cached instance is returned whatever the flag says; null comes back only on a
                // cache miss with argCreateIfNotAlreadyCached false.
                if (myColl != null || !argCreateIfNotAlreadyCached)
                {
                    return myColl;
                }

                // The casts require argDocument to be a BriviVelDocument; any other
                // IPersistentDocument throws InvalidCastException here.
                myColl = new FolderCollection(argDirectoryInfo, ((BriviVelDocument)argDocument).GetOrCreateFolderLocation(argDirectoryInfo), argDocument,
                    ((IBriviVelDocument)argDocument).FileSystem, argStatsEngine);
                // Caching and MakeRelativeIfInsideDocumentFolder both happen before the lock is
                // released, so callers of these overloads never see a half-prepared instance.
                AddToCache(myColl, cacheKey);
                myColl.MakeRelativeIfInsideDocumentFolder();

                Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.CollectionCreate, $"FolderCollection.Create returned new collection: {myColl}");
                return myColl;
            }
        }

        /// <summary>
        /// The persistency data is applied to a cached instance too.
        /// </summary>
        internal static IFolderCollection CreateOrGetExistingFromCache(IPersistencyCollectionData collectionData, IPersistentDocument argDocument,
            IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argCreateIfNotAlreadyCached = true)
        {
            var newCollection = CreateOrGetExistingFromCache(collectionData.FolderLocationData, argDocument, argStatsEngine, argCreateIfNotAlreadyCached);
            // When the lookup yields null, nothing is applied. A cached instance is overwritten
            // with this persistency data. No argUUID is passed, so the default of null is used.
            newCollection?.SetCollectionPersistencyData(collectionData);
            return newCollection;
        }

        public static IFolderCollection CreateOrGetExistingFromCache(string absoluteFileSystemPath, IPersistentDocument argDocument,
            IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argCreateIfNotAlreadyCached = true, Guid? argUUID = default(Guid?))
        {
            return CreateOrGetExistingFromCache(new LocationIdentificationData(absoluteFileSystemPath), argDocument, argStatsEngine,
                argCreateIfNotAlreadyCached, argUUID);
        }

        /// <summary>
        /// Unresolved locations give a new, uncached instance on every call.
        /// </summary>
        internal static FolderCollection CreateOrGetExistingFromCache(ILocationIdentificationData argLocation, IPersistentDocument argDocument,
            IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argCreateIfNotAlreadyCached = true, Guid? argUUID = default(Guid?))
        {
            ValidateInputParameters(argLocation, argDocument);

            var path = argLocation.PathDetails;
            // An unresolved path has no usable cache key.
            if (!path.IsPathResolved)
            {
                // The new instance is neither cached nor made relative, and the flag alone decides
                // between a fresh object and null. Two calls with the same unresolved location
                // give two distinct objects.
                return argCreateIfNotAlreadyCached
                    ? new FolderCollection(null, ((BriviVelDocument)argDocument).GetOrCreateFolderLocation(argLocation), argDocument,
                        ((IBriviVelDocument)argDocument).FileSystem, argStatsEngine, argUUID)
                    : null;
            }

            lock (folderCache)
            {
                string cacheKey = GetCacheKey(path, c_cacheKeyPostfix);
                var myColl = GetFromCacheIfExists<FolderCollection>(argDocument, cacheKey);
                if (myColl != null || !argCreateIfNotAlreadyCached)
                {
                    return myColl;
                }

                // Unlike the IDirectoryInfo overload, no directory info is handed to the base
                // here; only the folder location derived from argLocation is passed.
                myColl = new FolderCollection(null, ((BriviVelDocument)argDocument).GetOrCreateFolderLocation(argLocation), argDocument,
                    ((IBriviVelDocument)argDocument).FileSystem, argStatsEngine, argUUID);
                AddToCache(myColl, cacheKey);
                myColl.MakeRelativeIfInsideDocumentFolder();

                Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.CollectionCreate, $"FolderCollection.Create returned new collection: {myColl}");
                return myColl;
            }
        }

        /// <summary>
        /// Folder collections always report their contents as modifiable.
        /// </summary>
        public override bool CanModifyContents
        {
            get { return true; }
        }
    }
}
