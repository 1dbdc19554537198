/*
 * Internal parameterless delegate that returns a temp-file string.
 */
namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	internal delegate string CreateTempFile();
}
