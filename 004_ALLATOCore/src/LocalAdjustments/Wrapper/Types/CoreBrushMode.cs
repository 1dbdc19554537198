/*
 * Brush modes numbered 0 to 9 from Erase; the four magic-brush modes come last, so modes appended
 * after them keep existing numbers.
 */
using ALLATO.Common;
using ALLATO.Core.Database;
using ALLATO.Framework;
namespace ALLATO.Core.LocalAdjustments.Wrapper.Types {
    public enum CoreBrushMode {
        Erase,
        Add,
        PaintMask,
        Smooth,
        Enhance,
        Sharpen,
        MagicBrush,
        MagicBrushAdd,
        MagicBrushASub,
        MagicBrushDSub
    }
}
