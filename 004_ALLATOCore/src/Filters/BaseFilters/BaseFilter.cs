using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml;
using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters.BaseFilters
{
    /// <summary>
    /// What the filter metadata code asks of a filter: how a value change moves the counts of the
    /// category, and how the counts are built from variants.
    /// </summary>
    internal interface IBaseFilter
    {
        (IEnumerable<object>, IEnumerable<object>) GroupChangesBetweenOldAndNewObjects(object argOldValue, object argNewValue, string argPropertyName, VariantMetadata argMetadata);

        bool UpdateCategoryMetadataWithNewVariants(IEnumerable<IVariant> argVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt);

        bool UpdateCategoryMetadataWithDeletedVariants(IEnumerable<IVariant> argDeletedVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt);

        void PopulateCategoryMetadata(IEnumerable<IVariant> argVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt);

        void InvalidateCategoryMetadata(IEnumerable<IVariant> argVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt, CancellationToken argCancellationToken);
    }

    /// <summary>
    /// One search criterion: a category, an attribute (the comparison) and a condition. Each kind
    /// of value has its own subclass that validates, stores, tests and serializes its condition;
    /// this class holds the shared state, the change notifications, the testing of variant lists,
    /// the XML form and the category counts.
    /// </summary>
    public abstract class BaseFilter : IBaseFilter, INotifyPropertyChanged, IEquatable<BaseFilter>, IComparable<BaseFilter>
    {
        public const string FILTER_CONDITION_PROPERTY = "FilterCondition";
        public const string FILTER_ENABLED_PROPERTY = "FilterEnabled";
        public const string FILTER_ATTRIBUTE_PROPERTY = "FilterAttribute";
        public const string FILTER_CATEGORY_PROPERTY = "FilterCategory";

        private FilterAttributeType m_attribute;
        private FilterCategoryType m_category;
        private bool m_enabled;
        private BaseGroupFilter m_parent;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Implemented by each kind of filter

        protected abstract object GetCondition();

        protected abstract void SetCondition(object argValue);

        protected abstract bool ValidateCondition(object argCondition);

        public abstract bool ConditionEquals(object argValue);

        protected abstract bool TestCompliance(IVariant argVariant, ParsedSearchSet argData);

        protected abstract void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData);

        protected abstract int CompareToInternal(BaseFilter argOther);

        protected abstract IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory);

        internal abstract string GetSerializedCondition();

        internal abstract object DeserializeCondition(string argSerializedCondition);

        public abstract string DisplayCondition { get; }

        public abstract IEnumerable<FilterAttributeType> SupportedAttributes { get; }

        public virtual FilterAttributeType DefaultSearchAttribute => SupportedAttributes.First();

        public virtual CountInheritanceMode ParentInheritsCountFromChildren => CountInheritanceMode.None;

        public virtual bool IsValidMetadataTerm(string argTerm) => !string.IsNullOrWhiteSpace(argTerm);

        /// <summary>
        /// The condition tests read. Filters that read more into the text than the condition
        /// itself (e.g. a category prefix) build their own.
        /// </summary>
        protected virtual void GetParsedCondition()
        {
            ParsedCondition = new ParsedSearchSet
            {
                Condition = Condition,
                Category = Category,
                Attribute = Attribute,
                SearchType = SearchType
            };
        }

        /// <summary>
        /// Which counts a changed value moves: by default each new value not held before is added
        /// and each old value not held any more is removed.
        /// </summary>
        internal virtual (IEnumerable<object>, IEnumerable<object>) GroupChangesBetweenOldAndNewObjects(object argOldValue, object argNewValue, string argPropertyName, VariantMetadata argMetadata)
        {
            List<object> oldValues = AsValues(argOldValue);
            List<object> newValues = AsValues(argNewValue);
            return (newValues.Except(oldValues).ToList(), oldValues.Except(newValues).ToList());
        }

        (IEnumerable<object>, IEnumerable<object>) IBaseFilter.GroupChangesBetweenOldAndNewObjects(object argOldValue, object argNewValue, string argPropertyName, VariantMetadata argMetadata) =>
            GroupChangesBetweenOldAndNewObjects(argOldValue, argNewValue, argPropertyName, argMetadata);

        #endregion

        public FilterAttributeType Attribute
        {
            get => m_attribute;
            set
            {
                // An attribute the filter cannot compare with is refused and the current one kept.
                if (m_attribute.Equals(value) || !SupportedAttributes.Contains(value))
                    return;

                m_attribute = value;
                GetParsedCondition();
                OnPropertyChanged(FILTER_ATTRIBUTE_PROPERTY);
            }
        }

        public FilterCategoryType Category
        {
            get => m_category;
            set
            {
                if (m_category.Equals(value))
                    return;

                m_category = value;
                GetParsedCondition();
                OnPropertyChanged(FILTER_CATEGORY_PROPERTY);
            }
        }

        /// <summary>
        /// The kind of value this filter compares, taken from its category.
        /// </summary>
        public FilterValueType Type => FilterDefinitionMethods.GetFilterValueType(Category);

        /// <summary>
        /// Read only when the parsed condition is rebuilt; groups set it before testing.
        /// </summary>
        public FiltersMatchType SearchType { get; set; }

        /// <summary>
        /// A parent can be set once. It can be cleared to null and then set again, but replacing
        /// one non-null parent with another throws.
        /// </summary>
        public BaseGroupFilter Parent
        {
            get => m_parent;
            set
            {
                if (m_parent == null || value == null)
                    m_parent = value;
                else
                    throw new InvalidOperationException("Cannot change parents");
            }
        }

        public bool Enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value)
                    return;

                m_enabled = value;
                OnPropertyChanged(FILTER_ENABLED_PROPERTY);
            }
        }

        /// <summary>
        /// Only null or an empty string count as empty; any other value, including 0 or false, does
        /// not.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                object condition = Condition;
                return condition == null || (condition is string text && text.Length == 0);
            }
        }

        /// <summary>
        /// An invalid value is refused and the old condition kept.
        /// </summary>
        public object Condition
        {
            get => GetCondition();
            set
            {
                if (ConditionEquals(value) || !ValidateCondition(value))
                    return;

                SetCondition(value);
                GetParsedCondition();
                OnPropertyChanged(FILTER_CONDITION_PROPERTY);
            }
        }

        protected ParsedSearchSet ParsedCondition { get; set; } = new ParsedSearchSet();

        protected void OnPropertyChanged(string argPropertyName)
        {
            PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(argPropertyName));
        }

        /// <summary>
        /// A disabled filter, or one without a condition, lets every variant through.
        /// </summary>
        internal IEnumerable<IVariant> Test(IEnumerable<IVariant> argVariantList, CancellationToken argCancellationToken)
        {
            if (argVariantList == null)
                return null;

            if (!Enabled || IsEmpty)
                return argVariantList;

            GetParsedCondition();
            ParsedSearchSet parsed = ParsedCondition;
            return argVariantList.Where(v =>
            {
                argCancellationToken.ThrowIfCancellationRequested();
                return TestCompliance(v, new ParsedSearchSet(parsed));
            }).ToList();
        }

        internal IEnumerable<IVariant> Test(IImage argImage) => Test(argImage.Variants, CancellationToken.None);

        /// <summary>
        /// Sets the value the filter searches for on the variant, e.g. a rating filter gives the
        /// variant that rating.
        /// </summary>
        internal void ApplyToVariant(IVariant argVariant)
        {
            GetParsedCondition();
            ApplyToVariant(argVariant, ParsedCondition);
        }

        #region XML

        internal void Serialize(XmlWriter argXMLWriter)
        {
            argXMLWriter.WriteStartElement("Condition");
            argXMLWriter.WriteAttributeString("Enabled", Enabled ? "YES" : "NO");
            argXMLWriter.WriteElementString("Key", Category.ToString());
            argXMLWriter.WriteElementString("Operator", Convert.ToInt32(Attribute).ToString());
            argXMLWriter.WriteElementString("Criterion", GetSerializedCondition() ?? string.Empty);
            argXMLWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads one Condition element as Serialize writes it; the reader ends after it.
        /// </summary>
        internal static BaseFilter Deserialize(XmlReader argReader)
        {
            string enabled = argReader.GetAttribute("Enabled");
            argReader.Read();
            string key = argReader.ReadElementString();
            string attribute = argReader.ReadElementString();
            string criterion = argReader.ReadElementString();
            argReader.ReadEndElement();

            // The name is matched exactly first: some category names differ only in case ("Title",
            // "TITLE").
            var category = (FilterCategoryType)Enum.Parse(typeof(FilterCategoryType), key, !Enum.IsDefined(typeof(FilterCategoryType), key));
            BaseFilter filter = FilterFactory.CreateBaseFilter(category);
            filter.Attribute = (FilterAttributeType)Enum.ToObject(typeof(FilterAttributeType), Convert.ToInt32(attribute));
            object condition = filter.DeserializeCondition(criterion);
            if (condition != null)
            {
                filter.Condition = condition;
            }
            filter.Enabled = enabled == null || !enabled.Equals("no", StringComparison.OrdinalIgnoreCase);
            return filter;
        }

        #endregion

        #region Category counts

        private static List<object> AsValues(object argValue)
        {
            if (argValue == null)
                return new List<object>();
            if (argValue is IEnumerable values && !(argValue is string))
                return values.Cast<object>().Where(v => v != null).ToList();
            return new List<object> { argValue };
        }

        private bool CountVariants(IEnumerable<IVariant> argVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt, bool argAdd, CancellationToken argCancellationToken)
        {
            bool changed = false;
            foreach (IVariant variant in argVariantList)
            {
                argCancellationToken.ThrowIfCancellationRequested();
                foreach (object value in AsValues(GetValue(variant, argCategory)))
                {
                    changed |= argAdd ? argCmt.IncrementFieldCount(value) : argCmt.DecrementFieldCount(value);
                }
            }
            return changed;
        }

        public bool UpdateCategoryMetadataWithNewVariants(IEnumerable<IVariant> argVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt) =>
            argVariantList != null && CountVariants(argVariantList, argCategory, argCmt, true, CancellationToken.None);

        public bool UpdateCategoryMetadataWithDeletedVariants(IEnumerable<IVariant> argDeletedVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt) =>
            argDeletedVariantList != null && CountVariants(argDeletedVariantList, argCategory, argCmt, false, CancellationToken.None);

        public void PopulateCategoryMetadata(IEnumerable<IVariant> argVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariantList != null)
                CountVariants(argVariantList, argCategory, argCmt, true, CancellationToken.None);
        }

        public void InvalidateCategoryMetadata(IEnumerable<IVariant> argVariantList, FilterCategoryType argCategory, BaseFilterCategoryMetadata argCmt, CancellationToken argCancellationToken)
        {
            argCmt.ClearFieldCounts();
            if (argVariantList != null)
                CountVariants(argVariantList, argCategory, argCmt, true, argCancellationToken);
        }

        #endregion

        #region Comparison

        /// <summary>
        /// Orders by category first, then by the filters' own order of conditions.
        /// </summary>
        public int CompareTo(BaseFilter argOther)
        {
            if (argOther == null)
                return 1;

            int byCategory = Convert.ToInt32(Category).CompareTo(Convert.ToInt32(argOther.Category));
            return byCategory != 0 ? byCategory : CompareToInternal(argOther);
        }

        public bool Equals(BaseFilter argOther)
        {
            return argOther != null
                   && GetType() == argOther.GetType()
                   && Category.Equals(argOther.Category)
                   && Attribute.Equals(argOther.Attribute)
                   && Enabled == argOther.Enabled
                   && ConditionEquals(argOther.Condition);
        }

        public override bool Equals(object argObj) => Equals(argObj as BaseFilter);

        public override int GetHashCode() => (Convert.ToInt32(Category) * 397) ^ Convert.ToInt32(Attribute);

        public override string ToString() => $"{Category} {Attribute} {DisplayCondition}";

        #endregion
    }
}
