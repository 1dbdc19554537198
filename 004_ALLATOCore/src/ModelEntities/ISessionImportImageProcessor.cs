/*
 * Session import hooks: one decides from a path whether to skip an image, and the other runs after
 * an image is imported.
 */
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities {
   public interface ISessionImportImageProcessor {
      bool ShouldSkipImage( string imagePath );
      void PostImageImportFunction( IImage argImportedImage, string argOriginalImagePath, bool argIsNewImage, SessionImportConflictDescriptor.ConflictResolutionValue argSettingsDuplicateHandleMethod, IFileSystem argFileSystem );
   }
}
