/*
 * Decides whether an image variant's text metadata matches a string search condition, and keeps
 * per-category value counts for filter lists. TestCompliance, the metadata builders and the update
 * methods all get their candidate strings from PrepareSearchableList. That method picks values
 * from the variant's keywords, file name, display name and EXIF/IPTC property sets according to
 * the filter category. GetFilterMetadata builds counts from a provider's precomputed stats or by
 * scanning every variant. The update methods adjust those counts incrementally, and ApplyToVariant
 * writes a condition string back into the matching variant field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.ModelEntities.Internals.Collections;

namespace ALLATO.Core.Filters
{
    /// <summary>
    ///     Provides the functionality for searching in string <see cref="IVariant" /> properties.
    /// </summary>
    internal static class StringFilter
	{
		/// <summary>
		///     Testing the compliance of the <see cref="IVariant" /> against criteria from <see cref="ParsedSearchSet" />.
		/// </summary>
		/// <param name="argVariant">The variant to be tested.</param>
		/// <param name="argData">The search set with condition to be tested.</param>
		/// <returns>True or false of compliance with given condition.</returns>
		internal static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
		{
			// Each operator starts from false and sets true on a match, except DoesNotContain,
			// which starts from true and clears it on a hit.
			var result = false;

			// An empty or null condition matches every variant, so no searchable list is built.
			// The cast throws for non-string conditions, which ValidateCondition rejects
			// beforehand.
			if(string.IsNullOrEmpty((string)argData.Condition))
				return true;

			List<string> searchableList;

			// The condition is lowercased once here and each item is lowercased at comparison
			// time, so every operator compares case-insensitively.
			var stringCondition = ((string)argData.Condition).ToLower();

			searchableList = PrepareSearchableList(argVariant, argData.Category);

			// Each operator scans the candidates and stops at the first decisive item. Null items
			// are skipped, or treated as non-matching.
			switch(argData.Attribute)
			{
				case FilterAttributeType.eOpStartsWith:

					foreach(var item in searchableList)
					{
						if(item != null && item.ToLower().StartsWith(stringCondition))
						{
							result = true;
							break;
						}
					}
					break;
				case FilterAttributeType.eOpContainsAll: // whole phrase in quotation or separated words

					foreach(var item in searchableList)
					{
						string[] condition;
						// A quoted condition longer than two characters becomes one phrase;
						// otherwise it is split on single spaces. For example, "red car" gives
						// ["red","car"], and the item "Red sports car" matches because it contains
						// both.
						if(stringCondition.StartsWith("\"") && stringCondition.EndsWith("\"") && stringCondition.Length > 2)
							condition = new[] { stringCondition.Substring(1, stringCondition.Length - 2) };
						else
							condition = stringCondition.Split(' ');

						// An item passes only if it contains every condition part. The loop ends
						// at the first item that passes. Empty parts from doubled spaces are
						// contained in any string, so they never cause a failure.
						result = true;

						foreach(var condItem in condition)
						{
							if(item == null)
							{
								result = false;
								break;
							}

							// must contain substring
							if(!item.ToLower().Contains(condItem))
							{
								result = false;
								break;
							}
						}

						if(result)
							break;
					}
					break;
				case FilterAttributeType.eOpDoesNotContain: // whole phrase in quotation or separated words

					// Unlike ContainsAll, the condition is never split into words. Only the
					// surrounding quotes are stripped, and the whole text is searched as a single
					// substring.
					var stringKeyword = stringCondition;
					if(stringKeyword.StartsWith("\"") && stringKeyword.EndsWith("\"") && stringKeyword.Length > 2)
						stringKeyword = stringKeyword.Substring(1, stringKeyword.Length - 2);

					// An empty candidate list leaves the result true: a variant with no values in
					// the category counts as not containing the keyword.
					result = true;

					foreach(var item in searchableList)
					{
						// must contain substring
						if(item != null && item.ToLower().Contains(stringKeyword))
						{
							result = false;
							break;
						}
					}

					if(result)
						break;
					break;
				case FilterAttributeType.eOpEndsWith:

					foreach(var item in searchableList)
					{
						if(item != null && item.ToLower().EndsWith(stringCondition))
						{
							result = true;
							break;
						}
					}
					break;
				case FilterAttributeType.eOpContains: // whole phrase separated with spaces

					// Empty entries are removed, so a whitespace-only condition yields no parts
					// and the result stays false.
					var listOfConditions = stringCondition.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

					foreach(var item in searchableList)
					{
						// Any single part found in any item is enough. Once result is true it is
						// never reset, even though the break only leaves this inner loop.
						for(var i = 0; i < listOfConditions.Length; i++)
						{
							string currentCondition;

							// Quotes are joined only across two adjacent parts. For example,
							// "\"new york\" city" splits into ["\"new","york\"","city"]; parts 0
							// and 1 become "new york", and i skips ahead to "city".
							if(listOfConditions[i].StartsWith("\"") && i < listOfConditions.Length - 1 && listOfConditions[i + 1].EndsWith("\""))
							{
								currentCondition = listOfConditions[i] + " " + listOfConditions[i + 1];
								currentCondition = currentCondition.Substring(1, currentCondition.Length - 2);
								i++;
							}
							else
								currentCondition = listOfConditions[i];

							// must contain substring
							if(item != null && item.ToLower().Contains(currentCondition))
							{
								result = true;
								break;
							}
						}
					}
					break;
				case FilterAttributeType.eOpEquals:

					foreach(var item in searchableList)
					{
						if(item != null && item.ToLower() == stringCondition)
						{
							result = true;
							break;
						}
					}
					break;
				case FilterAttributeType.eOpNotEqual:

					foreach(var item in searchableList)
					{
						// This is true as soon as one non-null item differs from the condition,
						// and false for an empty list. A variant with values ["a","b"] passes
						// NotEqual "a" because "b" differs.
						if(item != null && item.ToLower() != stringCondition)
						{
							result = true;
							break;
						}
					}
					break;
				default:
					// Operators not listed above throw rather than returning false.
					throw new Exception("This filter attribute is not supported");
			}

			return result;
		}

		/// <summary>
		/// Adds the string form of every non-null EXIF property present in the set. It appends to
		/// the given list and returns that same list; a null set leaves the list unchanged.
		/// </summary>
		private static List<string> AddExifValues(IPropertySet argPropertySet, List<string> argWhereToLook)
		{
			if(argPropertySet == null)
				return argWhereToLook;
			foreach(var p in PropertiesIImage.EXIFPropereties)
			{
				if(argPropertySet.Contains(p))
				{
					var xx = argPropertySet.GetValueUntyped(p);
					if(xx != null)
						argWhereToLook.Add(xx.ToString());
				}
			}
			return argWhereToLook;
		}

		/// <summary>
		/// Looks up each IPTC category by the first property name that BaseFilterCategory maps it
		/// to. Found values are appended even if null, which is why callers skip null or blank
		/// entries. Subject codes and image scenes are list-valued, so they are appended element by
		/// element.
		/// </summary>
		private static List<string> AddIptcValues(IPropertySet argPropertySet, List<string> argSearchableList)
		{
			if(argPropertySet == null)
				return argSearchableList;
			string item;
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactcreator).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactcreatortitle).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactaddress).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactcity).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactstateprovince).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactpostalcode).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactphones).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactemails).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactwebsites).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contactcountry).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contentheadline).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contentdescription).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contentdescriptionwriter).First(), out item))
				argSearchableList.Add(item);
			Framework.Collections.List<string> ccc;
			if (argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.contentsubjectcode).First(), out ccc)
				&& ccc != null)
				argSearchableList.AddRange(ccc);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.imageintellectualgenre).First(), out item))
				argSearchableList.Add(item);
			Framework.Collections.List<string> cc;
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.imagescene).First(), out cc) && cc != null)
				argSearchableList.AddRange(cc);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.imagelocation).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.imagecity).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.imageisocountrycode).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.imagecountry).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.imagestate).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.statustitle).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.statusjobidentifier).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.statusinstructions).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.statusprovider).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.statussource).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.statususageterms).First(), out item))
				argSearchableList.Add(item);
			if(argPropertySet.TryGetValue(BaseFilterCategory.GetVariantPropertyString(FilterCategoryType.statuscopyrightnotice).First(), out item))
				argSearchableList.Add(item);
			return argSearchableList;
		}

		/// <summary>
		/// Returns null for a null variant. Otherwise it always returns a new list, possibly empty.
		/// </summary>
		private static List<string> PrepareSearchableList(IVariant argVariant, FilterCategoryType argTmpCategory)
		{
			if(argVariant == null)
				return null;

			var searchableList = new List<string>();

			switch(argTmpCategory)
			{
				// The any category merges the display name, the uppercased file extension,
				// keywords, and EXIF and IPTC values from both the image metadata and the
				// settings' combined layer.
				case FilterCategoryType.any:
					if (argVariant.Image != null && !(string.IsNullOrWhiteSpace(argVariant.Image.DisplayName)))
						searchableList.Add(argVariant.Image.DisplayName);

					if(argVariant.Image != null)
						searchableList.Add(argVariant.Image.FileNameExtension.ToUpperInvariant());

					if(argVariant.Keywords != null)
						searchableList.AddRange(argVariant.Keywords);
					if(argVariant.Image != null)
					{
						searchableList = AddExifValues(argVariant.Image.ImageMetadata, searchableList);
						searchableList = AddIptcValues(argVariant.Image.ImageMetadata, searchableList);
					}
					if(argVariant.Settings != null)
					{
						searchableList = AddExifValues(argVariant.Settings.CombinedLayer, searchableList);
						searchableList = AddIptcValues(argVariant.Settings.CombinedLayer, searchableList);
					}
					break;
				case FilterCategoryType.EXIF:
					if(argVariant.Image != null)
						searchableList = AddExifValues(argVariant.Image.ImageMetadata, searchableList);

					if(argVariant.Settings != null)
						searchableList = AddExifValues(argVariant.Settings.CombinedLayer, searchableList);
					break;
				case FilterCategoryType.IPTC:
					if(argVariant.Image != null)
						searchableList = AddIptcValues(argVariant.Image.ImageMetadata, searchableList);

					if(argVariant.Settings != null)
						searchableList = AddIptcValues(argVariant.Settings.CombinedLayer, searchableList);
					break;
				case FilterCategoryType.keywords:
					var kwords = argVariant.Keywords;
					if(kwords != null)
						searchableList.AddRange(kwords);
					break;
				// Scene and subject code read the variant's own list properties rather than the
				// property sets, unlike the other IPTC categories handled in the default branch.
				case FilterCategoryType.imagescene:
					if(argVariant.IptcImageScene != null)
						searchableList.AddRange(argVariant.IptcImageScene);
					break;
				case FilterCategoryType.contentsubjectcode:
					if(argVariant.IptcSubjectCode != null)
						searchableList.AddRange(argVariant.IptcSubjectCode);
					break;
				case FilterCategoryType.fileType:
					// A variant without an image adds nothing here.
					if(argVariant.Image != null)
						searchableList.Add(argVariant.Image.FileNameExtension.ToUpperInvariant());
					break;
				case FilterCategoryType.filename:
					if(argVariant.Image != null)
						searchableList.Add(argVariant.Image.FileName);
					break;
				default:
					// For each mapped property name, a value in the image metadata takes
					// precedence. The combined layer is consulted only when the image lookup
					// fails, so each name contributes at most one value.
					var propertyName = BaseFilterCategory.GetPropertyName(argTmpCategory);
					foreach(var cname in propertyName)
					{
						string tmpString;
						if(argVariant.Image != null && argVariant.Image.ImageMetadata != null && argVariant.Image.ImageMetadata.TryGetValue(cname, out tmpString))
						{
							searchableList.Add(tmpString);
						}
						else if(argVariant.Settings != null && argVariant.Settings.CombinedLayer.TryGetValue(cname, out tmpString))
						{
							searchableList.Add(tmpString);
						}
					}
					break;
			}

			// Distinct uses the default case-sensitive string comparison, so "Tree" and "tree"
			// both stay in the list.
			return searchableList.Distinct().ToList();
		}


		/// <summary>
		/// Collects the field weights for chosen fitler category. 
		/// Uses list of provided variants when the fast stats provider
		/// is not provided. 
		/// </summary>
		/// <param name="argVariantList">The variant set to be examined.</param>
		/// <param name="argCategory">The chosen category.</param>
		/// <param name="argCancellationToken">Cancellation token.</param>
		/// <param name="argCmt">User provided empty category metadata object.</param>
		/// <param name="argFastStatsProvider">Fast stats provider.</param>
		/// <returns>The category metadata, or null when the operation is cancelled.</returns>
		internal static BaseFilterCategoryMetadata GetFilterMetadata(
			IEnumerable<ICoreVariant> argVariantList,
			FilterCategoryType argCategory,
			System.Threading.CancellationToken argCancellationToken,
			BaseFilterCategoryMetadata argCmt = null,
			ICollectionFastStatsProvider argFastStatsProvider = null
			)
		{
			// Holds the lowercased values already registered during this call. AddField is
			// therefore called once per case-insensitive value, while every occurrence still
			// increments a count.
			var metadata = new List<object>();
			// If the caller supplies a metadata object, results accumulate into it; otherwise a
			// fresh one is created for the category.
			var cmt = argCmt ?? new BaseFilterCategoryMetadata(argCategory);

			// The fast path is used only when the provider reports support for the category. A
			// null stats set falls through to the full scan below.
			if (argFastStatsProvider != null
				&& argFastStatsProvider.CanGetFastSearchStatsForCategory(argCategory))
			{
				// try fast ways
				var statsSlimSet = argFastStatsProvider.GetFastStatsForCategory(argCategory, argCancellationToken);

				if (statsSlimSet != null)
				{
					foreach (
						var slim in
							statsSlimSet)
					{
						// Cancellation returns null rather than partial metadata, in both the fast
						// path and the slow path.
						if (argCancellationToken.IsCancellationRequested)
							return null;

						cmt.SetField(slim);
					}
					return cmt;
				}
			}

			// go the slow way
			foreach (var variant in argVariantList)
			{
				if (argCancellationToken.IsCancellationRequested)
					return null;

				// Each variant's list is already de-duplicated case-sensitively, so a variant adds
				// at most one count per distinct exact string.
				var searchableList = PrepareSearchableList(variant, argCategory);
				foreach (var searchableString in searchableList)
				{
					if (!string.IsNullOrWhiteSpace(searchableString))
					{
						var searchableStringLower = searchableString.ToLowerInvariant();

						// For example, with one variant tagged "Tree" and another tagged "tree",
						// the first call registers the field "Tree" and counts it. The second only
						// increments the count under "tree", leaving field registration to the
						// first-seen spelling.
						if (!metadata.Contains(searchableStringLower))
						{
							metadata.Add(searchableStringLower);
							cmt.AddField(searchableString);
							cmt.IncrementFieldCount(searchableString);
						}
						else
						{
							cmt.IncrementFieldCount(searchableString);
						}
					}
				}
			}
			return cmt;
		}

		/// <summary>
		/// Update-state method for a single <see cref="IVariant"/>.
		/// Decrements the old value(s) and increments the new value(s) in your <see cref="BaseFilterCategoryMetadata"/>.
		/// </summary>
		/// <param name="argVariant">The variant to be updated.</param>
		/// <param name="argOldValue">Old value of category (to be decremented from your metadata).</param>
		/// <param name="argNewValue">New value of category (to be incremented in your metadata).</param>
		/// <param name="argCmt">The category metadata as you have it so far. Final state of metadata is in this parameter.</param>
		/// <returns>True when operation is successful, false when it fails.</returns>
		internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt)
		{
			// The variant is only checked for null and is otherwise unused. The return is false
			// only for a null variant or null metadata.
			if (argVariant == null || argCmt == null) return false;

			if (argOldValue != null)
			{
				// A string is not treated as IEnumerable<object>, because char is a value type. A
				// single string value therefore takes the else branch and is counted once.
				if (argOldValue is IEnumerable<object>)
				{
					var list = argOldValue as IEnumerable<object>;
					foreach (var item in list)
					{
						argCmt.DecrementFieldCount(item);
					}
				}
				else
				{
					argCmt.DecrementFieldCount(argOldValue);
				}
			}

			// Old values are decremented before new ones are added and incremented. Non-occurring
			// fields are cleared only after both passes, so a value present in both old and new is
			// never removed midway.
			if (argNewValue != null)
			{
				if (argNewValue is IEnumerable<object>)
				{
					var list = argNewValue as IEnumerable<object>;
					foreach (var item in list)
					{
						argCmt.AddField(item);
						argCmt.IncrementFieldCount(item);
					}
				}
				else
				{
					argCmt.AddField(argNewValue);
					argCmt.IncrementFieldCount(argNewValue);
				}
			}

			argCmt.ClearNonOccuringFields();

			return true;
		}

		internal static void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
		{
			// A non-string condition becomes null here and is written as null.
			var s = argData.Condition as string;

			// Keywords, subject codes and scenes are appended through Add methods. The other
			// listed IPTC categories overwrite the single field, and categories not listed change
			// nothing.
			switch(argData.Category)
			{
				case FilterCategoryType.keywords:
					argVariant.AddKeyword(s);
					break;
				case FilterCategoryType.contactcreator:
					argVariant.IptcCreator = s;
					break;
				case FilterCategoryType.contactcreatortitle:
					argVariant.IptcCreatorTitle = s;
					break;
				case FilterCategoryType.contactaddress:
					argVariant.IptcContactAddress = s;
					break;
				case FilterCategoryType.contactcity:
					argVariant.IptcContactCity = s;
					break;
				case FilterCategoryType.contactstateprovince:
					argVariant.IptcContactState = s;
					break;
				case FilterCategoryType.contactpostalcode:
					argVariant.IptcContactPostcode = s;
					break;
				case FilterCategoryType.contactphones:
					argVariant.IptcPhones = s;
					break;
				case FilterCategoryType.contactemails:
					argVariant.IptcEmails = s;
					break;
				case FilterCategoryType.contactwebsites:
					argVariant.IptcWebSites = s;
					break;
				case FilterCategoryType.contactcountry:
					argVariant.IptcContactCountry = s;
					break;
				case FilterCategoryType.contentheadline:
					argVariant.IptcHeadline = s;
					break;
				case FilterCategoryType.contentdescription:
					argVariant.IptcDescription = s;
					break;
				case FilterCategoryType.contentdescriptionwriter:
					argVariant.IptcDescriptionWriter = s;
					break;
				case FilterCategoryType.contentsubjectcode:
					argVariant.AddIptcSubjectCode(s);
					break;
				case FilterCategoryType.imageintellectualgenre:
					argVariant.IptcImageIntellectualGenre = s;
					break;
				case FilterCategoryType.imagescene:
					argVariant.AddIptcImageScene(s);
					break;
				case FilterCategoryType.imagelocation:
					argVariant.IptcImageLocation = s;
					break;
				case FilterCategoryType.imagecity:
					argVariant.IptcImageCity = s;
					break;
				case FilterCategoryType.imageisocountrycode:
					argVariant.IptcImageCountryCode = s;
					break;
				case FilterCategoryType.imagecountry:
					argVariant.IptcImageCountry = s;
					break;
				case FilterCategoryType.imagestate:
					argVariant.IptcImageState = s;
					break;
				case FilterCategoryType.statustitle:
					argVariant.IptcStatusTitle = s;
					break;
				case FilterCategoryType.statusjobidentifier:
					argVariant.IptcStatusJobID = s;
					break;
				case FilterCategoryType.statusinstructions:
					argVariant.IptcStatusInstructions = s;
					break;
				case FilterCategoryType.statusprovider:
					argVariant.IptcStatusProvider = s;
					break;
				case FilterCategoryType.statussource:
					argVariant.IptcStatusSource = s;
					break;
				case FilterCategoryType.statuscopyrightnotice:
					argVariant.IptcCopyrightNotice = s;
					break;
				case FilterCategoryType.statususageterms:
					argVariant.IptcUsageTerms = s;
					break;
			}
		}

		/// <summary>
		/// The counts are adjusted for a batch of variants: added when argItemsAdded is true and
		/// decremented when it is false. Fields that no longer occur are then cleared.
		/// </summary>
		internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> argVariants, bool argItemsAdded, BaseFilterCategoryMetadata argCmt)
		{
			// The seen-set only spans this call, so a value already present in argCmt from earlier
			// is passed to AddField again when first met here.
			var metadata = new List<object>();
			foreach(var variant in argVariants)
			{
				// The category comes from the metadata object itself, so argCmt must not be null.
				var searchableList = PrepareSearchableList(variant, argCmt.CategoryType);
				foreach(var searchableString in searchableList)
				{
					if(!string.IsNullOrWhiteSpace(searchableString))
					{
						var searchableStringLower = searchableString.ToLowerInvariant();

						if(argItemsAdded)
						{
							if(!metadata.Contains(searchableStringLower))
							{
								metadata.Add(searchableStringLower);
								argCmt.AddField(searchableString);
								argCmt.IncrementFieldCount(searchableString);
							}
							else
							{
								argCmt.IncrementFieldCount(searchableString);
							}
						}
						else
						{
							argCmt.DecrementFieldCount(searchableStringLower);
						}
					}
				}

			}
			argCmt.ClearNonOccuringFields();
			return argCmt;
		}

		/// <summary>
		/// Validate the <see cref="ParsedSearchSet.Condition"/>.
		/// </summary>
		/// <param name="argValue">Value to evaluate.</param>
		/// <returns>True when the value is valid, false when it is not valid.</returns>
		public static bool ValidateCondition(object argValue)
		{
			// Only strings or null are valid, matching the string casts in TestCompliance, which
			// would throw on any other type.
			if(argValue is string || argValue == null)
				return true;
			return false;
		}
    }
}
