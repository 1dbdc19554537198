/*
 * Keeps an ordered list of filters joined by a match type, and applies them to sequences of
 * variants. AddFilter and RemoveFilter attach or detach each filter's change handler and Parent,
 * so a member's change notifications surface through the group's PropertyChanged with that filter
 * as sender. Test chains filter outputs under MatchAll and merges the outputs of enabled filters
 * under MatchAny. Serialize writes a MatchOperator element, and Deserialize rebuilds a group from
 * one by reading its Kind attribute and then its Condition children.
 */
using System.ComponentModel;
using System.Xml;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Filters
{
    public class BaseGroupFilter : INotifyPropertyChanged, IEquatable<BaseGroupFilter?>
    {
        /// <summary>
        /// Property names carried by PropertyChanged: the match-type change uses the group as
        /// sender, while the add and remove notices use the affected filter.
        /// </summary>
        public const string GroupFilterMatchTypeProperty = "GroupFilterMatchType";
        public const string GroupFilterFilterAddedProperty = "GroupFilterFilterAdded";
        public const string GroupFilterFilterRemovedProperty = "GroupFilterFilterRemoved";

        /// <summary>
        /// GetFilters hands out this same list typed as read-only rather than a snapshot.
        /// </summary>
        [NotNull]
        protected readonly ThreadSafeList<BaseFilters.BaseFilter> Filters;

        private FiltersMatchType m_matchType;

        public FiltersMatchType MatchType
        {
            get => m_matchType;
            set
            {
                // Assigning the current value raises no event.
                if (m_matchType == value)
                    return;

                m_matchType = value;
                PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(GroupFilterMatchTypeProperty));
            }
        }

        [NotNull]
        public IReadOnlyList<BaseFilters.BaseFilter> GetFilters() => Filters;

        public int Count => Filters.Count;

        #region Constructors

        /// <summary>
        /// The group starts as MatchAny holding just this filter, with the Added notice already
        /// raised.
        /// </summary>
        internal BaseGroupFilter([NotNull] BaseFilters.BaseFilter argFilter)
            : this()
        {
            AddFilter(argFilter);
        }

        /// <summary>
        ///     Create a new instance of the <see cref="BaseGroupFilter" /> class based on the passed object.
        /// </summary>
        /// <param name="argOther">The object to be used to initialize the new object's data.</param>
        public BaseGroupFilter([NotNull] BaseGroupFilter argOther)
            : this()
        {
            // The field is set directly, so copying raises no MatchType notice; each filter passes
            // through FilterFactory.CreateBaseFilter before AddFilter attaches it here.
            m_matchType = argOther.MatchType;
            foreach (var filter in argOther.GetFilters())
                AddFilter(BaseFilters.FilterFactory.CreateBaseFilter(filter));
        }

        public BaseGroupFilter()
        {
            m_matchType = FiltersMatchType.MatchAny;
            Filters = new ThreadSafeList<BaseFilters.BaseFilter>();
        }

        #endregion

        public void AddFilter([NotNull] BaseFilters.BaseFilter argFilter)
        {
            // Nothing checks for an existing entry, so adding the same instance twice lists it
            // twice and subscribes the handler twice.
            argFilter.PropertyChanged += filter_PropertyChanged;
            Filters.Add(argFilter);
            argFilter.Parent = this;
            OnPropertyChanged(argFilter, GroupFilterFilterAddedProperty);
        }


        private void filter_PropertyChanged(object? argSender, PropertyChangedEventArgs argEventArgs)
        {
            // A sender that is not a BaseFilter is forwarded as null, and the filter's own
            // property name is passed on unchanged.
            OnPropertyChanged(argSender as BaseFilters.BaseFilter, argEventArgs.PropertyName);
        }

        public bool RemoveFilter([NotNull] BaseFilters.BaseFilter argFilter)
        {
            // Looks for the instance first, then for the first entry that Equals it, so an equal
            // but distinct filter removes the stored one.
            var filter = Filters.Contains(argFilter) ? argFilter : Filters.FirstOrDefault(x => x.Equals(argFilter));
            if (filter != null)
            {
                // The stored filter is detached before removal, and it is the sender of the
                // Removed notice; when nothing matches, false is returned with no event.
                filter.Parent = null;
                filter.PropertyChanged -= filter_PropertyChanged;
                Filters.Remove(filter);
                OnPropertyChanged(filter, GroupFilterFilterRemovedProperty);
                return true;
            }

            return false;
        }

        #region Serialization/Deserialization

        public void Serialize([NotNull] XmlWriter argXMLWriter)
        {
            argXMLWriter.WriteStartElement("MatchOperator");
            // Any match type other than MatchAll is written as OR.
            argXMLWriter.WriteAttributeString("Kind", MatchType == FiltersMatchType.MatchAll ? "AND" : "OR");
            foreach (var condition in Filters)
                condition.Serialize(argXMLWriter);

            argXMLWriter.WriteEndElement();
        }

        [NotNull]
        public static BaseGroupFilter Deserialize([NotNull] XmlReader argReader)
        {
            // The reader is expected to sit on the MatchOperator start element, since its
            // attribute is read before any move.
            var result = new BaseGroupFilter();
            result.ReadFilterGroup(argReader);
            return result;
        }

        private void ReadFilterGroup([NotNull] XmlReader argReader)
        {
            // A missing or unrecognised Kind leaves MatchAll, and the comparison ignores case.
            MatchType = FiltersMatchType.MatchAll;

            var filterGroupType = argReader.GetAttribute("Kind");
            if (filterGroupType != null && filterGroupType.ToLower() == "and")
                MatchType = FiltersMatchType.MatchAll;
            else if (filterGroupType != null && filterGroupType.ToLower() == "or")
                MatchType = FiltersMatchType.MatchAny;
            ReadFilters(argReader);
        }


        /// <summary>
        /// Reads until the closing MatchOperator element, or the end of the input when it lacks
        /// one.
        /// </summary>
        private void ReadFilters([NotNull] XmlReader argReader)
        {
            // A self-closing MatchOperator has no children, so the group stays empty.
            if (argReader.IsEmptyElement)
                return;
            argReader.Read();
            // Stops at the next MatchOperator node without consuming it. Only
            // BaseFilter.Deserialize advances the reader on the Condition branch, so that call has
            // to move it forward.
            while (!argReader.EOF && argReader.Name != "MatchOperator")
                if (argReader.Name == "Condition")
                {
                    var newFilterCondition = BaseFilters.BaseFilter.Deserialize(argReader);
                    // Attaches the filter the same way AddFilter does, but raises no Added notice.
                    newFilterCondition.Parent = this;
                    newFilterCondition.PropertyChanged += filter_PropertyChanged;
                    Filters.Add(newFilterCondition);
                }
                else
                {
                    argReader.Read();
                }
        }

        public void OnPropertyChanged(BaseFilters.BaseFilter? argFilter, string argPropertyName)
        {
            PropertyChanged.RaiseEvent(argFilter, new PropertyChangedEventArgs(argPropertyName));
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        /// <summary>
        /// True when at least one filter is enabled; an empty group reports false.
        /// </summary>
        public bool Enabled => Filters.Any(filter => filter.Enabled);

        public bool IsEmpty => !Filters.Any();

        public IEnumerable<BaseFilters.BaseFilter> GetFilters(FilterValueType argType)
        {
            return Filters.Where(f => f.Type == argType);
        }

        public IEnumerable<FilterValueType> GetDistinctEnabledFilterTypes()
        {
            return Filters.Where(f => f.Enabled).Select(f => f.Type).Distinct();
        }

        public IEnumerable<FilterCategoryType> GetDistinctCategories()
        {
            return Filters.Select(f => f.Category).Distinct();
        }

        public int GetEnabledFilterCount()
        {
            // Counts enabled filters without merging types, so two enabled filters of one type
            // give 2.
            return Filters.Where(f => f.Enabled).Select(f => f.Type).Count();
        }

        public IEnumerable<IVariant> Test(IEnumerable<IVariant>? argVariantList,
            CancellationToken argCancellationToken)
        {
            // The input is returned unchanged for an empty MatchAll group or for any other match
            // type.
            var resultingItems = argVariantList;

            if (MatchType == FiltersMatchType.MatchAll)
            {
                // Each filter narrows the previous output, whether or not it is enabled. The loop
                // runs over a copy so that concurrent adds or removes cannot disturb it. With a
                // null input list, no filter is called and null is returned.
                foreach (var filter in Filters.ToList()) //enumerate a copy
                {
                    filter.SearchType = MatchType;
                    if (argVariantList != null)
                        resultingItems = filter.Test(resultingItems, argCancellationToken);
                }
            }
            else if (MatchType == FiltersMatchType.MatchAny)
            {
                // MatchAny unions the outputs of enabled filters. If A yields {v1,v2} and B yields
                // {v2,v3}, the result is {v1,v2,v3}; with no enabled filter, the input passes
                // through.
                var result = new List<IVariant>();
                if (GetEnabledFilterCount() == 0)
                {
                    result.AddRange(argVariantList);
                }
                else
                {
                    foreach (var filter in Filters.ToList()) //enumerate a copy
                    {
                        if (!filter.Enabled)
                            continue;
                        filter.SearchType = MatchType;
                        var singleFilterResult = filter.Test(argVariantList, argCancellationToken);
                        result.AddRange(singleFilterResult);
                    }
                }

                // Distinct is lazy, so duplicates are dropped only when the caller enumerates the
                // result.
                resultingItems = result.Distinct();
            }

            return resultingItems;
        }

        /// <summary>
        ///     Runs tests on the variant modules within the given image and returns a list of matching variant modules.
        /// </summary>
        /// <param name="argImg">The image to run the tests on.</param>
        /// <returns>
        ///     The list of variant modules with matching properties.
        /// </returns>
        public IEnumerable<IVariant> Test(IImage argImg)
        {
            // Runs without cancellation.
            return Test(argImg.Variants, CancellationToken.None);
        }

        /// <summary>
        ///     Enables or disables all filters in the group.
        /// </summary>
        /// <param name="argEnable"></param>
        public void EnableAll(bool argEnable)
        {
            foreach (var filter in Filters.ToList()) //enumerate a copy
                filter.Enabled = argEnable;
        }

        /// <summary>
        /// Each access builds a new group, so a change to one does not reach the next.
        /// </summary>
        public static BaseGroupFilter Empty => new BaseGroupFilter();

        internal bool CompareTo(BaseGroupFilter? argGroupFilter)
        {
            // A null argument gives false here, since the count is compared with null.
            if (Filters.Count != argGroupFilter?.GetFilters().Count())
                return false;

            if (MatchType != argGroupFilter.MatchType)
                return false;

            // The comparison depends on order, so the same filters in another order do not match.
            return Filters.SequenceEqual(argGroupFilter.GetFilters(), new FilterEqualityComparer());
        }

        #region IEquatable<BaseGroupFilter> Members

        public bool Equals(BaseGroupFilter? argOther)
        {
            // A null argument returns false here; the filters are then compared position by
            // position.
            if (MatchType != argOther?.MatchType)
                return false;

            if (Filters.Count != argOther.Filters.Count)
                return false;

            for (var i = 0; i < Filters.Count; i++)
                if (!Filters[i].Equals(argOther.Filters[i]))
                    return false;

            return true;
        }

        #endregion
    }

    /// <summary>
    ///     A class to assist in comparison of <see cref="BaseFilters.BaseFilter" /> objects based on their
    ///     equality conditions.
    /// </summary>
    internal class FilterEqualityComparer : IEqualityComparer<BaseFilters.BaseFilter>
    {
        public bool Equals(BaseFilters.BaseFilter? x, BaseFilters.BaseFilter? y)
        {
            // Delegates to x's Equals, so x must not be null.
            return x!.Equals(y);
        }

        public int GetHashCode(BaseFilters.BaseFilter obj)
        {
            return obj.GetHashCode();
        }
    }

    /// <summary>
    ///     A class to assist in comparison of <see cref="BaseGroupFilter" /> objects based on their
    ///     equality conditions.
    /// </summary>
    internal class FilterGroupEqualityComparer
    {
    }
}
