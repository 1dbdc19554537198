namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// Represents an object that has a filename and a display name.
    /// </summary>
    public interface IFileWithDisplayName
    {
        /// <summary>
        /// Gets the physical file name of the object.
        /// </summary>
        string FileName { get; }
        /// <summary>
        /// Gets the object's display name (typically used in a UI).
        /// </summary>
        string DisplayName { get; }
        /// <summary>
        /// Gets the relative path with the filename and extension.
        /// </summary>
        string Path { get; }
    }
}
