/*
 * Wraps a fixed, pre-ordered sequence of variants as a read-only variants collection bound to a
 * document. The constructor counts the sequence once, copies it into an observable set, creates an
 * empty stack collection and a selection whose current item starts at the first variant. The
 * members that add, remove, search or filter either return false or throw NotSupportedException,
 * and the query members hand back the same sequence unfiltered. A "Current" change on the
 * selection is re-raised as a "PrimaryVariant" change, and disposal unhooks and disposes the
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class SimpleCollection : Disposable,
                                             ISimpleCollection,
                                             INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the caller's sequence as given; the query methods below return this same
        /// reference.
        /// </summary>
        private readonly IEnumerable<IVariant> m_variants;

        public bool Loaded { get; } = true;

        public SimpleCollection(IBriviVelDocument argDocument, IEnumerable<IVariant> argOrderedListOfVariants, string argName)
            : base()
        {
            Document = argDocument;
            m_variants = argOrderedListOfVariants;
            // Count() enumerates the sequence here, and because FilteredVariantCount has no setter
            // the number stays fixed even if the source sequence later yields a different count.
            FilteredVariantCount = m_variants.Count();
            Name = argName;

            // The ObservableCollection constructor copies the items, so this set reflects the
            // sequence as it was at construction.
            UnorderedFilteredVariantsSet = new System.Collections.ObjectModel.ObservableCollection<IVariant>(m_variants);
            FilteredStacks = new CollectionBase<IImagesStack>(argDocument.UndoManager);

            SelectedVariants = new Core.SelectedVariantCollection(this, argDocument.UndoManager);
            // Enumerates the sequence again; with an empty sequence FirstOrDefault gives null and
            // the selection starts with no current variant.
            SelectedVariants.Current = argOrderedListOfVariants.FirstOrDefault();
            // Unsubscribed in ReleaseManagedResources before the selection is disposed.
            SelectedVariants.PropertyChanged += SelectedVariantsOnPropertyChanged;
        }

        public IBriviVelDocument Document { get; }

        public IEnumerable<IImage> Images { get; }

        #region ICatalogContents Members

        public bool CanModifyContents { get; }

        public bool CanReceiveDroppedExternalImageFiles { get; }

        public bool CanAddVariants(IEnumerable<IVariant> argVariants)
        {
            return false;
        }

        public bool CanDropVariantsInside(IEnumerable<IVariant> argVariants)
        {
            return false;
        }

        public bool CanRemoveVariants(IEnumerable<IVariant> argVariants)
        {
            return false;
        }

        public void AddVariants(IEnumerable<IVariant> argVariants)
        {
            throw new NotSupportedException();
        }

        public void RemoveVariants(IEnumerable<IVariant> argVariants)
        {
            throw new NotSupportedException();
        }

        public bool CanCopyVariants => false;
        public bool CanDragVariantsOutside => false;

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ISearchProvider Members

        public ISearchCriteria SearchCriteria { get; }

        public ISearchCriteria FiltersCriteria { get; }

        public ISearchCriteria SmartCriteria { get; }

        public bool IsFiltered { get; }

        public void Filter()
        {
            throw new NotSupportedException();
        }

        public void Search(ISearchCriteria argSearch)
        {
            throw new NotSupportedException();
        }

        public void ResetSearch()
        {
            throw new NotSupportedException();
        }

        public void ToggleFilter(FilterCategoryType argCategory, object argValue)
        {
            throw new NotSupportedException();
        }

        public bool CanSaveSearchStat()
        {
            return false;
        }

        public SearchProviderStats SearchStats { get; set; }

        public void GetStatsForCategoryAsync(FilterCategoryType argCategoryType)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IVariantsCollection Members

        public string Name { get; }

        public bool IsLoading { get; }

        public Core.SelectedVariantCollection SelectedVariants { get; }

        /// <summary>
        /// Reads and writes go straight to the selection; a set raises PrimaryVariant only through
        /// SelectedVariantsOnPropertyChanged, whenever the selection reports "Current".
        /// </summary>
        public IVariant PrimaryVariant
        {
            get => SelectedVariants.Current;
            set => SelectedVariants.Current = value;
        }

        public long FilteredVariantCount { get; }

        public IP1ReadOnlyObservableCollection<IImagesStack> FilteredStacks { get; }

        public bool IsVariantFilteredOut(IVariant argVariant)
        {
            return false;
        }

        public void InsertNewStackAfterOrBeforeSelected(IImagesStack argNewStack, IImagesStack argDestinationStack, bool argInsertBeforeSelected = false, Action argCallback = null)
        {
            throw new NotSupportedException();
        }

        public bool IsVariantVisible(IVariant argVariant)
        {
            // Delegates to the static visibility test on Collection, passing this collection as
            // the context.
            return Collection.IsVariantVisible(argVariant, this);
        }

        /// <summary>
        /// Nothing is ever filtered out here (IsVariantFilteredOut returns false), so the filtered
        /// view is the whole sequence.
        /// </summary>
        public IEnumerable<IVariant> GetAllFilteredVariants()
        {
            return m_variants;
        }

        public IEnumerable<IVariant> GetAllFilteredAndVisibleVariants()
        {
            // Same reference as GetAllFilteredAndVisibleVariants' counterpart above; no visibility
            // check is applied.
            return m_variants;
        }

        public IReadOnlyList<IVariant> GetAllVariants()
        {
            throw new NotSupportedException();
        }

        public INotifyCollectionChanged UnorderedFilteredVariantsSet { get; }

        #endregion

        #region Private Members

        public event EventHandler<PropertyChangedEventArgsAndStack> StackPropertyChangedEvent;

        public event EventHandler<NotifyCollectionChangedEventArgs> VariantsInCollectionChanged;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "This is a standard PropertyChanged helper")]
        private void OnPropertyChanged(PropertyChangedEventArgs argE)
        {
            PropertyChanged?.Invoke(this, argE);
        }

        private void SelectedVariantsOnPropertyChanged(object argSender, PropertyChangedEventArgs argE)
        {
            // Only "Current" maps to a property of this class; other selection changes are not
            // forwarded.
            if (argE.PropertyName == "Current")
            {
                OnPropertyChanged(new PropertyChangedEventArgs("PrimaryVariant"));
            }
        }

        /// <summary>
        /// Unhooks before disposing the selection so a change raised during disposal does not reach
        /// this object, then lets the base class release its own resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            SelectedVariants.PropertyChanged -= SelectedVariantsOnPropertyChanged;
            SelectedVariants.Dispose();
            base.ReleaseManagedResources();
        }
        #endregion
    }
}
