#region Using Statements

using ALLATO.ModelEntities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Interfaces;
using Regex = System.Text.RegularExpressions.Regex;
using System.Drawing;
using System.Text.RegularExpressions;

#endregion

namespace ALLATO.Core.Filters.BaseFilters
{
  /// <summary>
  ///   This class is a base for a filterable String
  /// </summary>
  internal class StringFilter : BaseFilter
  {
    // If we have a null, this string is serialized and converted back to actual null
    private const string c_nullString = "null";

    /// <summary>
    ///   Variable holding the condition
    /// </summary>
    private string m_condition = string.Empty;

    /// <summary>
    ///   Gets the current condition
    /// </summary>
    /// <returns></returns>
    protected override object GetCondition()
    {
      return m_condition;
    }

    /// <summary>
    ///   Sets a condition.
    /// </summary>
    /// <param name="argValue">The condition. This needs to be string!</param>
    protected override void SetCondition(object argValue)
    {
      // Null is rejected here because null is not a string, although ValidateCondition accepts
      // null.
      if(!(argValue is string))
      {
        throw new ArgumentException("argValue needs to be string");
      }

      m_condition = (string)argValue;
    }

    /// <summary>
    ///   Validates the condition. If this condition is null or a string everything is okay
    /// </summary>
    /// <param name="argCondition">The condition to test</param>
    /// <returns></returns>
    protected override bool ValidateCondition(object argCondition)
    {
      return ValidateConditionStatic(argCondition);
    }

    /// <summary>
    /// Validates the condition. If this condition is null or a string everything is okay
    /// </summary>
    /// <param name="argCondition">The arg condition.</param>
    /// <returns></returns>
    internal static bool ValidateConditionStatic(object argCondition)
    {
      // Null is accepted as a valid condition here.
      return argCondition is string || argCondition == null;
    }

    /// <summary>
    ///   Returns a displayable string
    /// </summary>
    public override string DisplayCondition
    {
      get
      {
        return FilterDefinitionMethods.GetDisplayString(Category, Condition);
      }
    }

    /// <summary>
    /// Gets a collection of supported attributes
    /// </summary>
    public override IEnumerable<FilterAttributeType> SupportedAttributes
    {
      get
      {
        return StringFilterAttribute.SupportedAttributes;
      }
    }

    /// <summary>
    ///   Some filters may want to change the ParsedCondition and pass on some other parameters based on the category or
    ///   attribute.
    /// </summary>
    protected override void GetParsedCondition()
    {
      // A null condition is passed through unchanged. TestCompliance returns false for it, so a
      // null condition matches no photo.
      if (Condition == null)
      {
        ParsedCondition = new ParsedSearchSet
        {
          Condition = Condition,
          Category = Category,
          Attribute = Attribute,
          SearchType = SearchType
        };
        return;
      }

      var tmpParse = new ParsedSearchSet();
      string tmpCondition = Condition.ToString().ToLower();

      // When the filter is in the Any category, text such as "exif: canon" is read as a category
      // prefix plus a search term. Only the part before the first colon is tried as a category
      // name, and the colon must not be the first character.
      if (Category == FilterCategoryType.Any && tmpCondition.Contains(":"))
      {
        int SearchStartIndex = tmpCondition.IndexOf(":", 0, StringComparison.Ordinal);
        bool FoundInCategory = false;

        // Check if we have a category in our search-text
        if (SearchStartIndex > 0)
        {
          string tmpSearchCategory = tmpCondition.Substring(0, SearchStartIndex);

          try
          {
            // Enum.Parse ignores case here, so "exif" and "EXIF" both select the same category.
            // Enum.Parse also accepts numeric text. Any text that is not a category throws, and
            // the empty catch turns that into "no category found", so the whole text is then
            // searched as typed.
            tmpParse.Category = (FilterCategoryType)Enum.Parse(typeof(FilterCategoryType), tmpSearchCategory, true);
            FoundInCategory = true;
          }
          catch
          {
          }

          // If we have found a valid category, then update the condition and attribute
          if (FoundInCategory)
          {
            // The condition keeps only the text after the colon, trimmed, so "exif:  canon "
            // becomes "canon". The attribute is forced to Contains whatever the user chose,
            // because a prefixed Any search is always a substring search.
            tmpParse.Condition = tmpCondition.Remove(0, SearchStartIndex + 1);
            tmpParse.Condition = tmpParse.Condition.ToString().Trim();
            tmpParse.Attribute = FilterAttributeType.Contains;

            // The search type is not copied in this branch, unlike in the fallback below.
            ParsedCondition = tmpParse;
            return;
          }
        }
      }


      // None of the above cases were valid so just return the normal things
      tmpParse.Category = Category;
      tmpParse.Attribute = Attribute;
      // The fallback uses the stored condition in its original case, not the lowered copy.
      // Matching lowers it again later.
      tmpParse.Condition = m_condition;
      tmpParse.SearchType = SearchType;
      ParsedCondition = tmpParse;
    }

