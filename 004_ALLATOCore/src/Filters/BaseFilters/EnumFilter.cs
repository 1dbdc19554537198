using ImgCore;
using ALLATO.Common.ImageCore;
using ALLATO.ModelEntities.Filters;
using GARTARO.ModelCoreWrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.Filters.BaseFilters
{
    /// <summary>
    /// Filter that searches images based on enum values (e.g., white balance, flash mode, etc.).
    /// </summary>
    /// <seealso cref="ALLATO.Core.Filters.BaseFilters.BaseFilter" />
    internal class EnumFilter : BaseFilter
    {
        /// <summary>
        /// The condition value that this filter tests against (as an integer enum value).
        /// </summary>
        private int m_condition;

        /// <summary>
        /// Gets the value from the variant that should be tested against this filter's condition.
        /// </summary>
        /// <param name="argVariant">The variant to get the value from.</param>
        /// <param name="argFilterCategoryType">The filter category type (determines which metadata field to read).</param>
        /// <returns>
        /// An enumerable collection containing the integer value of the enum metadata field.
        /// </returns>
        protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argFilterCategoryType)
        {
            // Without metadata the result is a single zero rather than an empty sequence, so
            // callers always get exactly one value. This check runs before the switch, so
            // Orientation also reads as zero here even though it comes from the variant rather
            // than from the metadata.
            if (argVariant?.Image?.ImageMetadata == null)
            {
                return new int[1];
            }
            int value;
            // Each category maps to one metadata key. This table must stay in step with the one in
            // TestCompliance, or listing and matching will disagree.
            switch (argFilterCategoryType)
            {
                case FilterCategoryType.WhiteBalance:
                    value = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_WHITEBALANCE");
                    break;
                case FilterCategoryType.Flash:
                    value = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_FLASHMODE");
                    break;
                case FilterCategoryType.ExposureProgram:
                    value = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREPROG");
                    break;
                case FilterCategoryType.ExposureMode:
                    value = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREMODE");
                    break;
                case FilterCategoryType.MeteringMode:
                    value = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_METERINGMODE");
                    break;
                case FilterCategoryType.DriveMode:
                    value = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_DRIVEMODE");
                    break;
                case FilterCategoryType.MultishotType:
                    value = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_MULTISHOT_TYPE");
                    break;
                case FilterCategoryType.Orientation:
                    // Orientation is taken from the variant itself, not from the image metadata.
                    value = (int)argVariant.Orientation;
                    break;
                default:
                    // An unhandled category yields zero instead of throwing, unlike GetCondition.
                    value = 0;
                    break;
            }

            return new int[] { value };
        }

        /// <summary>
        /// Gets the condition value that this filter searches for (should be an enum value).
        /// </summary>
        /// <returns>
        /// The condition as an enum object.
        /// </returns>
        protected override object GetCondition()
        {
            // The stored integer is cast back to the category's own enum type, so display and
            // comparison code receive a typed value. Any category without a case throws.
            switch (Category)
            {
                case FilterCategoryType.Flash:
                    return (IC_POMDFlash_t)m_condition;
                case FilterCategoryType.ExposureProgram:
                    return (IC_POMDExposureProgram_t)m_condition;
                case FilterCategoryType.ExposureMode:
                    return (IC_POMDExposureMode_t)m_condition;
                case FilterCategoryType.MeteringMode:
                    return (IC_POMDMeteringMode_t)m_condition;
                case FilterCategoryType.DriveMode:
                    return (IC_POMDDriveMode_t)m_condition;
                case FilterCategoryType.WhiteBalance:
                    return (IC_POMDWhiteBalance_t)m_condition;
                case FilterCategoryType.MultishotType:
                    return (McMultiShotType)m_condition;
                case FilterCategoryType.Orientation:
                    return (Orientation)m_condition;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets the condition value that this filter searches for.
        /// </summary>
        /// <param name="argValue">The value to set (should be an enum value).</param>
        /// <exception cref="System.ArgumentException">argvalue</exception>
        protected override void SetCondition(object argValue)
        {
            // The same check used by ValidateCondition runs first, so null and unsupported types
            // are rejected here with an exception.
            if (!ValidateCondition(argValue))
            {
                throw new ArgumentException("argvalue");
            }

            int intValue;
            // Digit strings and boxed ints take this path, for example "3" or 3 both store 3. An
            // enum value's ToString gives its name, not its number, so enums fail to parse and
            // fall through to the cast below.
            if (int.TryParse(argValue.ToString(), out intValue))
            {
                m_condition = intValue;
                return;
            }

            try
            {
                // Only a boxed value that can be unboxed to int gets here. Anything else leaves
                // the previous condition unchanged and reports no error.
                m_condition = (int)argValue;
            }
            catch (InvalidCastException)
            {   // Unable to set condition to an invalid value...
                return;
            }
        }

        /// <summary>
        /// Validates the condition value.
        /// </summary>
        /// <param name="argValue">The value to validate.</param>
        /// <returns><c>true</c> if the value is a valid condition for this filter type; otherwise, <c>false</c>.</returns>
        protected override bool ValidateCondition(object argValue)
        {
            return ValidateConditionStatic(argValue);
        }

        /// <summary>
        /// This is static so callers can check a value before a filter exists. Any string that
        /// parses as an int is accepted, whatever category it will be used with, so no range check
        /// happens here.
        /// </summary>
        internal static bool ValidateConditionStatic(object argValue)
        {
            if (argValue == null)
                return false;

            int dummyIntValue = 0;
            if (int.TryParse(argValue.ToString(), out dummyIntValue))
            {   // Attempt to parse a user-provided value
                // (e.g., when deserializing from expression)
                return true;
            }

            // Only these enum types and plain int are accepted as typed values.
            return (argValue is int)
                   || (argValue is IC_POMDWhiteBalance_t)
                   || (argValue is IC_POMDExposureMode_t)
                   || (argValue is IC_POMDExposureProgram_t)
                   || (argValue is IC_POMDFlash_t)
                   || (argValue is IC_POMDMeteringMode_t)
                   || (argValue is IC_POMDDriveMode_t)
                   || (argValue is McMultiShotType)
                   || (argValue is Orientation);
        }

        /// <summary>
        /// Gets the filter attribute types that are supported by this filter.
        /// </summary>
        /// <value>
        /// The supported attributes collection.
        /// </value>
        public override IEnumerable<FilterAttributeType> SupportedAttributes => EnumFilterAttribute.SupportedAttributes;

        /// <summary>
        /// Checks that the filter category is one handled by this filter.
        /// </summary>
        /// <param name="argVariant">The variant to apply the filter to.</param>
        /// <param name="argData">The filter attribute and condition data.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            // This applies no change to the variant. It only rejects categories this filter cannot
            // read, and the list must match the cases in GetValue and TestCompliance.
            switch (argData.Category)
            {
                case FilterCategoryType.Flash:
                case FilterCategoryType.DriveMode:
                case FilterCategoryType.ExposureMode:
                case FilterCategoryType.ExposureProgram:
                case FilterCategoryType.MeteringMode:
                case FilterCategoryType.WhiteBalance:
                case FilterCategoryType.MultishotType:
                case FilterCategoryType.Orientation:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets the string label that represents the condition to the user.
        /// </summary>
        /// <value>
        /// The display condition.
        /// </value>
        public override string DisplayCondition => FilterDefinitionMethods.GetDisplayString(Category, Condition);

        /// <summary>
        /// Determines whether the argument value equals this filter's condition.
        /// </summary>
        /// <param name="argValue">The value to test against this filter's condition.</param>
        /// <returns><c>true</c> if the value matches this filter's condition; otherwise, <c>false</c>.</returns>
        public override bool ConditionEquals(object argValue)
        {
            // A null argument is treated as the value zero, so it matches a filter whose condition
            // is 0.
            if (argValue == null)
                return 0 == m_condition;

            // Convert.ToInt32 handles boxed enums, numeric types and numeric strings, so an enum
            // and its integer compare equal. A non-numeric string throws FormatException.
            int intValue = Convert.ToInt32(argValue);

            return m_condition == intValue;
        }

        /// <summary>
        /// Compares this filter to another filter by comparing the integer condition values.
        /// </summary>
        /// <param name="argOther">The argument other.</param>
        /// <returns>
        /// A negative value if this filter's condition is less than other's, zero if equal, or a positive value if greater.
        /// </returns>
        /// <exception cref="System.ArgumentException">argOther is not a EnumFilter!;argOther</exception>
        protected override int CompareToInternal(BaseFilter argOther)
        {
            var typedOther = argOther as EnumFilter;
            if (typedOther == null)
                throw new ArgumentException("argOther is not a EnumFilter!", nameof(argOther));

            // Filters are ordered by the raw integer value, not by display name, so a sorted list
            // follows enum order.
            return Comparer<int>.Default.Compare(m_condition, (int)typedOther.Condition);
        }

        /// <summary>
        /// Tests if the image has an enum value that is the same/different from the condition saved to the filter.
        /// </summary>
        /// <param name="argVariant">The variant.</param>
        /// <param name="argData">The arg data.</param>
        /// <returns>True if the test is successful.</returns>
        /// <exception cref="System.Exception">If the filter attribute is not supported.</exception>
        protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            bool bRetVal = false;

            // A variant without metadata never passes, even for IsDifferent, so missing data is
            // excluded under both match and exclude.
            if (argVariant?.Image?.ImageMetadata == null)
            {
                return false;
            }

            if (argData.Condition == null)
            {
                return false;
            }

            // Categories not listed leave val at zero, so they compare as if the image held value
            // 0.
            int val = 0;
            switch (argData.Category)
            {
                case FilterCategoryType.WhiteBalance:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_WHITEBALANCE");
                    break;
                case FilterCategoryType.Flash:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_FLASHMODE");
                    break;
                case FilterCategoryType.ExposureProgram:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREPROG");
                    break;
                case FilterCategoryType.ExposureMode:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_EXPOSUREMODE");
                    break;
                case FilterCategoryType.MeteringMode:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_METERINGMODE");
                    break;
                case FilterCategoryType.DriveMode:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_EXP_DRIVEMODE");
                    break;
                case FilterCategoryType.MultishotType:
                    val = argVariant.Image.ImageMetadata.GetValue<int>("IB_I_MULTISHOT_TYPE");
                    break;
                case FilterCategoryType.Orientation:
                    val = (int)argVariant.Orientation;
                    break;
            }

            // This unboxes the stored condition as int and assumes a non-null boxed int. Other
            // boxed types throw InvalidCastException here.
            int conditionInt = (int)argData.Condition;

            switch (argData.Attribute)
            {
                // Lock attributes behave like match and mismatch for this filter type.
                case FilterAttributeType.IsMatch:
                case FilterAttributeType.IsLock:
                    if (val == conditionInt)
                    {
                        bRetVal = true;
                    }
                    break;
                case FilterAttributeType.IsDifferent:
                case FilterAttributeType.IsLockInverse:
                    if (val != conditionInt)
                    {
                        bRetVal = true;
                    }
                    break;
                default:
                    // Only the four match and lock attributes are handled. Any other attribute is
                    // a programming error, not a failed test.
                    throw new Exception("This attribute is not supported by the numeric filter");
            }
            return bRetVal;
        }

        /// <summary>
        /// Gets the valid conditions for a given filter category.
        /// Returns a dictionary mapping the integer enum value to its localized display name.
        /// </summary>
        /// <returns>Dictionary of valid conditions, or null if the category has no defined valid conditions.</returns>
        public static Dictionary<int, string> GetValidConditionsForCategory(FilterCategoryType argCategory)
        {
            switch (argCategory)
            {
                case FilterCategoryType.WhiteBalance:
                    // Cast<int> needs the enum's underlying type to be int. If an enum declares
                    // two names with the same value, ToDictionary throws on the duplicate key.
                    return Enum.GetValues(typeof(IC_POMDWhiteBalance_t))
                               .Cast<int>()
                               .ToDictionary(
                                   value => value,
                                   value => ImageCoreI18N.TranslateWhiteBalanceEnumValue((IC_POMDWhiteBalance_t)value));
                case FilterCategoryType.Flash:
                    return Enum.GetValues(typeof(IC_POMDFlash_t))
                               .Cast<int>()
                               .ToDictionary(
                                   value => value,
                                   value => ImageCoreI18N.TranslateFlashModeEnumValue((IC_POMDFlash_t)value));
                case FilterCategoryType.ExposureProgram:
                    return Enum.GetValues(typeof(IC_POMDExposureProgram_t))
                               .Cast<int>()
                               .ToDictionary(
                                   value => value,
                                   value => ImageCoreI18N.TranslateExposureProgramEnumValue((IC_POMDExposureProgram_t)value));
                case FilterCategoryType.ExposureMode:
                    return Enum.GetValues(typeof(IC_POMDExposureMode_t))
                               .Cast<int>()
                               .ToDictionary(
                                   value => value,
                                   value => ImageCoreI18N.TranslateExposureModeEnumValue((IC_POMDExposureMode_t)value));
                case FilterCategoryType.MeteringMode:
                    return Enum.GetValues(typeof(IC_POMDMeteringMode_t))
                               .Cast<int>()
                               .ToDictionary(
                                   value => value,
                                   value => ImageCoreI18N.TranslateMeteringModeEnumValue((IC_POMDMeteringMode_t)value));
                case FilterCategoryType.DriveMode:
                    return Enum.GetValues(typeof(IC_POMDDriveMode_t))
                               .Cast<int>()
                               .ToDictionary(
                                   value => value,
                                   value => ImageCoreI18N.TranslateDriveModeEnumValue((IC_POMDDriveMode_t)value));
                case FilterCategoryType.MultishotType:
                    return Enum.GetValues(typeof(McMultiShotType))
                               .Cast<int>()
                               .ToDictionary(
                                   v => v,
                                   v => ImageCoreI18N.TranslateMultishotTypeEnumValue((McMultiShotType)v));
                case FilterCategoryType.Orientation:
                    return Enum.GetValues(typeof(ALLATO.Common.ImageCore.Orientation))
                               .Cast<int>()
                               .ToDictionary(
                                   v => v,
                                   v => ImageCoreI18N.TranslateOrientationTypeEnumValue((ALLATO.Common.ImageCore.Orientation)v));
                default:
                    // Callers must handle null for categories this filter does not cover.
                    return null;
            }
        }

        internal override string GetSerializedCondition()
        {
            // The condition is stored as a decimal string of the integer, for example 2 becomes
            // "2", which DeserializeConditionStatic reads back.
            return m_condition.ToString();
        }

        internal override object DeserializeCondition(string argSerializedCondition)
        {
            return DeserializeConditionStatic(argSerializedCondition);
        }

        /// <summary>
        /// This is static so the saved text can be turned back into a condition without a filter
        /// instance.
        /// </summary>
        internal static int DeserializeConditionStatic(string argSerializedCondition)
        {
            return ImagePersistency.SafeParseInt(argSerializedCondition);
        }
    }
}
