/*
 * Per-image hooks for session import. One decides by path whether to skip an image. The other runs
 * after import, given the original path, whether the image is new, the duplicate rule, the file
 * system and the crop ratios.
 */
using ALLATO.Core.ModelEntities;
using ALLATO.FileSystem;
using System.Collections.Generic;


namespace ALLATO.Core.Import;

public interface ISessionImportImageProcessor
{
    bool ShouldSkipImage(string imagePath);

    void PostImageImportFunction(IImage argImportedImage, string argOriginalImagePath, bool argIsNewImage,
        SessionImportConflictDescriptor.ConflictResolutionValue argSettingsDuplicateHandleMethod,
        IFileSystem argFileSystem,
        Dictionary<string,float> argCropAspectRatios);
}
