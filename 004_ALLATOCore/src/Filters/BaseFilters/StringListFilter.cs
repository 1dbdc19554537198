/*
 * Filters a variant on one of four IPTC string-list properties, picked by filter category, against
 * a single string condition. TestCompliance lowercases both sides and applies the chosen
 * attribute: exact element match, its negation, substring, prefix or suffix. ApplyToVariant
 * appends the condition to the matching list when it is missing. GetDifferences turns an old and a
 * new list into added and removed values, and the condition is serialized as the raw string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters.BaseFilters;

internal class StringListFilter : BaseFilter
{
    /// <summary>
    /// Holds the single string condition, where null means no condition.
    /// </summary>
    private string m_condition;

    protected override object GetCondition()
    {
        return m_condition;
    }

    /// <summary>
    /// The checks are separate ifs rather than else-ifs. A value of any other type leaves the
    /// previous condition in place. From a list only the first element is taken, and only if it is
    /// a string: ["beach", "sunset"] becomes "beach", while an empty list changes nothing.
    /// </summary>
    protected override void SetCondition(object argValue)
    {
        if (argValue == null)
        {
            m_condition = null;
        }

        if (argValue is string)
        {
            m_condition = argValue as string;
        }

        if (argValue is IEnumerable<object>)
        {
            var n = ((IEnumerable<object>)argValue).FirstOrDefault();

            if (n is string)
            {
                m_condition = (string)n;
            }
        }
    }

    /// <summary>
    ///     Validates that the conditions are of the appropriate data type for this filter type
    /// </summary>
    /// <param name="argCondition"></param>
    /// <returns></returns>
    protected override bool ValidateCondition(object argCondition)
    {
        return ValidateConditionStatic(argCondition);
    }

    /// <summary>
    ///     Validates that the conditions are of the appropriate data type for this filter type
    /// </summary>
    /// <param name="argCondition"></param>
    /// <returns></returns>
    internal static bool ValidateConditionStatic(object argCondition)
    {
        // Accepts null, any sequence of reference-typed objects, or a string. Element types are
        // not checked here.
        return argCondition == null ||
           argCondition is IEnumerable<object> ||
           argCondition is string;
    }

    public override string DisplayCondition
    {
        get { return FilterDefinitionMethods.GetDisplayString(Category, m_condition); }
    }

    public override IEnumerable<FilterAttributeType> SupportedAttributes
    {
        get { return StringListFilterAttribute.SupportedAttributes; }
    }

    internal override (IEnumerable<object>, IEnumerable<object>) GroupChangesBetweenOldAndNewObjects(
        object argOldValues,
        object argNewValues,
        string argPropertyName,
        VariantMetadata argMetadata)
    {
        // When both sides are null, no changes are reported.
        if (argOldValues == null && argNewValues == null)
        {
            return (Array.Empty<object>(), Array.Empty<object>());
        }

        // A value that is not a sequence of strings becomes null here and is then handled by
        // GetDifferences through its IsNullOrEmpty checks.
        var oldValues = argOldValues as IEnumerable<string>;
        var newValues = argNewValues as IEnumerable<string>;
        var changes = GetDifferences(oldValues, newValues);

        return (changes.Item1, changes.Item2);
    }

    /// <summary>
    ///     Computes the added and removed values between new and old string lists
    /// </summary>
    /// <remarks>Made public for plugin developer use</remarks>
    /// <param name="argOldValues">The original collection</param>
    /// <param name="argNewValues">The collection that may include changes</param>
    /// <returns>a normalized tuple consisting of items added, items removed</returns>
    public static (IEnumerable<string>, IEnumerable<string>) GetDifferences(
        IEnumerable<string> argOldValues,
        IEnumerable<string> argNewValues)
    {
        // Except is a lazy set difference, so duplicates collapse and the inputs are read only
        // when the results are enumerated. For example, old ["a", "b"] and new ["b", "c"] give
        // added ["c"] and removed ["a"].
        bool oldValuesEmpty = argOldValues.IsNullOrEmpty();
        bool newValuesEmpty = argNewValues.IsNullOrEmpty();

        // Case A) - totally new set of list items - we return the argNewValues as new and a single null entry as removed
        if (oldValuesEmpty && !newValuesEmpty)
        {
            // new string[1] is a one-element array holding null, so "nothing before" is reported
            // as one null removal.
            return (argNewValues, new string[1]);
        }

        // Case B) - the new list replaced the old one, or some combination of both - Get the difference and return
        if (!oldValuesEmpty && !newValuesEmpty)
        {
            var (newValues, removedValues) = (argNewValues.Except(argOldValues), argOldValues.Except(argNewValues));
            return (newValues, removedValues);
        }

        // Case C) - old list exists, and all values are being erased - we need to report added:(null entry), removed:(Prior list items)
        if (!oldValuesEmpty && newValuesEmpty)
        {
            return (new string[1], argOldValues);
        }

        // Case D) - Both lists are empty - no changes to report, so we should empty sets
        return (Array.Empty<string>(), Array.Empty<string>());
    }

    protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
    {
        // A condition that is not a string becomes null.
        var condition = argData.Condition as string;

        // In each case the condition is added only when the list lacks it. Contains here uses
        // default string equality and is case-sensitive, so "Beach" is added even when "beach" is
        // present. Any category not listed leaves the variant unchanged.
        switch (argData.Category)
        {
            case FilterCategoryType.IptcImageScene:
                {
                    var value = ((ICoreVariant)argVariant).IptcImageScene;

                    if (value != null && value.Contains(condition))
                    {
                        // This break leaves the switch and skips the add.
                        break;
                    }

                    ((ICoreVariant)argVariant).AddIptcImageScene(condition);
                }

                break;
            case FilterCategoryType.SubjectCode:
                {
                    var subjectCode = ((ICoreVariant)argVariant).IptcSubjectCode;

                    if (subjectCode != null && subjectCode.Contains(condition))
                    {
                        break;
                    }

                    ((ICoreVariant)argVariant).AddIptcSubjectCode(condition);
                }

                break;
            case FilterCategoryType.VariantSupplementalCategories:
                {
                    var value = ((ICoreVariant)argVariant).IptcContentSupplementalCategories;

                    if (value != null && value.Contains(condition))
                    {
                        break;
                    }

                    ((ICoreVariant)argVariant).AddSupplementalCategory(condition);
                }

                break;
            // Same add-if-missing rule as the cases above, written as a single condition.
            case FilterCategoryType.GettyPersonality:
                if (((ICoreVariant)argVariant).IptcGettyPersonality == null ||
                    !((ICoreVariant)argVariant).IptcGettyPersonality.Contains(condition))
                {
                    ((ICoreVariant)argVariant).AddGettyPersonality(condition);
                }

                break;
        }
    }

    public override bool ConditionEquals(object argValue)
    {
        // Matches when both are null, when the value is a one-element sequence holding the
        // condition (["x"] matches "x", ["x", "y"] does not), or when it is an equal string.
        if (argValue == null && m_condition == null)
        {
            return true;
        }

        if (argValue is System.Collections.Generic.IEnumerable<object> a &&
            a.Count() == 1 &&
            a.Contains(m_condition))
        {
            return true;
        }

        return argValue is string && (string)argValue == m_condition;
    }

    protected override int CompareToInternal(BaseFilter argOther)
    {
        var strFilter = argOther as StringListFilter;

        if (strFilter == null)
        {
            // Comparing with a filter of another type throws rather than returning an order.
            throw new ArgumentException("argOther is not a StringListFilter!", "argOther");
        }

        // Uses culture-aware ordering, in which a null string sorts before any non-null one.
        return StringComparer.CurrentCulture.Compare(
            m_condition,
            (string)strFilter.Condition);
    }

    protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
    {
        IEnumerable<string> stringValues;
        // The category picks the list to test, and any other category throws.
        switch (argData.Category)
        {
            case FilterCategoryType.IptcImageScene:
                stringValues = ((ICoreVariant)argVariant).IptcImageScene;
                break;

            case FilterCategoryType.SubjectCode:
                stringValues = ((ICoreVariant)argVariant).IptcSubjectCode;
                break;

            case FilterCategoryType.VariantSupplementalCategories:
                stringValues = ((ICoreVariant)argVariant).IptcContentSupplementalCategories;
                break;

            case FilterCategoryType.GettyPersonality:
                stringValues = ((ICoreVariant)argVariant).IptcGettyPersonality;
                break;
            default:
                throw new InvalidEnumArgumentException("argCategory");
        }

        var condition = argData.Condition as string;

        // A missing list and a missing condition count as a match, while only one of them missing
        // counts as a mismatch.
        if (stringValues == null && condition == null)
        {
            return true;
        }

        if (stringValues == null || condition == null)
        {
            return false;
        }

        // Both sides are lowercased, so every attribute below ignores case.
        condition = condition.ToLower();

        var list = stringValues.Select(s => s.ToLower()).ToList();

        var result = false;
        switch (argData.Attribute)
        {
            // Exact element match, for example list ["Sunset Beach"] with condition "beach":
            // IsEqualTo is false, while Includes and Ends are true.
            case FilterAttributeType.IsEqualTo:
            case FilterAttributeType.IncludeIgnoreCase:
                result = list.Contains(condition);
                break;
            case FilterAttributeType.IsNotEqualTo:
            case FilterAttributeType.ExcludeIgnoreCase:
                result = !list.Contains(condition);
                break;
            case FilterAttributeType.Includes:
                result = list.Any(value => value.Contains(condition));
                break;
            case FilterAttributeType.Excludes:
                result = !list.Any(value => value.Contains(condition));
                break;
            case FilterAttributeType.Begins:
                result = list.Any(value => value.StartsWith(condition));
                break;
            case FilterAttributeType.Ends:
                result = list.Any(value => value.EndsWith(condition));
                break;

            // Any attribute not listed throws.
            default:
                throw new ArgumentOutOfRangeException();
        }

        return result;
    }

    internal override string GetSerializedCondition()
    {
        // The serialized form is the condition string itself, and deserializing returns it
        // unchanged, so a round trip gives back the same string.
        return m_condition;
    }

    internal override object DeserializeCondition(string argSerializedCondition)
    {
        return DeserializeConditionStatic(argSerializedCondition);
    }

    /// <summary>
    ///     Deserializes the condition from the given string.
    /// </summary>
    /// <param name="argSerializedCondition"></param>
    /// <returns></returns>
    internal static string DeserializeConditionStatic(string argSerializedCondition)
    {
        return argSerializedCondition;
    }

    protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
    {
        IReadOnlyList<string> stringValues;
        switch (argCategory)
        {
            case FilterCategoryType.IptcImageScene:
                stringValues = ((ICoreVariant)argVariant).IptcImageScene;
                break;

            case FilterCategoryType.SubjectCode:
                stringValues = ((ICoreVariant)argVariant).IptcSubjectCode;
                break;

            case FilterCategoryType.VariantSupplementalCategories:
                stringValues = ((ICoreVariant)argVariant).IptcContentSupplementalCategories;
                break;

            case FilterCategoryType.GettyPersonality:
                stringValues = ((ICoreVariant)argVariant).IptcGettyPersonality;
                break;
            default:
                throw new InvalidEnumArgumentException(nameof(argCategory));
        }

        // Duplicates are removed. A null list yields a one-element array holding null, so "no
        // values" shows up as a single null entry, matching the null entries that GetDifferences
        // reports.
        return (stringValues?.Distinct()) ?? new string[1];
    }
}
