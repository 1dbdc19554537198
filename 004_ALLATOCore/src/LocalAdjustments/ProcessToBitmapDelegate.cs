/*
 * Delegate that processes a variant into a bitmap, taking settings by reference and returning a
 * task of IC_Result.
 */
using ImgCore;

using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.LocalAdjustments
{
	public delegate Task<IC_Result> ProcessToBitmapDelegate(ref IC_ProcessSettings argSettings, ICoreVariant argVariant, ImageCoreBitmap argBitmap);
}
