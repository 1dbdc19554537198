/*
 * Lists the sources a keyword library can be imported from, with fixed values 0 to 2.
 */
namespace ALLATO.Core.Keyword
{
	public enum KeywordLibraryImportSource
	{
		BriviVelDocument = 0,
		LightroomTextFile = 1,
		MediaProVocabularyFile = 2
	}
}