    /// <summary>
    ///   Applies the condition to a Variant.
    /// </summary>
    /// <param name="argVariant">The Variant to apply to.</param>
    /// <param name="argData">The derived condition (from GetDerivedCondition)</param>
    protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
    {
      // A non-string condition becomes null here and is written as null.
      string tmpStringValue = argData.Condition as string;

      switch (argData.Category)
      {
        // Keywords are added to the existing list. Every other category below overwrites its
        // single field with the condition, null included.
        case FilterCategoryType.IptcKeywords:
          ((ICoreVariant)argVariant).AddKeyword(tmpStringValue);
          return;
        case FilterCategoryType.IptcCreator:
          ((ICoreVariant)argVariant).IptcCreator = tmpStringValue;
          return;
        case FilterCategoryType.IptcCreatorJobTitle:
          ((ICoreVariant)argVariant).IptcCreatorTitle = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactAddress:
          ((ICoreVariant)argVariant).IptcContactAddress = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactCity:
          ((ICoreVariant)argVariant).IptcContactCity = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactState:
          ((ICoreVariant)argVariant).IptcContactState = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactPostcode:
          ((ICoreVariant)argVariant).IptcContactPostcode = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactPhones:
          ((ICoreVariant)argVariant).IptcPhones = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactEmail:
          ((ICoreVariant)argVariant).IptcEmails = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactWebSite:
          ((ICoreVariant)argVariant).IptcWebSites = tmpStringValue;
          return;
        case FilterCategoryType.IptcContactCountry:
          ((ICoreVariant)argVariant).IptcContactCountry = tmpStringValue;
          return;
        case FilterCategoryType.IptcContentHeadline:
          ((ICoreVariant)argVariant).IptcHeadline = tmpStringValue;
          return;
        case FilterCategoryType.IptcContentCategory:
          ((ICoreVariant)argVariant).IptcContentCategory = tmpStringValue;
          return;
        case FilterCategoryType.IptcContentDescription:
          ((ICoreVariant)argVariant).IptcDescription = tmpStringValue;
          return;
        case FilterCategoryType.IptcContentDescriptionWriter:
          ((ICoreVariant)argVariant).IptcDescriptionWriter = tmpStringValue;
          return;
        case FilterCategoryType.IptcImageIntelGenre:
          ((ICoreVariant)argVariant).IptcImageIntellectualGenre = tmpStringValue;
          return;
        case FilterCategoryType.IptcImageLocation:
          ((ICoreVariant)argVariant).IptcImageLocation = tmpStringValue;
          return;
        case FilterCategoryType.IptcImageCityProperty:
          ((ICoreVariant)argVariant).IptcImageCity = tmpStringValue;
          return;
        case FilterCategoryType.IptcImageCountryCode:
          ((ICoreVariant)argVariant).IptcImageCountryCode = tmpStringValue;
          return;
        case FilterCategoryType.IptcImageCountry:
          ((ICoreVariant)argVariant).IptcImageCountry = tmpStringValue;
          return;
        case FilterCategoryType.IptcImageStateProperty:
          ((ICoreVariant)argVariant).IptcImageState = tmpStringValue;
          return;
        case FilterCategoryType.IptcStatusTitle:
          ((ICoreVariant)argVariant).IptcStatusTitle = tmpStringValue;
          return;
        case FilterCategoryType.IptcStatusJobID:
          ((ICoreVariant)argVariant).IptcStatusJobID = tmpStringValue;
          return;
        case FilterCategoryType.IptcStatusInstructions:
          ((ICoreVariant)argVariant).IptcStatusInstructions = tmpStringValue;
          return;
        case FilterCategoryType.IptcStatusProvider:
          ((ICoreVariant)argVariant).IptcStatusProvider = tmpStringValue;
          return;
        case FilterCategoryType.IptcStatusSource:
          ((ICoreVariant)argVariant).IptcStatusSource = tmpStringValue;
          return;
        case FilterCategoryType.IptcStatusCopyRightNotice:
          ((ICoreVariant)argVariant).IptcCopyrightNotice = tmpStringValue;
          return;
        case FilterCategoryType.IptcStatusUsageTerms:
          ((ICoreVariant)argVariant).IptcUsageTerms = tmpStringValue;
          return;
        case FilterCategoryType.IptcGettyParentMEID:
          ((ICoreVariant)argVariant).IptcGettyParentMEID = tmpStringValue;
          return;
        case FilterCategoryType.IptcGettyOriginalFileName:
          ((ICoreVariant)argVariant).IptcGettyOriginalFileName = tmpStringValue;
          // A category not listed here changes nothing on the variant.
          return;
      }
    }

