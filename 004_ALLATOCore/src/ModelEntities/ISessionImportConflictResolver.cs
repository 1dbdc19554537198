using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities {
   /// <summary>
   ///     Represents an interface of an object that will be used to handle session import conflicts internally.
   /// </summary>
   public interface ISessionImportConflictResolver {
      /// <summary>
      /// Called when a folder's stored path cannot be resolved; only the display path is available.
      /// </summary>
      void FolderPathUnresolved(string displayPath, SessionImportConflictDescriptor descriptor);
      /// <summary>
      ///     Handles the situation when a folder is missing during import.
      /// </summary>
      /// <param name="folderAbsolutePath">The folder absolute path.</param>
      /// <param name="descriptor">The descriptor that represents the conflict.</param>
      void FolderMissing(string folderAbsolutePath, SessionImportConflictDescriptor descriptor);
      /// <summary>
      /// Called when an image path cannot be resolved; only the display path is available.
      /// </summary>
      void ImagePathUnresolved(string imageDisplayPath, SessionImportConflictDescriptor descriptor);
      /// <summary>
      /// The file path resolved but no file exists there.
      /// </summary>
      void ImageMissing(string imageFileAbsolutePath, SessionImportConflictDescriptor descriptor);
      /// <summary>
      /// presentImage is the image already in the catalog that conflicts with imagePath.
      /// </summary>
      void ImageDuplicate(string imagePath, IImage presentImage, SessionImportConflictDescriptor descriptor);
   }
}
