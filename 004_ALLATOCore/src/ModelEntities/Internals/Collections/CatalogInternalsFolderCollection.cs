/*
 * Represents the catalog's own internal image folder as a read-only collection. Its path members
 * delegate to one FolderLocation, which is fetched for the catalog's folder path when the
 * collection is built. Every path-changing member either refuses or does nothing. Images enter
 * through InjectImages, and each added image is watched so that it is removed again once its
 * IsDocumentManaged flag turns false. MoveImagesInside clears the trashed flag on trashed images
 * and asks the document to move eligible outside files into the internal originals destination.
 * Cloning for another catalog yields a CatalogSmartCollection with the same name and criteria, or
 * null for an exact clone.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class CatalogInternalsFolderCollection : FixedNameCollection, ICatalogInternalsFolderCollection
    {
        // We do need this reference (and creating collections) because our 'virtual inside catalog location' is a catalog level location 
        // => we obtain them with a catalog collection
        private readonly FolderLocation mFolderLocation;
        private FolderLocation FolderLocation { get { return mFolderLocation; } }

        public CatalogInternalsFolderCollection(Catalog argDocument, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine searchEngine)
            : base(argDocument, I18N.COLLECTION_NAME_CATALOG_INTERNAL_IMAGES, true, argInitialSearch, argInitialFilter, searchEngine)
        {
            // The location is requested as an absolute path from the catalog's own FolderPath, and
            // a null result aborts construction, so the path members below can read FolderLocation
            // without a null check.
            mFolderLocation = argDocument.GetOrCreateFolderLocation(argDocument.FolderPath, PathType.Absolute);
            if (mFolderLocation == null)
            {
                throw new System.InvalidOperationException("Unable to create inside catalog collection => unable to retrieve location to the catalog - this is weird ...");
            }
        }
        public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
        {
            // Only one image-folder per catalog
            if (argExactClone)
            {
                return null;
            }
            // The destination is cast to both IPersistentDocument and BriviVelDocument, so a
            // destination of any other type throws InvalidCastException instead of returning null.
            return new CatalogSmartCollection(Name, SmartCriteria, (IPersistentDocument)argDestinationDocument, SearchCriteria, FiltersCriteria, ((BriviVelDocument)argDestinationDocument).SearchEngine);
        }

        #region Populate with images

        internal void InjectImages(IEnumerable<IInternalImage> argImages)
        {
            AddImagesCore(argImages, false);
        }

        #endregion

        /// <summary>
        /// Neither child collections nor contents can be changed by users, which matches
        /// CanContainCollection rejecting every type.
        /// </summary>
        public override bool CanModifyCollections => false;
        public override bool CanModifyContents => false;

        protected override Stack CreateStackForImage(IInternalImage argImage, IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
        {
            // Stacks ignore argStackDatabaseData and hide trashed images; this fits
            // ShouldPersistStacks being false, since no stack state is saved for this collection.
            return new StackThatHidesTrashedImage(this, argImage, argImageCollectionProperties);
        }

        public override bool ShouldPersistStacks => false;
        
        public override bool CanContainCollection(System.Type argCollectionType)
        {
            return false;
        }

        protected override void OnImageAdded(IInternalImage argImage, bool argStackFromPersistence)
        {
            // The base handling runs first, and then one PropertyChanged subscription is added per
            // added image; OnImageRemoved takes it away again, so every add must be paired with a
            // remove to avoid duplicate handlers.
            base.OnImageAdded(argImage, argStackFromPersistence);
            ((INotifyPropertyChanged)argImage).PropertyChanged += OnImagePropertyChanged;
        }
        private void OnImagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a change of IsDocumentManaged matters, and only its switch to false removes
                // the image; the sender is cast to BriviVelImage, so other image types raising
                // this event would throw.
                case nameof(BriviVelImage.IsDocumentManaged):
                    if (!((BriviVelImage)sender).IsDocumentManaged)
                    {
                        RemoveImagesCore(new IInternalImage[] { (BriviVelImage)sender });
                    }
                    break;
            }
        }
        protected override void OnImageRemoved(IInternalImage argImage)
        {
            ((INotifyPropertyChanged)argImage).PropertyChanged -= OnImagePropertyChanged;
            // The handler is detached before the base removal runs, so a property change raised
            // during removal cannot re-enter RemoveImagesCore.
            base.OnImageRemoved(argImage);
        }

        #region IPathProvider implementation

        public bool IsFolder => true;
        public string DisplayPath => FolderLocation.DisplayPath;
        public string DisplayName => Name;
        public bool IsPathResolved => FolderLocation.IsPathResolved;
        public string AbsoluteFileSystemPath => FolderLocation.AbsoluteFileSystemPath;

        public string RelativePath => FolderLocation.RelativePath;
        public PathType PathType => FolderLocation.PathType;

        /// <summary>
        /// This is the only path member that checks for a null FolderLocation; the others
        /// dereference it directly.
        /// </summary>
        public bool IsValidPath => FolderLocation != null && FolderLocation.IsValidPath;

        /// <summary>
        /// The path is fixed to the catalog folder: changing is refused, ChangePathTo below does
        /// nothing, and the path type cannot be switched.
        /// </summary>
        public bool CanChangePathTo(string argNewAbsoluteFileSystemPath)
        {
            return false;
        }
        public void ChangePathTo(string argNewAbsoluteFileSystemPath)
        {
            
        }

        public bool MakeAbsolute()
        {
            return false;
        }

        /// <summary>
        /// These report success without changing anything, so callers that make every collection
        /// relative are not blocked by this one.
        /// </summary>
        public bool MakeRelativeIfPossible()
        {
            // Nothing to do
            return true;
        }
        public bool MakeRelativeIfInsideDocumentFolder()
        {
            // Nothing to do
            return true;
        }

        public bool SetPathType(PathType argType)
        {
            return false;
        }

        public bool CanSetPathType(PathType argNewType)
        {
            return false;
        }

        public bool CanChangePathType()
        {
            return false;
        }

        #endregion

        #region IOnlinableProvider

        public bool IsOnline => true;

        #endregion

        #region locationBasedCollection.IReadOnlyProvider implementation

        /// <summary>
        /// The read-only state follows the owning document, which is the same check that gates the
        /// move methods below.
        /// </summary>
        public bool IsReadOnly => Document.IsReadonly;

        #endregion

        #region IMoveLocationBasedCollection

        public bool CanMoveAllImagesInside(IEnumerable<IImage> argImages)
        {
            if (Document.IsReadonly)
            {
                return false;
            }
            // A null list is rejected, but an empty list passes because All is true on an empty
            // sequence; for example, an empty selection in a writable catalog returns true.
            return argImages != null && argImages.All(CanMoveImageIntoCatalog);
        }

        private static bool CanMoveImageIntoCatalog(IImage argImg)
        {
            if (argImg == null)
            {
                return false;
            }

            // Images which are removed 
            if (argImg.HasTrashedFlag)
            {
                // Trashed images are accepted whatever their location, because MoveImagesInside
                // only clears their trashed flag instead of moving the file.
                return true;
            }
            if (IsImageNotHereAndAvailableAndItsLocationWritable(argImg))
            {
                return true;
            }
            return false;
        }

        private static bool IsImageNotHereAndAvailableAndItsLocationWritable(IImage argImage)
        {
            // The image must not already be managed by the document, its file must be available,
            // and its current location must be writable.
            return !argImage.IsDocumentManaged && argImage.IsFileAvailable && argImage.IsLocationWritable;
        }

        public bool CanMoveAnyImagesInside(IEnumerable<IImage> argImages)
        {
            // Unlike CanMoveAllImagesInside, an empty list returns false here, because Any needs
            // at least one accepted image.
            if (argImages == null || Document.IsReadonly)
            {
                return false;
            }
            return argImages.Any(CanMoveImageIntoCatalog);
        }
        public void MoveImagesInside([CanBeNull] IEnumerable<IImage> argImages, SilentModeOptions argSilentModeOptions = SilentModeOptions.None)
        {
            if (argImages == null)
            {
                return;
            }
            // A null image list returns quietly, but a missing or read-only document throws.
            if (Document?.IsReadonly ?? true)
            {
                throw new System.InvalidOperationException();
            }
            // Images which are removed 
            foreach (var img in argImages.Where(i => i.HasTrashedFlag).OfType<BriviVelImage>())
            {
                img.HasTrashedFlag = false;
            }
            // The filter runs after untrashing and enumerates argImages again, so the list must
            // give the same items on every enumeration; trashed images that are already managed
            // are excluded here.
            var images = argImages.Where(IsImageNotHereAndAvailableAndItsLocationWritable).ToArray();
            if (images.Any())
            {
                // The call runs only when at least one image qualifies, so a selection of only
                // trashed images never reaches the document's move.
                Document.MoveImages(images, "internalcatalog:\\originals\\", argSilentModeOptions, false, true);
            }
        }

        #endregion

        #region ICatalogFolderCollection

        /// <summary>
        /// The database id comes from the location captured at construction, not from a lookup at
        /// call time.
        /// </summary>
        long ICatalogFolderCollection.FolderLocationDatabaseID => FolderLocation.DatabaseId;

        /// <summary>Loads the whole content now, on the calling thread.</summary>
        public void LoadAllImagesInCollection()
        {
            // A token that is never cancelled is passed, so the fill always runs to completion on
            // the caller's thread.
            FillCollection(System.Threading.CancellationToken.None);
        }

        #endregion

        #region ICatalogFolderCollection (obsoleted)

        public bool CanPartialChangePathTo(string absoluteFileSystemPath, out IList<ICatalogReferenceFolderCollection> unresolvableCollections, bool quickCheck = true)
        {
            // Cannot partial
            unresolvableCollections = null;
            // The out list is null, not empty, so callers must check for null before using it.
            return false;
        }

        public void PartialChangePathTo(string absoluteFileSystemPath, out IList<ICatalogReferenceFolderCollection> unresolvedCollections)
        {
            // Every call throws, whatever path is given.
            throw new System.InvalidOperationException("ERROR : Unable to set path on in catalog folder collection...");
        }

        #endregion

        protected override bool CanAlignImagesTrashedState(IInternalImage argImg)
        {
            // Trashed state is aligned only for images managed by the document; null images are
            // excluded.
            return (argImg != null && argImg.IsDocumentManaged);
        }

        /// <summary>
        /// Database API to retrieve all filenames in this internal folder location collection,
        /// calls database api (more efficient)
        /// (used to find existing files to show when this is a subcollectioon of internal catalog folders)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetImageFileNamesFromDatabase()
        {
            // The file-name query is handed to the document with this collection's folder
            // location.
            return Document.GetImageFileNamesForFolderLocation(FolderLocation);
        }
    }
}
