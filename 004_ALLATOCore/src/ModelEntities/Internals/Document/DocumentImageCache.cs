using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// The <c>DocumentImageCache</c> maintains a list of all images that are created or are known for the in-memory session.
    /// Images that are created are added to the cache. The cache allows for detection of the same images being requested; in 
    /// that case the already-created image is returned rather than creating a new one. This also allows for images
    /// being present in the image cache having their settings updated asynchronously and allowing the currently known image
    /// to reflect those settings, rather than an independently created image that has stale settings.
    /// </summary>
    internal class DocumentImageCache : Disposable
    {
        /// <summary>
        /// -1 marks an image with no database id yet; such images are kept only in the path cache,
        /// and lookups by this value always return null.
        /// </summary>
        private const long c_invalidDatabaseIdValue = -1;

        readonly IImageObjectSource m_objectSource;

        /// <summary>
        /// The cache based on the image filepaths as keys.
        /// </summary>
        private Dictionary<string, BriviVelImage> PathBasedCache { get; } = new Dictionary<string, BriviVelImage>();

        /// <summary>
        /// The cache based on the image database Ids as keys.
        /// </summary>
        private Dictionary<long, BriviVelImage> DatabaseIdBasedCache { get; } = new Dictionary<long, BriviVelImage>();

        /// <summary>
        /// Guards both dictionaries; every read and write of them, including the change-event
        /// handlers, takes this lock.
        /// </summary>
        private readonly object m_cacheLockObject = new object();
        /// <summary>
        /// Serialises the whole look-up-then-create sequence, so two callers asking for the same
        /// missing image cannot each create one; the inner cache lock is still taken by GetImage
        /// and CacheImage.
        /// </summary>
        private readonly object m_getImageLockObject = new object();

        public DocumentImageCache( IImageObjectSource argObjectSource )
        {
            if( argObjectSource == null )
            {
                throw new ArgumentNullException( nameof( argObjectSource ) );
            }

            m_objectSource = argObjectSource;
        }

        /// <summary>
        /// Gets an image from the cache, based on its current absolute path, if known.
        /// </summary>
        /// <param name="argPath">The last known absolute filepath of the image</param>
        /// <returns>The image associated with the given path if known, <c>null</c> otherwise.</returns>
        public BriviVelImage GetImage( string argPath )
        {
            if( String.IsNullOrWhiteSpace( argPath ) )
            {
                return null;
            }

            // Keys are normalised so that "c:/Pics/a.jpg " and "C:\PICS\A.JPG" hit the same entry:
            // forward slashes become backslashes, trailing backslashes and spaces are trimmed, and
            // the result is upper-cased invariantly.
            string normalizedPath = PreparePathCacheKey( argPath );

            lock( m_cacheLockObject )
            {
                BriviVelImage img;
                PathBasedCache.TryGetValue( normalizedPath, out img );

                return img;
            }
        }

        /// <summary>
        /// Must stay identical for insert, lookup, rename and removal, otherwise entries become
        /// unreachable or cannot be removed. Throws on a null path.
        /// </summary>
        private static string PreparePathCacheKey( string argPath ) { return argPath.Replace( '/', '\\' ).TrimEnd( '\\', ' ' ).ToUpperInvariant(); }

        /// <summary>
        /// Gets an image from the cache, based on its database Id, if known.
        /// </summary>
        /// <param name="argDatabaseId">The database id of the image.</param>
        /// <returns>The image associated with the given database id, <c>null</c> if the id is invalid or not known.</returns>
        public BriviVelImage GetImage( long argDatabaseId )
        {
            if( argDatabaseId == c_invalidDatabaseIdValue )
            {
                return null;
            }

            lock( m_cacheLockObject )
            {
                BriviVelImage img;
                DatabaseIdBasedCache.TryGetValue( argDatabaseId, out img );

                return img;
            }
        }

        /// <summary>
        /// Gets the image associated with the given path from the cache; creates a new image if no image currently exists for that path.
        /// </summary>
        /// <param name="argPath">The absolute file system path of the image.</param>
        /// <param name="argImportDate">The import date to associate with the image, must be provided if a new image is to be created.</param>
        /// <param name="argLoaderCallback">The image settings loader callback to use to get settings if required, must be provided if a new image
        /// is to be created.</param>
        /// <param name="argHandlingEvaluator">The callback to use to evaluate whether the provider instance can handle the image.</param>
        /// <param name="argConstructFlags">The construct flags determining behavior of the constructed image, if any.</param>
        /// <param name="argGpsLocation">if <see langword="null"/> GPS data will be extracted from metadata if possible.</param>
        /// <returns>A new or existing image, or <c>null</c> if there was no existing image matching the given path and a new instance could not be created.</returns>
        public BriviVelImage GetImageOrCreate(
            string argPath,
            DateTime? argImportDate,
            string argSidecarPath,
            ImageSettingsLoaderCallback argLoaderCallback,
            CanHandle argHandlingEvaluator,
            BriviVelImage.ImageConstructFlags argConstructFlags, bool argAttemptToQueryPersistencyData, GPSCoordinates argGpsLocation = null)
        {
            lock( m_getImageLockObject )
            {
                // A hit returns the existing instance, so callers share one image object and its
                // settings rather than a stale copy.
                BriviVelImage result = GetImage( argPath );

                if( result != null )
                {
                    return result;
                }

                // A missing import date defaults to the local current time only when a new image
                // is created; an existing image keeps its own date.
                result = m_objectSource.CreateImage( argPath, argImportDate ?? DateTime.Now, argSidecarPath, argLoaderCallback, argHandlingEvaluator, argConstructFlags, argAttemptToQueryPersistencyData, argGpsLocation );

                return result == null ? null : CacheImage( result );
            }
        }

        /// <summary>
        /// Gets an image from the cache matching the database id of the given data if a match exists; if no matching image exists a new image is created
        /// using the given data.
        /// </summary>
        /// <param name="argImageData">The data to use to find a matching image, and to construct a new image if no matching image exists.</param>
        /// <param name="argLoadercallback">The callback to use to load settings if a new image must be created.</param>
        /// <param name="argConstructFlags">The image construction flags to use if a new image is created.</param>
        /// <returns>A match or new image, or <c>null</c> if no match could be found and a new image could not be created based on the given data.</returns>
        public BriviVelImage GetImageOrCreate( ILoadImageSettings argImageData, ImageSettingsLoaderCallback argLoadercallback, BriviVelImage.ImageConstructFlags argConstructFlags )
        {
            lock( m_getImageLockObject )
            {
                // An invalid id (-1) never matches here, so such data always leads to a new image
                // being created.
                BriviVelImage result = GetImage( argImageData.ImageDatabaseID );

                if( result != null )
                {
                    return result;
                }

                result = m_objectSource.CreateImage( argImageData, argLoadercallback, argConstructFlags );
                return result != null ? CacheImage( result ) : null;
            }
        }

        /// <summary>
        /// Adds the given image to the cache, unless an image matching the path or image id already exists.
        /// If an already matching image exists, this method returns the entry in the cache that already exists.
        /// </summary>
        /// <param name="argImg">The image to add to the cache.</param>
        /// <returns>Either the image given as parameter if no match exists, or the existing match if one exists.</returns>
        private BriviVelImage CacheImage( BriviVelImage argImg )
        {
            lock( m_cacheLockObject )
            {
                string normalizedPath = PreparePathCacheKey( argImg.FullpathFilename );

                // An earlier image with the same id or path is returned instead of being replaced.
                BriviVelImage existing = null;
                if( argImg.DataBaseId != c_invalidDatabaseIdValue )
                {
                    DatabaseIdBasedCache.TryGetValue( argImg.DataBaseId, out existing );
                }

                if( existing == null && !String.IsNullOrWhiteSpace( normalizedPath ) )
                {
                    PathBasedCache.TryGetValue( normalizedPath, out existing );
                }

                if( existing != null )
                {
                    return existing;
                }

                // Subscribing keeps both dictionaries current when the image's path or id later
                // changes; RemoveCachedImage must unsubscribe the same handlers.
                argImg.ImageFilePathChanged += OnCachedImageFilePathChanged;
                argImg.DatabaseIdChanged += OnCachedImageDatabaseIdChanged;

                if( argImg.DataBaseId != c_invalidDatabaseIdValue )
                {
                    DatabaseIdBasedCache[argImg.DataBaseId] = argImg;
                }

                // Images with an empty or whitespace path are held only by id; if they also have
                // no id they are not indexed at all.
                if( !String.IsNullOrWhiteSpace( normalizedPath ) )
                {
                    PathBasedCache[normalizedPath] = argImg;
                }

                return argImg;
            }
        }

        /// <summary>
        /// Removed the given image from the cache, if it exists in the cache.
        /// </summary>
        /// <param name="argImg">The image to remove from the cache.</param>
        public void RemoveCachedImage( BriviVelImage argImg )
        {
            lock( m_cacheLockObject )
            {
                argImg.ImageFilePathChanged -= OnCachedImageFilePathChanged;
                argImg.DatabaseIdChanged -= OnCachedImageDatabaseIdChanged;

                // Removal uses the image's current id and path, which equal the cache keys as long
                // as the change handlers have kept them in step.
                long newDatabaseId = argImg.DataBaseId;
                // New path retrieved from _after_, since the path may have changed since getting the database id
                string newKeyPath = PreparePathCacheKey( argImg.FullpathFilename );

                if( newDatabaseId != c_invalidDatabaseIdValue )
                {
                    DatabaseIdBasedCache.Remove( newDatabaseId );
                }

                if( !String.IsNullOrWhiteSpace( newKeyPath ) )
                {
                    PathBasedCache.Remove( newKeyPath );
                }
            }
        }

        private void OnCachedImageDatabaseIdChanged( IPersistencyImage argSender, long argOlddatabaseid, long argNewdatabeseid )
        {
            lock( m_cacheLockObject )
            {
                if( argOlddatabaseid != c_invalidDatabaseIdValue )
                {
                    DatabaseIdBasedCache.Remove( argOlddatabaseid );
                }

                if( argNewdatabeseid != c_invalidDatabaseIdValue )
                {
                    // The cast assumes only BriviVelImage instances are subscribed, which
                    // CacheImage ensures.
                    DatabaseIdBasedCache[argNewdatabeseid] = (BriviVelImage)argSender;
                }
            }
        }

        private void OnCachedImageFilePathChanged( object argSender, string argOldimagefileabsolutefilesystempath, string argNewimagefileabsolutefilesystempath )
        {
            BriviVelImage image = argSender as BriviVelImage;
            if( image == null )
            {
                // should never ever happen
                return;
            }

            // Normalised before taking the lock; a null path in the event would throw here.
            string oldNormalizedPath = PreparePathCacheKey( argOldimagefileabsolutefilesystempath );
            string newNormalizedPath = PreparePathCacheKey( argNewimagefileabsolutefilesystempath );

            lock( m_cacheLockObject )
            {
                if( !String.IsNullOrWhiteSpace( oldNormalizedPath ) )
                {
                    PathBasedCache.Remove( oldNormalizedPath );
                }

                if( !String.IsNullOrWhiteSpace( newNormalizedPath ) )
                {
                    // Overwrites any other image already registered under the new path.
                    PathBasedCache[newNormalizedPath] = image;
                }
            }
        }

        /// <summary>
        /// Gets all the images known in the cache
        /// </summary>
        /// <returns>Currently in the cache known images</returns>
        public IEnumerable<IImage> GetAll()
        {
            lock( m_cacheLockObject )
            {
                // Returns an array built inside the lock, so callers can enumerate it without
                // holding the lock.
                return GetAllCachedImages();
            }
        }

        /// <summary>
        /// Union removes the duplicates of images present in both dictionaries, so each image
        /// appears once.
        /// </summary>
        private BriviVelImage[] GetAllCachedImages() { return PathBasedCache.Values.Union( DatabaseIdBasedCache.Values ).ToArray(); }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();

            IImage[] cachedImages;

            lock( m_cacheLockObject )
            {
                // Snapshot and clear under the lock, then dispose outside it, so image disposal
                // code cannot run while the cache lock is held.
                cachedImages = GetAllCachedImages();

                DatabaseIdBasedCache.Clear();
                PathBasedCache.Clear();
            }

            foreach( IImage cachedImage in cachedImages )
            {
                cachedImage.Dispose();
            }
        }
    }
}
