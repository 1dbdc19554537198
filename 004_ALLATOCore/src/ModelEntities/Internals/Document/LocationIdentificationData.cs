/*
 * Identifies a location by its cross-platform path only, with no database id: DatabaseId always
 * reads -1, setting it does nothing, and SupportsDatabaseIdSet reports false.
 */
namespace ALLATO.Core.ModelEntities.Internals.Document;

internal class LocationIdentificationData : ILocationIdentificationData
{
	private readonly CrossPlatformPath mCrossPlatformPathData;

	public long DatabaseId
	{
		get
		{
			return -1L;
		}
		set
		{
		}
	}

	public bool SupportsDatabaseIdSet => false;

	/// <summary>
	/// Each read wraps the stored path in a new CrossPlatformPath with createAsCopy false.
	/// </summary>
	public CrossPlatformPath PathDetails => new CrossPlatformPath(mCrossPlatformPathData, createAsCopy: false);

	public LocationIdentificationData(string absoluteFileSystemPath, bool tryMakeRelative = false, string relativeDirRoot = null)
	{
		mCrossPlatformPathData = new CrossPlatformPath(absoluteFileSystemPath, argCreateAsRelative: false);
		// The path is stored as absolute unless the caller asks for it to be made relative to
		// relativeDirRoot.
		if (tryMakeRelative)
		{
			mCrossPlatformPathData.MakeRelativeIfPossible(relativeDirRoot);
		}
	}

	public LocationIdentificationData(CrossPlatformPath path)
	{
		mCrossPlatformPathData = new CrossPlatformPath(path, createAsCopy: false);
	}
}
