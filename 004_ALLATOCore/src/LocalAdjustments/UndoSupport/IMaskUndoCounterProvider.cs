/*
 * Supplies the non-null undo action counter for a given mask handle.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	public interface IMaskUndoCounterProvider
	{
		[NotNull]
		IUndoableMaskStateActionCounter GetActionCounterForMask(ImgCore.LocalAdjustmentsMaskHandle argMask);
	}
}
