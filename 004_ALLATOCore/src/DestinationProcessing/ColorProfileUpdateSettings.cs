/*
 * Immutable bundle of a color profile option, a proof profile name and a monitor profile name. The
 * constructor is private, so instances come only from the static factories. The shorthand
 * factories each fix the option and fill the profile names they do not take with empty strings.
 */
namespace ALLATO.Core.DestinationProcessing
{
    public class ColorProfileUpdateSettings
    {
        public readonly ColorProfileProcessOptions ProcessOptions;
        public readonly string ProofProfile;
        public readonly string MonitorProfile;

        private ColorProfileUpdateSettings(ColorProfileProcessOptions argProcessOptions, string argProofProfile, string argMonitorProfile)
        {
            ProcessOptions = argProcessOptions;
            ProofProfile = argProofProfile;
            MonitorProfile = argMonitorProfile;
        }

        public static ColorProfileUpdateSettings Create(ColorProfileProcessOptions argProcessOptions, string argProofProfile, string argMonitorProfile)
        {
            return new ColorProfileUpdateSettings(argProcessOptions, argProofProfile, argMonitorProfile);
        }

        /// <summary>
        /// With the default argument, Create() yields no options and two empty profile names.
        /// </summary>
        public static ColorProfileUpdateSettings Create(string argProofProfile = "")
        {
            return new ColorProfileUpdateSettings(ColorProfileProcessOptions.None, argProofProfile, string.Empty);
        }

        /// <summary>
        /// This is the only shorthand factory that sets a monitor profile.
        /// </summary>
        public static ColorProfileUpdateSettings CreateForApplyMonitorProfile(string argProofProfile, string argMonitorProfile)
        {
            return new ColorProfileUpdateSettings(ColorProfileProcessOptions.ApplyMonitorProfile, argProofProfile, argMonitorProfile);
        }

        /// <summary>
        /// The sRGB option leaves both profile names empty.
        /// </summary>
        public static ColorProfileUpdateSettings CreateForSrgb()
        {
            return new ColorProfileUpdateSettings(ColorProfileProcessOptions.sRGB_formerly_known_as_WebContactSheetProfile, string.Empty, string.Empty);
        }
    }
}