    /// <summary>
    /// Preparations for a searchable list in the IVariant for user fields (-> the searchable fields often need to be filtered).
    /// </summary>
    /// <param name="argVariant">The Variant to search in.</param>
    /// <param name="argTmpCategory">The attribute condition to look for.</param>
    /// <returns>List of searchable fields, the needed fields are filtered</returns>
    private static List<string> PrepareSearchableList(IVariant argVariant, FilterCategoryType argTmpCategory)
    {
      if (argVariant == null) return null;

      var tmpAllPossibleValues = new List<string>();

      switch (argTmpCategory)
      {
        case FilterCategoryType.Any:
          // get all non-empty Image fields
          if (!string.IsNullOrWhiteSpace(argVariant.Image?.DisplayName))
            tmpAllPossibleValues.Add(argVariant.Image.DisplayName);
          if (((ICoreImage)argVariant.Image)?.FileNameExtension != null)
            tmpAllPossibleValues.Add(((ICoreImage)argVariant.Image).FileNameExtension.ToUpperInvariant());
         
          if (((ICoreVariant)argVariant).Keywords != null)
            tmpAllPossibleValues.AddRange(((ICoreVariant)argVariant).Keywords);

          // add Exif and get all non-empty fields
          if (argVariant.Image != null)
          {
            tmpAllPossibleValues = AddExifValues(((ICoreImage)argVariant.Image).ImageMetadata, tmpAllPossibleValues);
          }

          // if there are IPTC properties
          if (((ICoreVariant)argVariant).Settings != null)
          {
            tmpAllPossibleValues = AddIptcValues(((ICoreVariant)argVariant).Settings, tmpAllPossibleValues);
          }
          break;

        case FilterCategoryType.CanEdit:
          // CanEdit searches only the display name.
          if (argVariant.Image != null && !string.IsNullOrWhiteSpace(argVariant.Image.DisplayName))
            tmpAllPossibleValues.Add(argVariant.Image.DisplayName);
          break;

        case FilterCategoryType.Exif:
          if (argVariant.Image != null)
          {
            tmpAllPossibleValues = AddExifValues(((ICoreImage)argVariant.Image).ImageMetadata, tmpAllPossibleValues);
          }
          break;

        case FilterCategoryType.IPTC:
          if (((ICoreVariant)argVariant).Settings != null)
          {
            tmpAllPossibleValues = AddIptcValues(((ICoreVariant)argVariant).Settings, tmpAllPossibleValues);
          }
          break;

        case FilterCategoryType.FileName:
          if(argVariant.Image != null)
            tmpAllPossibleValues.Add(((ICoreImage)argVariant.Image).FileName);
          break;

        case FilterCategoryType.IptcCopyRight:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcCopyrightNotice);
          break;

        case FilterCategoryType.IptcCreator:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcCreator);
          break;

