/*
 * Lists where a style came from, from Unknown at zero up to eleven; IStyle.Origin returns this
 * value, and StyleFromDatabasePropertySet takes it.
 */
namespace ALLATO.Core
{
	public enum StyleOrigins
	{
		Unknown = 0,
		BuiltInStyleFolder = 1,
		UserStyleFolderFromCO5 = 2,
		ContainedInVariant = 3,
		UserStyleFolderFromCO4 = 4,
		BuiltInPresetFolder = 5,
		UserPresetFolder = 6,
		DefaultSettings = 7,
		ApplicationPackageStyle = 8,
		CHStylesFolder = 9,
		BuiltInBrushStyleFolder = 10,
		UserBrushStyleFolder = 11
	}
}
