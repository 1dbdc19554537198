namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// Represents the metadata of a color profile in the color profile library.
    /// </summary>
    public interface IColorProfileMetadata
    {
        /// <summary>
        /// Gets the profile's path relative to the color profile library location.
        /// This path specifies the folder where the color profile is located and the color profile filename.
        /// The color profile filename can be displayed by calling the <see cref="DisplayName"/> property.
        /// </summary>
        string FilePathInLibrary { get; }
        
        /// <summary>
        /// Gets the localized name of the color profile in user interface when multiple profiles with
        /// the same filename are available.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Indicates if profile is a local profile or read-only
        /// </summary>
        bool IsLocal { get; }

        /// <summary>
        /// Returns the ICC product ID of the color profile.
        /// </summary>
        string ProductId { get; }

        /// <summary>
        /// Gets the file name of the profile
        /// </summary>
        string FileName { get; }
    }
}
