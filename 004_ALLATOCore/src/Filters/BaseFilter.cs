/*
 * Represents one search condition over image variants. A category picks a value kind, and the kind
 * fixes the allowed operators, the allowed condition values and which per-kind static helper
 * (StringFilter, NumericFilter, DateFilter and the rest) validates, matches and displays. Setting
 * Category reruns Initialize, which derives the kind, resets the operator to the kind's first
 * listed one, rebuilds the valid-condition table and passes a null condition through SetCondition,
 * so category must be set before attribute and condition. Each change to condition or attribute
 * rebuilds ParsedCondition, and Test, ApplyToVariant and TestCompliance read that cached set.
 * Static members convert filters to and from XML, turn stored values into typed conditions, and
 * route category metadata building and updates to the per-kind helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using ALLATO.Core.Common;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.Filters
{
    /// <summary>
    /// Equality covers only attribute, category and condition; Enabled, SearchType and Parent play
    /// no part, so two filters that differ only in whether they are enabled count as equal.
    /// </summary>
    public sealed class BaseFilter : INotifyPropertyChanged, IEquatable<BaseFilter>
    {
        /// <summary>
        /// These strings, not the C# property names, are the names raised through PropertyChanged,
        /// so a listener watching for "Condition" or "Attribute" will never see a match.
        /// </summary>
        public const string FILTER_CONDITION_PROPERTY = "FilterCondition";
        public const string FILTER_ENABLED_PROPERTY = "FilterEnabled";
        public const string FILTER_ATTRIBUTE_PROPERTY = "FilterAttribute";
        public const string FILTER_CATEGORY_PROPERTY = "FilterCategory";
        /// <summary>
        /// Operator applied to the condition; it is written only by SetFilterAttribute, which
        /// checks it against a per-kind list, or by the reset in ChangeAttributeToDefaultInNeeded.
        /// </summary>
        private FilterAttributeType m_attribute;
        private FilterCategoryType m_category;
        /// <summary>
        /// Raw condition as the caller gave it: a string, a boxed number, a DateTime and so on
        /// depending on kind; SetCondition never writes it for the Boolean kind.
        /// </summary>
        private object m_condition;
        private bool m_enabled;
        private IReadOnlyList<FilterAttributeType> m_supportedAttributes;
        /// <summary>
        /// Value kind derived from m_category by GetFilterValueType in Initialize; most instance
        /// switches in this class dispatch on it.
        /// </summary>
        private FilterValueType m_type;
        /// <summary>
        /// Maps each allowed condition value, boxed as int, to its display text; filled only for
        /// colour tag, rating and enum kinds and left empty for the open-ended kinds.
        /// </summary>
        private Dictionary<object, string> m_validConditions;
        
        /// <summary>
        /// Starts each filter as the catch-all category, which GetFilterValueType maps to the
        /// string kind, so every instance is fully initialised before a caller changes its
        /// category.
        /// </summary>
        private BaseFilter()
        {
            Initialize(FilterCategoryType.any);
        }
        
        /// <summary>
        /// Initialises from the other filter's category first so that the kind, operator list and
        /// valid-condition table match, then replays attribute, condition and enabled state through
        /// their setters; Parent, SearchType and event subscribers are not carried over.
        /// </summary>
        private BaseFilter(BaseFilter argOther)
        {
            Initialize(argOther.Category);
            this.Attribute = argOther.Attribute; // Set the attribute through its property, since it is acceptable for a copy to be initialised by another object not in the same range.
            // Condition follows Attribute so that the parsed set built by the condition setter
            // already holds the copied operator.
            this.Condition = argOther.Condition;
            this.Enabled = argOther.Enabled;
        }
        
        public FilterAttributeType Attribute
        {
            get
            {
                return this.m_attribute;
            }
            // An operator the kind does not support is ignored without error and the previous one
            // stays, yet the parsed condition is still rebuilt and the change event still raised.
            set
            {
                // Validate value 
                this.SetFilterAttribute(value);
            }
        }
        
        public FilterCategoryType Category
        {
            get
            {
                return this.m_category;
            }
            // Changing category resets attribute, valid conditions and condition, so set it before
            // those; assigning the current category again does nothing.
            set
            {
                this.SetFilterCategory(value);
            }
        }
        
        /// <summary>
        /// There is no setter: the kind follows the category, so change Category to change it.
        /// </summary>
        public FilterValueType Type
        {
            get
            {
                return this.m_type;
            }
        }
        
        /// <summary>
        /// Copied into ParsedCondition only when the condition, attribute or category changes;
        /// setting it afterwards leaves matching unchanged until one of those is set again.
        /// </summary>
        public SearchCriteria.FiltersMatchType SearchType { get; set; }
        
        private bool Dirty { get; set; }
        private BaseGroupFilter m_parent;
        public BaseGroupFilter Parent
        {
            get { return m_parent; }
            // A parent can be assigned only while none is set, or cleared with null; assigning any
            // non-null value while one is set throws, even when it is the same parent.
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
            get
            {
                return this.m_enabled;
            }
            set
            {
                // Only a real change marks the filter dirty and raises FilterEnabled; GetFilter
                // leaves filters disabled, and Test returns its input unfiltered while this stays
                // false.
                if (this.m_enabled != value)
                {
                    this.m_enabled = value;
                    this.Dirty = true;
                    this.OnPropertyChanged(FILTER_ENABLED_PROPERTY);
                }
            }
        }
        
        public bool IsEmpty
        {
            get
            {
                // Null or an empty string counts as empty; any other value, including a boxed zero
                // or false, does not.
                if (this.Condition == null)
                    return true;
                if (this.Condition is string)
                    return string.IsNullOrEmpty(this.Condition as string);
                return false;
            }
        }

        public object Condition
        {
            get
            {
                return this.m_condition;
            }
            set
            {
                // Operands typed object compare by reference, so an equal number boxed separately
                // still counts as a change and reruns SetCondition. The event is raised even when
                // SetCondition rejects the value and keeps the old one.
                if (value != this.m_condition)
                {
                    this.SetCondition(value);
                    this.OnPropertyChanged(FILTER_CONDITION_PROPERTY);
                    this.Dirty = true;
                }
            }
        }

        /// <summary>
        /// Cached form of the condition that matching reads, rebuilt by SetCondition and
        /// GetParsedCondition; it carries its own category, attribute and search type, which for a
        /// prefixed string search differ from this filter's own.
        /// </summary>
        private ParsedSearchSet ParsedCondition { get; set; }

        public IEnumerable<FilterAttributeType> SupportedAttributes => m_supportedAttributes;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Order matters here. The kind is derived first because the attribute reset, the table
        /// fill and SetCondition all switch on it. The category is stored before
        /// FillValidConditions because the enum kind looks its values up by category.
        /// SetCondition(null) runs last so that the default-condition fallback sees the new table.
        /// </summary>
        private void Initialize(FilterCategoryType argCat)
        {
            this.m_type = BaseFilter.GetFilterValueType(argCat);
            this.m_category = argCat;
            this.ChangeAttributeToDefaultInNeeded();
            this.FillValidConditions();
            this.SetCondition(null);
        }
        
        /// <summary>
        /// Rebuilds the table from scratch on every category change; Dictionary.Add throws on a
        /// duplicate key, so each source list must hold distinct values.
        /// </summary>
        private void FillValidConditions()
        {
            this.m_validConditions = new Dictionary<object, string>();
            
            switch (this.m_type)
            {
                case FilterValueType.ColorTagFilter:
                    // Each key is a boxed int with its invariant-culture digits as display text,
                    // so a tag of 2 maps to "2".
                    foreach (int colorTag in ColorTagFilter.validConditions)
                    {
                        this.m_validConditions.Add(colorTag, colorTag.ToString(CultureInfo.InvariantCulture));
                    }

                    break;
                case FilterValueType.RatingFilter:
                    this.m_validConditions = new Dictionary<object, string>();
                    foreach (int rating in RatingFilter.validConditions)
                    {
                        this.m_validConditions.Add(rating, rating.ToString(CultureInfo.InvariantCulture));
                    }

                    break;
                case FilterValueType.EnumFilter:
                    // The value set is looked up for the exact category, which is why m_category
                    // must already be stored.
                    Dictionary<int, string> validConditionsForCategory = EnumFilter.GetValidConditionsForCategory(this.m_category);
                    foreach (KeyValuePair<int, string> kvp in validConditionsForCategory)
                    {
                        this.m_validConditions.Add(kvp.Key, kvp.Value);
                    }
                    break;
                // Open-ended kinds keep an empty table, so DisplayCondition falls back to ToString
                // for them.
                case FilterValueType.StringFilter:
                case FilterValueType.NumericFilter:
                case FilterValueType.DateFilter:
                case FilterValueType.BooleanFilter:
                case FilterValueType.PlacesFilter:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the live internal table rather than a copy, so a caller that edits it changes
        /// what DisplayCondition and SetDefaultCondition see.
        /// </summary>
        public IDictionary<object, string> GetValidConditionsWithPrettyStringLookup()
        {
            return this.m_validConditions;
        }

        /// <summary>
        /// Checks in a fixed order. Null shows "--", and the places category and the numeric kind
        /// defer to their helpers. A value found in the valid-condition table shows its mapped
        /// text, and anything else uses ToString. For example, a rating condition of boxed 3 finds
        /// key 3 and shows that key's text.
        /// </summary>
        public string DisplayCondition
        {
            get
            {
                if (m_condition == null) return "--";
                if (m_category == FilterCategoryType.places)
                {
                    // The as cast turns a non-string condition into null before it reaches the
                    // places helper.
                    return PlacesFilter.GetDisplayCondition(m_condition as string);
                }
                if (m_type == FilterValueType.NumericFilter)
                {
                    return NumericFilter.GetDisplayCondition(this);
                }

                // The key collection's Contains uses the dictionary's equality, so a separately
                // boxed int still matches an equal key, while a value of another numeric type such
                // as a long does not.
                if (this.m_validConditions != null && this.m_validConditions.Keys.Contains(this.m_condition))
                {
                    return this.m_validConditions[this.m_condition];
                }
                return this.m_condition.ToString();
            }
        }

        /// <summary>
        /// Static counterpart of DisplayCondition for a category and value with no filter instance;
        /// lacking a valid-condition table, colour tag, rating and enum values show their ToString
        /// rather than their mapped text.
        /// </summary>
        public static string GetDisplayString(FilterCategoryType argCategory, object argCondition)
        {
            if (argCondition == null)
            {
                return "--";
            }
            if (argCategory == FilterCategoryType.places)
            {
                return PlacesFilter.GetDisplayCondition(argCondition as string);
            }
            if (GetFilterValueType(argCategory) == FilterValueType.NumericFilter)
            {
                return NumericFilter.GetDisplayCondition(argCondition, argCategory);
            }
            return argCondition.ToString();
        }

        /// <summary>
        /// Accepts an operator only if the kind's list contains it, otherwise keeps the current one
        /// without error; whenever the requested value differs from the current one, accepted or
        /// not, the parsed condition is rebuilt and the event raised.
        /// </summary>
        private void SetFilterAttribute(FilterAttributeType argValue)
        {
            if (argValue != this.m_attribute)
            {
                switch (this.m_type)
                {
                    case FilterValueType.StringFilter:
                    case FilterValueType.PlacesFilter:
                        if (StringFilterAttribute.SupportedAttributes.Contains(argValue))
                        {
                            this.m_attribute = argValue;
                        }

                        break;
                    case FilterValueType.NumericFilter:
                    case FilterValueType.RatingFilter:
                    case FilterValueType.EnumFilter:
                        //if data is int based, but not numeric based, we use the more restricted set of number filter attributes
                        if (NumericFilterAttribute.SupportedAttributes.Contains(argValue))
                        {
                            this.m_attribute = argValue;
                        }

                        break;
                    case FilterValueType.ColorTagFilter:
                        if (ColorTagFilterAttribute.SupportedAttributes.Contains(argValue))
                        {
                            this.m_attribute = argValue;
                        }

                        break;
                    case FilterValueType.DateFilter:
                        if (DateFilterAttribute.SupportedAttributes.Contains(argValue))
                        {
                            this.m_attribute = argValue;
                        }

                        break;
                    case FilterValueType.BooleanFilter:
                        if (BooleanFilterAttribute.SupportedAttributes.Contains(argValue))
                        {
                            this.m_attribute = argValue;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Rebuilt here because ParsedCondition embeds the attribute and matching reads
                // only the cached set.
                this.GetParsedCondition();
                this.OnPropertyChanged(BaseFilter.FILTER_ATTRIBUTE_PROPERTY);
            }
        }
        
        /// <summary>
        /// Same-category assignments are ignored, which GetFilter relies on when it assigns the
        /// category a second time.
        /// </summary>
        private void SetFilterCategory(FilterCategoryType argValue)
        {
            if (this.m_category != argValue)
            {
                this.Initialize(argValue);
                this.OnPropertyChanged(BaseFilter.FILTER_CATEGORY_PROPERTY);
            }
        }

        /// <summary>
        /// Always resets the operator to the first entry of the kind's list and stores that list
        /// for SupportedAttributes; FirstOrDefault yields the enum's default value if a list is
        /// empty.
        /// </summary>
        private void ChangeAttributeToDefaultInNeeded()
        {
            switch (this.Type)
            {
                case FilterValueType.StringFilter:
                case FilterValueType.PlacesFilter:
                    this.m_attribute = StringFilterAttribute.SupportedAttributes.FirstOrDefault();
                    this.m_supportedAttributes = StringFilterAttribute.SupportedAttributes;
                    break;
                case FilterValueType.ColorTagFilter:
                    this.m_attribute = ColorTagFilterAttribute.SupportedAttributes.FirstOrDefault();
                    this.m_supportedAttributes = ColorTagFilterAttribute.SupportedAttributes;
                    break;
                case FilterValueType.EnumFilter:
                    this.m_attribute = EnumFilterAttribute.SupportedAttributes.FirstOrDefault();
                    this.m_supportedAttributes = EnumFilterAttribute.SupportedAttributes;
                    break;
                case FilterValueType.NumericFilter:
                case FilterValueType.RatingFilter:
                    this.m_attribute = NumericFilterAttribute.SupportedAttributes.FirstOrDefault();
                    this.m_supportedAttributes = NumericFilterAttribute.SupportedAttributes;
                    break;
                case FilterValueType.DateFilter:
                    this.m_attribute = DateFilterAttribute.SupportedAttributes.FirstOrDefault();
                    this.m_supportedAttributes = DateFilterAttribute.SupportedAttributes;
                    break;
                case FilterValueType.BooleanFilter:
                    this.m_attribute = BooleanFilterAttribute.SupportedAttributes.FirstOrDefault();
                    this.m_supportedAttributes = BooleanFilterAttribute.SupportedAttributes;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Hands the cached parsed condition, not the raw fields, to the kind's helper, so it
        /// reflects the condition and attribute as of the last rebuild.
        /// </summary>
        internal void ApplyToVariant(IVariant argVariant)
        {
            switch (this.m_type)
            {
                case FilterValueType.StringFilter:
                    StringFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                case FilterValueType.NumericFilter:
                    NumericFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                case FilterValueType.EnumFilter:
                    EnumFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                case FilterValueType.ColorTagFilter:
                    ColorTagFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                case FilterValueType.DateFilter:
                    DateFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                case FilterValueType.BooleanFilter:
                    BooleanFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                case FilterValueType.RatingFilter:
                    RatingFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                case FilterValueType.PlacesFilter:
                    PlacesFilter.ApplyToVariant(argVariant, this.ParsedCondition);
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Stores the value only if the kind's validator accepts it. A rejected value keeps the
        /// previous condition, except that colour tag and rating fall back to the first valid key.
        /// The string kind returns early with a fully parsed set. Every other kind, including
        /// Boolean, which stores nothing, ends with a plain ParsedSearchSet built from the current
        /// fields.
        /// </summary>
        private void SetCondition(object argValue)
        {
            switch (this.m_type)
            {
                case FilterValueType.StringFilter:
                    if (StringFilter.ValidateCondition(argValue))
                    {
                        this.m_condition = argValue;
                        this.ParsedCondition = this.ParseCondition();
                        return;
                    }
                    break;
                case FilterValueType.EnumFilter:
                    if (EnumFilter.ValidateCondition(argValue))
                    {
                        this.m_condition = argValue;
                    }
                    break;
                case FilterValueType.NumericFilter:
                    if (NumericFilter.ValidateCondition(argValue))
                    {
                        this.m_condition = argValue;
                    }
                    break;
                case FilterValueType.ColorTagFilter:
                    if (ColorTagFilter.ValidateCondition(argValue))
                    {
                        this.m_condition = argValue;
                    }
                    else
                        this.SetDefaultCondition();
                    break;
                case FilterValueType.DateFilter:
                    if (DateFilter.ValidateCondition(argValue))
                    {
                        this.m_condition = argValue;
                    }
                    break;
                case FilterValueType.RatingFilter:
                    if (RatingFilter.ValidateCondition(argValue))
                    {
                        this.m_condition = argValue;
                    }
                    else
                        this.SetDefaultCondition();
                    break;
                case FilterValueType.PlacesFilter:
                    if (PlacesFilter.ValidateCondition(argValue))
                    {
                        this.m_condition = argValue;
                    }
                    break;
                case FilterValueType.BooleanFilter:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Reached by every kind except an accepted string; the set snapshots SearchType as it
            // is at this moment.
            this.ParsedCondition = new ParsedSearchSet { Condition = this.m_condition, Category = this.m_category, Attribute = this.m_attribute, SearchType = this.SearchType};
        }

        /// <summary>
        /// FirstOrDefault on an empty table gives a default pair whose key is null, so the
        /// condition becomes null; a null table leaves the condition as it was.
        /// </summary>
        private void SetDefaultCondition()
        {
            if (this.m_validConditions != null)
                this.m_condition = this.m_validConditions.FirstOrDefault().Key;
        }
        /// <summary>
        /// Null input gives null, and a disabled or invalid filter passes every item through. Where
        /// is deferred, so the filter's state is read when the result is enumerated rather than
        /// when Test returns, and each variant gets its own ParsedSearchSet built from
        /// ParsedCondition.
        /// </summary>
        internal IEnumerable<IVariant> Test(IEnumerable<IVariant> argVariantList)
        {
            if (argVariantList == null)
                return null;
            
            if (!this.Enabled || !this.IsValid())
            {
                return argVariantList;
            }
            return argVariantList.Where(v => this.TestCompliance(v, new ParsedSearchSet(this.ParsedCondition))); 
        }

        /// <summary>
        /// Boolean filters are always valid because SetCondition stores nothing for them; every
        /// other kind needs a non-null condition, and an empty string counts as valid here, unlike
        /// in IsEmpty.
        /// </summary>
        private bool IsValid()
        {
            if (this.m_type == FilterValueType.BooleanFilter)
                return true;

            return this.Condition != null;
        }

        /// <summary>
        /// Same rules as the list overload but over the image's variants; argImg is dereferenced on
        /// every path, so it must not be null.
        /// </summary>
        internal IEnumerable<IVariant> Test(IImage argImg)
        {
            if (!this.Enabled)
            {
                return argImg.Variants;
            }
            
            if (!this.IsValid())
            {
                return argImg.Variants;
            }
            
            return argImg.Variants.Where(v => this.TestCompliance(v, new ParsedSearchSet(this.ParsedCondition)));
        }
        
        /// <summary>
        /// Only the string kind goes through ParseCondition, since only it supports a category
        /// prefix; other kinds copy the fields directly, as SetCondition does.
        /// </summary>
        private void GetParsedCondition()
        {
            if (this.m_type == FilterValueType.StringFilter)
            {
                this.ParsedCondition = this.ParseCondition();
            }
            else
            {
                this.ParsedCondition = new ParsedSearchSet { Condition = m_condition, Category = this.m_category, Attribute = this.m_attribute, SearchType = this.SearchType };
            }
        }

        /// <summary>
        /// Precondition: m_condition is null or a string, since it is cast to string; only
        /// string-kind paths call this method.
        /// </summary>
        private ParsedSearchSet ParseCondition()
        {
            if (this.Condition == null)
            {
                return new ParsedSearchSet {Condition = this.m_condition, Category = this.m_category, Attribute = this.m_attribute, SearchType = this.SearchType};
            }

            var parsedSearchSet = new ParsedSearchSet();
            // Lowercasing uses the current culture and affects only the prefix check and the
            // prefixed result; the default branch below keeps the original text.
            string criteria = ((string)this.m_condition).ToLower();
            // Only the catch-all category accepts a "category:value" prefix. For example "ISO:
            // 200" lowercases to "iso: 200", and the prefix "iso" parses to a category. The parsed
            // set then becomes category iso, condition "200" and operator contains.
            if (this.Category == FilterCategoryType.any && criteria.Contains(":"))
            {
                int colonIndex = criteria.IndexOf(":", 0, StringComparison.Ordinal);
                bool categoryParsed = false;
                // A leading colon at index 0 leaves no prefix to parse and falls through to the
                // default case.
                if (colonIndex > 0)
                {
                    string value = criteria.Substring(0, colonIndex);
                    try
                    {
                        // Enum.Parse also accepts numeric text, so a prefix such as "5" becomes
                        // whatever category that number casts to; any other unknown prefix throws,
                        // the exception is swallowed, and the whole text stays a plain search.
                        parsedSearchSet.Category = (FilterCategoryType)Enum.Parse(typeof(FilterCategoryType), value, true);
                        categoryParsed = true;
                    }
                    catch { }
                    if (categoryParsed)
                    {
                        // Drops the prefix and colon, then trims, so spaces after the colon do not
                        // reach the match; SearchType is not copied on this path and keeps its
                        // default.
                        parsedSearchSet.Condition = criteria.Remove(0, colonIndex + 1);
                        parsedSearchSet.Condition = parsedSearchSet.Condition.ToString().Trim();
                        parsedSearchSet.Attribute = FilterAttributeType.eOpContains;

                        return parsedSearchSet;
                    }
                }
            }
            // default case, use embedded category
            parsedSearchSet.Category = this.m_category;
            parsedSearchSet.Attribute = this.m_attribute;
            parsedSearchSet.Condition = this.m_condition;
            parsedSearchSet.SearchType = SearchType;

            return parsedSearchSet;
        }
        
        /// <summary>
        /// Writes one Condition element with an Enabled attribute of YES or NO and three children
        /// in fixed order: Key (serialisable category name), Operator (attribute as its integer
        /// value) and Criterion (condition text). Deserialize reads the children by position, so
        /// this order must not change.
        /// </summary>
        internal void Serialize(XmlWriter argXMLWriter)
        {
            argXMLWriter.WriteStartElement("Condition");
            argXMLWriter.WriteAttributeString("Enabled", this.Enabled ? "YES" : "NO");
            argXMLWriter.WriteStartElement("Key");
            argXMLWriter.WriteString(BaseFilterCategory.GetSerializableName(this.Category));
            argXMLWriter.WriteEndElement();
			argXMLWriter.WriteStartElement("Operator");
			argXMLWriter.WriteString(((int)this.Attribute).ToString());
			argXMLWriter.WriteEndElement();
			argXMLWriter.WriteStartElement("Criterion");
			if(this.Category == FilterCategoryType.date)
			{
			    // DateTime conditions are written as yyyy-MM-dd text; any other condition is
			    // written with ToString, and null becomes empty text.
			    if (this.m_condition is DateTime)
			    {
	                string dcon = ((DateTime) this.m_condition).ToString("yyyy-MM-dd");
	                argXMLWriter.WriteString(dcon);
                }
                else
                {
					 argXMLWriter.WriteString(this.Condition != null ? this.Condition.ToString() : "");
                }
            }else
			    argXMLWriter.WriteString(this.Condition != null ? this.Condition.ToString() : "");
            argXMLWriter.WriteEndElement();
            argXMLWriter.WriteEndElement();
        }
        
        /// <summary>
        /// Expects the reader on the Condition start element. It reads Enabled first, steps inside,
        /// reads Key, Operator and Criterion by position and consumes the end tag. Operator text
        /// that is not a number makes Convert.ToInt32 throw FormatException.
        /// </summary>
        internal static BaseFilter Deserialize(XmlReader argReader)
        {
            string attribute = argReader.GetAttribute("Enabled");
            argReader.Read();
            string key = argReader.ReadElementString();
            string operatorText = argReader.ReadElementString();
            string conditionText = argReader.ReadElementString();
            argReader.ReadEndElement();
            var filterCategory = BaseFilterCategory.GetCategoryFromName(key);
            var criterion = (FilterAttributeType) Convert.ToInt32(operatorText);
            // The filter comes from GetFilter so that category-driven defaults are in place; the
            // attribute is set before the condition so the ParsedSearchSet built by the condition
            // setter includes it.
            var bf = BaseFilter.GetFilter(filterCategory);
            bf.Attribute = criterion;
            // Criterion text is converted to the type each kind's validator receives: int for
            // colour tag, rating and enum, float for numeric, and raw text for the rest, including
            // date.
            switch (bf.m_type)
            {
                case FilterValueType.ColorTagFilter:
                case FilterValueType.RatingFilter:
                case FilterValueType.EnumFilter:
                    bf.Condition = ImagePersistency.SafeParseInt(conditionText);
                    break;
                case FilterValueType.NumericFilter:
                    bf.Condition = ImagePersistency.SafeParseFloat(conditionText);
                    break;
                default:
                    bf.Condition = conditionText;
                    break;
            }

            // A missing attribute leaves the filter disabled as GetFilter made it; any value other
            // than "no", in any letter case, enables it, so "YES", "yes" and even "1" all enable.
            if (attribute != null)
                bf.Enabled = !(attribute.ToLower() == "no");
            return bf;
        }

        /// <summary>
        /// Sets m_type through the initializer after the constructor's Initialize has run; the
        /// public overload's Category assignment then re-derives it whenever the category differs
        /// from the catch-all.
        /// </summary>
        private static BaseFilter GetFilter(FilterValueType argType)
        {
            var bf = new BaseFilter {m_type = argType};
            return bf;
        }

        /// <summary>
        /// Each filter built here starts disabled with its category's default operator, and Boolean
        /// categories default to IsNot. Setting Category reruns Initialize, so the kind becomes the
        /// one GetFilterValueType derives from the category. The final Category assignment is a
        /// no-op because the category already matches.
        /// </summary>
        public static BaseFilter GetFilter(FilterCategoryType argType)
        {
            BaseFilter bf;
            switch (argType)
            {
                case FilterCategoryType.processed:
                case FilterCategoryType.adjusted:
                case FilterCategoryType.cropped:
                case FilterCategoryType.geotagged:
                case FilterCategoryType.jpeg:
                case FilterCategoryType.raw:
                case FilterCategoryType.movie:
                case FilterCategoryType.tiff:
                case FilterCategoryType.png:
                    bf = BaseFilter.GetFilter(FilterValueType.BooleanFilter);
                    // Category is assigned before Attribute because a category change resets the
                    // operator to the kind's default.
                    bf.Category = argType;
                    bf.Attribute = FilterAttributeType.eOpIsNot; // Default to false
                    break;
                case FilterCategoryType.colortag:
                    bf = GetFilter(FilterValueType.ColorTagFilter);
                    bf.Category = FilterCategoryType.colortag;
                    break;
                case FilterCategoryType.rating:
                    bf = GetFilter(FilterValueType.RatingFilter);
                    bf.Category = FilterCategoryType.rating;
                    break;
                case FilterCategoryType.date:
                    bf = GetFilter(FilterValueType.DateFilter);
                    bf.Category = FilterCategoryType.date;
                    break;
                case FilterCategoryType.places:
                    bf = GetFilter(FilterValueType.PlacesFilter);
                    bf.Category = FilterCategoryType.places;
                    break;
                case FilterCategoryType.flashmode:
                case FilterCategoryType.exposureprogram:
                case FilterCategoryType.exposuremode:
                case FilterCategoryType.meteringmode:
                case FilterCategoryType.drivemode:
                case FilterCategoryType.whitebalance:
                    bf = GetFilter(FilterValueType.EnumFilter);
                    bf.Category = argType;
                    break;
                case FilterCategoryType.shutterspeed:
                case FilterCategoryType.aperture:
                case FilterCategoryType.exposurecompensation:
                case FilterCategoryType.focallength:
                case FilterCategoryType.iso:
                case FilterCategoryType.flashcompensation:
                    bf = GetFilter(FilterValueType.NumericFilter);
                    bf.Category = argType;
                    break;
                default:
                    bf = GetFilter(FilterValueType.StringFilter);
                    bf.Category = argType;
                    break;
            }
            bf.Category = argType;
            // Enabled already starts false, so the setter sees no change and raises no event;
            // callers must enable the filter before Test filters anything.
            bf.Enabled = false;
            return bf;
        }

        /// <summary>
        /// Any category not listed here, including the catch-all, maps to the string kind.
        /// </summary>
        public static FilterValueType GetFilterValueType(FilterCategoryType argCategory)
        {
            switch (argCategory)
            {
                case FilterCategoryType.date:
                    return FilterValueType.DateFilter;
                    
                case FilterCategoryType.rating:
                    return FilterValueType.RatingFilter;
                    
                case FilterCategoryType.colortag:
                    return FilterValueType.ColorTagFilter;
                    
                case FilterCategoryType.processed:
                case FilterCategoryType.adjusted:
                case FilterCategoryType.cropped:
                case FilterCategoryType.geotagged:
                case FilterCategoryType.jpeg:
                case FilterCategoryType.raw:
                case FilterCategoryType.movie:
                case FilterCategoryType.tiff:
                case FilterCategoryType.png:
                    return FilterValueType.BooleanFilter;

                case FilterCategoryType.places:
                    return FilterValueType.PlacesFilter;
                    
                case FilterCategoryType.shutterspeed:
                case FilterCategoryType.aperture:
                case FilterCategoryType.exposurecompensation:
                case FilterCategoryType.focallength:
                case FilterCategoryType.iso:
                case FilterCategoryType.flashcompensation:
                    return FilterValueType.NumericFilter;
                    
                case FilterCategoryType.flashmode:
                case FilterCategoryType.exposureprogram:
                case FilterCategoryType.exposuremode:
                case FilterCategoryType.meteringmode:
                case FilterCategoryType.drivemode:
                case FilterCategoryType.whitebalance:
                    return FilterValueType.EnumFilter;
            }
            return FilterValueType.StringFilter;
        }

        private void OnPropertyChanged(string argPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(argPropertyName));
            }
        }

        /// <summary>
        /// Equal when attribute and category match and the conditions are the same reference or
        /// Equal each other, so a boxed int 3 equals another boxed int 3 but not a boxed float 3;
        /// Enabled, SearchType and Parent are ignored.
        /// </summary>
        internal bool CompareTo(BaseFilter argCompareToFilter)
        {
            return argCompareToFilter != null 
                && (this.Attribute == argCompareToFilter.Attribute) 
                && (this.Category == argCompareToFilter.Category) 
                && ((this.Condition == argCompareToFilter.Condition) || (this.Condition != null && argCompareToFilter.Condition != null && this.Condition.Equals(argCompareToFilter.Condition)));
        }
        #region Metadata Related
        /// <summary>
        /// Builds category metadata from a variant list through the kind's helper, or fills argCmt
        /// when one is given; a null list yields null without touching argCmt.
        /// </summary>
        internal static BaseFilterCategoryMetadata GetCategoryMetdata(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argFilterCategoryType, CancellationToken argCancellationToken, ICollectionFastStatsProvider argFastStatsProvider, BaseFilterCategoryMetadata argCmt = null)
        {
            if (argVariantList == null)
                return null;

            switch (GetFilterValueType(argFilterCategoryType))
            {
                case FilterValueType.StringFilter:
                    return StringFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                case FilterValueType.EnumFilter:
                    return EnumFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                case FilterValueType.NumericFilter:
                    return NumericFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                case FilterValueType.ColorTagFilter:
                    return ColorTagFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                case FilterValueType.DateFilter:
                    return DateFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                case FilterValueType.BooleanFilter:
                    return BooleanFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                case FilterValueType.RatingFilter:
                    return RatingFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                case FilterValueType.PlacesFilter:
                    return PlacesFilter.GetFilterMetadata(argVariantList, argFilterCategoryType, argCancellationToken, argCmt, argFastStatsProvider);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Flattens stacks to variants first, so the helper sees one entry per variant rather than
        /// per stack.
        /// </summary>
        internal static BaseFilterCategoryMetadata GetCategoryMetdataFromStacks(IEnumerable<IImagesStack> argStackList, FilterCategoryType argFilterCategoryType, CancellationToken argCancellationToken, ICollectionFastStatsProvider argCollectionFastStatsProvider)
        {
			return GetCategoryMetdata(GetVariantList(argStackList), argFilterCategoryType, argCancellationToken, argCollectionFastStatsProvider);
        }
		/// <summary>
		/// Adds the variants of the given stacks to existing metadata through the same path as
		/// UpdateCategoryMetdataWithNewVariants.
		/// </summary>
		internal static BaseFilterCategoryMetadata UpdateCategoryMetdataWithNewItems(IEnumerable<IImagesStack> argStackList, FilterCategoryType argFilterCategoryType, BaseFilterCategoryMetadata argCmt)
		{
			var newVariantList = GetVariantList(argStackList);
			return UpdateCategoryMetdataWithNewVariants(newVariantList, argFilterCategoryType, argCmt);
		}

		/// <summary>
		/// Passes the variants of deleted stacks to the removal path; the metadata it returns is
		/// discarded.
		/// </summary>
		internal static void UpdateCategoryMetdataWithDeletedStacks(IEnumerable<IImagesStack> argDeletedStackList, FilterCategoryType argFilterCategoryType, BaseFilterCategoryMetadata argCmt)
		{
			var deletedVariantList = GetVariantList(argDeletedStackList);
			UpdateCategoryMetdataWithDeletedVariants(deletedVariantList, argFilterCategoryType, argCmt);
		}

		/// <summary>
		/// A null list does nothing; ToArray snapshots each image's variants before the removal
		/// update runs.
		/// </summary>
		internal static void UpdateCategoryMetdataWithDeletedImages(IEnumerable<IImage> argDeletedImages, FilterCategoryType argFilterCategoryType, BaseFilterCategoryMetadata argCmt)
		{
			var deletedVariantList = new List<IVariant>();

			if (argDeletedImages != null)
			{
				foreach (var deletedImage in argDeletedImages)
				{
					deletedVariantList.AddRange(deletedImage.Variants.ToArray());
				}

				UpdateCategoryMetdataWithDeletedVariants(deletedVariantList, argFilterCategoryType, argCmt);
			}
		}

        /// <summary>
        /// The cast to the concrete Stack type throws InvalidCastException for any other stack
        /// implementation, and a null list throws too; ToList materialises the result, so later
        /// membership changes in the stacks do not alter what the helper receives.
        /// </summary>
        private static IEnumerable<ICoreVariant> GetVariantList(IEnumerable<IImagesStack> argStacks)
        {
            return argStacks.Cast<Stack>()
                .SelectMany(s => s.Images, (s, i) => new { s, i })
                .SelectMany(a => a.i.CoreVariants, (a, v) => v).ToList();
        }

        /// <summary>
        /// Passes one variant's old and new values to the kind's helper to update existing
        /// metadata; only the places helper also receives the property name.
        /// </summary>
        internal static void UpdateCategoryMetdata(FilterCategoryType argPropertyCategory, IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt, string argPropertyName)
        {
            switch (GetFilterValueType(argPropertyCategory))
            {
                case FilterValueType.StringFilter:
                   StringFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt);
                    break;
                case FilterValueType.EnumFilter:
                    EnumFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt);
                    break;
                case FilterValueType.NumericFilter:
                   NumericFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt);
                    break;
                case FilterValueType.ColorTagFilter:
                    ColorTagFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt);
                    break;
                case FilterValueType.DateFilter:
                    DateFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt);
                    break;
                case FilterValueType.BooleanFilter:
                    BooleanFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt);
                    break;
                case FilterValueType.RatingFilter:
                    RatingFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt);
                    break;
                case FilterValueType.PlacesFilter:
                    PlacesFilter.UpdateFilterMetadata(argVariant, argOldValue, argNewValue, argCmt, argPropertyName);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Clears the counts in argCmt, which must not be null, then recounts the whole list into
        /// the same object with no fast-stats provider; a null list leaves the counts cleared.
        /// </summary>
        internal static void InvalidateCategoryMetadata(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argFilterCategoryType, BaseFilterCategoryMetadata argCmt, CancellationToken argCancellationToken)
        {
            argCmt.ClearFieldCounts();
            GetCategoryMetdata(argVariantList, argFilterCategoryType, argCancellationToken, null, argCmt);
        }

        /// <summary>
        /// The only difference from the deleted-variants method below is the flag, true here and
        /// false there; only the numeric helper also takes the category.
        /// </summary>
        internal static BaseFilterCategoryMetadata UpdateCategoryMetdataWithNewVariants(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argFilterCategoryType, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariantList == null)
                return null;

            switch (GetFilterValueType(argFilterCategoryType))
            {
                case FilterValueType.StringFilter:
                  return StringFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt);
                case FilterValueType.EnumFilter:
                  return EnumFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt);
                case FilterValueType.NumericFilter:
                  return NumericFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt, argFilterCategoryType);
                case FilterValueType.ColorTagFilter:
                   return ColorTagFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt);
                case FilterValueType.DateFilter:
                   return DateFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt);
                case FilterValueType.BooleanFilter:
                    return BooleanFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt);
                case FilterValueType.RatingFilter:
                    return RatingFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt);
                case FilterValueType.PlacesFilter:
                    return PlacesFilter.UpdateFilterMetadataWithVariants(argVariantList, true, argCmt);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A null list yields null and leaves argCmt untouched.
        /// </summary>
        internal static BaseFilterCategoryMetadata UpdateCategoryMetdataWithDeletedVariants(IEnumerable<ICoreVariant> argDeletedVariantList, FilterCategoryType argFilterCategoryType, BaseFilterCategoryMetadata argCmt)
        {
            if (argDeletedVariantList == null)
                return null;

            switch (GetFilterValueType(argFilterCategoryType))
            {
                case FilterValueType.StringFilter:
                  return StringFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt);
                case FilterValueType.EnumFilter:
                  return EnumFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt);
                case FilterValueType.NumericFilter:
                  return NumericFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt, argFilterCategoryType);
                case FilterValueType.ColorTagFilter:
                  return ColorTagFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt);
                case FilterValueType.DateFilter:
                  return DateFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt);
                case FilterValueType.BooleanFilter:
                    return BooleanFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt);
                case FilterValueType.RatingFilter:
                    return RatingFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt);
                case FilterValueType.PlacesFilter:
                    return PlacesFilter.UpdateFilterMetadataWithVariants(argDeletedVariantList, false, argCmt);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        /// <summary>
        /// Builds a single-value filter that stays disabled, as GetFilter left it. Boolean
        /// categories unbox the condition to bool, so a non-bool throws InvalidCastException and
        /// null throws NullReferenceException. Their condition setter stores nothing, so the truth
        /// value lives only in the Is or IsNot operator; all other categories use Equals.
        /// </summary>
        internal static BaseFilter GetFilterForFinders(FilterCategoryType argFilterCategoryType, object argCondition)
        {
            BaseFilter filter = BaseFilter.GetFilter(argFilterCategoryType);
            switch (argFilterCategoryType)
            {
                case FilterCategoryType.processed:
                case FilterCategoryType.adjusted:
                case FilterCategoryType.cropped:
                case FilterCategoryType.geotagged:
                case FilterCategoryType.jpeg:
                case FilterCategoryType.raw:
                case FilterCategoryType.movie:
                case FilterCategoryType.tiff:
                case FilterCategoryType.png:
                    var value = (bool)argCondition;
                    filter.Attribute = value ? FilterAttributeType.eOpIs : FilterAttributeType.eOpIsNot; // Boolean filters need special handling since they use Is/Is not as their conditions
                    break;
                default:
                    filter.Attribute = FilterAttributeType.eOpEquals;
                    break;
            }
            filter.Condition = argCondition;
            return filter;
        }

        #region RepositoryTypeConversion

        /// <summary>
        /// Turns stored option values into the typed conditions each kind expects, one slot per
        /// input in the same order, with the text "null" becoming null; the result always has the
        /// input's length.
        /// </summary>
        public static object[] ConvertConditionForFilterType(FilterCategoryType argCategoryType, object[] argValues)
        {
            object[] result = new object[argValues.Length];
            int i = 0;
            var filterValueType = BaseFilter.GetFilterValueType(argCategoryType);
            switch (filterValueType)
            {
                case FilterValueType.ColorTagFilter:
                case FilterValueType.RatingFilter:
                    // Colour tag and rating values go through Convert.ToInt32, and values that
                    // fail to cast or parse become null.
                    Func<object, int> optionToNumberConverter = Convert.ToInt32;
                    foreach (var value in argValues)
                    {
                        result[i++] = ConvertOrNull(value, optionToNumberConverter);
                    }
                    break;
                case FilterValueType.BooleanFilter:
                    // Only values whose ToString is exactly "True" become true, so a bool true or
                    // the text "True" maps to true while "true" or "1" map to false; a null
                    // element throws on ToString.
                    foreach (var value in argValues)
                    {
                        if (value is string && value.ToString() == "null")
                            result[i++] = null;
                        else
                            result[i++] = value.ToString() == "True";
                    }
                    break;
                case FilterValueType.DateFilter:
                    foreach (var value in argValues)
                    {
                        var st = value.ToString();
                        // && binds tighter than ||, so values of one or two characters, or exactly
                        // four, are skipped without advancing i, leaving trailing nulls. For
                        // example, a four-character value followed by two yyyy-MM-dd values gives
                        // two DateTimes then a null.
                        if (st.Length >= 1 && st.Length <= 2 || st.Length == 4)
                            continue;
                        if (value is string && value.ToString() == "null")
                            result[i++] = null;
                        else
                            result[i++] = DateTime.ParseExact(st, "yyyy-MM-dd", CultureInfo.CurrentCulture);
                    }
                    break;
                case FilterValueType.NumericFilter:
                    // Numeric values go through Convert.ToSingle, and values that fail to cast or
                    // parse become null.
                    Func<object, float> optionToFloatConverter = Convert.ToSingle;
                    foreach (var value in argValues)
                    {
                        result[i++] = ConvertOrNull(value, optionToFloatConverter);
                    }
                    break;
                case FilterValueType.EnumFilter:
                    Func<object, int> optionToIntConverter = Convert.ToInt32;
                    foreach (var value in argValues)
                    {
                        // The placeholder "--", which DisplayCondition shows for a null condition,
                        // maps to 0 rather than null.
                        if (value is string && (value as string) == "--")
                        {
                            result[i++] = 0;
                        }
                        else
                        {
                            result[i++] = ConvertOrNull(value, optionToIntConverter);
                        }
                    }
                    break;
                default:
                    foreach (var value in argValues)
                    {
                        // Text kinds keep the ToString text; a null element throws
                        // NullReferenceException.
                        result[i++] = value.ToString() == "null" ? null : value.ToString();
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// The text "null" gives null, and so does a value the converter cannot cast or parse. An
        /// OverflowException, such as "99999999999" converted to Int32, is not caught and
        /// propagates. A null element reaches the converter, and Convert.ToInt32 and
        /// Convert.ToSingle return 0 for null.
        /// </summary>
        private static object ConvertOrNull<T>(object value, Func<object, T> argF)
        {
            if (value is string && String.Compare("null", (value as string)) == 0)
                return null;
            try
            {
                return argF(value);
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        #endregion
        /// <summary>
        /// Dispatches to the kind's matcher with the per-variant parsed set; an unknown kind
        /// matches nothing rather than throwing, so Test would drop every variant.
        /// </summary>
        private bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            switch (this.m_type)
            {
                case FilterValueType.BooleanFilter:
                    return BooleanFilter.TestCompliance(argVariant, argData);
                case FilterValueType.ColorTagFilter:
                    return ColorTagFilter.TestCompliance(argVariant, argData);
                case FilterValueType.DateFilter:
                    return DateFilter.TestCompliance(argVariant, argData);
                case FilterValueType.EnumFilter:
                    return EnumFilter.TestCompliance(argVariant, argData);
                case FilterValueType.NumericFilter:
                    return NumericFilter.TestCompliance(argVariant, argData);
                case FilterValueType.RatingFilter:
                    return RatingFilter.TestCompliance(argVariant, argData);
                case FilterValueType.StringFilter:
                    return StringFilter.TestCompliance(argVariant, argData);
                case FilterValueType.PlacesFilter:
                    return PlacesFilter.TestCompliance(argVariant, argData);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds a new filter with the same category, attribute, condition and enabled state
        /// through the copy constructor; the copy has no parent and no subscribers, so it can be
        /// attached to another group.
        /// </summary>
        public static BaseFilter Copy(BaseFilter argFilter)
        {
            return new BaseFilter(argFilter);
        }

        /// <summary>
        /// Delegates to CompareTo, so a null argument gives false.
        /// </summary>
        public bool Equals(BaseFilter argOther)
        {
            return this.CompareTo(argOther);
        }
    }
}
