/*
 * Fixed path source: it raises no change events, so ColorProfilesMonitor never refreshes its
 * entry.
 */
using ALLATO.Framework;

namespace ALLATO.Common.ColorProfiles
{
    public sealed class StaticColorProfilePath : IColorProfilePath
    {
        public StaticColorProfilePath(string profilePath)
        {
            ColorProfilePath = profilePath;
        }

        public string ColorProfilePath { get; }
    }
}
