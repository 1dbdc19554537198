/*
 * Exports one image's original file to a destination, optionally with its edit settings or packed
 * as an EIP, and returns a path for the caller. The steps run in a fixed order: create the
 * destination folder, copy the raw file and its XMP sidecar, and open a temporary image on either
 * the copy or the original. Its variants are then stripped, settings or a fresh variant are
 * written, and finally the EIP and its XMP are moved into place. The temporary image is disposed
 * at method exit, after every step that uses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ALLATO.Core.Adjustments;
using ALLATO.Core.Package;
using ALLATO.FileSystem;
using ALLATO.Framework;

namespace ALLATO.Core.Utilities
{
    using File = System.IO.File;
    using Directory = System.IO.Directory;

    public class Export
    {
        public enum ExportType
        {
            OriginalAndSettings,
            OriginalNoSettings
        }

        public static string ExportOriginal(
            ICoreImage argImage,
            bool argIncludeSettings,
            bool argExportAsEip,
            bool argExportRawfile,
            bool argFilePathDuplicationHandled,
            string argDestinationFile,
            IFileSystem fs,
            string finalEIPDestination,
            string filePath,
            string argAuthorInfo,
            Dictionary<string, float> argCropAspectRatios,
            string argCustomSettingsRootDir = null)
        {
            // An EIP export always goes through the raw copy, so the temporary image below is
            // opened on the copied file at the destination rather than on the original.
            if (argExportAsEip)
            {
                argExportRawfile = true;
            }

            // A failure to create the folder is only logged, and any later copy into that folder
            // then throws on its own.
            try
            {
                if (!string.IsNullOrEmpty(argDestinationFile))
                {
                    var fileDirName = Path.GetDirectoryName(argDestinationFile);
                    if (!Directory.Exists(fileDirName))
                    {
                        Directory.CreateDirectory(fileDirName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.General, ex, "Failed to create export directory");
            }

            if (argExportRawfile)
            {
                // The overwrite flag follows argFilePathDuplicationHandled. When it is false, an
                // existing destination file makes File.Copy throw and the export stops here.
                File.Copy(argImage.FullpathFilename, argDestinationFile, argFilePathDuplicationHandled);

                try
                {
                    // also export the sidecar file
                    var sourceXmpFile = argImage.SidecarXMPFilePath;
                    // The sidecar takes the destination's name with the source sidecar's
                    // extension, e.g. D:\Out\IMG_1.CR3 with sidecar IMG_1.xmp gives
                    // D:\Out\IMG_1.xmp, and it is always overwritten.
                    var destFile = Path.Combine(Path.GetDirectoryName(argDestinationFile), Path.GetFileNameWithoutExtension(argDestinationFile) + Path.GetExtension(sourceXmpFile));
                    if (File.Exists(sourceXmpFile))
                    {
                        File.Copy(sourceXmpFile, destFile, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(Log.TraceLevel.Error, Log.TraceTag.General, ex, "Failed to export xmp file");
                }
            }

            var imgFs = !argExportRawfile ? argImage.FullpathFilename : argDestinationFile;

            using ICoreImage exportImage = Image.CreateTemporary(imgFs, f => fs.GetFile(f, IntPtr.Zero, true), argAuthorInfo: argAuthorInfo, argCheckForRawAndJpg: false, undoManager: UndoSupport.NoUndoManager.CreateForNoUndo("ExportOriginal"), argCustomSettingsRootDir: argCustomSettingsRootDir);

            // Remove all variants
            while (exportImage != null && exportImage.CoreVariants?.Count > 0)
            {
                // Index 0 is removed until the list is empty, so no entry is skipped as the
                // remaining indices shift down.
                exportImage.RemoveVariant(0);
            }

            // Without settings, only package files and EIP exports get a fresh current-engine
            // variant written; any other export leaves the temporary image unsaved.
            if (argIncludeSettings)
            {
                AdjustmentsClipboard.CopyImageSettingsAndVariantSettingsCompletely(argImage, exportImage, true, argCropAspectRatios);
                exportImage.SourceFilename = argImage.SourceFilename;

                // With a custom root, settings go to <root>\<FileName>.cos, e.g. D:\cos plus
                // IMG_1.CR3 gives D:\cos\IMG_1.CR3.cos; without a root, null is passed on.
                var customSettingsTarget = string.IsNullOrWhiteSpace(argCustomSettingsRootDir) ? null : Path.Combine(argCustomSettingsRootDir, argImage.FileName + ".cos");
                ImagePersistency.WriteToFile(exportImage, argAuthorInfo, customSettingsTarget);
            }
            else if (argImage.IsPackageFile || argExportAsEip)
            {
                // When IsPackageFile is true then argImage is just a thin wrapper around an image and the exported copy needs a variant of its own.
                if (exportImage != null)
                {
                    exportImage.CreateCoreVariant(ProcessingEngineHelper.CurrentVersionEngine);
                }
                ImagePersistency.WriteToFile(exportImage, argAuthorInfo);
            }

            if (argExportAsEip)
            {
                string tempPath = Path.ChangeExtension(argDestinationFile, ".eip");
                // The packing step is skipped when the destination is already an EIP.
                if (!PackageManager.IsEip(argDestinationFile))
                {
                    PackageManager.PackImage(exportImage.CoreVariants?[0], argAuthorInfo);
                }
                // When duplicates are not handled, a free EIP name is chosen and also becomes the
                // returned path; otherwise filePath is returned exactly as passed in.
                if (!argFilePathDuplicationHandled)
                {
                    finalEIPDestination = PathHelper.FindFreeFilename(finalEIPDestination);
                    filePath = finalEIPDestination;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(finalEIPDestination));

                // overwrite file if it exist since the user wants to replace the image
                if (argFilePathDuplicationHandled && File.Exists(finalEIPDestination))
                {
                    File.Delete(finalEIPDestination);
                }
                File.Move(tempPath, finalEIPDestination);

                // Do the same with any exported xmp file
                string tempXmpPath = Path.ChangeExtension(tempPath, "xmp");
                // ChangeExtension adds the missing dot, so both paths end in .xmp. A failed move
                // is logged and does not fail the export.
                string finalEIPXmpPath = Path.ChangeExtension(finalEIPDestination, "xmp");
                try
                {
                    if (File.Exists(tempXmpPath))
                    {
                        if (argFilePathDuplicationHandled && File.Exists(finalEIPXmpPath))
                        {
                            File.Delete(finalEIPXmpPath);
                        }
                        File.Move(tempXmpPath, finalEIPXmpPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogLineApplication("Export of " + finalEIPXmpPath + " failed. Probably because the file already exists." + ex.ToString());
                }
            }

            return filePath;
        }
    }
}
