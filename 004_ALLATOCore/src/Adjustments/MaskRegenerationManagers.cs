/*
 * Bundles the optional AI-select masking and retouching managers passed to entry-list creation.
 */
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Retouching;

namespace ALLATO.Core.Adjustments
{
    public record MaskRegenerationManagers(
        IAISelectMaskingManager? AISelectMaskingManager,
        RetouchingManager? RetouchingManager);
}
