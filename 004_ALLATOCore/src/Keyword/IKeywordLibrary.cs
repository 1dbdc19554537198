/*
 * Declares a keyword collection identified by a name and a Guid, with a parameterless Loaded
 * delegate and an Updated delegate that receives the sender. Edits take keyword strings or paths
 * and report success as a bool. Import takes a file path and a KeywordLibraryImportSource, export
 * takes a path, and changes surface through the Updated event.
 */
namespace ALLATO.Core.Keyword
{
	public delegate void Loaded();

	public delegate void Updated(object argSender);

	public interface IKeywordLibrary
	{
		string Name { get; }
		Guid UUID { get; }
		IEnumerable<string> GetKeywords();

		bool IsDocumentLibrary { get; }
		string PersistedName { get; }
		bool IsReadOnly { get; }

		event Updated Updated;

		string GetPersistencyString();
		bool AddKeyword(string argKeyword);
		bool AddKeywords(IEnumerable<string> argNewKeywords);
		bool RemoveKeyword(string argKeyword);
		bool RemoveKeywords(IEnumerable<string> argKeywordsToRemove);
		bool EditKeyword(string argOldKeywordPath, string argNewKeywordValue);
		bool MoveKeywords(IEnumerable<string> argPathsToMove, string argNewParentPath);

		bool Import(string argPath, KeywordLibraryImportSource argImportSource);
		bool Export(string argPath);
	}
}
