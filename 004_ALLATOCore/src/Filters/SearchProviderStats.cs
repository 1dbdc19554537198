/*
 * Keeps one metadata entry per filter category and turns field selections into filter changes on
 * the search provider's criteria. The entries are seeded from the full category list and filled
 * with terms from the shared terms manager, either at once or when the manager reports it has
 * initialized. ToggleFilter and UpdateSearchCriteria enable or disable the filters linked to
 * fields, keep each category's linked group in step with the criteria, and ask the provider to
 * filter again. Field events from every category are re-raised from this object. Dispose detaches
 * the handlers attached by the constructor and by the criteria setter.
 */
namespace ALLATO.Core.Filters
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using Framework;
    using Framework.Extensions;
    using Interfaces;
    using ALLATO.ModelEntities.Filters;
    using GARTARO.ResharperAnnotations;

    /// <summary>
    ///     Stats provider for a search provider result.
    /// </summary>
    public class SearchProviderStats : ISearchMetadataProvider, IDisposable
    {
        /// <summary>
        /// Replaced through SetSearchProvider. TurnOn, TurnOff and Toggle read the current criteria
        /// from this provider, not from m_filtersCriteria.
        /// </summary>
        private IPopulatableSearchProvider m_searchProvider;
        /// <summary>
        /// Backing field for FiltersCriteria. The setter keeps the PropertyChanged subscription on
        /// whichever criteria object is held here.
        /// </summary>
        private ISearchCriteria            m_filtersCriteria;

        private const int c_version = 1;

        #region ISearchMetadataProvider Impl

        /// <summary>
        ///     Fired when a field has been added.
        /// </summary>
        public event EventHandler<FilterMetadataFieldEventArgs> FieldAdded;

        /// <summary>
        ///     Fired when a field has been removed.
        /// </summary>
        public event EventHandler<FilterMetadataFieldEventArgs> FieldRemoved;

        /// <summary>
        ///     Fired when a category has been added.
        /// </summary>
        public event EventHandler<FilterMetadataCategoryEventArgs> CategoryAdded;

        /// <summary>
        ///     Fired when a category has been removed.
        /// </summary>
        public event EventHandler<FilterMetadataCategoryEventArgs> CategoryRemoved;

        #endregion ISearchMetadataProvider Impl

        /// <summary>
        /// Keyed by category type, so AddCategoryMetadata ignores a second entry for the same type
        /// and GetCategoryMetadata returns null for a type never added.
        /// </summary>
        [NotNull]
        private readonly ConcurrentDictionary<FilterCategoryType, BaseFilterCategoryMetadata> m_categoryContainer = new ();

        /// <summary>
        /// Its change event drives stats requests for categories newly added to the prioritized
        /// list.
        /// </summary>
        [NotNull]
        private readonly IPrioritizedCategoriesProvider m_prioritizedCategoriesProvider;

        /// <summary>
        /// The order matters. Categories are seeded first because both term loading and
        /// SetSearchProvider look entries up by category and silently skip any that are missing.
        /// </summary>
        public SearchProviderStats([NotNull] IPopulatableSearchProvider argSearchProvider, [NotNull] IPrioritizedCategoriesProvider argPrioritizedCategoriesProvider)
        {
            if (argSearchProvider == null)
            {
                throw new ArgumentNullException(nameof(argSearchProvider));
            }

            foreach (var category in BaseFilterCategory.AllCategories)
            {
                var searchResult = new BaseFilterCategoryMetadata(category);
                AddCategoryMetadata(searchResult);
            }

            // If the manager is not ready yet, loading is deferred to its Initialized event.
            // LoadMetadataTerms unsubscribes itself, so it runs at most once per instance.
            if (MetadataTermsManager.Instance.IsInitialized)
            {
                LoadMetadataTerms();
            }
            else
            {
                MetadataTermsManager.Instance.Initialized += LoadMetadataTerms;
            }

            // Assigning the provider also sets FiltersCriteria. That links the criteria's existing
            // groups to fields and subscribes to PropertyChanged.
            SetSearchProvider(argSearchProvider);

            MetadataTermsManager.Instance.MetadataTermAdded += OnMetadataTermAdded;
            MetadataTermsManager.Instance.MetadataTermRemoved += OnMetadataTermRemoved;

            m_prioritizedCategoriesProvider = argPrioritizedCategoriesProvider;
            m_prioritizedCategoriesProvider.PrioritizedCategoriesChanged += PrioritizedCategoriesOnCollectionChanged;
        }

        /// <summary>
        /// Copies the manager's current terms into each category that accepts terms. It skips a
        /// category that is not allowed terms or has a null term list. The final unsubscribe is
        /// harmless when the method was called directly.
        /// </summary>
        private void LoadMetadataTerms()
        {
            foreach (var category in BaseFilterCategory.AllCategories)
            {
                if (!BaseFilters.FilterDefinitionMethods.CanAddTermsToCategory(category))
                {
                    continue;
                }

                var list = MetadataTermsManager.Instance.GetTerms(category);
                if(list == null) { continue; }
                
                var searchResult = GetCategoryMetadata(category);
                foreach (var meta in list)
                {
                    searchResult.AddMetadataTerm(meta);
                }
            }
            MetadataTermsManager.Instance.Initialized -= LoadMetadataTerms;
        }

        /// <summary>
        /// A term for a category with no entry creates that entry first, which raises
        /// CategoryAdded, so the term is not dropped.
        /// </summary>
        private void OnMetadataTermAdded(FilterCategoryType argCategory, string argCondition)
        {
            var categoryMetadata = GetCategoryMetadata(argCategory);
            if (categoryMetadata == null)
            {
                categoryMetadata = new BaseFilterCategoryMetadata(argCategory);
                AddCategoryMetadata(categoryMetadata);
            }

            categoryMetadata.AddMetadataTerm(argCondition);
        }

        /// <summary>
        /// Removing a term from an unknown category is ignored.
        /// </summary>
        private void OnMetadataTermRemoved(FilterCategoryType argCategory, string argCondition)
        {
            var searchResult = GetCategoryMetadata(argCategory);
            searchResult?.RemoveTerm(argCondition);
        }

        /// <summary>
        /// A null argument fails with a NullReferenceException when its FiltersCriteria is read.
        /// </summary>
        public void SetSearchProvider([NotNull] IPopulatableSearchProvider argNewSearchProvider)
        {
            m_searchProvider = argNewSearchProvider;
            FiltersCriteria  = m_searchProvider.FiltersCriteria;
        }

        /// <summary>
        /// The setter unsubscribes from the old criteria before storing the new one. Assigning the
        /// same object again therefore still leaves exactly one PropertyChanged subscription.
        /// </summary>
        private ISearchCriteria FiltersCriteria
        {
            get
            {
                return m_filtersCriteria;
            }
            set
            {
                if (m_filtersCriteria != null)
                {
                    m_filtersCriteria.PropertyChanged -= FiltersCriteria_PropertyChanged;
                }

                m_filtersCriteria = value;
                // Null is accepted here. The linking helper returns early, and no subscription is
                // made.
                SetLinkedFiltersFromCollectionFilterCriteria(m_filtersCriteria);

                if (m_filtersCriteria != null)
                {
                    m_filtersCriteria.PropertyChanged += FiltersCriteria_PropertyChanged;
                }
            }
        }

        [NotNull]
        public IEnumerable<FilterCategoryType> PrioritizedCategories
        {
            get
            {
                return m_prioritizedCategoriesProvider.PrioritizedCategories;
            }
        }

        /// <summary>
        /// Only Add does work: it requests stats from the provider for each newly prioritized
        /// category, and discards the call's result. Remove, Replace, Move and Reset are ignored.
        /// An action value outside these five throws.
        /// </summary>
        private void PrioritizedCategoriesOnCollectionChanged(object argSender, NotifyCollectionChangedEventArgs argNotifyCollectionChangedEventArgs)
        {
            if (argNotifyCollectionChangedEventArgs == null || m_searchProvider == null)
            {
                return;
            }

            switch (argNotifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (argNotifyCollectionChangedEventArgs.NewItems == null)
                    {
                        break;
                    }

                    // LINQ Cast throws InvalidCastException if an added item is not a
                    // FilterCategoryType.
                    foreach (var filterType in argNotifyCollectionChangedEventArgs.NewItems.Cast<FilterCategoryType>())
                    {
                        m_searchProvider.GetStatsForCategoryAsync(filterType);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reacts only to the "SearchCriteriaCleared" notification and ignores every other property
        /// name. TurnOff does not call Filter, so clearing does not start a new filtering pass from
        /// here.
        /// </summary>
        private void FiltersCriteria_PropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
        {
            if (argEventArgs.PropertyName == "SearchCriteriaCleared")
            {
                // Turn all stats off
                foreach (var metadataKvp in m_categoryContainer)
                {
                    // The fields are copied to a list because TurnOffField can remove a field from
                    // this same category while the loop runs.
                    TurnOff(metadataKvp.Value.FlatListFields.ToList());
                }
            }
        }

        /// <summary>
        /// Finds the field by value inside the category. If the category or the value is unknown,
        /// it logs through LogLineAndDebugFail and changes nothing.
        /// </summary>
        public void ToggleFilter(FilterCategoryType argCategory, object argValue)
        {
            var categoryData = GetCategoryMetadata(argCategory);

            // Since we only get the filter category, we need to compare by the Value.
            if (categoryData != null)
            {
                var selectedItem = categoryData.GetFieldMetadata(argValue);
                if (selectedItem != null)
                {
                    Toggle(selectedItem);
                }
                else
                {
                    // Trace!
                    Log.LogLineAndDebugFail(Log.TraceLevel.ERROR, Log.TraceTag.CORE_FILTERS, $"WARNING: While trying to toggle a filter, we could not find the given category: {argCategory}, value: {argValue}");
                }
            }
            else
            {
                // Trace!
                Log.LogLineAndDebugFail(Log.TraceLevel.ERROR, Log.TraceTag.CORE_FILTERS, $"WARNING: While trying to toggle a filter, we could not find the given category: {argCategory}");
            }
        }

        /// <summary>
        /// Each group of the criteria is offered to SetLinkedFilter. Groups without a single
        /// category are skipped there.
        /// </summary>
        private void SetLinkedFiltersFromCollectionFilterCriteria(ISearchCriteria argFiltersCriteria)
        {
            if (argFiltersCriteria == null) { return; }

            var filterGroups = argFiltersCriteria.GetGroups();
            foreach (var fg in filterGroups)
            {
                SetLinkedFilter(fg);
            }
        }

        /// <summary>
        /// A group is linked only when all its filters share exactly one category. For example, two
        /// filters on the same category give one distinct category, so the group is linked. A group
        /// mixing two categories, or an empty group, gives a count other than 1 and stays unlinked.
        /// </summary>
        private void SetLinkedFilter(BaseGroupFilter argFg)
        {
            if (argFg == null) return;

            var categories = argFg.GetDistinctCategories().ToList();
            if (categories.Count == 1)
            {
                var key = categories.First();
                GetCategoryMetadata(key)?.SetLinkedFilterForField(argFg);
            }
        }

        public int CategoryCount
        {
            get
            {
                return m_categoryContainer.Count;
            }
        }

        /// <summary>
        /// Duplicate category types are ignored. Field handlers are attached, and CategoryAdded
        /// raised, only when an entry is actually new.
        /// </summary>
        private void AddCategoryMetadata([NotNull] BaseFilterCategoryMetadata argItem)
        {
            if (!m_categoryContainer.ContainsKey(argItem.CategoryType))
            {
                argItem.FieldAdded += item_FieldAdded;
                argItem.FieldRemoved += item_FieldRemoved;
                m_categoryContainer.TryAdd(argItem.CategoryType, argItem);
                CategoryAdded.RaiseEvent(this, new FilterMetadataCategoryEventArgs(argItem.CategoryType));
            }
        }

        /// <summary>
        /// Field events are forwarded with this object as sender, so subscribers need to listen
        /// only here rather than on every category.
        /// </summary>
        private void item_FieldRemoved(object argSender, FilterMetadataFieldEventArgs argEventArgs)
        {
            FieldRemoved.RaiseEvent(this, argEventArgs);
        }

        private void item_FieldAdded(object argSender, FilterMetadataFieldEventArgs argEventArgs)
        {
            FieldAdded.RaiseEvent(this, argEventArgs);
        }

        /// <summary>
        /// Mirror of AddCategoryMetadata: it detaches the field handlers and raises CategoryRemoved
        /// only if the type is present.
        /// </summary>
        private void RemoveCategoryMetadata([NotNull] BaseFilterCategoryMetadata argItem)
        {
            if (m_categoryContainer.ContainsKey(argItem.CategoryType))
            {
                argItem.FieldAdded   -= item_FieldAdded;
                argItem.FieldRemoved -= item_FieldRemoved;
                m_categoryContainer.TryRemove(argItem.CategoryType, out var _);
                CategoryRemoved.RaiseEvent(this, new FilterMetadataCategoryEventArgs(argItem.CategoryType));
            }
        }

        /// <summary>
        /// Returns null for a type not in the container. Callers such as ToggleFilter and
        /// SetLinkedFilter rely on that null.
        /// </summary>
        [CanBeNull]
        public BaseFilterCategoryMetadata GetCategoryMetadata(FilterCategoryType argCategory)
        {
            if (m_categoryContainer.ContainsKey(argCategory))
            {
                return m_categoryContainer[argCategory];
            }

            return null;
        }

        public IEnumerable<BaseFilterCategoryMetadata> Categories
        {
            get { return m_categoryContainer.Values; }
        }

        public bool IsComplete { get; set; }

        /// <summary>
        /// Returns true if at least one field was turned on. TurnOnField always returns true, so
        /// the result is true whenever the list holds a non-null field and the provider has
        /// criteria. It is false for a null or empty list, or for missing criteria.
        /// </summary>
        private bool TurnOn(IReadOnlyCollection<BaseFilterFieldMetadata> argFields)
        {
            // Don't want to remove/add all categories
            if (argFields == null || !argFields.Any())
            {
                return false;
            }
            var search = m_searchProvider?.FiltersCriteria;
            if (search == null) { return false; }
            bool retVal = false;
            foreach (var field in argFields.Where(f => f != null))
            {
                retVal |= TurnOnField(field, search);
            }

            return retVal;
        }

        /// <summary>
        /// Adds the field's linked filter to the category's linked group unless it is already
        /// there. It then adds the filter to the criteria if absent and enables it. It reports true
        /// even when nothing was newly added.
        /// </summary>
        private static bool TurnOnField([NotNull] BaseFilterFieldMetadata argField,
                                        [NotNull] ISearchCriteria          argSearch)
        {
            var category    = argField.CategoryMetadata;
            var newFilter   = argField.GetLinkedFilter();
            var linkedGroup = category.GetLinkedGroupFilter();
            if (!linkedGroup.GetFilters().Contains(newFilter))
            {
                linkedGroup.AddFilter(newFilter);
            }

            argSearch.AddFilterIfDoesNotExist(newFilter);
            newFilter.Enabled = true;
            return true;
        }

        /// <summary>
        /// Unlike TurnOn, the result is true only if the criteria actually removed at least one
        /// filter.
        /// </summary>
        private bool TurnOff(IReadOnlyCollection<BaseFilterFieldMetadata> argFields)
        {
            if (argFields == null || !argFields.Any())
            {
                return false;
            }
            var search = m_searchProvider?.FiltersCriteria;
            if (search == null) { return false; }
            
            bool retVal = false;
            foreach (var field in argFields.Where(f => f != null))
            {
                retVal |= TurnOffField(field, search);
            }

            return retVal;
        }

        /// <summary>
        /// Disables the filter, removes it from the criteria, and uses that removal result as the
        /// return value. It then removes the filter from the linked group and drops the group from
        /// the criteria once the group is empty. A field with Count 0, CountWithChildren 0 and
        /// IsRemovable set is also removed from its category.
        /// </summary>
        private static bool TurnOffField([NotNull] BaseFilterFieldMetadata argField,
                                         [NotNull] ISearchCriteria          argFiltersCriteria)
        {
            var category    = argField.CategoryMetadata;
            var newFilter   = argField.GetLinkedFilter();
            newFilter.Enabled = false;
            var removed     = argFiltersCriteria.RemoveFilter(newFilter);
            var linkedGroup = category.GetLinkedGroupFilter();
            linkedGroup.RemoveFilter(newFilter);
            if (linkedGroup.Count == 0)
            {
                argFiltersCriteria.RemoveGroup(linkedGroup);
            }

            // If this is a category that can be removed...
            if (argField.Count == 0 && argField.CountWithChildren == 0 && argField.IsRemovable)
            {
                category.RemoveField(argField);
            }

            return removed;
        }

        /// <summary>
        /// The field's Toggle returns its linked group. An empty group is removed from the
        /// criteria, and a non-empty one is added. Filter then runs without setting
        /// FilteringChangedFlag, unlike UpdateSearchCriteria.
        /// </summary>
        private void Toggle([NotNull] BaseFilterFieldMetadata argField)
        {
            var search = m_searchProvider?.FiltersCriteria;
            if (search == null) { return; }
            
            var linkedFilter = argField.Toggle();
            if (linkedFilter.Count == 0)
                search.RemoveGroup(linkedFilter);

            if (linkedFilter.Count > 0)
            {
                search.AddGroup(linkedFilter);
            }

            m_searchProvider.Filter();
        }

        /// <summary>
        /// Off fields are processed before on fields, so a field in both lists ends up enabled.
        /// Example: off=[A] whose filter is in the criteria, on=[B]. Then removed=true and
        /// added=true, so the flag is set and Filter runs. If neither list changes anything, no
        /// filtering happens.
        /// </summary>
        public void UpdateSearchCriteria([NotNull] IReadOnlyList<BaseFilterFieldMetadata> argOnFields, [NotNull] IReadOnlyList<BaseFilterFieldMetadata> argOffFields)
        {
            if(m_searchProvider == null) { return; }
            var removed = TurnOff(argOffFields);
            var added   = TurnOn(argOnFields);

            if (removed || added)
            {
                m_searchProvider.FilteringChangedFlag = true;
                m_searchProvider.Filter();
            }
        }

        public override bool Equals(object argObject)
        {
            return Equals(argObject as SearchProviderStats);
        }

        /// <value>see <seealso cref="object" /></value>
        public bool Equals(SearchProviderStats argStats)
        {
            if (argStats == null)
                return false;

            if (ReferenceEquals(this, argStats))
            {
                return true;
            }

            if (!ReferenceEquals(m_searchProvider, argStats.m_searchProvider))
            {
                return false;
            }

            if (CategoryCount != argStats.CategoryCount)
            {
                return false;
            }

            if (argStats.m_categoryContainer.Keys.Except(m_categoryContainer.Keys).Count() != 0)
            {
                return false;
            }

            foreach (var metadataKvp in m_categoryContainer)
            {
                // The key checks above ensure this lookup finds an entry for every key of this
                // container.
                argStats.m_categoryContainer.TryGetValue(metadataKvp.Key, out var containerTemp);
                if (!metadataKvp.Value.Equals(containerTemp))
                {
                    return false;
                }
            }

            return true;
        }

        /// <value>see <seealso cref="object" /></value>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Detaches from the prioritized provider, the current criteria and the terms manager, then
        /// from each category's field events. It then empties the container, so CategoryCount
        /// becomes 0. No CategoryRemoved events are raised for the cleared entries.
        /// </summary>
        public void Dispose()
        {
            m_prioritizedCategoriesProvider.PrioritizedCategoriesChanged -= PrioritizedCategoriesOnCollectionChanged;
            
            if (m_filtersCriteria != null)
            {
                m_filtersCriteria.PropertyChanged -= FiltersCriteria_PropertyChanged;
            }
            
            MetadataTermsManager.Instance.MetadataTermAdded   -= OnMetadataTermAdded;
            MetadataTermsManager.Instance.MetadataTermRemoved -= OnMetadataTermRemoved;

            foreach (var kvp in m_categoryContainer)
            {
                if (kvp.Value != null)
                {
                    kvp.Value.FieldAdded   -= item_FieldAdded;
                    kvp.Value.FieldRemoved -= item_FieldRemoved;
                }
            }

            m_categoryContainer.Clear();
        }
    }
}
