/*
 * Saves ruler data along with a visibility flag, and loads or supplies default values as the same
 * data-and-visibility pair.
 */
namespace ALLATO.Core.CaptureResolutionRuler
{
	public interface IRulerStorage
	{
		void Save(IRulerData argData, bool argIsVisible);

		(IRulerData rulerData, bool isVisible) Load();

		(IRulerData rulerData, bool isVisible) GetDefault();
	}
}
