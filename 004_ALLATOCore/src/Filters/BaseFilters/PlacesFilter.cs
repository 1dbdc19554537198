namespace ALLATO.Core.Filters.BaseFilters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ALLATO.Core.Interfaces;
    using ALLATO.ModelEntities.Filters;

    /// <summary>
    /// PlacesFilter is a filter implementation that filters on the filter property CountryStateCity.
    /// The condition is a string, which is a concatenation of the country state and city separated with '|' chars.
    /// </summary>
    internal class PlacesFilter : HierarchicalFilter, IHiearchicalTermsCreator
    {
        /// <summary>
        /// the condition
        /// </summary>
        private string m_condition;

        /// <summary>
        /// The serialized form of a null condition.
        /// </summary>
        private const string c_nullString = "null";

        /// <summary>
        /// Prepares the combined condition for filtering on stats.
        /// </summary>
        /// <param name="argVariant">The variant.</param>
        /// <returns>The combined value.</returns>
        private static string PrepareCombinedConditionForStats(IVariant argVariant)
        {
            // Missing place fields become empty strings so the joined value always has four parts,
            // e.g. country "X" with nothing else gives "X|||".
            var country = ((ICoreVariant)argVariant).IptcImageCountry ?? string.Empty;
            var state = ((ICoreVariant)argVariant).IptcImageState ?? string.Empty;
            var city = ((ICoreVariant)argVariant).IptcImageCity ?? string.Empty;
            var location = ((ICoreVariant)argVariant).IptcImageLocation ?? string.Empty;

            // The part order country, state, city, location must match the order ApplyToVariant,
            // TestCompliance and SplitConditions read the parts back in.
            return string.Join("|", country, state, city, location);
        }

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
        /// <exception cref="System.ArgumentException">Condition should be of String type</exception>
        protected override void SetCondition(object argValue)
        {
            // A condition that is not a string, or that splits into more than four parts, is
            // rejected before it is stored.
            if (!this.ValidateCondition(argValue)) throw new ArgumentException();
            this.m_condition = (string)argValue;
        }

        /// <summary>
        /// Gets a value indicating what the parent's count should inherit from children.
        /// </summary>
        /// <value>
        /// The parent inherits count from children.
        /// </value>
        public override CountInheritanceMode ParentInheritsCountFromChildren
        {
            get { return CountInheritanceMode.OnlyChildren; }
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
        ///   <c>true</c> if the argument is a string with at most four parts, <c>false</c> otherwise.
        /// </returns>
        internal static bool ValidateConditionStatic(object argCondition)
        {
            if (!(argCondition is string))
            {
                return false;
            }

            // An empty string splits into one empty part and passes; "a|b|c|d|e" has five parts
            // and fails.
            return ((string)argCondition).Split('|').Length <= 4;
        }

        /// <summary>
        /// Gets the displayable condition.
        /// </summary>
        public override string DisplayCondition
        {
            get { return FilterDefinitionMethods.GetDisplayString(FilterCategoryType.CountryStateCity, m_condition); }
        }

        /// <summary>
        /// Gets a list of strings containing allowed attributes for this filter.
        /// </summary>
        /// <value>The supported attributes.</value>
        public override IEnumerable<FilterAttributeType> SupportedAttributes
        {
            get { return PlacesFilterAttribute.SupportedAttributes; }
        }

        /// <summary>
        /// Applies the data present in the Search data structure.
        /// </summary>
        /// <param name="argVariant">The variant.</param>
        /// <param name="argData">The search data.</param>
        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            // Unlike TestCompliance, this method rejects a null variant or null search data
            // outright.
            if (argVariant == null) throw new ArgumentNullException("argVariant");
            if (argData == null) throw new ArgumentNullException("argData");

            // A null condition leaves every place property of the variant unchanged.
            if (argData.Condition == null)
            {
                return;
            }

            var strCondition = argData.Condition as string;

            if (strCondition != null)
            {
                var value = strCondition.Split('|');

                // Split always returns at least one element, so the country is always written; a
                // shorter condition writes only its leading parts, e.g. "X|Y" sets country and
                // state and leaves city and location as they were.
                if (value.Length >= 1)
                {
                    ((ICoreVariant)argVariant).IptcImageCountry = value[0];
                }
                if (value.Length >= 2)
                {
                    ((ICoreVariant)argVariant).IptcImageState = value[1];
                }
                if (value.Length >= 3)
                {
                    ((ICoreVariant)argVariant).IptcImageCity = value[2];
                }
                if (value.Length >= 4)
                {
                    ((ICoreVariant)argVariant).IptcImageLocation = value[3];
                }
            }
        }

        /// <summary>
        /// Groups the changes between old and new objects, skipping derived properties.
        /// </summary>
        /// <param name="argOldValue">The old property value.</param>
        /// <param name="argNewValue">The new property value.</param>
        /// <param name="argPropertyName">The name of the changed property.</param>
        /// <param name="argMetadata">The variant metadata for the changes.</param>
        /// <returns>The grouped changes (old vs. new).</returns>
        internal override (IEnumerable<object>, IEnumerable<object>) GroupChangesBetweenOldAndNewObjects(object argOldValue, object argNewValue, string argPropertyName, VariantMetadata argMetadata)
        {
            // Without metadata there is nothing to rebuild the combined value from, so no change
            // is reported.
            if (argMetadata == null)
            {
                return (new object[0], new object[0]);
            }

            var propertyCategory = FilterCategoryType.Unknown;

            // Only these four property names map to a category; any other name falls through to
            // Unknown and yields no change.
            switch (argPropertyName)
            {
                case "IptcImageCountry":
                    propertyCategory = FilterCategoryType.Country;
                    break;
                case "IptcImageCityProperty":
                    propertyCategory = FilterCategoryType.City;
                    break;
                case "IptcImageStateProperty":
                    propertyCategory = FilterCategoryType.State;
                    break;
                case "IptcImageLocation":
                    propertyCategory = FilterCategoryType.Location;
                    break;
            }

            if (propertyCategory == FilterCategoryType.Unknown)
            {
                return (new object[0], new object[0]);
            }

            // Both values are rebuilt as full four-part strings, because the filter matches only
            // on the combined value and never on a single field.
            var changedOldMetaValue = this.GetChangedValue(propertyCategory, argMetadata, argOldValue as string);
            var changedNewMetaValue = this.GetChangedValue(propertyCategory, argMetadata, argNewValue as string);

            // The tuple order is (Added, Removed), so the new combined value is returned first and
            // the old one second.
            return (new[] { changedNewMetaValue }, new[] { changedOldMetaValue });
        }

        /// <summary>
        /// Returns the value compatible to this filter (this places filter only supports compound value and not partial ones).
        /// </summary>
        /// <param name="argPropertyCategory">The category of the changed property.</param>
        /// <param name="argVariantMetadata">The variant metadata.</param>
        /// <param name="argChangedValue">The changed value.</param>
        /// <returns>The value needed to apply or unapply this metadata.</returns>
        private string GetChangedValue(FilterCategoryType argPropertyCategory, VariantMetadata argVariantMetadata, string argChangedValue)
        {
            var country = argVariantMetadata.ImageCountry;
            var state = argVariantMetadata.ImageState;
            var city = argVariantMetadata.ImageCity;
            var location = argVariantMetadata.ImageLocation;


            // The changed value replaces only its own part; the other three parts come from the
            // current metadata.
            switch (argPropertyCategory)
            {
                case FilterCategoryType.Country: return string.Join("|", argChangedValue, state, city, location);
                case FilterCategoryType.State: return string.Join("|", country, argChangedValue, city, location);
                case FilterCategoryType.City: return string.Join("|", country, state, argChangedValue, location);
                case FilterCategoryType.Location: return string.Join("|", country, state, city, argChangedValue);
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException("argPropertyCategory");
            }
        }

        /// <summary>
        /// Custom Condition Equals function.
        /// </summary>
        /// <param name="argValue">The new filter condition value.</param>
        /// <returns> Returns true if the value for this filter condition is the same.
        /// </returns>
        public override bool ConditionEquals(object argValue)
        {
            // The comparison is ordinal and case-sensitive, and two null conditions count as
            // equal.
            return string.CompareOrdinal(m_condition, argValue as string) == 0;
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
            PlacesFilter pFilter = null;

            if (argOther is PlacesFilter)
            {
                pFilter = (PlacesFilter)argOther;
            }
            else
            {
                throw new ArgumentException("argOther is not a PlacesFilter!", "argOther");
            }

            // The other filter's condition is cast to string, so this relies on every PlacesFilter
            // holding a string or null condition.
            return Comparer<string>.Default.Compare(this.m_condition, (string)pFilter.Condition);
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

            // A null condition matches every image.
            if (argData.Condition == null)
            {
                return true;
            }

            // The condition and the image values are both lowered invariantly, so matching ignores
            // case.
            string condition = ((string)argData.Condition).ToLowerInvariant();

            // store the image values 
            string imageCountry = "";
            if (((ICoreVariant)argVariant).IptcImageCountry != null)
            {
                imageCountry = ((ICoreVariant)argVariant).IptcImageCountry.ToLowerInvariant();
            }

            string imageState = "";
            if (((ICoreVariant)argVariant).IptcImageState != null)
            {
                imageState = ((ICoreVariant)argVariant).IptcImageState.ToLowerInvariant();
            }

            string imageCity = "";
            if (((ICoreVariant)argVariant).IptcImageCity != null)
            {
                imageCity = ((ICoreVariant)argVariant).IptcImageCity.ToLowerInvariant();
            }

            string imageLocation = "";
            if (((ICoreVariant)argVariant).IptcImageLocation != null)
            {
                imageLocation = ((ICoreVariant)argVariant).IptcImageLocation.ToLowerInvariant();
            }

            // Only the parts present in the condition are compared, so "x|y" tests country and
            // state and ignores city and location.
            string[] leftConditions = condition.Split('|');

            List<Tuple<string, string>> conditions = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(leftConditions[0], imageCountry),
            };

            if (leftConditions.Length > 1)
            {
                conditions.Add(new Tuple<string, string>(leftConditions[1], imageState));
            }

            if (leftConditions.Length > 2)
            {
                conditions.Add(new Tuple<string, string>(leftConditions[2], imageCity));
            }

            if (leftConditions.Length > 3)
            {
                conditions.Add(new Tuple<string, string>(leftConditions[3], imageLocation));
            }

            // Split never returns an empty array, so the list always holds at least the country
            // pair and this branch does not run.
            if (conditions.Count == 0)
            {
                return true;
            }

            switch (argData.Attribute)
            {
                case FilterAttributeType.EqualTo:
                case FilterAttributeType.EqualToPresentational:
                    // Equal means every given part matches; for example "x|" requires the country
                    // to be "x" and the state to be empty.
                    result = conditions.All(k => k.Item1 == k.Item2);
                    break;

                case FilterAttributeType.NotEqualTo:
                case FilterAttributeType.NotEqualToPresentational:
                    // Not equal means at least one given part differs, which is the exact negation
                    // of the equal test.
                    result = conditions.Any(k => k.Item1 != k.Item2);
                    break;
                default:
                    throw new Exception("This filter attribute is not supported");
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
            // A null condition is written as the literal "null".
            return this.m_condition ?? PlacesFilter.c_nullString;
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
        internal static string DeserializeConditionStatic(string argSerializedCondition)
        {
            // The "null" marker written for a null condition comes back as null; any other text is
            // returned unchanged.
            return argSerializedCondition == c_nullString ? null : argSerializedCondition;
        }

        #endregion

        #region implementation of HierarchicalFilter

        /// <summary>
        /// Gets the values derived from the property of the given IVariant.
        /// </summary>
        /// <param name="argVariant">The variant.</param>
        /// <param name="argCategory">The filter property category.</param>
        /// <returns> An array containing the combined property value.</returns>
        protected override System.Collections.IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            // A single combined four-part value is produced for each variant, whatever category is
            // asked for.
            return new[] { PrepareCombinedConditionForStats(argVariant) };
        }

        public override object[] SplitConditions(object argCondition)
        {
            if (argCondition == null)
            {
                // A null condition yields a one-element array holding null.
                return new object[1];
            }

            var condition = argCondition.ToString();
            var conditionValues = condition.Split('|');
            var splittedValues = new string[4];
            var length = conditionValues.Length;
            
            // Parts beyond the fourth are dropped.
            if (length > 4)
            {
                length = 4;
            }

            for (int i = 0; i < length; i++)
            {
                splittedValues[i] = conditionValues[i];
            }

            var conditions = new List<object>();

            // Each level is the prefix of the one below it, e.g. "A|B|C" yields "A", "A|B" and
            // "A|B|C".
            if (splittedValues[0] != null)
            {
                conditions.Add(string.Join("|", splittedValues[0]));
            }

            if (splittedValues[1] != null)
            {
                conditions.Add(string.Join("|", splittedValues[0], splittedValues[1]));
            }

            if (splittedValues[2] != null)
            {
                conditions.Add(string.Join("|", splittedValues[0], splittedValues[1], splittedValues[2]));
            }

            if (splittedValues[3] != null)
            {
                conditions.Add(string.Join("|", splittedValues[0], splittedValues[1], splittedValues[2], splittedValues[3]));
            }

            return conditions.ToArray();
        }

        /// <summary>
        /// Makes the hierarchical terms.
        /// </summary>
        /// <param name="argNewTerm">The new term.</param>
        /// <returns>An array of hierarchical terms conforming to the Xmp Subject (Tag) spec.</returns>
        public string[] MakeHierarchicalTerms(string argNewTerm)
        {
            if (!this.IsValidMetadataTerm(argNewTerm))
            {
                return null;
            }

            // Terms are entered with '>' between levels and stored with '|', e.g. "A > B" becomes
            // "A|B".
            string[] newValues = argNewTerm.Split('>');
            for (int i = 0; i < newValues.Length; i++)
            {
                // Empty levels are kept in place and left as they are, so each level stays at its
                // position.
                if (!String.IsNullOrEmpty(newValues[i]))
                {
                    newValues[i] = newValues[i].Trim();
                }
            }

           return new string[] { string.Join("|", newValues) };
        }


        #endregion
    }
}
