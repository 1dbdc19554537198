namespace GARTARO.DataCore
{
	public interface IBriviVelKeywordLibraryWriterWrapped : IBriviVelDatabaseWriterWrapped
	{
		/// <summary>
		/// Replaces the keywords stored in the library database by those of the given content.
		/// </summary>
		void WriteKeywordLibraryData(IBriviVelKeywordLibraryContent argContent);
	}
}
