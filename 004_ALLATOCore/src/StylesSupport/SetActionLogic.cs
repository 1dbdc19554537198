/*
 * Picks the StyleSetter.SetAction for applying layers, styles or presets. A stacking request
 * always yields AddToStack. Without stacking, a style replaces the top entry of the same type, and
 * anything else replaces all entries of that type.
 */
namespace ALLATO.Core.StylesSupport
{
    public static class SetActionLogic
    {
        /// <summary>
        /// Layers never stack, so argIsStyle alone chooses between ReplaceTopIfSameType and
        /// ReplaceAllOfSameType.
        /// </summary>
        public static StyleSetter.SetAction GetLayersSetAction(bool argIsStyle)
        {
            return GetSetAction(argIsStyle, false);
        }

        public static StyleSetter.SetAction GetStyleSetAction(bool argStackStyles)
        {
            return GetSetAction(true, argStackStyles);
        }

        /// <summary>
        /// Presets never get ReplaceTopIfSameType; the result equals GetSetAction with argIsStyle
        /// false.
        /// </summary>
        public static StyleSetter.SetAction GetPresetsSetAction(bool argStackStyles)
        {
            if (argStackStyles)
            {
                return StyleSetter.SetAction.AddToStack;
            }
            return StyleSetter.SetAction.ReplaceAllOfSameType;
        }

        public static StyleSetter.SetAction GetSetAction(bool argIsStyle, bool argStackStyles)
        {
            if (argStackStyles)
            {
                return StyleSetter.SetAction.AddToStack;
            }
            if (argIsStyle)
            {
                return StyleSetter.SetAction.ReplaceTopIfSameType;
            }
            return StyleSetter.SetAction.ReplaceAllOfSameType;
        }
    }
}
