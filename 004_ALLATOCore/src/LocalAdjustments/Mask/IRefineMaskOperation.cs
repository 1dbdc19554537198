/*
 * Refines a mask by a radius and can restore the unrefined mask.
 */
namespace ALLATO.Core.LocalAdjustments.Mask
{
    public interface IRefineMaskOperation
    {
        bool RefineMask(float argRadius);

        void RevertMaskToOriginal();
    }
}
