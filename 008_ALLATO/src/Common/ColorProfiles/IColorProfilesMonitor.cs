/*
 * Contract for exposing a set of profile paths and a settable change callback.
 */
using System;

namespace ALLATO.Common.ColorProfiles
{
    public interface IColorProfilesMonitor
    {
        Action OnChangeCallback { get; set; }

        string[] ColorProfilePaths { get; }
    }
}
