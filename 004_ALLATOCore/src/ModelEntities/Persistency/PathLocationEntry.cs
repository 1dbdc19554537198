using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// This class encapsulates the information from the database about the locations of the files.
	/// It Helps to connect WinRoot, MacRoot and Relative path to a file that can be stored on disk on any format (even with two different formats)
	/// The original idea with this class was that it would be imutable but I changed it to avoid having to instanciate a new one for each Pathlocation
	/// because ModelEntities gets the database entries using AfterRead and they are not needed at construction time
	/// </summary>
	public class PathLocationEntry
	{
		/// <summary>
		/// Gets the primary key.
		/// </summary>
		public long PK { get; private set; }

		/// <summary>
		/// Gets the win root.
		/// </summary>
		public string WinRoot { get; private set; }

		/// <summary>
		/// Gets the mac root.
		/// </summary>
		public string MacRoot { get; private set; }

		/// <summary>
		/// Gets the relative path.
		/// </summary>
		public string RelativePath { get; private set; }

		/// <summary>
		/// Gets a value indicating whether is relative.
		/// </summary>
		public bool IsRelative { get; private set; }

		/// <summary>
		/// Gets the volume.
		/// </summary>
		public string Volume { get; private set; }

		/// <summary>
		/// Gets the win attribute.
		/// </summary>
		public string WinAttribute { get; private set; }

		/// <summary>
		/// Gets the cross platform path.
		/// </summary>
		public CrossPlatformPath CrossPlatformPath { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PathLocationEntry"/> class.
		/// </summary>
		/// <param name="argPk">The primary key.</param>
		/// <param name="argWinRoot">The win root.</param>
		/// <param name="argMacRoot">The mac root.</param>
		/// <param name="argRelativePath">The relative path.</param>
		/// <param name="argIsRelative">Whether the path is relative.</param>
		/// <param name="argVolume">The volume.</param>
		/// <param name="argWinAttribute">The win attribute.</param>
		/// <param name="argDocumentFolderPath">The argument document folder path.</param>
		public PathLocationEntry(long argPk, string argWinRoot, string argMacRoot, string argRelativePath, bool argIsRelative, string argVolume, string argWinAttribute, string argDocumentFolderPath)
		{
			PK = argPk;
			WinRoot = argWinRoot;
			MacRoot = argMacRoot;
			RelativePath = argRelativePath;
			IsRelative = argIsRelative;
			Volume = argVolume;
			WinAttribute = argWinAttribute;
			// The cross-platform path is built once, here, from the same values stored in the
			// properties; the setters are private, so the two never drift apart.
			CrossPlatformPath = new CrossPlatformPath(argWinRoot, argMacRoot, argRelativePath, null, argDocumentFolderPath, argIsRelative, Volume, WinAttribute);
		}
	}
}
