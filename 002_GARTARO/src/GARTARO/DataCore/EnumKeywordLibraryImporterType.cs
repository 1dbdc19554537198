namespace GARTARO.DataCore
{
	/// <summary>
	/// The file formats a keyword library imports from.
	/// </summary>
	public enum EnumKeywordLibraryImporterType
	{
		BriviVel,

		Lightroom,

		MediaPro
	}
}
