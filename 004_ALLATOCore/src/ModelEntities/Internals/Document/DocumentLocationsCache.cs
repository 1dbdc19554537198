using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALLATO.Framework.Threading;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    internal class DocumentLocationsCache
    {
        /// <summary>
        /// -1 means the location has no database id; such locations are indexed only by path.
        /// </summary>
        private const long c_invalidDatabaseId = -1;

        [NotNull]
        private readonly IBriviVelDocument m_owner;

        // This is to lock operations protecting the write operations on all of the collections than
        // can contain shared FolderLocation instances
        [NotNull]
        private readonly IReadWriteLockable m_innerDataRwLock = LockFactory.DefaultInstance.CreateReadWriteLock();

        // This lock is for making sure "atomic" algorithms in main methods of the document class do not clash
        [NotNull]
        private readonly object m_outerAtomicWriteLock = new object();

        /// <summary>
        /// Index by database id. Resolved locations are also indexed by path in the absolute or
        /// relative dictionary that matches their path type; unresolved locations without an id go
        /// into the unresolved dictionary, keyed by their identification path.
        /// </summary>
        [NotNull]
        private readonly Dictionary<long, FolderLocation> m_databasePresentLocations = new Dictionary<long, FolderLocation>();

        [NotNull]
        private readonly Dictionary<string, FolderLocation> m_resolvedAbsoluteLocationsCache = new Dictionary<string, FolderLocation>();

        [NotNull]
        private readonly Dictionary<string, FolderLocation> m_resolvedRelativeLocationsCache = new Dictionary<string, FolderLocation>();

        [NotNull]
        private readonly Dictionary<string, FolderLocation> m_unresolvedFolderLocationCache = new Dictionary<string, FolderLocation>();

        public DocumentLocationsCache( [NotNull] IBriviVelDocument argOwner ) 
        {
            if( argOwner == null )
            {
                throw new ArgumentNullException( nameof( argOwner ) );
            }

            m_owner = argOwner;
        }

        public FolderLocation GetFolderLocation( ILocationIdentificationData argData )
        {
            if( argData == null )
            {
                return null;
            }

            // A valid database id takes precedence; the path is only used when there is no id.
            if( argData.DatabaseId != c_invalidDatabaseId )
            {
                return GetFolderLocation( argData.DatabaseId );
            }

            if( argData.PathDetails != null )
            {
                return GetFolderLocation( argData.PathDetails );
            }

            return null;
        }

        public FolderLocation GetOrCreateFolderLocation( ILocationIdentificationData argData )
        {
            if( argData == null )
            {
                return null;
            }

            if( argData.DatabaseId != c_invalidDatabaseId )
            {
                // With an id, PathDetails is only used to build a new location, and null there
                // throws ArgumentNullException.
                return GetOrCreateFolderLocation( argData.DatabaseId, argData.PathDetails );
            }
            else
            {
                return GetOrCreateFolderLocation( argData.PathDetails );
            }
        }

        public FolderLocation GetFolderLocation( string argAbsoluteFileSystemPath, PathType argPathType ) 
        { 
            CrossPlatformPath cpp = new( argAbsoluteFileSystemPath );

            // A document-relative lookup first tries to express the path relative to the document
            // folder; if that fails the path type no longer matches and null is returned.
            if( argPathType == PathType.RelativeToDocument )
            {
                cpp.MakeRelativeIfPossible( m_owner.FolderPath );
            }

            if( cpp.PathType == argPathType )
            {
                return GetFolderLocation( cpp );
            }
            else
            {
                return null;
            }
        }

        [CanBeNull]
        private FolderLocation GetFolderLocation( [NotNull] CrossPlatformPath argPath )
        {
            // Reads take only the inner read lock; all writers also hold m_outerAtomicWriteLock
            // and then take the inner write lock.
            using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_READ, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
            {
                return GetFolderLocationNoLock( argPath );
            }
        }

        [CanBeNull]
        private FolderLocation GetFolderLocationNoLock( [NotNull] CrossPlatformPath argPath )
        {
            FolderLocation result;

            if( argPath.IsPathResolved )
            {
                // Resolved paths are keyed by the normalised absolute path in the dictionary for
                // their path type, so the same folder can appear once in each of the absolute and
                // relative caches.
                if( !GetPathCacheForPathType( argPath.PathType ).TryGetValue( PreparePathCacheKey( argPath.AbsoluteFileSystemPath ), out result ) )
                {
                    return null;
                }

                return result;
            }
            else
            {
                // Unresolved paths are keyed by their identification path as given; a null key is
                // replaced by an empty string because dictionaries reject null keys.
                if( !m_unresolvedFolderLocationCache.TryGetValue( argPath.IdentificationNormalizedPath ?? String.Empty, out result ) )
                {
                    return null;
                }

                return result;
            }
        }

        [CanBeNull]
        public FolderLocation GetFolderLocation( long argDatabaseId )
        {
            if( argDatabaseId == c_invalidDatabaseId )
            {
                return null;
            }

            using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_READ, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
            {
                return GetFolderLocationNoLock( argDatabaseId );
            }
        }

        [CanBeNull]
        private FolderLocation GetFolderLocationNoLock( long argDatabaseId )
        {
            FolderLocation folderLocation;
            if( !m_databasePresentLocations.TryGetValue( argDatabaseId, out folderLocation ) )
            {
                return null;
            }

            return folderLocation;
        }

        public FolderLocation GetOrCreateFolderLocation( string argAbsoluteFileSystemPath, PathType argPathType )
        {
            CrossPlatformPath cpp = new( argAbsoluteFileSystemPath );

            if( argPathType == PathType.RelativeToDocument )
            {
                cpp.MakeRelativeIfPossible( m_owner.FolderPath );
            }

            if( cpp.PathType == argPathType )
            {
                return GetOrCreateFolderLocation( cpp );
            }
            else
            {
                return null;
            }
        }


        private FolderLocation GetOrCreateFolderLocation( CrossPlatformPath argPath )
        {
            // Invalid paths are never cached and always yield null.
            if( argPath == null || (!argPath.IsValidPath) )
            {
                return null;
            }

            // ########## Part 1. Quick check if the item has already been cached : if so, re-work and return again ##########

            FolderLocation folderLocation = GetFolderLocation( argPath );

            if( folderLocation != null )
            {
                return folderLocation;
            }



            // ########## Part 2. If item hasn't been cached, check in a locked way (atomic), but without exclusive write last, plus re-work/create new instance ##########
            DocumentLocationsCache.FolderInvalidationData[] invalidations;

            lock( m_outerAtomicWriteLock )
            {
                // Double check - another thread might have added the value while we were waiting for the lock
                // Note : this uses an internal lock as well, but since the overall class already hold an exclusive lock, all "inner" locks will immediately succeed
                folderLocation = GetFolderLocationNoLock( argPath );

                if( folderLocation != null )
                {
                    return folderLocation;
                }

                // New instance will be created with the given path data found in the argPath parameters, caching it
                // Note that this is "internal" caching since no returned object has been exposed to the end user code yet ( no "public" instances can then already exist that refer to this instance)
                // Note that we are not appending folder images at this time, we are doing that when the "official" GetOrCreateFolderLocation override is called, the one with argument of type
                // ILocationIdentificationData.

                folderLocation = new FolderLocation( m_owner, argPath, c_invalidDatabaseId );
                // CacheLocation may replace an equivalent entry and report the old instance for
                // invalidation.
                folderLocation = CacheLocation( folderLocation, out invalidations );
            }

            // Invalidation runs after the outer lock is released, so code run by the old location
            // cannot block on or re-enter this lock.
            if( invalidations != null && invalidations.Length != 0 )
            {
                InvalidateFolderLocation( invalidations );
            }

            return folderLocation;
        }

        public FolderLocation GetOrCreateFolderLocation( long argDatabaseId, [CanBeNull] CrossPlatformPath argCreatePath )
        {
            if( argCreatePath == null )
            {
                throw new ArgumentNullException( nameof( argCreatePath ) );
            }

            if( argDatabaseId == c_invalidDatabaseId )
            {
                throw new ArgumentException( "Invalid databaseId given" );
            }

            // ########## Part 1. Quick check if the item has already been cached : if so, re-work and return again ##########

            FolderLocation folderLocation = GetFolderLocation( argDatabaseId );

            if( folderLocation != null )
            {
                return folderLocation;
            }

            // ########## Part 2. If item hasn't been cached, check in a locked way (atomic), but without exclusive write last, plus re-work/create new instance ##########
            FolderLocation result;

            DocumentLocationsCache.FolderInvalidationData[] invalidations;
            lock( m_outerAtomicWriteLock )
            {
                // Double check - another thread might have added the value while we were waiting for the lock
                // Note : this uses an internal lock as well, but since the overall class already hold an exclusive lock, all "inner" locks will immediately succeed
                folderLocation = GetFolderLocationNoLock( argDatabaseId );

                if( folderLocation != null )
                {
                    return folderLocation;
                }

                // New instance will be created with the given path data found in the argPath parameters, caching it
                // Note that this is "internal" caching since no returned object has been exposed to the end user code yet ( no "public" instances can then already exist that refer to this instance)
                // Note that we are not appending folder images at this time, we are doing that when the "official" GetOrCreateFolderLocation override is called, the one with argument of type
                // ILocationIdentificationData.

                FolderLocation newLocation = new FolderLocation( m_owner, argCreatePath, argDatabaseId );
                result = CacheLocation( newLocation, out invalidations );
            }

            if( invalidations != null && invalidations.Length != 0 )
            {
                InvalidateFolderLocation( invalidations );
            }

            return result;
        }

        /// <summary>
        /// Adds the given folder location to the cache
        /// </summary>
        /// <param name="argFolderLocation">The new item to cache</param>
        /// <param name="argInvalidationDatas">All other caches that needs to be invalidated (for their images)</param>
        /// <returns>The newly cached object (argument) or an existing, already cached object, if one exists with the same criteria as the new one</returns>
        /// <exception cref="System.IO.InvalidDataException">Thrown if database has returned invalid data</exception>
        /// <exception cref="System.InvalidOperationException">If internal logic error encountered</exception>
        private FolderLocation CacheLocation( [NotNull] FolderLocation argFolderLocation, out DocumentLocationsCache.FolderInvalidationData[] argInvalidationDatas )
        {
            // Subscriptions are made before the lock and never removed if CacheLocation throws
            // InvalidDataException.
            argFolderLocation.DatabaseIdChanged += OnCachedFolderLocationDatabaseIdChanged;
            argFolderLocation.PathDataChanged += OnCachedFolderLocationPathDataChanged;

            lock( m_outerAtomicWriteLock )
            {
                // Lookup whether we have a value in a cache already
                // Collect "replaced" values. We require *two* replace candidate values. One existed in the database
                // cache, the other in a memory only cache. It cannot happen that the same value is found in both
                // the database cache and at the same time by the memory only cache, since the database cache only
                // exists if some sort of database cache instances contain such a value, and if that is the case
                // then the memory only cache cannot contain an instance for that same location, since it is non-database
                // instance.
                // And similarily the other way round : a memory only cache cannot have two different objects for the same
                // path that would get cached.
                long databaseId = c_invalidDatabaseId;
                // We lookup a read-lock atomically with the above last write-lock, and gets a reference to the actual caches.
                // Despite that we don't include the actual key name/pair here, can continue to read from the cached dictionaries
                // since we know for certain that no concurrent thread can write to that dictionary whilst we hold the database lock.
                // We know to not update the dictionaries whilst a lock-read operation occurs since those two operations are also
                // atomic in regards to each other because of the outer shared lock.
                IDictionary<string, FolderLocation> normalizedPathBasedCache = null;
                string normalizedPathCacheKey = null;

                FolderLocation cachedBeforeInsertDatabaseIdCacheValue = null;
                FolderLocation cachedBeforeInsertPathBasedCacheValue = null;

                if( argFolderLocation.DatabaseId != c_invalidDatabaseId )
                {
                    if( m_databasePresentLocations.TryGetValue( argFolderLocation.DatabaseId, out var foundDatabaseBasedCached ) )
                    {
                        if( foundDatabaseBasedCached != argFolderLocation )
                        {
                            // An existing entry under the same id must describe an equivalent
                            // path; a different path under the same id is treated as bad data and
                            // throws before anything is written.
                            if( foundDatabaseBasedCached == null || foundDatabaseBasedCached.IsEquivalentPathTo( argFolderLocation ) )
                            {
                                cachedBeforeInsertDatabaseIdCacheValue = foundDatabaseBasedCached;
                            }
                            else
                            {
                                throw new InvalidDataException();
                            }
                        }
                    }

                    databaseId = argFolderLocation.DatabaseId;
                }

                if( argFolderLocation.IsPathResolved )
                {
                    normalizedPathBasedCache = GetPathCacheForPathType( argFolderLocation.PathType );
                    normalizedPathCacheKey = PreparePathCacheKey( argFolderLocation.AbsoluteFileSystemPath );

                    if( normalizedPathBasedCache.TryGetValue( normalizedPathCacheKey, out var foundPathBasisedCached ) )
                    {
                        if( foundPathBasisedCached != argFolderLocation )
                        {
                            if( foundPathBasisedCached == null || foundPathBasisedCached.IsEquivalentPathTo( argFolderLocation ) )
                            {
                                cachedBeforeInsertPathBasedCacheValue = foundPathBasisedCached;
                            }
                            else
                            {
                                throw new InvalidDataException();
                            }
                        }
                    }
                }
                else
                {
                    // Only if we don't have a database id, we put it into the unresolved memory cache
                    if( argFolderLocation.DatabaseId == c_invalidDatabaseId )
                    {
                        argFolderLocation.IdentificationNormalizedPathChanged += OnCachedFolderLocationIdentificationNormalizedPathChanged;

                        normalizedPathBasedCache = m_unresolvedFolderLocationCache;
                        normalizedPathCacheKey = argFolderLocation.IdentificationNormalizedPath;
                    }
                }

                // All lookups and checks above are done first, so the write lock is held only for
                // the dictionary updates, and a throw leaves the dictionaries untouched.
                using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_WRITE, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
                {
                    if( databaseId != c_invalidDatabaseId )
                    {
                        m_databasePresentLocations[databaseId] = argFolderLocation;
                    }

                    if( normalizedPathBasedCache != null && normalizedPathCacheKey != null )
                    {
                        normalizedPathBasedCache[normalizedPathCacheKey] = argFolderLocation;
                    }
                }

                // Invalidate possible existing
                List<DocumentLocationsCache.FolderInvalidationData> invalidations = null;

                if( cachedBeforeInsertDatabaseIdCacheValue != null )
                {
                    DocumentLocationsCache.FolderInvalidationData invalidation = new DocumentLocationsCache.FolderInvalidationData();

                    CacheItemReplaced( argFolderLocation, cachedBeforeInsertDatabaseIdCacheValue, ref invalidation );

                    if( invalidation.IsValid )
                    {
                        invalidations = new List<DocumentLocationsCache.FolderInvalidationData>();
                        invalidations.Add( invalidation );
                    }
                }

                // When one old instance was found under both id and path, it is reported only
                // once.
                if( cachedBeforeInsertPathBasedCacheValue != null && ! ReferenceEquals( cachedBeforeInsertPathBasedCacheValue, cachedBeforeInsertDatabaseIdCacheValue ) )
                {
                    DocumentLocationsCache.FolderInvalidationData invalidation = new DocumentLocationsCache.FolderInvalidationData();

                    CacheItemReplaced( argFolderLocation, cachedBeforeInsertPathBasedCacheValue, ref invalidation );

                    if( invalidation.IsValid )
                    {
                        invalidations = invalidations ?? new List<DocumentLocationsCache.FolderInvalidationData>();
                        invalidations.Add( invalidation );
                    }
                }

                // Null rather than an empty array when nothing was replaced; callers check for
                // both.
                argInvalidationDatas = invalidations == null ? null : invalidations.ToArray();
            }

            return argFolderLocation;
        }

        [NotNull]
        private IDictionary<string, FolderLocation> GetPathCacheForPathType( PathType argPathType )
        {
            switch( argPathType )
            {
                case PathType.AbsoluteFileSystemPath:
                    return m_resolvedAbsoluteLocationsCache;

                case PathType.RelativeToDocument:
                    return m_resolvedRelativeLocationsCache;

                default:
                    // Only absolute and document-relative types have a path dictionary; any other
                    // type throws, including from the change handlers.
                    throw new ArgumentOutOfRangeException( nameof( argPathType ) );
            }
        }


        private void OnCachedFolderLocationPathDataChanged( object argSender, [NotNull] PathDataChangedEventArgs argS )
        {
            FolderLocation location = argSender as FolderLocation;

            // Unresolved locations are not kept in the path dictionaries, so a location that is now
            // unresolved only drops its old path key; other changes go to the identification-path handler.
            if( location == null )
            {
                // the given change event did not matter to us
                return;
            }

            if( location.IsPathResolved == false )
            {
                if( argS.OldPathType == PathType.AbsoluteFileSystemPath || argS.OldPathType == PathType.RelativeToDocument )
                {
                    IDictionary<string, FolderLocation> staleCache = GetPathCacheForPathType( argS.OldPathType );
                    string staleKey = PreparePathCacheKey( argS.OldFileSystemPath ?? String.Empty );

                    lock( m_outerAtomicWriteLock )
                    {
                        if( staleKey.Length != 0 && staleCache.TryGetValue( staleKey, out var staleCached ) && ReferenceEquals( staleCached, location ) )
                        {
                            using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_WRITE, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
                            {
                                staleCache.Remove( staleKey );
                            }
                        }
                    }
                }

                return;
            }

            IDictionary<string, FolderLocation> oldCache = GetPathCacheForPathType( argS.OldPathType );
            IDictionary<string, FolderLocation> newCache = GetPathCacheForPathType( argS.NewPathType );

            string preparedOldCacheKey = PreparePathCacheKey( argS.OldFileSystemPath ?? String.Empty );
            string preparedNewCacheKey = PreparePathCacheKey( argS.NewFileSystemPath ?? String.Empty );

            // Example: a rename from "C:\Pics\" to "c:\pics" gives the same key "C:\PICS" in the
            // same dictionary, so nothing is moved.
            if( ReferenceEquals( oldCache, newCache ) && preparedOldCacheKey == preparedNewCacheKey )
            {
                // nothing to do for us, we don't have to do any cache updating at all since the path type didn't change and the prepared path is the same
                return;
            }

            DocumentLocationsCache.FolderInvalidationData invalidationData = new DocumentLocationsCache.FolderInvalidationData();

            lock( m_outerAtomicWriteLock )
            {
                string oldKeyToRemove = null;
                string newKeyToUpdate = null;

                FolderLocation replaceCandidate = null;

                // concurrent reads are safe, and we own the write atomic lock, so we can safely read the database
                FolderLocation readCacheResult;
                if( !String.IsNullOrEmpty( preparedOldCacheKey ) && oldCache.TryGetValue( preparedOldCacheKey, out readCacheResult ) )
                {
                    // The old key is removed only if it still maps to this sender, so another
                    // location stored under that key is left in place.
                    if( location.Equals( readCacheResult ) )
                    {
                        // The old location is cached for the sender, we need to remove it for sure soon
                        oldKeyToRemove = preparedOldCacheKey;
                    }

                    // else: nothing to do. The old key is identical but its cache values is not equal with this
                    // object. This means that there exist another object at the old path (in case the path type changed,
                    // a different type of object that just happens to have the exact same path, different path type though)
                    // and once that object updates its own path that means it is no longer stored at that location. Therefore
                    // we can't remove anything for the old location since it didn't have the location it declared itself
                    // to have.
                }

                if( !String.IsNullOrEmpty( preparedNewCacheKey ) )
                {
                    if( newCache.TryGetValue( preparedNewCacheKey, out readCacheResult ) )
                    {
                        // Another location already owns the new key; the handler throws before any
                        // dictionary is changed.
                        if( location.Equals( readCacheResult ) == false )
                        {
                            // The key we need to update has a dictionary values that isn't identical to us. The check we
                            // will be doing whilst holding the writer lock will fail. So we throw this instead (early out
                            // of this method)
                            throw new InvalidOperationException( $"ERRROR : {readCacheResult} found in new cache and cannot be replaced with {location}" );
                        }
                        else
                        {
                            // We need to update that key. In theory no object would then exist in the memory or database cache
                            // at the same new path, so this would not be a candidate for the "replaced" invalidation.
                            // But this is FileSystem so let's play it safe and add it anyway
                            newKeyToUpdate = preparedNewCacheKey;
                            replaceCandidate = readCacheResult;
                        }
                    }
                    else
                    {
                        newKeyToUpdate = preparedNewCacheKey;
                    }
                }

                using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_WRITE, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
                {
                    if( oldKeyToRemove != null )
                    {
                        // Removal and insertion happen under one write lock, so readers never see
                        // the location missing from both keys.
                        oldCache.Remove( oldKeyToRemove );
                    }

                    if( newKeyToUpdate != null )
                    {
                        newCache[newKeyToUpdate] = location;
                    }
                }

                if( replaceCandidate != null )
                {
                    // replaceCandidate equals the sender here, so CacheItemReplaced records
                    // nothing; the call keeps the invalidation step uniform.
                    CacheItemReplaced( location, replaceCandidate, ref invalidationData );
                }
            }

            if( invalidationData.IsValid == false )
            {
                return;
            }

            InvalidateFolderLocation( invalidationData );
        }

        private void OnCachedFolderLocationIdentificationNormalizedPathChanged( object argSender, string argOldpath, string argNewpath )
        {
            FolderLocation location = argSender as FolderLocation;
            if( location == null )
            {
                // should never happen
                return;
            }

            DocumentLocationsCache.FolderInvalidationData invalidationData = new DocumentLocationsCache.FolderInvalidationData();

            lock( m_outerAtomicWriteLock )
            {
                // Acts only if the old key still maps to this exact instance; otherwise the entry
                // belongs to another location and is left alone.
                if( argOldpath != null && m_unresolvedFolderLocationCache.TryGetValue( argOldpath, out var testCached ) && ReferenceEquals( testCached, argSender ) )
                {
                    using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_WRITE, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
                    {
                        m_unresolvedFolderLocationCache.Remove( argOldpath );
                    }

                    // A location that became resolved is not re-added here; the path-data handler
                    // is responsible for placing it in a path dictionary.
                    if( location.IsPathResolved == false )
                    {
                        m_unresolvedFolderLocationCache.TryGetValue( argNewpath, out var testCached2 );

                        using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_WRITE, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
                        {
                            m_unresolvedFolderLocationCache[argNewpath] = location;
                        }

                        // Whatever was stored under the new key before is unhooked and invalidated
                        // in favour of this location.
                        CacheItemReplaced( location, testCached2, ref invalidationData );
                    }
                }
            }

            if( invalidationData.IsValid == false )
            {
                return;
            }

            InvalidateFolderLocation( invalidationData );
        }


        private void CacheItemReplaced( FolderLocation argNewItem, FolderLocation argOldItem, ref DocumentLocationsCache.FolderInvalidationData argData )
        {
            // Null or the same instance means nothing was replaced, so the data stays invalid and
            // no invalidation follows.
            if( argOldItem != null && argNewItem != argOldItem )
            {
                // The replaced location is unhooked so its later changes no longer edit the
                // dictionaries that now hold its successor.
                UnhookLocation( argOldItem );

                argData.NewLocation = argNewItem;
                argData.OldLocation = argOldItem;
                argData.IsValid = true;
            }
        }

        private void UnhookLocation( FolderLocation argItem )
        {
            if( argItem != null )
            {
                argItem.PathDataChanged -= OnCachedFolderLocationPathDataChanged;
                argItem.DatabaseIdChanged -= OnCachedFolderLocationDatabaseIdChanged;
                argItem.IdentificationNormalizedPathChanged -= OnCachedFolderLocationIdentificationNormalizedPathChanged;
            }
        }


        private void OnCachedFolderLocationDatabaseIdChanged( [NotNull] FolderLocation argSender, long argOlddatabaseid, long argNewdatabaseid )
        {
            if( argOlddatabaseid == argNewdatabaseid )
            {
                // This is a non-change that does not trigger anything for the cache
                return;
            }

            DocumentLocationsCache.FolderInvalidationData invalidationData = new DocumentLocationsCache.FolderInvalidationData();

            lock( m_outerAtomicWriteLock )
            {
                // Remove the old one if we can verify that it was actually in the cache first. We cannot remove it blindly, since the new id might actually match an _existing_
                // object that is already in the cache (and not this particular argSender instance). Therefore we first need to look up values first.
                long canRemoveOldIdInCache = c_invalidDatabaseId;
                long canUpdateNewIdInCache = c_invalidDatabaseId;

                FolderLocation replaceCandidate = null;

                // concurrent reads are safe, and we own the write atomic lock, so we can safely read the database
                FolderLocation knownCachedValue;
                // The old id is removed only if it still maps to this sender, so an id already
                // given to another location is kept.
                if( argOlddatabaseid != c_invalidDatabaseId && m_databasePresentLocations.TryGetValue( argOlddatabaseid, out knownCachedValue ) && argSender.Equals( knownCachedValue ) )
                {
                    // The old id is cached for the sender, we need to remove it for sure soon
                    canRemoveOldIdInCache = argOlddatabaseid;
                }
                // else: nothing to do : re-used id

                if( argNewdatabaseid != c_invalidDatabaseId )
                {
                    // might verify that we don't already have that id that isn't the same as the sender
                    // and that cannot be updated with that id (since updating then would result in multiple locations with the same id, which is a bug)
                    if( m_databasePresentLocations.TryGetValue( argNewdatabaseid, out var readCacheValue ) && argSender.Equals( readCacheValue ) == false )
                    {
                        throw new InvalidOperationException( $"ERROR : {readCacheValue?.DisplayPath} (id : {readCacheValue?.DatabaseId}) found in new cache and cannot be replaced with {argSender?.DisplayPath} (id : {argSender?.DatabaseId}) [input : {argOlddatabaseid}, {argNewdatabaseid}]" );
                    }
                    else
                    {
                        // We need to update it and probably invalidate it
                        canUpdateNewIdInCache = argNewdatabaseid;
                        replaceCandidate = readCacheValue;
                    }
                }

                using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_WRITE, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
                {
                    if( canRemoveOldIdInCache != c_invalidDatabaseId )
                    {
                        m_databasePresentLocations.Remove( canRemoveOldIdInCache );
                    }

                    if( canUpdateNewIdInCache != c_invalidDatabaseId )
                    {
                        m_databasePresentLocations[canUpdateNewIdInCache] = argSender;
                    }
                }

                if( canUpdateNewIdInCache != c_invalidDatabaseId )
                {
                    CacheItemReplaced( argSender, replaceCandidate, ref invalidationData );
                }
            }

            if( invalidationData.IsValid == false )
            {
                return;
            }

            InvalidateFolderLocation( invalidationData );
        }

        /// <summary>
        /// Called outside the outer lock; each old location is told which location supersedes it.
        /// </summary>
        private static void InvalidateFolderLocation( params DocumentLocationsCache.FolderInvalidationData[] argData )
        {
            
            if( argData == null || argData.Length == 0 )
            {
                return;
            }

            // Entries with no old location are skipped.
            foreach( DocumentLocationsCache.FolderInvalidationData data in argData.Where( d => d.IsValid && d.OldLocation != null ) )
            {
                data.OldLocation.InvalidateFolderLocation( data.NewLocation );
            }
        }


        /// <summary>
        /// Unlike the image cache this keeps both slash kinds as they are and only trims trailing
        /// slashes, backslashes and spaces, then upper-cases invariantly. Example: "C:/Pics/ "
        /// becomes "C:/PICS".
        /// </summary>
        private static string PreparePathCacheKey( [NotNull] string argPath ) { return argPath.TrimEnd( '/', '\\', ' ' ).ToUpperInvariant(); }

        public void ClearEventSubscriptions()
        {
            lock( m_outerAtomicWriteLock )
            {
                using( LockUtilities.LockDisposable( m_innerDataRwLock, LockType.E_READ, LockingOptions.E_FIRE_INVALID_VALUE_EXCEPTION_ON_NON_LOCKED_DISPOSE ) )
                {
                    // Copied to a list before the loop so the dictionary is not enumerated while
                    // each location clears its subscriptions. Only locations with a database id
                    // are visited.
                    foreach( FolderLocation loc in m_databasePresentLocations.Values.Where( loc => loc != null ).ToList() )
                    {
                        loc.ClearEventSubscriptions();
                    }
                }
            }
        }

        /// <summary>
        /// Passed by ref to CacheItemReplaced; IsValid is false until a real replacement was
        /// recorded.
        /// </summary>
        private struct FolderInvalidationData
        {
            public bool IsValid;

            // Old location is the one that existed there
            public FolderLocation OldLocation;

            // And new is the one that the caller added, and invalidated the old one by doing so
            public FolderLocation NewLocation;
        }
    }
}
