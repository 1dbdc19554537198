/*
 * Enumerates color correction kinds; none sits at -1, below the zero-based others.
 */
namespace ALLATO.Core;

public enum ColorCorrectionType
{
    none = -1,
    basic = 0,
    advanced = 1,
    skin = 2,
    maxSmooth = 3,
}
