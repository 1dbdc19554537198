/*
 * Exposes the active document's keyword library and a non-null read-only observable collection of
 * shared libraries. Libraries are created from a name, an import source and an optional path that
 * defaults to null, deleted by instance, and queried for keywords by Guid.
 */
using System.Collections.ObjectModel;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Keyword
{
	public interface IKeywordLibraryManager
	{
		IKeywordLibrary ActiveDocumentKeywordLibrary { get; }

		[NotNull]
		ReadOnlyObservableCollection<IKeywordLibrary> SharedKeywordLibraries { get; }

		bool CreateKeywordLibrary(string argName, KeywordLibraryImportSource argImportSource, string? argImportPath = null);

		bool DeleteKeywordLibrary([NotNull] IKeywordLibrary argLibrary);

		IEnumerable<string> GetKeywordsFromSharedLibraries(IEnumerable<Guid> argUUIDs);
	}
}
