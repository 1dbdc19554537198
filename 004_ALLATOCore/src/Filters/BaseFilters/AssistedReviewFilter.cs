/*
 * Turns an image's assisted-review eye state, eye focus and exposure values into a list of
 * status/sub-status pairs, and tests the one stored pair against that list.
 * BuildMatchingConditions does the mapping for both callers. GetValue feeds it the image's current
 * values for TestCompliance. GroupChangesBetweenOldAndNewObjects feeds it metadata with one
 * property replaced by its old or new value, to find which pairs appear or disappear. The stored
 * pair, m_condition, can be set from an object, a string or a list, and round-trips as
 * "Status|SubStatus" text, with "null" meaning no condition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.Filters;
using ALLATO.Core.AssistedReview;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Filters.BaseFilters
{
    /// <summary>
    /// Holds at most one condition pair in m_condition. SplitConditions expands a pair that has a
    /// sub-status into its bare parent status plus the pair itself.
    /// </summary>
    public class AssistedReviewFilter : HierarchicalFilter
    {
        /// <summary>
        /// CompareToInternal sorts by these underlying values, so reordering members changes filter
        /// ordering. Serialize writes member names, so renaming one breaks stored strings.
        /// </summary>
        public enum AssistedReviewStatus
        {
            NotReviewed,
            NoIssuesDetected,
            NeedsReview,
            IssuesDetected,
            CantTell
        }

        /// <summary>
        /// The same sub-status is reused under different statuses. ClosedEyes, for example, is
        /// paired with both IssuesDetected and CantTell, so a sub-status only has meaning together
        /// with its Status.
        /// </summary>
        public enum AssistedReviewSubStatus
        {
            None,
            LikelyClosedEyes,
            LikelyOutOfFocusEyes,
            ClosedEyes,
            OutOfFocusEyes,
            BadExposure
        }

        /// <summary>
        /// Equals and GetHashCode compare both fields by value. This is what lets Except, Any and
        /// ConditionEquals treat separately built instances as the same pair.
        /// </summary>
        public class AssistedReviewConditionSet
        {
            public AssistedReviewStatus Status { get; }
            public AssistedReviewSubStatus SubStatus { get; }

            public AssistedReviewConditionSet(
                AssistedReviewStatus argStatus,
                AssistedReviewSubStatus argSubStatus = AssistedReviewSubStatus.None)
            {
                Status = argStatus;
                SubStatus = argSubStatus;
            }

            public override bool Equals(object argObj)
            {
                return argObj is AssistedReviewConditionSet other &&
                       Status == other.Status &&
                       SubStatus == other.SubStatus;
            }

            public override int GetHashCode() => HashCode.Combine(Status, SubStatus);

            /// <summary>
            /// The sub-status is written only when it is not None. For example, (IssuesDetected,
            /// ClosedEyes) gives "IssuesDetected|ClosedEyes" and (NotReviewed, None) gives
            /// "NotReviewed".
            /// </summary>
            public string Serialize()
            {
                if (SubStatus != AssistedReviewSubStatus.None)
                {
                    return $"{Status.ToString()}|{SubStatus.ToString()}";
                }
                else
                {
                    return Status.ToString();
                }
            }

            /// <summary>
            /// Returns null for an empty value, for the "null" marker, and for an unknown status
            /// name. This Enum.TryParse overload is case-sensitive and also accepts numeric text,
            /// so "issuesdetected" fails but "2" parses to the member with value 2.
            /// </summary>
            public static AssistedReviewConditionSet? TryDeserialize(string argValue)
            {
                if (string.IsNullOrEmpty(argValue) || argValue == c_nullString)
                {
                    return null;
                }

                string[] parts = argValue.Split('|');
                if (!Enum.TryParse<AssistedReviewStatus>(parts[0], out var status))
                {
                    return null;
                }

                // "IssuesDetected|" splits into two parts with an empty second part, which fails
                // to parse and gives null. "A|B|C" has three parts and also gives null.
                return parts.Length switch
                {
                    1 => new AssistedReviewConditionSet(status, AssistedReviewSubStatus.None),
                    2 when Enum.TryParse<AssistedReviewSubStatus>(
                        parts[1],
                        out var subStatus)
                        => new AssistedReviewConditionSet(status, subStatus),
                    _ => null
                };
            }
        }

        /// <summary>
        /// Written by GetSerializedCondition when no condition is set, and mapped back to null by
        /// TryDeserialize.
        /// </summary>
        private const string c_nullString = "null";
        private AssistedReviewConditionSet? m_condition;

        protected override object GetCondition() => m_condition;

        /// <summary>
        /// A null argument clears the condition. A string that TryDeserialize rejects also clears
        /// it, because the null result is stored. Any other unrecognised type leaves the current
        /// condition unchanged.
        /// </summary>
        protected override void SetCondition(object argValue)
        {
            if (argValue == null)
            {
                m_condition = null;
                return;
            }

            if (argValue is AssistedReviewConditionSet condition)
            {
                m_condition = condition;
                return;
            }

            if (argValue is string serializedCondition)
            {
                m_condition = AssistedReviewConditionSet.TryDeserialize(serializedCondition);
                return;
            }

            // Only the first element is used. If the list is empty or its first element is not a
            // pair, m_condition keeps its previous value rather than being cleared.
            if (argValue is IEnumerable<object> enumerable)
            {
                var fromObjects = enumerable.FirstOrDefault() as AssistedReviewConditionSet;

                if (fromObjects != null)
                {
                    m_condition = fromObjects;
                }
            }
        }

        protected override bool ValidateCondition(object argCondition) =>
            ValidateConditionStatic(argCondition);

        /// <summary>
        /// Accepts any string without parsing it, so a malformed string passes validation and later
        /// becomes null in SetCondition.
        /// </summary>
        internal static bool ValidateConditionStatic(object argCondition) =>
            argCondition == null ||
            argCondition is AssistedReviewConditionSet ||
            argCondition is string;

        public override string DisplayCondition =>
            FilterDefinitionMethods.GetDisplayString(FilterCategoryType.AssistedReview, m_condition);

        public override IEnumerable<FilterAttributeType> SupportedAttributes =>
            BaseFilterAttribute.GetCategorySupportedAttributes(FilterCategoryType.AssistedReview);

        public override FilterAttributeType DefaultSearchAttribute =>
            FilterAttributeType.Equals;

        public override CountInheritanceMode ParentInheritsCountFromChildren =>
            CountInheritanceMode.IncludesChildren;

        /// <summary>
        /// Left empty because matching is done entirely in TestCompliance.
        /// </summary>
        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData) { }

        /// <summary>
        /// Null matches only when no condition is stored. A list matches only when it holds exactly
        /// one element and that element equals the stored pair. A string never matches, even one
        /// that would deserialize to the stored pair, because it falls to the default arm.
        /// </summary>
        public override bool ConditionEquals(object argValue)
        {
            var condition = argValue switch
            {
                null => m_condition == null,
                AssistedReviewConditionSet directValue => directValue.Equals(m_condition),
                IEnumerable<object> enumerable =>
                    enumerable.ToList() is
                    {
                        Count: 1
                    } list && list[0] is AssistedReviewConditionSet innerValue &&
                    innerValue.Equals(m_condition),
                _ => false
            };

            return condition;
        }

        /// <summary>
        /// A null condition sorts first, then pairs sort by Status value, then by SubStatus value.
        /// For example, (NeedsReview, None) against (NeedsReview, LikelyClosedEyes) has equal
        /// statuses, so None (0) against LikelyClosedEyes (1) gives a negative result.
        /// </summary>
        protected override int CompareToInternal(BaseFilter argOther)
        {
            if (argOther is not AssistedReviewFilter other)
                throw new ArgumentException("argOther is not an AssistedReviewFilter!");

            if (m_condition == null) return other.m_condition == null ? 0 : -1;
            if (other.m_condition == null) return 1;

            int statusComparison = m_condition.Status.CompareTo(other.m_condition.Status);
            return statusComparison != 0
                   ? statusComparison
                   : m_condition.SubStatus.CompareTo(other.m_condition.SubStatus);
        }

        /// <summary>
        /// Returns the pairs that the new property value adds and the pairs the old value removes,
        /// with null metadata giving two empty lists. If the eyes state changes from LikelyClosed
        /// to Closed, the NeedsReview pairs land in removed and the IssuesDetected pairs in added.
        /// Except drops any pair present in both sets, and it also removes duplicates.
        /// </summary>
        internal override (IEnumerable<object>, IEnumerable<object>)
            GroupChangesBetweenOldAndNewObjects(object argOldValue, object argNewValue, string argPropertyName,
                VariantMetadata argMetadata)
        {
            if (argMetadata == null)
            {
                return (Array.Empty<object>(), Array.Empty<object>());
            }

            IEnumerable<AssistedReviewConditionSet> oldValues =
                GetFilterValuesFromMetadata(argMetadata, argPropertyName, argOldValue);
            IEnumerable<AssistedReviewConditionSet> newValues =
                GetFilterValuesFromMetadata(argMetadata, argPropertyName, argNewValue);

            var added = newValues.Except(oldValues).Cast<object>().ToList();
            var removed = oldValues.Except(newValues).Cast<object>().ToList();

            return (added, removed);
        }

        /// <summary>
        /// Only the property named by argPropertyName takes argValue, through its converter; the
        /// other two values come from the metadata's stored data. An unrecognised property name
        /// takes all three from metadata, so the old and new sets are equal and no change is
        /// reported.
        /// </summary>
        private static IEnumerable<AssistedReviewConditionSet> GetFilterValuesFromMetadata(
            VariantMetadata argMetadata,
            string argPropertyName,
            object argValue)
        {
            var eyesState = argPropertyName == "IB_I_ASSISTED_REVIEW_EYES_STATE"
                ? AssistedReviewMcHelper.ConvertToMcEyesState(argValue)
                : argMetadata.McAssistedReviewData.EyesState;
            var eyesFocus = argPropertyName == "IB_I_ASSISTED_REVIEW_EYES_FOCUS"
                ? AssistedReviewMcHelper.ConvertToMcEyesFocus(argValue)
                : argMetadata.McAssistedReviewData.EyesFocus;
            var exposure = argPropertyName == "IB_I_ASSISTED_REVIEW_EXPOSURE"
                ? AssistedReviewMcHelper.ConvertToMcExposure(argValue)
                : argMetadata.McAssistedReviewData.Exposure;

            return BuildMatchingConditions(new McAssistedReviewData(
                eyesState,
                eyesFocus,
                exposure));
        }

        /// <summary>
        /// Equals and Contains both mean the image's pair list includes the stored pair;
        /// DoesNotEqual and DoesNotContain mean it does not. Any other attribute fails, as does a
        /// condition in argData that is not a pair, such as a raw string.
        /// </summary>
        protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            if (GetValue(argVariant, Category) is not IEnumerable<object> enumerable)
            {
                return false;
            }

            var conditions = enumerable.OfType<AssistedReviewConditionSet>().ToArray();
            if (argData.Condition is not AssistedReviewConditionSet condition)
            {
                return false;
            }

            return argData.Attribute switch
            {
                FilterAttributeType.Equals or FilterAttributeType.Contains => conditions.Any(v => v.Equals(condition)),
                FilterAttributeType.DoesNotEqual or FilterAttributeType.DoesNotContain => !conditions.Any(v =>
                    v.Equals(condition)),
                _ => false
            };
        }

        /// <summary>
        /// No condition is written as the "null" marker, which DeserializeCondition turns back into
        /// null.
        /// </summary>
        internal override string GetSerializedCondition() =>
            m_condition?.Serialize() ?? c_nullString;

        internal override object? DeserializeCondition(string argSerializedCondition) =>
            DeserializeConditionStatic(argSerializedCondition);

        internal static AssistedReviewConditionSet? DeserializeConditionStatic(string argSerializedCondition) =>
            AssistedReviewConditionSet.TryDeserialize(argSerializedCondition);

        /// <summary>
        /// A null variant yields an empty array. Any other variant is cast to ICoreVariant, which
        /// throws InvalidCastException if the cast fails. A null CoreImage passes three null
        /// values, which IsNotReviewed counts as not reviewed.
        /// </summary>
        protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            if (argVariant == null)
            {
                return new object[0];
            }

            var image = ((ICoreVariant)argVariant).CoreImage;
            var matchingConditions = BuildMatchingConditions(
                new McAssistedReviewData(
                    image?.AssistedReviewEyesState,
                    image?.AssistedReviewEyesFocus,
                    image?.AssistedReviewExposure));

            return matchingConditions.Count > 0
                ? matchingConditions.Cast<object>().ToArray()
                : new object[0];
        }

        /// <summary>
        /// An image can match several statuses at once. For example, eyes LikelyClosed with
        /// BadExposure yields NeedsReview, (NeedsReview, LikelyClosedEyes), IssuesDetected and
        /// (IssuesDetected, BadExposure), besides any NoIssuesDetected pair. Each bare status pair
        /// is added before its sub-status pairs, so a filter on a status alone matches every image
        /// that has any sub-status under it.
        /// </summary>
        private static List<AssistedReviewConditionSet> BuildMatchingConditions(
            McAssistedReviewData argData)
        {
            var eyesState = argData.EyesState;
            var eyesFocus = argData.EyesFocus;
            var exposure = argData.Exposure;
            var conditions = new List<AssistedReviewConditionSet>();

            // This pair is driven only by the flag, and the code below does not suppress issue
            // pairs when the flag is set.
            if (argData.HasNoIssuesDetected)
            {
                conditions.Add(new(
                    AssistedReviewStatus.NoIssuesDetected,
                    AssistedReviewSubStatus.None));
            }
            // Categorize by lowest to highest priority. This way, issues can take
            // priority over less serious issues in the UI, and
            // `CantTell` can provide context as to which issues weren't addressed.

            // NotReviewed: No Eye State, Focus, or Exposure value.
            if (IsNotReviewed(eyesState, eyesFocus, exposure))
            {
                conditions.Add(new(
                    AssistedReviewStatus.NotReviewed,
                    AssistedReviewSubStatus.None));
            }

            // NeedsReview: Potential closed/out of focus eyes that haven't been
            // verified by a human. Other categories may stack on top of NeedsReview,
            // showing that the reviewer has already determined the issue to be valid
            // or false.
            if (IsNeedsReview(eyesState, eyesFocus, exposure))
            {
                conditions.Add(new(
                    AssistedReviewStatus.NeedsReview,
                    AssistedReviewSubStatus.None));

                if (eyesState == McAssistedReviewEyesState.LikelyClosed)
                {
                    conditions.Add(new(
                        AssistedReviewStatus.NeedsReview,
                        AssistedReviewSubStatus.LikelyClosedEyes));
                }

                if (eyesFocus == McAssistedReviewEyesFocus.LikelyOutOfFocus)
                {
                    conditions.Add(new(
                        AssistedReviewStatus.NeedsReview,
                        AssistedReviewSubStatus.LikelyOutOfFocusEyes));
                }
            }

            // IssuesDetected: Explicit closed/out of focus eyes or bad exposure issues.
            // Bypasses NeedsReview and goes straight to IssuesDetected since no human
            // verification is needed.
            if (IsIssuesDetected(eyesState, eyesFocus, exposure))
            {
                conditions.Add(new(
                    AssistedReviewStatus.IssuesDetected,
                    AssistedReviewSubStatus.None));

                if (eyesState == McAssistedReviewEyesState.Closed)
                {
                    conditions.Add(new(
                        AssistedReviewStatus.IssuesDetected,
                        AssistedReviewSubStatus.ClosedEyes));
                }

                if (eyesFocus == McAssistedReviewEyesFocus.OutOfFocus)
                {
                    conditions.Add(new(
                        AssistedReviewStatus.IssuesDetected,
                        AssistedReviewSubStatus.OutOfFocusEyes));
                }

                // Exposure has a sub-status only here, because IsNeedsReview and IsCantTell ignore
                // exposure.
                if (exposure == McAssistedReviewExposure.BadExposure)
                {
                    conditions.Add(new(
                        AssistedReviewStatus.IssuesDetected,
                        AssistedReviewSubStatus.BadExposure));
                }
            }

            // CantTell shows ambiguous issues; hide it entirely when a
            // NoIssuesDetected alias is present, so the filter doesn't
            // show lots of noise.
            if (!argData.HasNoIssuesDetected &&
                IsCantTell(eyesState, eyesFocus, exposure))
            {
                // CantTell reuses the ClosedEyes and OutOfFocusEyes sub-statuses, so (CantTell,
                // ClosedEyes) differs from (IssuesDetected, ClosedEyes) only by its status.
                conditions.Add(new(AssistedReviewStatus.CantTell, AssistedReviewSubStatus.None));
                if (eyesState == McAssistedReviewEyesState.CantTell)
                {
                    conditions.Add(
                        new(AssistedReviewStatus.CantTell, AssistedReviewSubStatus.ClosedEyes));
                }

                if (eyesFocus == McAssistedReviewEyesFocus.CantTell)
                {
                    conditions.Add(
                        new(AssistedReviewStatus.CantTell, AssistedReviewSubStatus.OutOfFocusEyes));
                }
            }

            return conditions;
        }

        /// <summary>
        /// True only when all three values are null. If any value is set but none of the checks
        /// match and the flag is false, the list is empty, and GetValue returns an empty array.
        /// </summary>
        private static bool IsNotReviewed(
            McAssistedReviewEyesState? argEyesState,
            McAssistedReviewEyesFocus? argEyesFocus,
            McAssistedReviewExposure? argExposure) =>
            argEyesState == null &&
            argEyesFocus == null &&
            argExposure == null;

        /// <summary>
        /// Exposure plays no part here: only the "likely" eye values count as needing review.
        /// </summary>
        private static bool IsNeedsReview(
            McAssistedReviewEyesState? argEyesState,
            McAssistedReviewEyesFocus? argEyesFocus,
            McAssistedReviewExposure? argExposure) =>
            argEyesState == McAssistedReviewEyesState.LikelyClosed ||
            argEyesFocus == McAssistedReviewEyesFocus.LikelyOutOfFocus;

        private static bool IsIssuesDetected(
            McAssistedReviewEyesState? argEyesState,
            McAssistedReviewEyesFocus? argEyesFocus,
            McAssistedReviewExposure? argExposure) =>
            argEyesState == McAssistedReviewEyesState.Closed ||
            argEyesFocus == McAssistedReviewEyesFocus.OutOfFocus ||
            argExposure == McAssistedReviewExposure.BadExposure;

        /// <summary>
        /// Only eye values can make an image CantTell. BuildMatchingConditions also skips this
        /// whole block when HasNoIssuesDetected is set.
        /// </summary>
        private static bool IsCantTell(
            McAssistedReviewEyesState? argEyesState,
            McAssistedReviewEyesFocus? argEyesFocus,
            McAssistedReviewExposure? argExposure) =>
            argEyesState == McAssistedReviewEyesState.CantTell ||
            argEyesFocus == McAssistedReviewEyesFocus.CantTell;
            
        /// <summary>
        /// For example, (IssuesDetected, ClosedEyes) splits into [(IssuesDetected, None),
        /// (IssuesDetected, ClosedEyes)]. A pair without a sub-status stays a single element, and
        /// anything that is not a pair, including a string, gives an empty array.
        /// </summary>
        public override object[] SplitConditions(object argCondition)
        {
            if (argCondition is not AssistedReviewConditionSet conditionSet)
            {
                return Array.Empty<object>();
            }

            return conditionSet.SubStatus == AssistedReviewSubStatus.None
                ? [conditionSet]
                :
                [
                    new AssistedReviewConditionSet(
                        conditionSet.Status,
                        AssistedReviewSubStatus.None),
                    conditionSet
                ];
        }
    }
}
