/*
 * Base for album collections whose images arrive by import or capture rather than by the user
 * arranging collections. Images come in through AddImportedImage or AddImages and are placed by
 * the subclass's AddItem. Stacks are built as persistable stacks, and nested collections are
 * refused. A fill marks the collection as loaded from the database only when it ran to the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal abstract class AlbumCollectionBase : Collection, IImportedImageConsumerCollection
	{
		protected AlbumCollectionBase([NotNull] string argName, [NotNull] IPersistentDocument argDocument, bool argEnableTrashRestore,
			Filters.ISearchCriteria argInitialSearch,
			Filters.ISearchCriteria argInitialFilter, 
			IBriviVelDocumentSearchStatsEngine argStatsEngine,
			Guid? argUUID = null) : base(argDocument, argEnableTrashRestore, argInitialSearch, argInitialFilter, argStatsEngine, argDocument, "[Collection]", argUUID)
		{
			// An empty name is rejected as well as a null one, both with ArgumentNullException.
			if( string.IsNullOrEmpty(argName))
				throw new ArgumentNullException(nameof(argName));

			Name = argName;
		}

        protected AlbumCollectionBase(BriviVelDocument argDocument, bool argEnableTrashRestore, Filters.ISearchCriteria argInitialSearch, Filters.ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine)
            : base(argDocument, argEnableTrashRestore, argInitialSearch, argInitialFilter, argStatsEngine, argDocument, "[Collection]")
        {
        }

        /// <summary>
        /// Sealed with a protected setter, so only constructors and subclasses can rename the
        /// album.
        /// </summary>
        public sealed override string Name
		{
			protected set => base.Name = value;
            get => base.Name;
        }

		protected abstract void AddItem(BriviVelImage argImage);

		/// <summary>
		/// Only BriviVelImage instances are accepted, and other images are silently ignored.
		/// </summary>
		public void AddImportedImage([NotNull] IImage image)
		{
			var lImage = image as BriviVelImage;
			if (lImage == null)
				return;

			// Flags all of the image's data as dirty before it is added, so the whole image is
			// treated as needing to be saved.
			lImage.IsDirty |= ImageSettings.DirtyEnum.AllDataDirty;

			AddItem(lImage);

			// Only the imported and captured albums tell the catalog about new images, and the
			// call is skipped when the document is not a Catalog.
			if (this is ImportedAlbumCollection || this is CapturedAlbumCollection )
			{
				var lCatalog = this.Document as Catalog;
				lCatalog?.ImagesAddedToTheCatalog(new[] {lImage});
			}
		}

        /// <summary>Adds each image as AddItem does; images of other classes are left out.</summary>
        public override void AddImages(IEnumerable<IImage> argImages)
        {
            // Unlike AddImportedImage, this path neither marks images dirty nor notifies the
            // catalog.
            foreach (var image in argImages.OfType<BriviVelImage>())
            {
                AddItem(image);
            }
        }

        public override bool CanModifyCollections => false;

        public override bool CanContainCollection(Type argCollectionType)
        {
            return false;
        }

        protected sealed override Stack CreateStackForImage(IInternalImage argImage, [CanBeNull] IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
        {
	        return new StackPersistable(this, argImage, argStackDatabaseData, argImageCollectionProperties);
        }
        
        protected override void FillCollectionImpl(CancellationToken argCancellationToken)
        {
            base.FillCollectionImpl(argCancellationToken);

            // A cancelled fill leaves LoadedFromDatabase unchanged, so a partial load is not
            // reported as complete.
            if (argCancellationToken.IsCancellationRequested == false)
            {
                LoadedFromDatabase = true;
            }
        }
	}
}
