/*
 * Maintains a catalog smart collection: its content is the project's images that pass the smart
 * criteria. A fill request sets a flag under a lock. A project change outside of loading clears
 * the content and, while that flag is set, cancels the running refresh and schedules a new fill on
 * the document with a fresh token. Before the base fill runs, held images that the database no
 * longer links to the project are removed. Loaded images and added images are kept only when the
 * smart filter passes at least one variant, or when the image has no variants at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class CatalogSmartCollection : SmartCollectionBase, ICatalogSmartCollection
    {
        /// <summary>
        /// Guards the filling flag and the token source, which fill requests, fill cancellation and
        /// project changes all read or replace.
        /// </summary>
        private readonly object mCollectionFillLock = new object();
        /// <summary>
        /// Set by a fill request and cleared by cancellation. AutoPopulate reschedules only while
        /// it is true.
        /// </summary>
        private bool mIsFillingCollection;
        /// <summary>
        /// Token source owned by this collection for the fill that AutoPopulate schedules. It is
        /// cancelled, disposed and set to null whenever it is replaced or the fill is cancelled.
        /// </summary>
        private CancellationTokenSource mSmartCollectionRefreshCancellationTokenSource;
        /// <summary>
        /// Handle returned by the document when the last fill was scheduled.
        /// </summary>
        private IAsyncResult mOwnCollectionFillingTask;

        public CatalogSmartCollection(IPersistencyCollectionData argData, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine) : base(argData, argDocument, argStatsEngine)
        {
        }

        public CatalogSmartCollection(string argName, ISearchCriteria smartChriteria, IPersistentDocument argDocument, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine) : base(argName, smartChriteria, argDocument, argInitialSearch, argInitialFilter, argStatsEngine)
        {
        }

        /// <summary>
        /// Copies the name, the smart criteria, and the search and filter criteria into the
        /// destination. The exact-clone flag is not used, and the destination must be a
        /// BriviVelDocument.
        /// </summary>
        public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
        {
            return new CatalogSmartCollection(Name, SmartCriteria, (BriviVelDocument) argDestinationDocument, SearchCriteria, FiltersCriteria, ((BriviVelDocument) argDestinationDocument).SearchEngine);
        }

        #region Own logic for Smart Collections

        protected override void CollectionFillRequested()
        {
            base.CollectionFillRequested();

            lock (mCollectionFillLock)
            {
                mIsFillingCollection = true;
            }
        }

        /// <summary>
        /// Cancel comes before Dispose because cancelling a disposed CancellationTokenSource throws
        /// ObjectDisposedException. Setting the field to null stops AutoPopulate from touching the
        /// disposed source.
        /// </summary>
        protected override void CollectionFillCancelling()
        {
            base.CollectionFillCancelling();

            lock (mCollectionFillLock)
            {
                if (mSmartCollectionRefreshCancellationTokenSource != null)
                {
                    mSmartCollectionRefreshCancellationTokenSource.Cancel();
                    mSmartCollectionRefreshCancellationTokenSource.Dispose();
                    mSmartCollectionRefreshCancellationTokenSource = null;
                }

                mIsFillingCollection = false;
            }
        }

        /// <summary>
        /// Accepts every loaded image here; the real filtering happens in InsertLoadedImage.
        /// </summary>
        public override bool CanInsertLoadedImage(IPersistencyImage argImage)
        {
            return true;
        }

        protected override void FillCollectionImpl(CancellationToken argToken)
        {
            // Ids of the images the database links to this collection's project. Any held image
            // whose id is missing from that set is removed before the base fill, so it does not
            // survive the refresh.
            var imgIds = PersistentDocument.GetImagesIdsForProjectCollection(Project.DatabaseID);

            foreach (var img in GetAllImages())
            {
                if (!imgIds.Contains(img.DataBaseId))
                    RemoveImagesCore(new IInternalImage[] {img as BriviVelImage});
            }

            base.FillCollectionImpl(argToken);
        }

        /// <summary>
        /// Outside of loading, the content is cleared and a refill is attempted before the base
        /// handler runs. While loading from source, only the base handler runs.
        /// </summary>
        protected override void OnProjectChanged(bool argIsLoadingFromSource)
        {
            if (!argIsLoadingFromSource)
            {
                ClearContent();
                AutoPopulate();
            }

            base.OnProjectChanged(argIsLoadingFromSource);
        }

        /// <summary>
        /// Cancels the previous fill's token source before creating a new one, so two fills never
        /// share a token. If there is no project, the old fill is still cancelled but nothing new
        /// is scheduled.
        /// </summary>
        private void AutoPopulate()
        {
            lock (mCollectionFillLock)
            {
                if (mIsFillingCollection)
                {
                    if (mSmartCollectionRefreshCancellationTokenSource != null)
                    {
                        mSmartCollectionRefreshCancellationTokenSource.Cancel();
                        mSmartCollectionRefreshCancellationTokenSource.Dispose();
                        mSmartCollectionRefreshCancellationTokenSource = null;
                    }

                    if (Project != null)
                    {
                        mSmartCollectionRefreshCancellationTokenSource = new CancellationTokenSource();
                        mOwnCollectionFillingTask = Document.ScheduleCollectionFill(this, mSmartCollectionRefreshCancellationTokenSource.Token);
                    }
                }
            }
        }

        public override void InsertLoadedImage(IPersistencyImage argImage, IStackDatabaseData argStackData, ImageCollectionProperties argImageCollectionProperties)
        {
            // The filter is given the whole image. For example, an image with three variants of
            // which one matches is inserted and reports one added variant. An image with three
            // variants and no match is skipped entirely.
            var newVariantsToBeAdded = FilterForSmartCollection(new[] {argImage as BriviVelImage});

            if (newVariantsToBeAdded.Any()
                || argImage.Variants.Any() == false) //Ignore this check if there are no variants in this image. Still needed for adding empty albums smart albums to other smart albums
            {
                base.InsertLoadedImage(argImage, argStackData, argImageCollectionProperties);
                foreach (var v in newVariantsToBeAdded)
                {
                    OnVariantAdded(v, HowVariantWasAddedEnum.LoadedFromPersistence);
                }
            }
        }

        public override void AddVariants(IEnumerable<IVariant> argVariants)
        {
            // Distinct makes an image with several passed variants get tested and added only once.
            // Because the filter sees the whole image, the passed variants do not limit which
            // variants are reported. They are reported as LoadedFromPersistence.
            var images = argVariants.Select(v => v.Image).Distinct();
            foreach (var img in images)
            {
                var newVariantsToBeAdded = FilterForSmartCollection(new[] {img as BriviVelImage});

                if (newVariantsToBeAdded.Any()
                    || img.Variants.Any() == false) //Ignore this check if there are no variants in this image. Still needed for adding empty albums smart albums to other smart albums
                {
                    AddImageCore(img as IInternalImage, false);
                    foreach (var v in newVariantsToBeAdded)
                    {
                        OnVariantAdded(v, HowVariantWasAddedEnum.LoadedFromPersistence);
                    }
                }
            }
        }

        #endregion
    }
}
