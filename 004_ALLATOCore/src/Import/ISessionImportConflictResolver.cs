using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Import;

public interface ISessionImportConflictResolver
{
    // Folders
    // Relative path to parent is not known.
    void FolderPathUnresolved(string displayPath, SessionImportConflictDescriptor descriptor);

    // Root path makes sense, but the folder was not found there.
    void FolderMissing(string folderAbsolutePath, SessionImportConflictDescriptor descriptor);

    // Albums - based on images
    // Could not find image from the file format
    void ImagePathUnresolved(string imageDisplayPath, SessionImportConflictDescriptor descriptor);

    /// <summary>
    /// The absolute path is known, but the image file is not there.
    /// </summary>
    void ImageMissing(string imageFileAbsolutePath, SessionImportConflictDescriptor descriptor);

    /// <summary>
    /// Returns nothing, so any resolution has to be recorded through the descriptor.
    /// </summary>
    void ImageDuplicate(string imagePath, IImage presentImage, SessionImportConflictDescriptor descriptor);
}
