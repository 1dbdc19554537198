using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;
using ALLATO.Framework.Validation;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Keyword
{
	/// <summary>
	/// Static class with extension methods supporting Keyword functionality in Precision core
	/// </summary>
	public static class ExtensionMethodsForKeyword
	{
		/// <summary>Returns all keywords for the variant.</summary>
		/// <returns>The keywords for the variant. Will only return [] if we have no keywords at all.
		/// If it only returns null, then we couldn't access the keywords some error happened. </returns>
		public static IEnumerable<IKeyword> GetVariantKeywords(this ICoreVariant argVariant)
		{
			if (argVariant == null)
			{
				return null;
			}
			var keywordsArray = argVariant.Keywords;
			// Keywords are joined with commas and reparsed into a hierarchy. A null keyword list
			// gives an empty result, and only a null variant gives null.
			return keywordsArray == null ? Enumerable.Empty<IKeyword>() : KeywordHelpers.GetKeywordHierarchyFromString(string.Join(','.ToString(), keywordsArray));
		}

		/// <summary>Reset keywords in variant layer and synchronize them to the variant core object.</summary>
		/// <param name="argKeywords">IKeyword list of keywords we want in the keyword property of this variant, including their mutual parent-child relations</param>
		public static void SetVariantKeywords(this IVariant argVariant, IEnumerable<IKeyword> argKeywords)
		{
			var newList = KeywordHelpers.GetStringListFromKeywords(argKeywords);

			argVariant.ResetKeywords(newList);
		}

		/// <summary>Adds the keyword (and any ancestor keywords that does not yet exist) to all selected variants
		/// </summary>
		/// <param name="argKeyword">The keyword to add. You may add the ancestors to an existing keyword in the database but not descendants</param>
		public static void AddKeywordAndAncestors(this IVariant argVariant, string argKeyword)
		{
			if (argVariant == null || argKeyword == null)
			{
				return;
			}
			// The flattened hierarchy yields the keyword and every ancestor, so each level is
			// added as its own full path.
			var kwStruct = KeywordHelpers.GetKeywordFlattenedHierarchy(argKeyword);
			argVariant.AddKeywords(kwStruct.Cast<Keyword>().NoNulls().Select(kw => kw.Path));
		}

		/// <summary>
		/// Removes the keywords and all its children keywords to the variants in argVariants.
		/// </summary>
		/// <param name="argKeywords">The keywords to be deleted.</param>
		/// <param name="argVariant"> The variants to have keywords and child keywords removed.</param>
		public static bool RemoveKeywordsAndDescendants(this IVariant argVariant, IEnumerable<string> argKeywords)
		{
			if (argVariant == null || argKeywords == null || argVariant.Keywords == null || argVariant.Keywords.Count < 1)
			{
				return false;
			}
			var anyChanges = false;
			foreach (var kw in argKeywords)
			{
				anyChanges |= argVariant.RemoveKeywordAndDescendants(kw);
			}
			return anyChanges;
		}

		public static bool RemoveKeywordAndDescendants(this IVariant argVariant, string argKeyword)
		{
			if (argVariant == null || argKeyword == null || argVariant.Keywords == null || argVariant.Keywords.Count < 1)
			{
				return false;
			}
			var anyChanges = false;

			// Iterating backwards keeps the remaining indices valid while entries are removed.
			for (var i = argVariant.Keywords.Count - 1; i >= 0; i--)
			{
				var kw = argVariant.Keywords[i];
				// The "|" suffix limits matches to real descendants, so removing "A" does not
				// remove "AB".
				if (kw.Equals(argKeyword) || kw.StartsWith(argKeyword + "|"))
				{
					// remove either if full path or child
					anyChanges |= argVariant.RemoveKeyword(kw);
				}
			}
			return anyChanges;
		}

		/// <summary>
		/// Replace the old keyword with the new one. Also update all keywords that have the oldvalue as parent (at any level in the hierarchy)
		/// </summary>
		/// <param name="argOldPath">Full path from the old keyword</param>
		/// <param name="argNewPath">Full path for the new keyword. We only allow paths that has the same depth as the old one.</param>
		/// <param name="argVariant">Variants to do work on.</param>
		public static bool RenameKeywordAndDescendants(this IVariant argVariant, string argOldPath, string argNewPath)
		{
			if (argVariant == null || argOldPath == null || argNewPath == null || argVariant.Keywords == null || argVariant.Keywords.Count < 1)
			{
				return false;
			}
			var anyChanges = false;
			// Backwards iteration matches the remove method. Replacements keep list positions, so
			// later indices stay correct.
			for (var i = argVariant.Keywords.Count - 1; i >= 0; i--)
			{
				var kw = argVariant.Keywords[i];
				if (kw.Equals(argOldPath))
				{
					anyChanges |= argVariant.ReplaceKeywordAt(i, argNewPath);
				}
				else if (kw.StartsWith(argOldPath + "|"))
				{
					// Only the old prefix is swapped. For example, old "A|B", new "A|C" and
					// keyword "A|B|D" give "A|C|D".
					var newPath = argNewPath + "|" + kw.Substring(argOldPath.Length + 1);
					anyChanges |= argVariant.ReplaceKeywordAt(i, newPath);
				}
			}
			return anyChanges;
		}

		/// <summary>
		/// Move keyword (and its descendants) in tree to another part (by replacing the old path root with the new path root).
		/// </summary>
		public static bool MoveKeywordsAndDescendants(this IVariant argVariant, IEnumerable<string> argKeywordsToMove, string argNewParentPath)
		{
			// Materialized once, because the list is enumerated for every variant keyword below.
			var keywordsToMove = argKeywordsToMove as IList<string> ?? argKeywordsToMove?.ToList();
			if (argVariant == null || argKeywordsToMove == null || !keywordsToMove.Any() || argNewParentPath == null || argVariant.Keywords == null || argVariant.Keywords.Count < 1)
			{
				return false;
			}
			var anyChanges = false;
			for (var i = argVariant.Keywords.Count - 1; i >= 0; i--)
			{
				var kw = argVariant.Keywords[i];
				foreach (var oldKeyword in keywordsToMove)
				{
					// Each keyword is moved by the first entry it matches; break stops later
					// entries from moving it again.
					if (!kw.Equals(oldKeyword) && !kw.StartsWith(oldKeyword + "|"))
					{
						continue;
					}
					// either if full path or children
					var newKeyword =
						(string.IsNullOrWhiteSpace(argNewParentPath) ? GetKeywordValueFromPath(oldKeyword) : argNewParentPath + "|" + GetKeywordValueFromPath(oldKeyword)) +
						kw.Substring(oldKeyword.Length);
					if (newKeyword.Equals(kw))
					{
						// We would gain nothing by moving it anywhere nor to the same place
						break;
					}
					anyChanges |= argVariant.ReplaceKeywordAt(i, newKeyword);
					break;
				}
			}
			// The new parent path and its ancestors are added when they are missing, so the moved
			// keywords keep a full hierarchy.
			if (!string.IsNullOrWhiteSpace(argNewParentPath) && !argVariant.Keywords.Contains(argNewParentPath)) // Not for the root folder
			{
				AddKeywordAndAncestors(argVariant, argNewParentPath);
			}
			return anyChanges;
		}

		public static string GetKeywordValueFromPath([NotNull] string argKeywordPath)
		{
			var lastDelimiterIndex = argKeywordPath.LastIndexOf('|');
			// A trailing delimiter counts as no parent, and the whole path is returned.
			if (lastDelimiterIndex != -1 && lastDelimiterIndex + 1 < argKeywordPath.Length)
			{
				// As long as we have a parent, i.e. we have a Delimiter (only at deeper levels than 0)
				return argKeywordPath.Substring(lastDelimiterIndex + 1);
			}

			// No parent => this is the value
			return argKeywordPath;
		}

		private static void RemoveKeywordInner(IVariant argVariant, IKeyword argKeyword)
		{
			if (argVariant == null || argKeyword == null)
			{
				return;
			}
			if (argKeyword.HasChildren)
			{
				foreach (var child in argKeyword.Children)
				{
					RemoveKeywordInner(argVariant, child);
				}
			}
			argVariant.RemoveKeyword(argKeyword.Path);
		}
	}
}
