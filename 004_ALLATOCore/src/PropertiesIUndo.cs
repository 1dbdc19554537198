/*
 * Holds the string that names the undo manager property.
 */
namespace ALLATO.Core
{
	public static class PropertiesIUndo
	{
		public const string UndoManagerProperty = "UndoManager";
	}
}
