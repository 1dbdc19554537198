namespace ALLATO.Core.Filters.BaseFilters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    
    using ALLATO.Core.Interfaces;
    using ALLATO.ModelEntities.Filters;

    /// <summary>
    /// Implementation of BaseFilter which filters on an integer value.
    /// Determines for which images is the Rating equal to the given value.
    /// </summary>
    internal class RatingFilter : BaseFilter
    {
        /// <summary>
        /// The lowest valid rating.
        /// </summary>
        private const int c_minRating = 0;

        /// <summary>
        /// The highest valid rating.
        /// </summary>
        private const int c_maxRating = 5;

        /// <summary>
        /// the condition
        /// </summary>
        private int m_condition;

        #region implementation of BaseFilter
        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <returns>the condition</returns>
        protected override object GetCondition()
        {
            return this.m_condition;
        }

        /// <summary>
        /// Sets the condition.
        /// </summary>
        /// <param name="argValue">the new value</param>
        protected override void SetCondition(object argValue)
        {
            int newRating;
            // When parsing fails, TryParse sets the value to 0, so an unparsable condition quietly
            // becomes rating 0; this method does not check the 0 to 5 range.
            int.TryParse(argValue.ToString(), out newRating);
            this.m_condition = newRating;
        }

        /// <summary>
        /// Validates the condition.
        /// </summary>
        /// <param name="argCondition">The condition to validate.</param>
        /// <returns><c>true</c> if the condition is valid, <c>false</c> otherwise</returns>
        protected override bool ValidateCondition(object argCondition)
        {
            return ValidateConditionStatic(argCondition);
        }

        /// <summary>
        /// Validates the condition.
        /// </summary>
        /// <param name="argCondition">The condition.</param>
        /// <returns>
        ///   <c>true</c> if the condition is valid, <c>false</c> otherwise.
        /// </returns>
        internal static bool ValidateConditionStatic(object argCondition)
        {
            if (argCondition == null)
            {
                return false;
            }
            
            int condition;

            // The condition is parsed from its ToString form, so both an int and a numeric string
            // like "3" are accepted.
            bool result = int.TryParse(argCondition.ToString(), out condition);
            // Valid ratings are 0 to 5 inclusive.
            result = result && condition >= RatingFilter.c_minRating;
            result = result && condition <= RatingFilter.c_maxRating;

            return result;
        }

        /// <summary>
        /// Gets the displayable condition.
        /// </summary>
        public override string DisplayCondition
        {
            // The public Condition value is used here rather than the field, unlike PlacesFilter.
            get { return FilterDefinitionMethods.GetDisplayString(this.Category, this.Condition); }
        }

        /// <summary>
        /// Gets a list of strings containing allowed attributes for this filter.
        /// </summary>
        /// <value>The supported attributes.</value>
        public override IEnumerable<FilterAttributeType> SupportedAttributes
        {
            get { return NumericFilterAttribute.SupportedAttributes; }
        }
        
        /// <summary>
        /// Applies the rating from the search data to the given <see cref="IVariant"/>.
        /// </summary>
        /// <param name="argVariant">The variant instance.</param>
        /// <param name="argData">The search data.</param>
        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            (argVariant as ICoreVariant).Rating = (int)argData.Condition;
        }

        /// <summary>
        /// Sets the default condition.
        /// </summary>
        protected void SetDefaultCondition()
        {
            this.SetCondition(0);
        }

        /// <summary>
        /// Custom Condition Equals function.
        /// </summary>
        /// <param name="argValue">The new filter condition value.</param>
        /// <returns> Returns true if the value for this filter condition is the same.
        /// </returns>
        public override bool ConditionEquals(object argValue)
        {
            // this method handles the cases when the rating is null -
            // we have to compare using int comparison because on case insensitive systems
            // the string.CompareOrdinal(null,null) returns 0;
            if (argValue == null)
            {
                // A null value counts as equal only to rating 0.
                return this.m_condition == 0;
            }

            int convertedVal;

            // Input that is not an integer never equals any condition.
            if (!int.TryParse(argValue.ToString(), out convertedVal))
            {
                return false;
            }

            // A negative rating is treated as equal to 0, which matches the EqualTo test in
            // TestCompliance.
            if (this.m_condition == 0 && convertedVal < 0)
            {
                return true;
            }

            return convertedVal == this.m_condition;
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="argOther">The other.</param>
        /// <returns> >0 if this instance is greater than the other
        /// 0 if this instance is equal to the other, 
        /// <0 if this instance is lesser than the other</returns>
        protected override int CompareToInternal(BaseFilter argOther)
        {
            RatingFilter pFilter = null;
            
            if (argOther is RatingFilter)
            {
                pFilter = (RatingFilter)argOther;
            }
            else
            {
                throw new ArgumentException("argOther is not a RatingFilter!", "argOther");
            }
            
            // The other filter's condition is unboxed as int, so it must hold a boxed int.
            return Comparer<int>.Default.Compare(this.m_condition, (int)pFilter.Condition);
        }

        /// <summary>
        /// Tests whether the variant complies with the given data.
        /// </summary>
        /// <param name="argVariant">The variant.</param>
        /// <param name="argData">The search data.</param>
        /// <returns>
        ///   <c>true</c> if the variant complies with the given data, <c>false</c> otherwise
        /// </returns>
        protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            bool result = false;

            // A null variant, null data or null condition gives no match rather than an exception.
            if (argVariant != null && argData != null && argData.Condition != null)
            {
                int variantRating = (argVariant as ICoreVariant).Rating;
                // The condition must be a boxed int here; a string such as "3" would make this
                // cast throw.
                int comparedRating = (int)argData.Condition;

                switch (argData.Attribute)
                {
                    case FilterAttributeType.GreaterThanOrEqual:
                        if (variantRating >= comparedRating)
                        {
                            result = true;
                        }
                        break;
                    case FilterAttributeType.GreaterThan:
                        if (variantRating > comparedRating)
                        {
                            result = true;
                        }
                        break;
                    case FilterAttributeType.EqualTo:
                    case FilterAttributeType.EqualToPresentational:
                        // A negative image rating also matches an equal-to-0 search, so images
                        // without a rating are found with 0.
                        if (variantRating == comparedRating || (comparedRating == 0 && variantRating < 0))
                        {
                            result = true;
                        }

                        break;
                    case FilterAttributeType.NotEqualTo:
                    case FilterAttributeType.NotEqualToPresentational:
                        // Not equal follows the same negative-as-0 rule, so a negative rating
                        // does not count as not equal to 0.
                        if (variantRating != comparedRating && !(comparedRating == 0 && variantRating < 0))
                        {
                            result = true;
                        }
                        break;
                    case FilterAttributeType.LessThan:
                        if (variantRating < comparedRating)
                        {
                            result = true;
                        }
                        break;
                    case FilterAttributeType.LessThanOrEqual:
                        if (variantRating <= comparedRating)
                        {
                            result = true;
                        }
                        break;
                    default:
                        throw new Exception("This attribute is not supported by the rating filter");
                }
            }

            return result;
        }

        #endregion

        #region implementation of ISerializable

        /// <summary>
        /// Gets the serialized condition.
        /// </summary>
        /// <returns>string</returns>
        internal override string GetSerializedCondition()
        {
            // The rating is written as its decimal digits, which DeserializeConditionStatic reads
            // back.
            return this.m_condition.ToString();
        }

        /// <summary>
        /// Deserializes the condition.
        /// </summary>
        /// <param name="argSerializedCondition">The serialized condition.</param>
        /// <returns>The condition object.</returns>
        internal override object DeserializeCondition(string argSerializedCondition)
        {
            return DeserializeConditionStatic(argSerializedCondition);
        }

        /// <summary>
        /// Deserializes the condition using the given category type.
        /// </summary>
        /// <param name="argSerializedCondition">The serialized condition.</param>
        /// <returns>The condition object</returns>
        internal static int DeserializeConditionStatic(string argSerializedCondition)
        {
            return ImagePersistency.SafeParseInt(argSerializedCondition);
        }

        #endregion

        #region implementation

        /// <summary>
        /// Gets the values derived from the property of the given IVariant.
        /// </summary>
        /// <param name="argVariant">The image variant.</param>
        /// <param name="argCategory">The filter property category.</param>
        /// <returns> An <see cref="IList"/> containing the property value.</returns>
        protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            // The rating is returned as a one-element array, unchanged even when it is negative.
            return new[] { (argVariant as ICoreVariant).Rating };
        }

        /// <summary>
        /// An unset rating (a null old or new value) is counted as rating 0, as <see cref="GetValue"/> reads it.
        /// </summary>
        internal override (IEnumerable<object>, IEnumerable<object>) GroupChangesBetweenOldAndNewObjects(object argOldValue, object argNewValue, string argPropertyName, VariantMetadata argMetadata) =>
            base.GroupChangesBetweenOldAndNewObjects(argOldValue ?? c_minRating, argNewValue ?? c_minRating, argPropertyName, argMetadata);
        #endregion
    }
}
