namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// An object that can return an input color profile identified by a string with its name.
    /// </summary>
    public interface IInputColorProfilesSource
    {
        /// <summary>
        /// Returns a color profile, based on the specified profile name.
        /// </summary>
        InputColorProfile GetInputColorProfile(string argColorProfileName);
    }
    
}
