/*
 * Bit flags that combine, where None is 0 and Developer | MediaPro = 3.
 */
using System;

namespace ALLATO
{
    [Flags]
    public enum MiscCapabilityFlags
    {
        None = 0,
        Developer = 1,
        MediaPro = 2,
        BetaWithLicense = 4,
    }
}
