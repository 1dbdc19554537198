/*
 * Defines one constant string, "DEBUG", used within this assembly.
 */
namespace GARTARO.ResharperAnnotations
{
    internal static class AttributesConstants
    {
        public const string CONDITIONAL_VALUE = "DEBUG";
    }
}
