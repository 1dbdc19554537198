/*
 * Turns a loosely typed value into one of three nullable assisted-review enums. It accepts either
 * the enum itself or an int naming a defined member, and yields null for anything else.
 */
using System;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.AssistedReview;

/// <summary>
/// Contains helper methods to handle MC data types.
/// </summary>
internal static class AssistedReviewMcHelper
{
    internal static McAssistedReviewEyesState? ConvertToMcEyesState(object argValue)
    {
        switch (argValue)
        {
            // Although written first, the default section runs only when the typed case below does
            // not match.
            default:
            {
                // A boxed int with no matching member, a long, a string or null all return null,
                // so callers treat undefined or mistyped input as absent.
                return argValue is int value && Enum.IsDefined(typeof(McAssistedReviewEyesState), value)
                    ? (McAssistedReviewEyesState?)value
                    : null;
            }

            case McAssistedReviewEyesState state:
                return state;
        }
    }

    internal static McAssistedReviewEyesFocus? ConvertToMcEyesFocus(object argValue)
    {
        switch (argValue)
        {
            default:
            {
                return argValue is int value && Enum.IsDefined(typeof(McAssistedReviewEyesFocus), value)
                    ? (McAssistedReviewEyesFocus?)value
                    : null;
            }

            case McAssistedReviewEyesFocus state:
                return state;
        }
    }

    internal static McAssistedReviewExposure? ConvertToMcExposure(object argValue)
    {
        switch (argValue)
        {
            default:
            {
                return argValue is int value && Enum.IsDefined(typeof(McAssistedReviewExposure), value)
                    ? (McAssistedReviewExposure?)value
                    : null;
            }

            case McAssistedReviewExposure state:
                return state;
        }
    }
}
