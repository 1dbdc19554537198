/*
 * Holds the catalog's trashed images under a fixed, localized name. Images dropped into it are not
 * added directly. Instead, their images go through the document's deletion path with a handler
 * that silently chooses trash. Membership then follows each image's trashed flag through
 * AlignImageTrashedState. It persists no stacks, refuses copying variants and modifying
 * collections, and reloads its content from the database after the trash is emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class CatalogTrashCollection : FixedNameCollection, ITrashCollection, ICatalogCollection
    {
        /// <summary>
        /// Answers deletion prompts with no user interaction: it always chooses trash with all
        /// prompts silenced, and it ignores failures and catalog-reference notices.
        /// </summary>
        private class TrashImageDeletionMessageHandler : IImageDeletionMessageHandler
        {
            public ImageDeletionOptions ConfirmImagesDeletion(IReadOnlyCollection<IImage> argImages, ImageDeletionOptions argAvailableOptions, object argToken, out SilentModeOptions argSilentModeOptions)
            {
                argSilentModeOptions = SilentModeOptions.SilenceAll;
                return ImageDeletionOptions.Trash;
            }

            public void ImagesDeletionFailed(IReadOnlyCollection<IImage> argImagesThatFailed, ImageDeletionOptions argOptionUsed, object argToken)
            {
            }

            public bool ChangeSelectionBeforeConfirmationToAffectedItems => true;

            public void OnCatalogReferencedImageDeleted()
            {
            }
        }

        public CatalogTrashCollection(BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine) : base(argDocument, I18N.CATALOG_COLLECTION_TRASH, false, null, null, argStatsEngine)
        {
        }

        /// <summary>
        /// Starts from the default name and document, then applies the stored record.
        /// </summary>
        public CatalogTrashCollection(IPersistencyCollectionData argData, BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine) : this(argDocument, argStatsEngine)
        {
            SetCollectionPersistencyData(argData);
        }

        #region Clone methods

        /// <summary>
        /// An exact clone yields null. Otherwise the clone is a plain AlbumCollection with the
        /// trash's name and criteria, so it carries no trash behaviour.
        /// </summary>
        public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
        {
            if (argExactClone)
                return null;

            return new AlbumCollection(Name, (BriviVelDocument) argDestinationDocument, SearchCriteria, FiltersCriteria, ((BriviVelDocument) argDestinationDocument).SearchEngine);
        }

        #endregion

        /// <summary>
        /// Every collection type is allowed except the catalog root project type.
        /// </summary>
        public override bool CanContainCollection(Type argCollectionType)
        {
            if (CollectionTypeValidations.IsCatalogRootProjectType(argCollectionType)
            )
                return false;

            return true;
        }

        public override bool ShouldPersistStacks => false;

        #region Stacks

        /// <summary>
        /// Each stack is built from the image alone; the stored stack data and the collection
        /// properties are not used.
        /// </summary>
        protected override Stack CreateStackForImage(IInternalImage argImage, IStackDatabaseData argStackDatabaseData, ImageCollectionProperties argImageCollectionProperties)
        {
            return new Stack(this, argImage);
        }

        #endregion

        #region Variants

        public override bool CanCopyVariants => false;

        public override bool CanDropVariantsInside(IEnumerable<IVariant> argVariants)
        {
            // A null sequence is refused. An empty sequence passes, because All is true for no
            // elements.
            if (argVariants == null)
                return false;

            // Refuses the whole drop if any image is already trashed or is not a BriviVelImage;
            // the ?. makes such images give null, which fails the check.
            return argVariants.All(v => (v.Image as BriviVelImage)?.HasTrashedFlag == false);
        }

        /// <summary>
        /// Nothing is inserted here. The distinct images are sent to DeleteImages with this
        /// collection and the silent handler, and nothing happens when there is no document.
        /// </summary>
        public override void AddVariants(IEnumerable<IVariant> argVariants)
        {
            var handler = new TrashImageDeletionMessageHandler();

            Document?.DeleteImages(argVariants.Select(v => v.Image).Distinct().ToArray(), this, handler, null, false, false);
        }

        /// <summary>
        /// Adds the image when its trashed flag is set and removes it otherwise, so the collection
        /// mirrors the flag for any image it is asked about.
        /// </summary>
        public override void AlignImageTrashedState(IInternalImage img)
        {
            if (img.HasTrashedFlag)
                AddImagesCore(new[] {img});
            else
                RemoveImagesCore(new[] {img});
        }

        protected override bool CanAlignImagesTrashedState(IInternalImage argImg)
        {
            return true;
        }

        protected override void FillCollectionImpl(CancellationToken argToken)
        {
            // Reset before every fill, as in ReloadAfterEmptyingTrash.
            LoadedFromDatabase = false;

            base.FillCollectionImpl(argToken);
        }

        public override bool CanModifyCollections => false;

        #endregion

        /// <summary>
        /// Clears the in-memory content and the loaded flag, then loads synchronously with null as
        /// the second argument and no cancellation.
        /// </summary>
        public void ReloadAfterEmptyingTrash()
        {
            ClearContent();
            LoadedFromDatabase = false;

            Document.LoadContentForCollection(this, null, CancellationToken.None);
        }
    }
}
