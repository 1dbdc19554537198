using System;
using ALLATO.Common.ImageCore;

namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// A profile that images are converted into on output, as recipes and proofing choose it.
    /// </summary>
    [Serializable]
    public class OutputColorProfile : ColorProfile
    {
        public OutputColorProfile(string argPath, ProfileColorSpace argProfileType)
            : base(argPath, argProfileType)
        {
        }
    }
}