        case FilterCategoryType.IptcCreatorJobTitle:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcCreatorTitle);
          break;

        case FilterCategoryType.IptcContactAddress:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcContactAddress);
          break;

        case FilterCategoryType.IptcContactCity:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcContactCity);
          break;

        case FilterCategoryType.IptcContactState:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcContactState);
          break;

        case FilterCategoryType.IptcContactPostcode:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcContactPostcode);
          break;

        case FilterCategoryType.IptcContactPhones:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcPhones);
          break;

        case FilterCategoryType.IptcContactEmail:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcEmails);
          break;

        case FilterCategoryType.IptcContactWebSite:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcWebSites);
          break;

        case FilterCategoryType.IptcContactCountry:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcContactCountry);
          break;

        case FilterCategoryType.IptcContentHeadline:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcHeadline);
          break;

        case FilterCategoryType.IptcContentCategory:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcContentCategory);
          break;

        case FilterCategoryType.IptcContentDescription:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcDescription);
          break;

        case FilterCategoryType.IptcContentDescriptionWriter:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcDescriptionWriter);
          break;

        case FilterCategoryType.IptcImageIntelGenre:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcImageIntellectualGenre);
          break;

        case FilterCategoryType.IptcImageLocation:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcImageLocation);
          break;

        case FilterCategoryType.IptcImageCityProperty:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcImageCity);
          break;

        case FilterCategoryType.IptcImageCountryCode:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcImageCountryCode);
          break;

        case FilterCategoryType.IptcImageCountry:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcImageCountry);
          break;

        case FilterCategoryType.IptcImageStateProperty:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcImageState);
          break;

        case FilterCategoryType.IptcStatusTitle:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcStatusTitle);
          break;

        case FilterCategoryType.IptcStatusJobID:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcStatusJobID);
          break;

        case FilterCategoryType.IptcStatusProvider:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcStatusProvider);
          break;

        case FilterCategoryType.IptcStatusSource:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcStatusSource);
          break;

        case FilterCategoryType.IptcStatusUsageTerms:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcUsageTerms);
          break;

        case FilterCategoryType.IptcStatusInstructions:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcStatusInstructions);
          break;

        case FilterCategoryType.IptcStatusCopyRightNotice:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcCopyrightNotice);
          break;

        case FilterCategoryType.FileExtension:
          // A missing image adds null here, which becomes an empty string at the end of the
          // method.
          tmpAllPossibleValues.Add(((ICoreImage)argVariant.Image)?.FileNameExtension);
          break;

        case FilterCategoryType.IptcGettyParentMEID:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcGettyParentMEID);
          break;

        case FilterCategoryType.IptcGettyOriginalFileName:
          tmpAllPossibleValues.Add(((ICoreVariant)argVariant).IptcGettyOriginalFileName);
          break;

        case FilterCategoryType.Resolution:
          if (argVariant.Image != null)
          {
            // Resolution is matched as text in the form width x height. Example: 4000 x 3000, so
            // StartsWith "4000" finds all images 4000 pixels wide.
            tmpAllPossibleValues.Add($"{((ICoreImage)argVariant.Image).ImageDimensions.Width} x {((ICoreImage)argVariant.Image).ImageDimensions.Height}");
          }
          break;

        default:
          // Any other category is mapped to one or more property names. Image metadata is checked
          // first, then the variant's settings, and the first hit wins for each name.
          List<string> tmpAttributeNames = BaseFilterCategory.GetPropertyName(argTmpCategory).ToList();

          foreach (var attrName in tmpAttributeNames)
          {
            string tmpMetadata;

            if (((ICoreImage)argVariant.Image)?.ImageMetadata != null && ((ICoreImage)argVariant.Image).ImageMetadata.TryGetValue(attrName, out tmpMetadata))
            {    
              tmpAllPossibleValues.Add(tmpMetadata);
            }
            else if (((ICoreVariant)argVariant).Settings != null && ((ICoreVariant)argVariant).Settings.TryGetValue(attrName, out tmpMetadata))
            {
              tmpAllPossibleValues.Add(tmpMetadata);
            }
            else
            {
              // A name that is found nowhere still adds an entry. It ends up as an empty string,
              // so Equal with an empty condition can match a missing field.
              tmpAllPossibleValues.Add(null); // Could't find it, but want to keep it
            }
          }
          break;
      }

      // Replace nulls with empty strings
      return tmpAllPossibleValues.Distinct().Select(w => w ?? "").ToList();
    }


    /// <summary>
    ///   Writes exif properties to searchable list
    /// </summary>
    /// <param name="argPropertySet">PropertySet with exif data</param>
    /// <param name="argWhereToLook">SearchableList</param>
    /// <returns>Filled SearchableList</returns>
    private static List<string> AddExifValues(IReadOnlyPropertySet argPropertySet, List<string> argWhereToLook)
    {
      if (argPropertySet == null) return argWhereToLook;
      // Only the fixed list of EXIF property names is searched, not every entry in the set. Values
      // are turned into text with ToString, so numbers match in their default text form.
      foreach (string tmpProperty in PropertiesIImage.EXIFProperties)
      {
        if (argPropertySet.TryGetValue(tmpProperty, out object tmpValue) && tmpValue != null)
        {
          argWhereToLook.Add(tmpValue.ToString());
        }
      }
      return argWhereToLook;
    }

    /// <summary>
    ///   Writes user-adjustable properties to searchable list
    /// </summary>
    /// <param name="argPropertySet">PropertySet with user-data</param>
    /// <param name="argSearchableList">SearchableList</param>
    /// <returns>Filled SearchableList</returns>
    private static List<string> AddIptcValues(IReadOnlyPropertySet argPropertySet, List<string> argSearchableList)
    {
      if (argPropertySet == null) return argSearchableList;
      // string properties
      if (argPropertySet.TryGetValue<string>("IptcContactCreator", out string tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactCreatorTitle", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactAddress", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactCity", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactState", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactPostCode", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactPhones", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactEmail", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactWebSite", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContactCountry", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContentHeadline", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcCategory", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContentDescription", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcContentDescriptionWriter", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      // list<string> properties

      if (argPropertySet.TryGetValue("IptcContentSubjectCode", out List<string> tmpList) && tmpList != null)
      {
        argSearchableList.AddRange(tmpList);
      }

      if (argPropertySet.TryGetValue("IptcSupplementalCategories", out tmpList) && tmpList != null)
      {
        argSearchableList.AddRange(tmpList);
      }

      if (argPropertySet.TryGetValue<string>("IptcImageIntelGenre", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }
      if (argPropertySet.TryGetValue("IptcImageSceneProperty", out tmpList) && tmpList != null)
      {
        argSearchableList.AddRange(tmpList);
      }

      if (argPropertySet.TryGetValue<string>("IptcImageLocation", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcImageCityProperty", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcImageCountryCode", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcImageCountry", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcImageStateProperty", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcStatusTitle", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcStatusJobID", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcStatusInstructions", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcStatusProvider", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcStatusSource", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcStatusUsageTerms", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcStatusCopyRightNotice", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue<string>("IptcGettyParentMEID", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      if (argPropertySet.TryGetValue("IptcGettyPersonality", out tmpList) && tmpList != null)
      {
        argSearchableList.AddRange(tmpList);
      }

      if (argPropertySet.TryGetValue<string>("IptcGettyOriginalFileName", out tmpString))
      {
        argSearchableList.Add(tmpString);
      }

      return argSearchableList;
    }

    /// <summary>
    ///   Compares the argValue to the current condition. Equal returns true, not equal returns false.
    /// </summary>
    /// <param name="argValue">The value to compare the condition to.</param>
    /// <returns>Whether or not the item's condition are equal or not.</returns>
    public override bool ConditionEquals(object argValue)
    {
      // Null and an empty string count as the same condition, in either direction.
      if (m_condition == null && argValue == null)
        return true;

      // A non-string argValue is treated like null, so it equals an empty or null condition.
      string tmpCondition = argValue as string;

      return (string.IsNullOrEmpty(tmpCondition) &&
              string.IsNullOrEmpty(m_condition)) ||
              tmpCondition == m_condition;
    }

    /// <summary>
    /// If two BaseFilters are not equal, this function is called on their precondition's CompareTo.
    /// If this is not implemented, all items in the query list are added to the final list.
    /// That is why this function is implemented.
    /// </summary>
    /// <param name="argOther">The BaseFilter to compare to.</param>
    /// <returns>Whether one BaseFilter is "greater" than another.</returns>
    protected override int CompareToInternal(BaseFilter argOther)
    {            
      var tmpOtherTyped = argOther as StringFilter;

      if(tmpOtherTyped == null)
      {
        // Only another StringFilter can be compared. A filter of another type throws instead of
        // being given an arbitrary order.
        throw new ArgumentException("argOther is not a StringFilter!", nameof(argOther));
      }

      // Filters are ordered by their condition text using the current culture. The result can
      // differ between machines with different culture settings.
      return StringComparer.CurrentCulture.Compare(m_condition, (string)tmpOtherTyped.Condition);
    }

    ///***********************************************************
    /// Test if condition matches the given Variant
    ///***********************************************************
    protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
    {
      bool tmpReturn = false;
      // Matching ignores case. Both the condition and each searchable value are lowered before
      // comparing.
      string tmpCondition = ((string) argData.Condition)?.ToLower();
      if (tmpCondition == null) return false;
      // A null variant gives a null list, which is replaced by an empty list. The empty-list rules
      // of Equal, Unequal and DoesNotContain then decide the result.
      var tmpSearchableList = PrepareSearchableList(argVariant, argData.Category) ?? new List<string>();

      List<string> tmpAllPossibleValues;
      // The split into several conditions depends on this filter's own Category, not on the parsed
      // category. So an "exif: blue sea" search that started as Any is still split into words.
      if (Category == FilterCategoryType.Any && !string.IsNullOrWhiteSpace(tmpCondition))
        tmpAllPossibleValues = GetCategoryAnyConditions(tmpCondition);
      else
      {
        tmpAllPossibleValues = new List<string>();
        tmpAllPossibleValues.Add(tmpCondition);
      }

      // get conditions and test them on the variant
      foreach (var conditionWithoutQuotes in tmpAllPossibleValues)
      {
        switch (argData.Attribute)
        {
          #region Is

          case FilterAttributeType.Is:
            if (tmpSearchableList.Any(s => s != null && s.ToLower() == conditionWithoutQuotes))
            {
              tmpReturn = true;
            }
            break;

          #endregion

          #region Equals

          case FilterAttributeType.Equal:

            // NOTE: for empty user-property also a search for an empty user-property is positive
            if (tmpSearchableList.TrueForAll(string.IsNullOrEmpty) && string.IsNullOrEmpty(conditionWithoutQuotes))
            {
              tmpReturn = true;
            }
            else if (tmpSearchableList.Any(s => s != null && s.ToLower() == conditionWithoutQuotes))
            {
              tmpReturn = true;
            }
            break;

          #endregion

          #region Unequal

          case FilterAttributeType.Unequal:
          case FilterAttributeType.IsNot:

            // NOTE: for empty user-property a search for non-empty user-property is positive
            // NOTE: for existent user-property a search for another non-existent user-property is positive
            if (!tmpSearchableList.Any())
            {
              tmpReturn = true;
            }
            else if(tmpSearchableList.Any(s => s != null && s.ToLower() != conditionWithoutQuotes))
            {
              tmpReturn = true;
            }
            break;

          #endregion

          #region StartsWith

          case FilterAttributeType.StartsWith:
            if(tmpSearchableList.Any(s => s != null && s.ToLower().StartsWith(conditionWithoutQuotes)))
            {
              tmpReturn = true;
            }
            break;

          #endregion

          #region EndsWith

          case FilterAttributeType.EndsWith:
            if(tmpSearchableList.Any(s => s != null && s.ToLower().EndsWith(conditionWithoutQuotes)))
            {
              tmpReturn = true;
            }
            break;

          #endregion

          #region Contains

          case FilterAttributeType.Contains:
            if(tmpSearchableList.Any(s => s != null && s.ToLower().Contains(conditionWithoutQuotes)))
            {
              tmpReturn = true;
            }
            break;

            #endregion

          #region Does Not Contain

          case FilterAttributeType.DoesNotContain:

            // NOTE: for empty user-property a search with <does not contain> is positive
            if (!tmpSearchableList.Any())
            {
              tmpReturn = true;
            }
            // Like Unequal, one value without the text is enough, even if another value contains
            // it.
            if (tmpSearchableList.Any(s => s != null && !s.ToLower().Contains(conditionWithoutQuotes)))
            {
              tmpReturn = true;
            }
            break;

            #endregion
          default:
            // Any attribute not handled above throws instead of silently not matching. A new
            // FilterAttributeType must be added here before it is offered.
            throw new Exception("This filter attribute is not supported");
        }
      }

      return tmpReturn;
    }

    /// <summary>
    ///   Prepares quotes for "Any" condition string:
    ///   -> interprets quotes as one expression,
    ///   -> removes quotes from given string,
    ///   -> removes double-entries.
    /// </summary>
    /// <param name="argLowerCondition">lowered condition string for "Any" category</param>
    /// <returns>
    ///   conditions without quotes:
    ///   every quote => one condition
    ///   but if there is no quote => every space-separated group of characters => one condition
    /// </returns>
    private static List<string> GetCategoryAnyConditions([NotNull]string argLowerCondition)
    {
      var tmpList = new List<string>();

      ///***************************************************************
      /// The following steps are needed for a search "Any: "blue" Sea":
      /// to be able to find entries containing "blue" and Sea,
      /// which results in three conditions: blue, " sea", sea
      ///***************************************************************

      // add strings in quotes to list (without quotes) and remove these
      foreach (Match tmpEntry in Regex.Matches(argLowerCondition, "\"([^\"]*)\""))
      {
        tmpList.Add(tmpEntry.ToString().Replace("\"", "")); // remove quotes from results
        // Replace removes every copy of the quoted group, so repeating the same quoted phrase
        // yields it once in the remaining text.
        argLowerCondition = argLowerCondition.Replace(tmpEntry.ToString(), string.Empty); // remove the quotes strings from condition
      }

      // add remaining condition string
      if (!string.IsNullOrWhiteSpace(argLowerCondition))
        tmpList.Add(argLowerCondition); // add remaining condition string (with maybe empty entries)

      // add splitted strings
      tmpList.AddRange(argLowerCondition.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct()); // split remaining string at space, remove empty entries and remove duplicates

      return tmpList;
    }


    /// <summary>
    /// Gets the serialized condition.
    /// </summary>
    /// <returns></returns>
    internal override string GetSerializedCondition()
    {
      // A null condition is stored as the text "null". DeserializeConditionStatic turns that text
      // back into null.
      return m_condition ?? c_nullString;
    }

    /// <summary>
    /// Deserializes the condition.
    /// </summary>
    /// <param name="argSerializedCondition">The condition string.</param>
    /// <returns></returns>
    internal override object DeserializeCondition(string argSerializedCondition)
    {
      return DeserializeConditionStatic(argSerializedCondition);
    }

    /// <summary>
    /// Deserializes the condition.
    /// </summary>
    /// <param name="argSerializedCondition">The condition string.</param>
    /// <returns></returns>
    internal static string DeserializeConditionStatic(string argSerializedCondition)
    {
      // Only an exact, case-sensitive "null" becomes null. Every other text is returned unchanged.
      return argSerializedCondition == c_nullString ? null : argSerializedCondition;
    }

    /// <summary>
    /// Gets the value, as this is usually sortable.
    /// </summary>
    /// <param name="argVariant">The arg variant.</param>
    /// <param name="argCategory">The arg category.</param>
    /// <returns></returns>
    protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
    {
      // Sorting uses the same list as searching, so sorted values show the same forms: upper-case
      // extensions, "width x height" and empty strings for missing fields.
      return PrepareSearchableList(argVariant, argCategory);
    }
  }
}
