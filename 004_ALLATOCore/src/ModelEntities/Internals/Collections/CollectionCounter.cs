/*
 * Keeps stack, image and variant counts for a collection, each in a private Counter that reports
 * either a real running total or a predicted total adjusted by later adds and removes. All three
 * counters read the shared UsePredictedCounts flag through a delegate, so switching it changes
 * which number every TotalNumber property returns. Adds, removes and accepted predictions raise a
 * property-change event on behalf of the owning collection through the callback given to the
 * constructor. SyncAllCounters overwrites the real totals with counts walked from the stacks, and
 * CallMeWhenDatabaseLoadedChanged ends prediction once loading finishes.
 */
using System;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Helper class for collections.
    /// It handles predicted counts for the UI to get fast responses
    /// but also then the totally counted numbers for in case predictions has to be discarded.
    /// It also allows changes after prediction (meaning the predicted counts remains static).
    /// </summary>
    internal class CollectionCounter : ALLATO.Framework.Disposable
    {
        [NotNull]
        private Counter m_variantsCount;

        [NotNull]
        private Counter m_imagesCount;
        
        [NotNull]
        private Counter m_stacksCount;
        
        /// <summary>
        /// Always the real running total, whatever the prediction flag says.
        /// </summary>
        public long TotalNumberOfVariantsNoPrediction => m_variantsCount.TotalNumberNoPrediction;

        public long TotalNumberOfStacks => m_stacksCount.TotalNumber; 
        
        public long TotalNumberOfImages => m_imagesCount.TotalNumber; 
        
        public long TotalNumberOfVariants => m_variantsCount.TotalNumber; 
        
        /// <summary>
        /// Returns false and leaves the count unchanged when prediction is off or the number is
        /// negative.
        /// </summary>
        public bool SetPredictedTotalNumberOfStacks(long argNumber) => m_stacksCount.SetPredictedTotalNumber(argNumber);
        
        public bool SetPredictedTotalNumberOfImages(long argNumber) => m_imagesCount.SetPredictedTotalNumber(argNumber);
        
        public bool SetPredictedTotalNumberOfVariants(long argNumber) => m_variantsCount.SetPredictedTotalNumber(argNumber);

        /// <summary>
        /// Read by all three counters on every TotalNumber get; it defaults to false, so counts are
        /// real until a caller turns prediction on.
        /// </summary>
        internal bool UsePredictedCounts { get; set; }

        /// <summary>
        /// Each counter's callback passes the matching public property name, so listeners of the
        /// collection see TotalNumberOfVariants, TotalNumberOfImages or TotalNumberOfStacks change.
        /// </summary>
        internal CollectionCounter([NotNull] Action<string> argRaiseEventOnBehalfOfCollection)
        {
            m_variantsCount = new Counter(
                () => UsePredictedCounts,
                () => argRaiseEventOnBehalfOfCollection(nameof(TotalNumberOfVariants)));

            m_imagesCount = new Counter(
                () => UsePredictedCounts,
                () => argRaiseEventOnBehalfOfCollection(nameof(TotalNumberOfImages)));

            m_stacksCount = new Counter(
                () => UsePredictedCounts,
                () => argRaiseEventOnBehalfOfCollection(nameof(TotalNumberOfStacks)));
        }
        
        internal void CallMeWhenDatabaseLoadedChanged(bool argLoaded)
        {
            // Only true switches prediction off; false leaves the flag as it is.
            if (argLoaded) // Finally, turn of the predicted mode.
            {
                UsePredictedCounts = false;
            }
        }

        private class Counter
        {
            [NotNull]
            private Func<bool> UsePredictedCounts;

            [NotNull]
            private Action RaiseEvent;

            private long m_predictedNumber;
            private long m_totalNumber; // The real numbers

            /// <summary>
            /// Injected adds and removals since the last Sync; they shift the predicted number so
            /// it keeps up with changes made after the prediction.
            /// </summary>
            private long m_injectedCountSinceLastFullCount;
            private long m_removedSinceLastFullCount;

            public Counter([NotNull] Func<bool> argUsePredictedCounts, [NotNull] Action argRaiseEvent)
            {
                UsePredictedCounts = argUsePredictedCounts;
                RaiseEvent = argRaiseEvent;
            }

            public long TotalNumber
            {
                get
                {
                    // Example: predicted 100, with 3 injected adds and 1 removal since the last
                    // Sync, gives 102; adds without the injected flag do not move this figure.
                    if (UsePredictedCounts())
                        return m_predictedNumber + m_injectedCountSinceLastFullCount - m_removedSinceLastFullCount;

                    return m_totalNumber;
                }
            }
            
            public long TotalNumberNoPrediction => m_totalNumber;

            public bool SetPredictedTotalNumber(long argPredictedCount)
            {
                if (!UsePredictedCounts())
                    return false;

                if (argPredictedCount < 0)
                    return false;

                m_predictedNumber = argPredictedCount;
                RaiseEvent();
                return true;
            }

            internal void RemoveItem()
            {
                // Every removal counts against the prediction, but only injected adds count toward
                // it (see AddItem).
                m_removedSinceLastFullCount++;
                m_totalNumber--;
                RaiseEvent();
            }

            internal void AddItem(bool argInjected)
            {
                if (argInjected)
                    m_injectedCountSinceLastFullCount++;
                m_totalNumber++;
                RaiseEvent();
            }

            internal void Sync(int argTotalNumber)
            {
                // Folds the pending adjustments into the prediction before clearing them, so
                // predicted 100 with 3 injected and 1 removed becomes 102 and stays 102; the real
                // total is overwritten and no event is raised.
                m_predictedNumber += m_injectedCountSinceLastFullCount - m_removedSinceLastFullCount;
                m_injectedCountSinceLastFullCount = 0;
                m_removedSinceLastFullCount = 0;
                m_totalNumber = argTotalNumber;
            }
        }

        internal void AddItem(Collection.ItemType argType, bool argInjected)
        {
            switch (argType)
            {
                case Collection.ItemType.Stack:
                    m_stacksCount.AddItem(argInjected);
                    break;

                case Collection.ItemType.Image:
                    m_imagesCount.AddItem(argInjected);
                    break;

                case Collection.ItemType.Variant:
                    m_variantsCount.AddItem(argInjected);
                    break;

                default:
                    // Unknown item types throw instead of being ignored.
                    throw new ArgumentOutOfRangeException();
            }
        }

        internal void RemoveItem(Collection.ItemType argType)
        {
            switch (argType)
            {
                case Collection.ItemType.Stack:
                    m_stacksCount.RemoveItem();
                    break;

                case Collection.ItemType.Image:
                    m_imagesCount.RemoveItem();
                    break;

                case Collection.ItemType.Variant:
                    m_variantsCount.RemoveItem();
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(argType));
            }
        }

        /// <summary>
        /// Needs non-null stacks; the image total sums each stack's Images and the variant total
        /// sums each image's Variants, so this walks every image in the collection.
        /// </summary>
        internal void SyncAllCounters([NotNull] ALLATO.Framework.Collections.IP1ReadOnlyObservableCollection<Stack> argStacks)
        {
            m_stacksCount.Sync(argStacks.Count);
            m_imagesCount.Sync(argStacks.Sum(s => s.Images.Count));
            m_variantsCount.Sync(argStacks.Sum(s => s.Images.Sum(im => im.Variants.Count)));
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
        }
    }
}
