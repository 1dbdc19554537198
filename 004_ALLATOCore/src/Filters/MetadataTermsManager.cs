#region Using Directives

using ALLATO.Core.Filters.BaseFilters;
using GARTARO.ResharperAnnotations;
#endregion

namespace ALLATO.Core.Filters
{
    /// <summary>
    ///     A class for managing pre-defined terms from the XMP or another metadata scheme.
    /// </summary>
    public class MetadataTermsManager
    {
        public delegate void MetadataTermAddedHandler(FilterCategoryType argCategory, string argCondition);

        public delegate void MetadataTermsInitializedHandler();

        public delegate void MetadataTermRemovedHandler(FilterCategoryType argCategory, string argCondition);

        private bool m_initialized;

        /// <summary>
        /// Supplied by the caller and stored by reference, so the caller's dictionary is changed by
        /// later adds and clears.
        /// </summary>
        private IDictionary<FilterCategoryType, List<string>>? m_dictionary;
        /// <summary>
        /// Created lazily on first access without locking.
        /// </summary>
        private static MetadataTermsManager? s_instance;

        public event MetadataTermAddedHandler? MetadataTermAdded;
        public event MetadataTermRemovedHandler? MetadataTermRemoved;
        public event MetadataTermsInitializedHandler? Initialized;

        public bool IsInitialized => m_initialized;

        /// <summary>
        ///     Initializes the metadata terms manager with the provided metadata collection.
        /// </summary>
        /// <param name="argDictionary">
        ///     The metadata dictionary.
        /// </param>
        public void Initialize(IDictionary<FilterCategoryType, List<string>> argDictionary)
        {
            // Only the first call takes effect; later dictionaries are ignored and no second event
            // fires.
            if (m_initialized)
                return;
            m_dictionary = argDictionary;
            m_initialized = true;
            Initialized?.Invoke();
        }

        /// <summary>
        ///     Adds a term to the list given for the category specified.  If a term already exists, nothing happens.
        /// </summary>
        public void AddTerm(FilterCategoryType argCategory, string argNewTerm, bool innerCall = false)
        {
            // Categories that disallow added terms are ignored silently.
            if (!FilterDefinitionMethods.CanAddTermsToCategory(argCategory))
                return;
            if (FilterDefinitionMethods.CategoryIsHierarchical(argCategory) && !innerCall)
            {
                // A hierarchical term is split into its component terms, each added as a plain
                // term; innerCall stops the split from recursing again.
                string[]? terms = ((IHiearchicalTermsCreator)FilterFactory.CreateBaseFilter(argCategory, null, null, false))
                    .MakeHierarchicalTerms(argNewTerm);
                if (terms == null)
                    return;
                else
                {
                    foreach (var term in terms)
                        AddTerm(argCategory, term, true);
                    // Returns without a separate event for the original term; each component
                    // raised its own event.
                    return;
                }
            }
            else
            {
                // Empty terms are dropped and duplicates within a category are not added or
                // reported.
                if (string.IsNullOrEmpty(argNewTerm))
                    return;

                // Called before Initialize, the dictionary is null and this throws.
                if (m_dictionary.ContainsKey(argCategory))
                {
                    if (m_dictionary[argCategory].Contains(argNewTerm))
                        return;
                    else
                        m_dictionary[argCategory].Add(argNewTerm);
                }
                else
                {
                    var newList = new List<string> { argNewTerm };
                    m_dictionary.Add(argCategory, newList);
                }
            }

            OnTermAdded(argCategory, argNewTerm);
        }

        private void OnTermAdded(FilterCategoryType argCategory, string argCondition)
        {
            MetadataTermAdded?.Invoke(argCategory, argCondition);
        }

        private void OnTermRemoved(FilterCategoryType argCategory, string argCondition)
        {
            MetadataTermRemoved?.Invoke(argCategory, argCondition);
        }

        /// <summary>
        ///     Retrieves a set of terms from the specified metadata category.
        /// </summary>
        /// <param name="argCategory">
        ///     The category type for the terms query.
        /// </param>
        /// <returns>
        ///     If the category was found, a collection of terms that belong in the category, otherwise, <see langword="null" />.
        /// </returns>
        public IList<string>? GetTerms(FilterCategoryType argCategory)
        {
            if (m_dictionary != null && m_initialized)
            {
                // Returns the stored list itself, so callers changing it change the manager's
                // terms.
                if (!m_dictionary.TryGetValue(argCategory, out var result))
                    return null;
                else
                    return result;
            }
            else
                return null;
        }


        /// <summary>
        ///     Gets an instance to this helper manager.
        /// </summary>
        [NotNull]
        public static MetadataTermsManager Instance => s_instance ??= new MetadataTermsManager();

        /// <summary>
        ///     Clears the dictionary of terms.
        /// </summary>
        public void ClearAllTerms()
        {
            // A removed event fires for every term before the dictionary is emptied, so handlers
            // still see the terms present.
            foreach (var categoryKey in m_dictionary.Keys)
            foreach (var term in m_dictionary[categoryKey])
                OnTermRemoved(categoryKey, term);

            m_dictionary.Clear();
        }
    }
}
