/*
 * Operations over keywords held as IKeyword objects: reading all of them or one with its subtree,
 * adding with or without ancestors, renaming with descendants, removing, replacing everything and
 * clearing.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Keyword
{
	public interface IKeywordOperations
	{
		IEnumerable<IKeyword> GetKeywords();
		IEnumerable<IKeyword> GetKeywordWithAllChildren([NotNull] IKeyword argKeyword);

		void AddKeywords(IEnumerable<IKeyword> argKeywords);
		void AddKeywordsWithAncestors(IEnumerable<IKeyword> argKeywords);

		void RenameKeywordAndDescendants(IKeyword argKeywordToRename, string argNewName);

		void RemoveKeywords(IEnumerable<IKeyword> argKeywords);

		void ReplaceAllKeywords(IEnumerable<IKeyword> argNewKeywords);

		void Clear();
	}
}
