/*
 * Provides the folder collections of a session, obtained only through the
 * CreateOrGetExistingFromCache overloads. Each overload returns null when the session folder
 * feature is off. Otherwise it looks in the shared folderCache under a key built from the path and
 * "SessionFolder", and creates and caches a new instance only when argCreateIfNotAlreadyCached
 * allows it. The persistency-data overload builds on the location path and then applies the stored
 * row. Each instance watches its current directory and, on a rename, lets the owning Session prune
 * session folder collections it no longer needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// The collection of all collections at a SessionFolder. 
    /// </summary>
    [CheckForNull] // often null, as it disables itself when revisions and session folders are turned off.
    [EntityCollection(notifyCollectionChanged: true)]
    internal class SessionFolderCollection : FolderCollectionBase, ISessionFolderCollection
    {
        /// <summary>
        /// The static factories cannot read the instance property, so they pass this constant
        /// straight to GetCacheKey. CacheKeyPostfix returns the same value.
        /// </summary>
        private const string c_cacheKeyPostfix = "SessionFolder";

        protected override string CacheKeyPostfix
        {
            get { return c_cacheKeyPostfix; }
        }

        /// <summary>
        /// Private, so instances come only from the factory overloads below.
        /// </summary>
        private SessionFolderCollection(IDirectoryInfo argFolderInfo, [NotNull] FolderLocation argFolderLocation, IPersistentDocument argDocument,
ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IFileSystem argFileSystem, IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null)
            : base(argFolderInfo, argFolderLocation, argDocument, argInitialSearch, argInitialFilter, argFileSystem,
argStatsEngine, argUUID)
        {
        }
        /// <summary>
        /// Returns null in two cases: when the feature is disabled, or when nothing is cached and
        /// creation is not allowed. Inputs are validated before the cache lock is taken.
        /// </summary>
        internal static ISessionFolderCollection CreateOrGetExistingFromCache(IDirectoryInfo argDirectoryInfo, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argIsSessionFolderFeatureEnabled, bool argCreateIfNotAlreadyCached = true)
        {
            if (!argIsSessionFolderFeatureEnabled)
            {
                return null;
            }

            ValidateInputParameters(argDirectoryInfo, argDocument);
            // The lock covers lookup, construction and AddToCache together. Without it, two
            // threads asking for the same directory could each build and cache their own instance.
            lock (folderCache)
            {
                ISessionFolderCollection myColl;


                string cacheKey = GetCacheKey(argDirectoryInfo, c_cacheKeyPostfix);
                myColl = GetFromCacheIfExists<ISessionFolderCollection>(argDocument, cacheKey);
                if (myColl != null)
                {
                    return myColl;
                }

                if (!argCreateIfNotAlreadyCached)
                {
                    return null;
                }
                // Casts argDocument to BriviVelDocument and IBriviVelDocument, so any other
                // IPersistentDocument implementation throws InvalidCastException here.
                myColl = new SessionFolderCollection(argDirectoryInfo, ((BriviVelDocument)argDocument).GetOrCreateFolderLocation(argDirectoryInfo), argDocument, null, null, ((IBriviVelDocument)argDocument).FileSystem, argStatsEngine);
                // Cached before the path is made relative, so later lookups find this instance
                // under the key built from the original directory.
                AddToCache(myColl, cacheKey);

                // Make the added collection path relative if in document folder
                if (myColl != null)
                {
                    myColl.MakeRelativeIfInsideDocumentFolder();
                }

                Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.CollectionCreate, $"SessionFolderCollection.Create returned new collection: {myColl}");
                return myColl;
            }
        }

        /// <summary>
        /// The stored row is reapplied on every successful call, including when an already cached
        /// instance is returned. Its existing persistency state is then replaced by collectionData.
        /// </summary>
        internal static ISessionFolderCollection CreateOrGetExistingFromCache(IPersistencyCollectionData collectionData, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argIsSessionFolderFeatureEnabled, bool argCreateIfNotAlreadyCached = true)
        {
            if (!argIsSessionFolderFeatureEnabled)
            {
                return null;
            }

            var newCollection = CreateOrGetExistingFromCache(collectionData.FolderLocationData, argDocument, argStatsEngine, argIsSessionFolderFeatureEnabled, argCreateIfNotAlreadyCached);
            if (newCollection != null)
            {
                newCollection.SetCollectionPersistencyData(collectionData);
            }

            return newCollection;
        }

        public override bool CanModifyContents
        {
            get { return true; }
        }

        /// <summary>
        /// argUUID only matters when a new instance is built. A cache hit keeps the identifier it
        /// already has.
        /// </summary>
        public static ISessionFolderCollection CreateOrGetExistingFromCache(string absoluteFileSystemPath, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argIsSessionFolderFeatureEnabled, bool argCreateIfNotAlreadyCached = true, Guid? argUUID = default(Guid?))
        {
            return CreateOrGetExistingFromCache(new LocationIdentificationData(absoluteFileSystemPath),
                argDocument, argStatsEngine, argIsSessionFolderFeatureEnabled, argCreateIfNotAlreadyCached, argUUID);
        }

        /// <summary>
        /// Whether the location's path is resolved decides whether caching happens at all.
        /// </summary>
        internal static SessionFolderCollection CreateOrGetExistingFromCache(ILocationIdentificationData argLocation, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine, bool argIsSessionFolderFeatureEnabled, bool argCreateIfNotAlreadyCached = true, Guid? argUUID = default(Guid?))
        {
            if (!argIsSessionFolderFeatureEnabled)
            {
                return null;
            }

            ValidateInputParameters(argLocation, argDocument);

            var path = argLocation.PathDetails;

            // For example, two calls with the same resolved path and the same document return one
            // object. If the path is unresolved, each call constructs a separate instance that is
            // never added to folderCache.
            if (path.IsPathResolved)
            {
                lock (folderCache)
                {
                    SessionFolderCollection myColl;

                    string cacheKey = GetCacheKey(path, c_cacheKeyPostfix);
                    myColl = GetFromCacheIfExists<SessionFolderCollection>(argDocument, cacheKey);
                    if (myColl != null)
                    {
                        return myColl;
                    }

                    if (!argCreateIfNotAlreadyCached)
                    {
                        return null;
                    }
                    myColl = new SessionFolderCollection(null, ((BriviVelDocument)argDocument).GetOrCreateFolderLocation(argLocation), argDocument, null, null, ((IBriviVelDocument)argDocument).FileSystem, argStatsEngine, argUUID);
                    AddToCache(myColl, cacheKey);

                    // Make the added collection path relative if in document folder
                    myColl?.MakeRelativeIfInsideDocumentFolder();

                    Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.CollectionCreate, $"SessionFolderCollection.Create returned new collection: {myColl}");
                    return myColl;
                }
            }
            else
            {
                // Unresolved paths get a new uncached instance on every call, so two calls for the
                // same unresolved location give different objects.
                if (!argCreateIfNotAlreadyCached)
                {
                    return null;
                }
                return new SessionFolderCollection(null, ((BriviVelDocument)argDocument).GetOrCreateFolderLocation(argLocation), argDocument, null, null, ((IBriviVelDocument)argDocument).FileSystem, argStatsEngine, argUUID);
            }

        }

        public override bool CanContainCollection(Type argCollectionType)
        {
            return true;
        }

        /// <summary>
        /// Recomputed on every read. It lists all nested collections flattened first and this
        /// collection last, so the loops below handle the children before the parent.
        /// </summary>
        private IEnumerable<Collection> m_collectionAndChildren
        {
            get { return Collections.FlattenAllCollections().Concat(new[] { this }); }
        }

        /// <summary>
        /// Every collection's full variant list is deleted with confirmations silenced. The same
        /// callback is handed to every DeleteVariants call, so it may be invoked more than once per
        /// request.
        /// </summary>
        public void DeleteAllImagesOfCollectionAndChildren(
            Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted)
        {
            m_collectionAndChildren.ForEach(
                collection =>
                    collection.DeleteVariants(collection.GetAllVariants(), null, null,
                        SilentModeOptions.SilenceConfirmations, argOnDeletionCompleted));
        }

        /// <summary>
        /// Returns a count, not images. For example, with 3 images here and one child holding 5,
        /// the sum is 3 + 5 = 8.
        /// </summary>
        public int GetAllImagesOfCollectionAndChildren()
        {
            var imageCount = 0;
            m_collectionAndChildren.ForEach(
                collection => imageCount += collection.Images.Count());
            return imageCount;
        }

        /// <summary>
        /// Paired with OnDirectoryChanging, which detaches the old directory first. This keeps the
        /// rename handler attached to the current directory only; a null directory is not
        /// subscribed.
        /// </summary>
        protected override void OnDirectoryChanged(IDirectoryInfo newValue)
        {
            base.OnDirectoryChanged(newValue);
            if (newValue == null)
                return;
            newValue.ItemChanged += SessionFolderDirectory_Changed;
        }

        protected override void OnDirectoryChanging(IDirectoryInfo oldValue)
        {
            base.OnDirectoryChanging(oldValue);
            if (oldValue == null)
                return;
            oldValue.ItemChanged -= SessionFolderDirectory_Changed;
        }

        /// <summary>
        /// Only Renamed notifications act. Anything else, missing arguments, or a document that is
        /// not a Session returns without side effects.
        /// </summary>
        private void SessionFolderDirectory_Changed(IFileSystemInfo sender, IFileSystemInfoNotificationEventArgs args)
        {
            if (args == null || sender == null)
                return;
            if (args.Operation != FileSystemInfoOperationType.Renamed)
                return;

            Session session = Document as Session;
            if (session == null)
                return;

            // Passes this collection so the session knows which folder collection's directory was
            // renamed.
            session.DeleteNotNeededSessionFolderCollections(this);
        }
    }
}
