/*
 * Treats a SetAction as an apply only when it is AddToStack, ReplaceAllOfSameType or
 * ReplaceTopIfSameType; any other value returns false.
 */
using static ALLATO.Core.StylesSupport.StyleSetter;

namespace ALLATO.Core.StylesSupport
{
    public static class SetActionExtensions
    {
        public static bool IsApply(this SetAction argSetAction)
        {
            return argSetAction == SetAction.AddToStack || argSetAction == SetAction.ReplaceAllOfSameType || argSetAction == SetAction.ReplaceTopIfSameType;
        }
    }
}
