/*
 * Builds an in-memory model of a session being imported: folder collections, albums and smart
 * albums, the images they hold, folder-path replacements and ignored paths. Folder collections and
 * images are deduplicated by a normalized path key. Each collection and image gets a numeric id
 * from a per-instance counter. Membership is stored twice, as collection id to images and as image
 * id to collections, and AddImage, ReplaceImagePath and ReplaceCollectionPath keep both maps in
 * step. When a path is replaced by one already in use, the two entries are merged: the relocated
 * object survives and the other is dropped from the tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities.Internals.Document.ImportExport
{
    /// <summary>
    /// Callers get collections and images only as the abstract Collection and Image types; methods
    /// that take them back cast them to the private implementations to recover the id and owner.
    /// </summary>
    internal class SessionImportContents
    {
        /// <summary>
        /// Marks a special-folder slot as unset. The id counters start at zero and are incremented
        /// before use, so real ids begin at 1.
        /// </summary>
        private const long c_invalidId = -1L;

        /// <summary>
        /// Albums and smart albums in creation order; they have no path and are never entered in
        /// the path table.
        /// </summary>
        private readonly List<CollectionImpl> m_albums = new List<CollectionImpl>();
        /// <summary>
        /// Every collection, folder or album, by id; GetSpecialFolder and the merge in
        /// ReplaceCollectionPath rely on it.
        /// </summary>
        private readonly Dictionary<long, CollectionImpl> m_collectionIdLUT = new Dictionary<long, CollectionImpl>();
        /// <summary>
        /// Folder collections only, keyed by normalized path, so one path maps to one collection;
        /// after ReplaceCollectionPath the key can differ from the collection's own Path.
        /// </summary>
        private readonly Dictionary<string, CollectionImpl> m_collectionPathLUT = new Dictionary<string, CollectionImpl>();
        /// <summary>
        /// Collection id to its images. With m_imageCollectionsLUT it records one membership
        /// relation from both sides, so any change to one must be mirrored in the other.
        /// </summary>
        private readonly Dictionary<long, HashSet<ImageImpl>> m_collectionsContentsLUT = new Dictionary<long, HashSet<ImageImpl>>();
        /// <summary>
        /// A plain list, so adding the same path again lists its collection again.
        /// </summary>
        private readonly List<CollectionImpl> m_favorites = new List<CollectionImpl>();
        private readonly List<CollectionImpl> m_sessionFolders = new List<CollectionImpl>();
        /// <summary>
        /// Image id to the collections that contain it; mirror of m_collectionsContentsLUT.
        /// </summary>
        private readonly Dictionary<long, HashSet<CollectionImpl>> m_imageCollectionsLUT = new Dictionary<long, HashSet<CollectionImpl>>();
        /// <summary>
        /// Images keyed by the string from GetImagePathId, giving one image per location and
        /// case-insensitive file name.
        /// </summary>
        private readonly Dictionary<string, ImageImpl> m_imagePathLUT = new Dictionary<string, ImageImpl>();
        /// <summary>
        /// Images by id. An image dropped in a merge is removed here, and this is the table
        /// HaveImportedImages scans.
        /// </summary>
        private readonly Dictionary<long, ImageImpl> m_imagesIdLUT = new Dictionary<long, ImageImpl>();
        /// <summary>
        /// Normalized path of a folder to the path that replaces it;
        /// GetFolderReplacementPathsSequence follows chains of these.
        /// </summary>
        private readonly Dictionary<string, CrossPlatformPath> m_foldersReplacements = new Dictionary<string, CrossPlatformPath>();
        /// <summary>
        /// Normalized path to its ignore flags, stored as struct values, so an update must write
        /// the entry back.
        /// </summary>
        private readonly Dictionary<string, IgnoredPathAttributes> m_ignoredPaths = new Dictionary<string, IgnoredPathAttributes>();
        /// <summary>
        /// Special-folder slots hold c_invalidId until AddSpecialFolder sets them;
        /// ReplaceCollectionPath repoints them on a merge.
        /// </summary>
        private long m_captureFolderId = c_invalidId;
        /// <summary>
        /// Advanced with Interlocked.Increment, so the first collection gets 1, the next 2 and so
        /// on. Images use their own counter, so an image and a collection can share a number.
        /// </summary>
        private long m_nextCollectionId;
        private long m_nextImageId;
        private long m_outputFolderId = c_invalidId;
        private long m_selectsFolderId = c_invalidId;
        private long m_trashFolderId = c_invalidId;

        public bool HaveImportedImages
        {
            get
            {
                // An image flagged as imported but with no catalog image does not count, nor does
                // an image dropped from the id table by a merge.
                return m_imagesIdLUT.Any(argKvp => argKvp.Value.HasBeenImported && argKvp.Value.InCatalogImage != null);
            }
        }

        /// <summary>
        /// Finds or creates the folder collection for argPath and records its id in the slot for
        /// argType. When the path already exists, the existing collection is reused and the
        /// criteria passed here are ignored. One collection can fill several slots, and setting a
        /// slot twice overwrites it after a logged warning.
        /// </summary>
        public Collection AddSpecialFolder(SessionFolderType argType, CrossPlatformPath argPath
            , [NotNull] string argSearchCriteria = "", [NotNull] string argFilterCriteria = "", [NotNull] string argSortOrder = "")
        {
            if (argPath == null)
            {
                throw new ArgumentNullException("argPath");
            }
            if (!argPath.IsValidPath)
            {
                throw new ArgumentException("Given path is not valid", "argPath");
            }

            CollectionImpl c;
            // The lookup key is the normalized path, so two paths that normalize to the same
            // string share one collection.
            if (!m_collectionPathLUT.TryGetValue(argPath.IdentificationNormalizedPath, out c))
            {
                // A folder has no name and no smart criteria. Creating it draws a new id, and both
                // tables are filled together: the id table serves GetSpecialFolder and the path
                // table serves later lookups and Folders.
                c = new CollectionImpl(this, Collection.Type.Folder, null, argPath, argSearchCriteria, argFilterCriteria, null, argSortOrder);
                m_collectionIdLUT.Add(c.Id, c);
                m_collectionPathLUT.Add(argPath.IdentificationNormalizedPath, c);
            }

            switch (argType)
            {
                case SessionFolderType.Capture:
                    SetSpecialCollectionId(argType, c.Id, ref m_captureFolderId);
                    break;

                case SessionFolderType.Selects:
                    SetSpecialCollectionId(argType, c.Id, ref m_selectsFolderId);
                    break;

                case SessionFolderType.Output:
                    SetSpecialCollectionId(argType, c.Id, ref m_outputFolderId);
                    break;

                case SessionFolderType.Trash:
                    SetSpecialCollectionId(argType, c.Id, ref m_trashFolderId);
                    break;

                // An unknown enum value throws only after the collection has been created and
                // stored, so the collection stays in the tables.
                default:
                    throw new ArgumentOutOfRangeException("argType");
            }

            return c;
        }

        /// <summary>
        /// Writes argValue into the referenced slot unconditionally; the warning is logged even
        /// when the slot already holds that same id.
        /// </summary>
        private static void SetSpecialCollectionId(SessionFolderType argType, long argValue, ref long argDestination)
        {
            if (argDestination != c_invalidId)
            {
                Log.LogLine(Log.TraceLevel.c_warning, Log.TraceTag.VersionB1, $"WARNING : Special collection already set {argType}");
            }
            argDestination = argValue;
        }

        public Collection[] Albums
        {
            get
            {
                // Copying gives each caller a new array, so the internal list cannot be changed
                // through it; the collection objects themselves are shared.
                var res = new List<Collection>(m_albums);
                return res.ToArray();
            }
        }

        public Collection[] Folders
        {
            get
            {
                // Every collection in the path table, that is, every folder added through the
                // three folder methods and no albums. The order follows dictionary enumeration and
                // is not defined.
                var res = new List<Collection>(m_collectionPathLUT.Select(argKvp => argKvp.Value));
                return res.ToArray();
            }
        }

        public Collection[] Favorites
        {
            get
            {
                var res = new List<Collection>(m_favorites);
                return res.ToArray();
            }
        }

        public Collection[] SessionFolders
        {
            get
            {
                var res = new List<Collection>(m_sessionFolders);
                return res.ToArray();
            }
        }

        /// <summary>
        /// Uses the same find-or-create step as AddSpecialFolder, then appends to m_favorites
        /// without a duplicate check, so calling it twice for one path lists the collection twice.
        /// </summary>
        public Collection AddFavoriteFolder(CrossPlatformPath argPath
            , [NotNull] string argSearchCriteria = "", [NotNull] string argFilterCriteria = "", [NotNull] string argSortOrder = "")
        {
            if (argPath == null)
            {
                throw new ArgumentNullException("argPath");
            }
            if (!argPath.IsValidPath)
            {
                throw new ArgumentException("Given path is not valid", "argPath");
            }

            CollectionImpl c;
            if (!m_collectionPathLUT.TryGetValue(argPath.IdentificationNormalizedPath, out c))
            {
                c = new CollectionImpl(this, Collection.Type.Folder, null, argPath, argSearchCriteria, argFilterCriteria, null, argSortOrder);
                m_collectionIdLUT.Add(c.Id, c);
                m_collectionPathLUT.Add(argPath.IdentificationNormalizedPath, c);
            }

            m_favorites.Add(c);

            return c;
        }

        /// <summary>
        /// Same as AddFavoriteFolder but for m_sessionFolders. A path can be both a favorite and a
        /// session folder, and both lists then hold the one shared collection.
        /// </summary>
        public Collection AddSessionFolder(CrossPlatformPath argPath
            , [NotNull] string argSearchCriteria = "", [NotNull] string argFilterCriteria = "", [NotNull] string argSortOrder = "")
        {
            if (argPath == null)
            {
                throw new ArgumentNullException("argPath");
            }
            if (!argPath.IsValidPath)
            {
                throw new ArgumentException("Given path is not valid", "argPath");
            }

            CollectionImpl c;
            if (!m_collectionPathLUT.TryGetValue(argPath.IdentificationNormalizedPath, out c))
            {
                c = new CollectionImpl(this, Collection.Type.Folder, null, argPath, argSearchCriteria, argFilterCriteria, null, argSortOrder);
                m_collectionIdLUT.Add(c.Id, c);
                m_collectionPathLUT.Add(argPath.IdentificationNormalizedPath, c);
            }

            m_sessionFolders.Add(c);

            return c;
        }

        /// <summary>
        /// Smart albums have no path and are not deduplicated: two calls with the same name give
        /// two collections with different ids. AddImage rejects them, so they never hold images
        /// directly.
        /// </summary>
        public Collection AddSmartAlbum(string argName, [NotNull] string argSmartCriteria
            , [NotNull] string argSearchCriteria = "", [NotNull] string argFilterCriteria = "", [NotNull] string argSortOrder = "")
        {
            CollectionImpl c = new CollectionImpl(this, Collection.Type.SmartAlbum, argName, null, argSearchCriteria, argFilterCriteria, argSmartCriteria, argSortOrder);
            m_collectionIdLUT.Add(c.Id, c);
            m_albums.Add(c);

            return c;
        }

        /// <summary>
        /// A plain album differs from a smart one only in its type and in having no smart criteria;
        /// it accepts images through AddImage.
        /// </summary>
        public Collection AddAlbum([NotNull] string argName, [NotNull] string argSearchCriteria = "", [NotNull] string argFilterCriteria = "", [NotNull] string argSortOrder = "")
        {
            CollectionImpl c = new CollectionImpl(this, Collection.Type.Album, argName, null, argSearchCriteria, argFilterCriteria, null, argSortOrder);
            m_collectionIdLUT.Add(c.Id, c);
            m_albums.Add(c);

            return c;
        }

        /// <summary>
        /// Validates every argument before touching any table, so a rejected call leaves the
        /// contents unchanged. The image is found or created by location and file name, then linked
        /// to the collection in both membership maps. Both maps hold hash sets, so adding the same
        /// image to the same collection again changes nothing.
        /// </summary>
        public Image AddImage(CrossPlatformPath argLocation, string argFileName, Collection argDestination)
        {
            if (argDestination == null)
            {
                throw new ArgumentNullException("argDestination");
            }
            if (argLocation == null)
            {
                throw new ArgumentNullException("argLocation");
            }
            if (argFileName == null)
            {
                throw new ArgumentNullException("argFileName");
            }
            if (argDestination.CollectionType == Collection.Type.SmartAlbum)
            {
                throw new ArgumentException("ERROR : Adding images directly to smart albums is not supported", "argDestination");
            }
            if (!argLocation.IsValidPath)
            {
                throw new ArgumentException("Given location is not valid", "argLocation");
            }
            if (string.IsNullOrWhiteSpace(argFileName))
            {
                throw new ArgumentException("Given file name is not valid", "argFileName");
            }

            var collectionImpl = argDestination as CollectionImpl;
            // The cast and owner check reject collections belonging to another
            // SessionImportContents, whose ids mean nothing in these tables.
            if (collectionImpl == null || collectionImpl.Owner != this)
            {
                throw new ArgumentException("Collection given is invalid.", "argDestination");
            }

            ImageImpl imageImpl;
            // Example: a location normalized to "/shoot" with file "img_01.cr2" gives the key
            // "/shoot|IMG_01.CR2", so "IMG_01.CR2" in the same folder finds the same image.
            string pathId = GetImagePathId(argLocation.IdentificationNormalizedPath, argFileName);
            if (!m_imagePathLUT.TryGetValue(pathId, out imageImpl))
            {
                // A new image draws an id from m_nextImageId and is entered in both the path table
                // and the id table.
                imageImpl = new ImageImpl(this, argLocation, argFileName);
                m_imagePathLUT.Add(pathId, imageImpl);

                m_imagesIdLUT.Add(imageImpl.Id, imageImpl);
            }

            // The collection's image set is created on first use and extended after that.
            if (m_collectionsContentsLUT.ContainsKey(collectionImpl.Id))
            {
                m_collectionsContentsLUT[collectionImpl.Id].Add(imageImpl);
            }
            else
            {
                m_collectionsContentsLUT[collectionImpl.Id] = new HashSet<ImageImpl> { imageImpl };
            }

            // Mirrors the link from the image side; ReplaceImagePath and ReplaceCollectionPath use
            // this side to find the sets to update.
            if (m_imageCollectionsLUT.ContainsKey(imageImpl.Id))
            {
                m_imageCollectionsLUT[imageImpl.Id].Add(collectionImpl);
            }
            else
            {
                m_imageCollectionsLUT[imageImpl.Id] = new HashSet<CollectionImpl> { collectionImpl };
            }

            return imageImpl;
        }

        /// <summary>
        /// Single-hop lookup that returns the stored replacement itself rather than a copy, and
        /// null for a null, invalid or unmapped path. GetFolderReplacementPathsSequence follows the
        /// whole chain.
        /// </summary>
        public CrossPlatformPath GetFolderReplacementPath(CrossPlatformPath argReplacementFor)
        {
            if (argReplacementFor == null)
            {
                return null;
            }
            if (!argReplacementFor.IsValidPath)
            {
                return null;
            }

            CrossPlatformPath res;
            if (!m_foldersReplacements.TryGetValue(argReplacementFor.IdentificationNormalizedPath, out res))
            {
                return null;
            }

            return res;
        }

        /// <summary>
        /// Both paths must be non-null and valid; a later call for the same path overwrites the
        /// earlier mapping.
        /// </summary>
        public void SetFolderReplacementPath(CrossPlatformPath argPathToReplace, CrossPlatformPath argReplacementPath)
        {
            if (argPathToReplace == null)
            {
                throw new ArgumentNullException("argPathToReplace");
            }
            if (!argPathToReplace.IsValidPath)
            {
                throw new ArgumentException("Cannot replace invalid paths", "argReplacementPath");
            }
            if (argReplacementPath == null)
            {
                throw new ArgumentNullException("argReplacementPath");
            }
            if (!argReplacementPath.IsValidPath)
            {
                throw new ArgumentException("Cannot replace path with invalid value", "argReplacementPath");
            }

            m_foldersReplacements[argPathToReplace.IdentificationNormalizedPath]
                //  to make sure we own the instance
                = new CrossPlatformPath(argReplacementPath, false);
        }

        /// <summary>
        /// Returns a new array on each call, in hash-set order. A collection with no images gives
        /// an empty array, for example a smart album or the collection dropped by a merge.
        /// </summary>
        public Image[] GetImagesInCollection(Collection argCollection)
        {
            if (argCollection == null)
            {
                throw new ArgumentNullException("argCollection");
            }

            var collectionImpl = argCollection as CollectionImpl;
            if (collectionImpl == null || collectionImpl.Owner != this)
            {
                throw new ArgumentException("Collection given is invalid.", "argCollection");
            }

            HashSet<ImageImpl> images;
            if (!m_collectionsContentsLUT.TryGetValue(collectionImpl.Id, out images) || images == null)
            {
                return new Image[0];
            }

            Image[] res = images.ToArray();
            return res;
        }

        /// <summary>
        /// Null or invalid paths are dropped silently. Flags are only ever set, never cleared:
        /// IgnorePath(p, false) followed by IgnorePath(p, true) leaves both IgnoreMissingImages and
        /// IgnoreFolder true.
        /// </summary>
        public void IgnorePath(CrossPlatformPath argPath, bool argOnlyMissingFiles)
        {
            if ((argPath == null) || !argPath.IsValidPath)
            {
                return;
            }

            IgnoredPathAttributes v;
            if (!m_ignoredPaths.TryGetValue(argPath.IdentificationNormalizedPath, out v))
            {
                // A new entry starts with both flags false.
                v = new IgnoredPathAttributes();
            }

            v.IgnoreMissingImages = true;
            if (!argOnlyMissingFiles)
            {
                v.IgnoreFolder = true;
            }

            // IgnoredPathAttributes is a struct, so v is a copy; without this write-back the flags
            // set above would be lost for existing entries.
            m_ignoredPaths[argPath.IdentificationNormalizedPath] = v;
        }

        public bool AreImagesInPathIgnored(CrossPlatformPath argPath)
        {
            // Uses the same normalized key as IgnorePath, so only paths registered there can
            // match.
            if ((argPath == null) || !argPath.IsValidPath)
            {
                return false;
            }

            lock (m_ignoredPaths)
            {
                IgnoredPathAttributes v;
                if (!m_ignoredPaths.TryGetValue(argPath.IdentificationNormalizedPath, out v))
                {
                    return false;
                }

                // This is true whenever an entry exists, since IgnoreMissingImages is always set
                // whenever an entry exists.
                return v.IgnoreFolder || v.IgnoreMissingImages;
            }
        }

        /// <summary>
        /// Stricter than AreImagesInPathIgnored: it is true only after IgnorePath was called for
        /// this path with argOnlyMissingFiles false.
        /// </summary>
        public bool IsPathIgnored(CrossPlatformPath argPath)
        {
            if ((argPath == null) || !argPath.IsValidPath)
            {
                return false;
            }

            lock (m_ignoredPaths)
            {
                IgnoredPathAttributes v;
                if (!m_ignoredPaths.TryGetValue(argPath.IdentificationNormalizedPath, out v))
                {
                    return false;
                }

                return v.IgnoreFolder;
            }
        }

        /// <summary>
        /// Returns null while the slot is unset; an unknown enum value throws.
        /// </summary>
        public Collection GetSpecialFolder(SessionFolderType argSelects)
        {
            long id = c_invalidId;
            switch (argSelects)
            {
                case SessionFolderType.Capture:
                    id = m_captureFolderId;
                    break;
                case SessionFolderType.Selects:
                    id = m_selectsFolderId;
                    break;
                case SessionFolderType.Output:
                    id = m_outputFolderId;
                    break;
                case SessionFolderType.Trash:
                    id = m_trashFolderId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("argSelects");
            }

            if (id == c_invalidId)
            {
                return null;
            }

            // A set special folder id stays in the id table; a merge in ReplaceCollectionPath
            // repoints it to the surviving collection.
            return m_collectionIdLUT[id];
        }

        /// <summary>
        /// The key is the normalized path, a '|' separator, then the upper-cased file name. Only
        /// the file name is upper-cased here, so how path case is handled depends on
        /// IdentificationNormalizedPath. The builder is sized for both parts plus the separator.
        /// </summary>
        private static string GetImagePathId(string argPath, string argFileName)
        {
            var sb = new StringBuilder(argPath.Length + argFileName.Length + 1);
            sb.Append(argPath);
            sb.Append('|');
            sb.Append(argFileName.ToUpperInvariant());
            return sb.ToString();
        }

        /// <summary>
        /// Atomic increment of the shared counter; the first call returns 1.
        /// </summary>
        private long GetNewCollectionId()
        {
            return Interlocked.Increment(ref m_nextCollectionId);
        }
        private long GetNewImageId()
        {
            return Interlocked.Increment(ref m_nextImageId);
        }

        /// <summary>
        /// Moves an image to a new location and file name and rekeys it in the path table. If
        /// another image already sits at the new key, that image is dropped from the id table, and
        /// every collection that held it holds the moved image instead, so each path keeps a single
        /// image. Flags on the dropped image, such as HasBeenImported or InCatalogImage, are not
        /// carried over.
        /// </summary>
        public void ReplaceImagePath(Image argImage, CrossPlatformPath argNewLocation, string argNewFileName)
        {
            if (argImage == null)
            {
                throw new ArgumentNullException("argImage");
            }
            if (argNewLocation == null)
            {
                throw new ArgumentNullException("argNewLocation");
            }
            if (argNewFileName == null)
            {
                throw new ArgumentNullException("argNewFileName");
            }
            if (!argNewLocation.IsValidPath)
            {
                throw new ArgumentException("Given image location is not valid", "argNewLocation");
            }
            if (string.IsNullOrWhiteSpace(argNewFileName))
            {
                throw new ArgumentException("Given image file name is not valid", "argNewFileName");
            }

            var imageImpl = argImage as ImageImpl;
            if (imageImpl == null || imageImpl.Owner != this)
            {
                throw new ArgumentException("Invalid image", "argImage");
            }

            // oldPath must be computed before SetImageLocation below changes Location and
            // FileName; otherwise the old path-table entry could not be found and removed.
            string oldPath = GetImagePathId(argImage.Location.IdentificationNormalizedPath, argImage.FileName);
            string newPath = GetImagePathId(argNewLocation.IdentificationNormalizedPath, argNewFileName);

            //  there is no point in replacing by same path and name.
            if (oldPath == newPath)
            {
                // File names are compared upper-cased, so renaming "a.jpg" to "A.JPG" in the same
                // folder counts as redundant, and the image keeps its stored FileName.
                Log.LogLineAndDebugFail("Session Importer : WARNING : redundant call to ReplaceImagePath for : " + oldPath + " -> " + newPath);
                return;
            }

            // The image object is updated first; the tables below are rekeyed afterwards.
            imageImpl.SetImageLocation(argNewLocation, argNewFileName);

            // are there already an image entry at the new location ?
            //  because we want only a single entry for a given image path, we merge both image entries.
            if (m_imagePathLUT.ContainsKey(newPath))
            {
                var resImage = m_imagePathLUT[newPath];
                if (resImage != null)
                {
                    //  we update all images id track tables if it is the case
                    m_imagesIdLUT.Remove(resImage.Id);

                    // The dropped image's collections are copied to an array before its entry is
                    // removed, and each one is then moved over to imageImpl.
                    if (m_imageCollectionsLUT.ContainsKey(resImage.Id))
                    {
                        HashSet<CollectionImpl> imageCollections = m_imageCollectionsLUT[resImage.Id];
                        var arrayImageCollection = imageCollections.ToArray();
                        m_imageCollectionsLUT.Remove(resImage.Id);

                        if (arrayImageCollection.Length > 0)
                        {
                            HashSet<CollectionImpl> imageImplIdLut;
                            if (m_imageCollectionsLUT.ContainsKey(imageImpl.Id))
                            {
                                imageImplIdLut = m_imageCollectionsLUT[imageImpl.Id];
                            }
                            else
                            {
                                imageImplIdLut = new HashSet<CollectionImpl>();
                                m_imageCollectionsLUT[imageImpl.Id] = imageImplIdLut;
                            }

                            // Example: image A in album X moves onto the path of image B, which is
                            // in album Y. Afterwards Y holds A instead of B, and A's collection
                            // set is {X, Y}. If A was already in Y, the hash sets keep one copy.
                            foreach (var collectionImpl in arrayImageCollection)
                            {
                                //  we always have a collection to remove image from, because we ensure paths are unique in AddImage
                                HashSet<ImageImpl> list = m_collectionsContentsLUT[collectionImpl.Id];
                                list.Remove(resImage);
                                list.Add(imageImpl);

                                imageImplIdLut.Add(collectionImpl);
                            }
                        }
                    }
                }
            }

            // Final rekey: the old key is dropped and the new key points to imageImpl, overwriting
            // the merged image's entry.
            m_imagePathLUT.Remove(oldPath);
            m_imagePathLUT[newPath] = imageImpl;
        }

        /// <summary>
        /// Lazily follows the replacement chain from argReplacementsFor and yields a copy of each
        /// hop. The start path is seeded into the seen set, so a cycle ends the sequence: with
        /// A-&gt;B, B-&gt;C and C-&gt;A, starting at A yields B, then C, and stops when C leads
        /// back to A. This is an iterator, so the argument checks run only when enumeration starts.
        /// </summary>
        public IEnumerable<CrossPlatformPath> GetFolderReplacementPathsSequence(CrossPlatformPath argReplacementsFor)
        {
            if (argReplacementsFor == null)
            {
                throw new ArgumentNullException("argReplacementsFor");
            }
            if (!argReplacementsFor.IsValidPath)
            {
                throw new ArgumentException("Given path is not valid", "argReplacementsFor");
            }

            var alreadyReturnedPaths = new HashSet<string>
            {
                argReplacementsFor.IdentificationNormalizedPath,
            };

            CrossPlatformPath lastReturnedReplacement = argReplacementsFor;
            while (true)
            {
                // On a miss, TryGetValue sets lastReturnedReplacement to null, but the loop breaks
                // before it is used.
                if (!m_foldersReplacements.TryGetValue(lastReturnedReplacement.IdentificationNormalizedPath, out lastReturnedReplacement))
                {
                    break;
                }

                if (!alreadyReturnedPaths.Add(lastReturnedReplacement.IdentificationNormalizedPath))
                {
                    break;
                }

                yield return new CrossPlatformPath(lastReturnedReplacement, false);
            }
        }

        /// <summary>
        /// Moves a folder collection to a new path key, merging it with any collection already at
        /// that key. Albums and smart albums have no Path and are rejected. Path is read-only and
        /// keeps its old value; only the path-table key changes, so later folder additions with the
        /// new path find this collection.
        /// </summary>
        public void ReplaceCollectionPath(Collection argCollection, CrossPlatformPath argReplacementPath)
        {
            if (argCollection == null)
            {
                throw new ArgumentNullException("argCollection");
            }
            if (argReplacementPath == null)
            {
                throw new ArgumentNullException("argReplacementPath");
            }
            if (!argReplacementPath.IsValidPath)
            {
                throw new ArgumentException("Given replacement path is not valid", "argReplacementPath");
            }

            var collectionImpl = argCollection as CollectionImpl;
            if ((collectionImpl == null) || (collectionImpl.Owner != this) || (collectionImpl.Path == null))
            {
                throw new ArgumentException("Given collection is not valid", "argCollection");
            }

            string oldPath = collectionImpl.Path.IdentificationNormalizedPath;
            string newPath = argReplacementPath.IdentificationNormalizedPath;

            //  there is no point in replacing by same path and name.
            if (oldPath == newPath)
            {
                Log.LogLineAndDebugFail("Session Importer : WARNING : Redundant call to replace collection path " + oldPath + " -> " + newPath);
                return;
            }

            // is there already a collection entry at the new location ?
            //  because we want only a single entry for a given collection path, we merge both collection entries.
            if (m_collectionPathLUT.ContainsKey(newPath))
            {
                // The collection at the destination is the one dropped. collectionImpl survives
                // with its own criteria, and the dropped collection's search, filter and sort
                // settings are discarded.
                var resCollection = m_collectionPathLUT[newPath];

                //  we update all collection id track tables if there is an already existing collection at destination
                m_collectionIdLUT.Remove(resCollection.Id);

                // Special folder ids, favourites and session folders that referred to
                // resCollection are repointed to collectionImpl.
                if (m_captureFolderId == resCollection.Id) m_captureFolderId = collectionImpl.Id;
                if (m_selectsFolderId == resCollection.Id) m_selectsFolderId = collectionImpl.Id;
                if (m_outputFolderId == resCollection.Id) m_outputFolderId = collectionImpl.Id;
                if (m_trashFolderId == resCollection.Id) m_trashFolderId = collectionImpl.Id;
                // Every occurrence of the dropped collection is replaced, so a list that held both
                // collections afterwards contains collectionImpl twice.
                ReplaceInList(m_favorites, resCollection, collectionImpl);
                ReplaceInList(m_sessionFolders, resCollection, collectionImpl);
                // Mirrors the image merge: the dropped collection's images join collectionImpl,
                // and each image's collection set swaps the dropped collection for the survivor.
                if (m_collectionsContentsLUT.ContainsKey(resCollection.Id))
                {
                    HashSet<ImageImpl> collectionImages = m_collectionsContentsLUT[resCollection.Id];

                    m_collectionsContentsLUT.Remove(resCollection.Id);

                    if (collectionImages.Count > 0)
                    {
                        HashSet<ImageImpl> collectionImplContents;
                        if (!m_collectionsContentsLUT.TryGetValue(collectionImpl.Id, out collectionImplContents))
                        {
                            collectionImplContents = new HashSet<ImageImpl>();
                            m_collectionsContentsLUT[collectionImpl.Id] = collectionImplContents;
                        }

                        foreach (var imageImpl in collectionImages)
                        {
                            //  we always have a collection to remove image from, beacause we ensure paths are unique in AddImage
                            HashSet<CollectionImpl> list = m_imageCollectionsLUT[imageImpl.Id];
                            list.Remove(resCollection);
                            list.Add(collectionImpl);

                            collectionImplContents.Add(imageImpl);
                        }
                    }
                }
            }

            // Removing the old key and overwriting the new one also drops the merged collection
            // from the path table, and so from Folders.
            m_collectionPathLUT.Remove(oldPath);
            m_collectionPathLUT[newPath] = collectionImpl;
        }

        /// <summary>
        /// Replaces by reference, in place, keeping list order; a list that does not contain argOld
        /// is left as is.
        /// </summary>
        private static void ReplaceInList(List<CollectionImpl> argList, CollectionImpl argOld, CollectionImpl argNew)
        {
            for (int i = 0; i < argList.Count; i++)
            {
                if (argList[i] == argOld)
                {
                    argList[i] = argNew;
                }
            }
        }

        /// <summary>
        /// Descriptive values are fixed at construction. HasBeenImported, HasBeenFilled, Skip and
        /// InCatalogCollection are plain settable status that the import process fills in. Methods
        /// taking a Collection back reject any instance that is not a CollectionImpl of this owner.
        /// </summary>
        public abstract class Collection
        {
            private readonly string m_filterCriteria;
            private readonly string m_name;
            private readonly CrossPlatformPath m_path;
            private readonly string m_searchCriteria;
            private readonly string m_smartCriteria;
            private readonly string m_sortOrder;
            private readonly Type m_type;

            /// <summary>
            /// Only the two NotNull criteria are expected to be non-null. Name, path and smart
            /// criteria are null for the types that lack them; for example, a folder has no name
            /// and an album has no path.
            /// </summary>
            protected Collection(Type argType, string argName, CrossPlatformPath argPath
                , [NotNull] string argSearchCriteria, [NotNull] string argFilterCriteria
                , string argSmartCriteria, string argSortOrder)
            {
                m_type = argType;
                m_name = argName;
                m_path = argPath;
                m_sortOrder = argSortOrder;

                m_searchCriteria = argSearchCriteria;
                m_filterCriteria = argFilterCriteria;
                m_smartCriteria = argSmartCriteria;
            }

            public Type CollectionType
            {
                get
                {
                    return m_type;
                }
            }

            public string Name
            {
                get
                {
                    return m_name;
                }
            }

            public CrossPlatformPath Path
            {
                get
                {
                    return m_path;
                }
            }

            public string SearchCriteria
            {
                get
                {
                    return m_searchCriteria;
                }
            }

            public string FilterCriteria
            {
                get
                {
                    return m_filterCriteria;
                }
            }

            public string SmartCriteria
            {
                get
                {
                    return m_smartCriteria;
                }
            }

            public string SortOrder
            {
                get
                {
                    return m_sortOrder;
                }
            }

            public bool HasBeenImported
            {
                get;
                set;
            }

            public bool HasBeenFilled
            {
                get;
                set;
            }

            public bool Skip
            {
                get;
                set;
            }

            public ICollection InCatalogCollection
            {
                get;
                set;
            }

            /// <summary>
            /// Folders are keyed by path, while albums and smart albums are identified by id only;
            /// ReplaceCollectionPath can rekey only folders.
            /// </summary>
            public enum Type
            {
                Folder,
                Album,
                SmartAlbum,
            }
        }

        /// <summary>
        /// Adds the owner and id that the container uses as table keys. The id is drawn in the
        /// constructor, so each construction uses up one number, even for a collection later
        /// dropped by a merge.
        /// </summary>
        private class CollectionImpl : Collection
        {
            private readonly long m_id;
            private readonly SessionImportContents m_owner;

            public CollectionImpl(SessionImportContents argOwner, Type argType, string argName, CrossPlatformPath argPath
                , string argSearchCriteria, string argFilterCriteria
                , string argSmartCriteria, string argSortOrder)
                : base(argType, argName, argPath, argSearchCriteria, argFilterCriteria, argSmartCriteria, argSortOrder)
            {
                if (argOwner == null)
                {
                    throw new ArgumentNullException("argOwner");
                }

                m_owner = argOwner;
                m_id = m_owner.GetNewCollectionId();
            }

            public long Id
            {
                get
                {
                    return m_id;
                }
            }

            public SessionImportContents Owner
            {
                get
                {
                    return m_owner;
                }
            }
        }

        /// <summary>
        /// Location and FileName have protected setters, and ReplaceImagePath changes them through
        /// ImageImpl.SetImageLocation. The other properties are status that the import process
        /// sets.
        /// </summary>
        public abstract class Image
        {
            protected Image(CrossPlatformPath argLocation, string argFileName)
            {
                if (argLocation == null)
                {
                    throw new ArgumentNullException("argLocation");
                }
                if (argFileName == null)
                {
                    throw new ArgumentNullException("argFileName");
                }

                Location = argLocation;
                FileName = argFileName;
            }

            public bool HasBeenImported
            {
                get;
                set;
            }

            public bool Skip
            {
                get;
                set;
            }

            public BriviVelImage InCatalogImage
            {
                get;
                set;
            }

            /// <summary>
            ///     True if a Image with the same path already existed before merging. 
            /// </summary>
            public bool WasAlreadyExisting
            {
                get;
                set;
            }

            public bool PreProcessed
            {
                get;
                set;
            }

            public SessionImportConflictDescriptor.ConflictResolutionValue
                SettingsResolution
            {
                get;
                set;
            }

            public CrossPlatformPath Location
            {
                get;
                // required for path replacement. 
                protected set;
            }

            public string FileName
            {
                get;
                // required for path replacement. 
                protected set;
            }

            public bool PostProcessed
            {
                get;
                set;
            }

        }

        /// <summary>
        /// Like CollectionImpl, it draws its id from the owner's image counter at construction.
        /// </summary>
        private class ImageImpl : Image
        {
            private readonly long m_id;
            private readonly SessionImportContents m_owner;

            public ImageImpl(SessionImportContents argOwner, CrossPlatformPath argLocation, string argFileName)
                : base(argLocation, argFileName)
            {
                if (argOwner == null)
                {
                    throw new ArgumentNullException("argOwner");
                }

                m_owner = argOwner;
                m_id = m_owner.GetNewImageId();
            }

            public SessionImportContents Owner
            {
                get
                {
                    return m_owner;
                }
            }

            public long Id
            {
                get
                {
                    return m_id;
                }
            }

            /// <summary>
            /// Performs no validation and does not touch the path tables; ReplaceImagePath checks
            /// both values first and rekeys the tables itself.
            /// </summary>
            public void SetImageLocation(CrossPlatformPath argLocation, string argFileName)
            {
                Location = argLocation;
                FileName = argFileName;
            }

        }

        /// <summary>
        /// IgnoreMissingImages is set on every stored entry; IgnoreFolder is set only when the
        /// whole folder is ignored.
        /// </summary>
        private struct IgnoredPathAttributes
        {
            public bool IgnoreMissingImages;
            public bool IgnoreFolder;
        }

        /// <summary>
        /// Each value has its own id slot, and AddSpecialFolder and GetSpecialFolder switch over
        /// these four.
        /// </summary>
        public enum SessionFolderType
        {
            Capture,
            Selects,
            Output,
            Trash,
        }
    }
}
