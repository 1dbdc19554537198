/*
 * Filters variants by keyword. The condition is one keyword string, and it is compared against the
 * flattened hierarchy paths that KeywordHelpers builds from a variant's keywords. TestCompliance
 * does the matching for each attribute. GetValue and GroupChangesBetweenOldAndNewObjects feed the
 * same path lists to counting and change tracking. SplitConditions breaks a condition separated by
 * "|" into several. The condition is held as a string or null and is serialized with a "null"
 * sentinel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Keyword;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters.BaseFilters
{
internal class KeywordFilter : HierarchicalFilter, IHiearchicalTermsCreator
{
/// <summary>
/// The single keyword condition; null means no keyword.
/// </summary>
private string m_condition;

    private const string c_nullString = "null";

    protected override object GetCondition()
    {
        return m_condition;
    }

    protected override void SetCondition(object argValue)
    {   
        // A string is stored as is, and from a list only a string first element is taken. Any
        // other value, or a list whose first element is not a string, leaves the previous
        // condition in place.
        if ( argValue == null) m_condition = null;

        if (argValue is string) m_condition = argValue as string;


        if (argValue is IEnumerable<object>)
        {
            object first = (argValue as IEnumerable<object>).FirstOrDefault();
            if (first is string) m_condition = (string) first;
        }
    }

    protected override bool ValidateCondition(object argCondition)
    {
        return ValidateConditionStatic(argCondition);
    }

    internal static bool ValidateConditionStatic(object argCondition)
    {            
        // The string test is separate because string implements IEnumerable<char>, not
        // IEnumerable<object>, so the list test alone would reject it.
        return (argCondition == null || argCondition is IEnumerable<object> || argCondition is string);
    }

    public override string DisplayCondition => FilterDefinitionMethods.GetDisplayString(FilterCategoryType.Keywords, m_condition);

    public override IEnumerable<FilterAttributeType> SupportedAttributes
    {
        get
        {
            return BaseFilterAttribute.GetCategorySupportedAttributes(FilterCategoryType.Keywords);
        }
    }

    public override FilterAttributeType DefaultSearchAttribute => FilterAttributeType.Contains;

    public override CountInheritanceMode ParentInheritsCountFromChildren => CountInheritanceMode.IncludesChildren;

    protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
    {
        argVariant.AddKeywordAndAncestors((string)m_condition);
    }

    public override bool ConditionEquals(object argValue)
    {
        // Equal when both are null, when argValue is a one-element list holding the condition, or
        // when argValue is the same string.
        if (argValue == null && m_condition == null ) return true;
        IEnumerable<object> argValueList = argValue as IEnumerable<object>;
        if (argValueList != null && argValueList.Count() == 1 && argValueList.Contains(m_condition))
        {
            return true;
        }

        return argValue is string && ((string) argValue == m_condition);
    }

    protected override int CompareToInternal(BaseFilter argOther)
    {
        KeywordFilter stringListFilter = argOther as KeywordFilter;
        if (stringListFilter == null) throw new ArgumentException("argOther is not a KeywordFilter!", "argOther");
        // Throws when argOther is not a KeywordFilter. Otherwise it orders by the current
        // culture's string comparison, which places null before any string.
        return StringComparer.CurrentCulture.Compare(m_condition, (string)stringListFilter.Condition);
    }

    internal override (IEnumerable<object>, IEnumerable<object>) GroupChangesBetweenOldAndNewObjects(
        object argOldKeywords, object argNewKeywords, string argPropertyName, VariantMetadata argMetadata)
    {
        // Two nulls give two empty sequences. A side that is not a sequence of strings gives null
        // paths. Each side that is such a sequence is joined with commas and expanded to hierarchy
        // paths before StringListFilter.GetDifferences compares the two sides.
        if (argOldKeywords == null && argNewKeywords == null) return (new object[0], new object[0]);

        IEnumerable<string> oldKeywordCast = argOldKeywords as IEnumerable<string>;
        IEnumerable<string> newKeywordCast = argNewKeywords as IEnumerable<string>;

        IEnumerable<string> oldKeywordPaths = null;
        if (oldKeywordCast != null)
        {
            oldKeywordPaths = KeywordHelpers.GetKeywordFlattenedHierarchy(string.Join(",", oldKeywordCast)).Select(k => k.Path).ToArray();
        }

        IEnumerable<string> newKeywordPaths = null;
        if (newKeywordCast != null)
        {
            newKeywordPaths = KeywordHelpers.GetKeywordFlattenedHierarchy(string.Join(",", newKeywordCast)).Select(k => k.Path).ToArray();
        }

        (IEnumerable<object> old, IEnumerable<object> @new) changes =
            StringListFilter.GetDifferences(oldKeywordPaths, newKeywordPaths);
        return (changes.old, changes.@new);
    }

    protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
    {
        // The variant's keywords are joined with commas and expanded into hierarchy paths, so
        // matching runs against every path, not only the stored keywords.
        IEnumerable<string> keywords = null;
        if (argVariant.Keywords != null)
        {
            keywords = KeywordHelpers.GetKeywordFlattenedHierarchy(string.Join(",", argVariant.Keywords)).Select(k => k.Path);
        }

        bool returnValue = false;
        string target = argData.Condition as string;

        // An empty or null target selects on presence: IsEqualTo and HasNone match variants with
        // no keywords, and IsNotEqualTo and HasAny match variants with some. A non-empty target
        // needs an exact path for the first pair and no such path for the second. A variant
        // without keywords always passes the second pair.
        switch (argData.Attribute)
        {
            case FilterAttributeType.IsEqualTo:
            case FilterAttributeType.HasNone:
                if (string.IsNullOrEmpty(target))
                {
                    returnValue = (null == keywords || !keywords.Any());
                }
                else
                {
                    returnValue = keywords != null && keywords.Contains(target);
                }
                break;

            case FilterAttributeType.IsNotEqualTo:
            case FilterAttributeType.HasAny:
                if (string.IsNullOrEmpty(target))
                {
                    returnValue = (null != keywords && keywords.Any());
                }
                else
                {
                    returnValue =  keywords != null ? !keywords.Contains(target) : true;
                }
                break;


            // For the text attributes an empty target matches every variant. Contains matches
            // ordinally, while StartsWith and EndsWith with a string argument use the current
            // culture.
            case FilterAttributeType.Contains:
                returnValue = string.IsNullOrEmpty(target) || (keywords != null && keywords.Any(kw => kw.Contains(target)));
                break;
            case FilterAttributeType.NotContains:
                returnValue = string.IsNullOrEmpty(target) || keywords == null || keywords.All(kw => !kw.Contains(target));
                break;
            case FilterAttributeType.StartsWith:
                returnValue = string.IsNullOrEmpty(target) || (keywords != null && keywords.Any(kw => kw.StartsWith(target)));
                break;
            case FilterAttributeType.EndsWith:
                returnValue = string.IsNullOrEmpty(target) || (keywords != null && keywords.Any(kw => kw.EndsWith(target)));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return returnValue;
    }

    internal override string GetSerializedCondition()
    {
        // Null is written as the sentinel text, and DeserializeConditionStatic turns that text
        // back into null.
        return m_condition ?? c_nullString;
    }

    internal override object DeserializeCondition(string argSerializedCondition)
    {
        return DeserializeConditionStatic(argSerializedCondition);
    }

    internal static string DeserializeConditionStatic(string argSerializedCondition)
    {
        if (argSerializedCondition == c_nullString)
            return null;
        return argSerializedCondition;
    }

    protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
    {
        // A variant without keywords still yields one value, a null, instead of an empty sequence.
        if (argVariant.Keywords == null || !argVariant.Keywords.Any())
        {
            return new object[]{null};
        }
        return KeywordHelpers.GetKeywordFlattenedHierarchy(string.Join(",", argVariant.Keywords)).Select(k => k.Path);
    }

    public override object[] SplitConditions(object argCondition)
    {
        string condition = argCondition as string;
        // A null condition gives a one-element array holding null.
        if (null == condition) return new object[]{null};
        
        // The condition is split on "|" with empty parts kept. The result array is sized by that
        // part count and filled from Integrate's output, which is given a combiner that rejoins
        // neighbouring parts with "|".
        string[] keywordArray = condition.Split(new string[]{"|"}, StringSplitOptions.None);
        object[] newConditions = new object[keywordArray.Length];

        string[] stringArray = keywordArray.Integrate((a, b) => a + "|" + b).ToArray();

        for (int i = 0; i < stringArray.Length; i++)
        {
            newConditions[i] = stringArray[i];
        }

        return newConditions;
    }

    public override bool IsValidMetadataTerm(string argKeyword)
    {
        return (base.IsValidMetadataTerm(argKeyword) && KeywordHelpers.IsValidHierarchicalKeyword(argKeyword));
    }

    public string[] MakeHierarchicalTerms(string argCondition)
    {
        // Returns the flattened hierarchy paths for a term that passes both the base check and the
        // hierarchical keyword check, and null otherwise.
        if (IsValidMetadataTerm(argCondition))
        {
            return KeywordHelpers.GetKeywordFlattenedHierarchy(argCondition).Select(k => k.Path).ToArray();
        }

        return null;
    }
}
}
