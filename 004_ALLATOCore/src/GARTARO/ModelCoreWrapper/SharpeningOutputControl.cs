/*
 * Five output sharpening modes, numbered 0 to 4 by declaration order, so reordering renumbers
 * them.
 */
namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Output sharpening mode.
    /// </summary>
    public enum SharpeningOutputControl
    {
        USE_ORIGINAL_SHARPENING,
        DISABLE_ALL_SHARPENING,
        OVERRIDE_ALL_SHARPENING,
        SIMPLE_SHARPENING,
        ADVANCED_SHARPENING
    }
}
