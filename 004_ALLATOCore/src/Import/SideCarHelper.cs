/*
 * Finds sidecar files next to an image and assigns sidecar directories for catalog imports.
 * Directories are cached per source folder in a dictionary owned by the caller, so all files from
 * one folder share one directory, created using the import time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ALLATO.Core.ModelEntities;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import
{

    internal class SideCarHelper
    {
        /// <summary>
        /// Returns null for non-catalog documents. Otherwise it reuses the cached directory for the
        /// file's folder, or creates one and caches it.
        /// </summary>
        internal static string CreateSideCarDirectory(IBriviVelDocument argDocument, string argSourceFilePath, Dictionary<string, string> argSourceDirToSidecarPath, DateTime argImportTime)
        {
            ICatalogDocument catalog = argDocument as ICatalogDocument;
            if (catalog == null)
            {
                return null;
            }
            string sourceDirectory = Path.GetDirectoryName(argSourceFilePath);
            if (!argSourceDirToSidecarPath.TryGetValue(sourceDirectory, out var sidecarDirectory))
            {
                sidecarDirectory = CreateSideCarDirectory(argImportTime, catalog, argSourceDirToSidecarPath, sourceDirectory);
            }
            return sidecarDirectory;
        }

        /// <summary>
        /// Lists files in the image's folder that share its base name, have a different extension
        /// and cannot be handled by ImageCoreImage; JPEG images get an empty array. For shot.cr2
        /// beside shot.xmp, shot.xmp is returned only if ImageCoreImage cannot handle it.
        /// </summary>
        internal static string[] GetSideCarPaths([NotNull] string argImagePath)
        {
            string imageExt = Path.GetExtension(argImagePath).ToLowerInvariant();
            if (argImagePath == null || FileExtensions.IsJpegFromExtension(imageExt))
            {
                return new string[0];
            }
            string baseName = Path.GetFileNameWithoutExtension(argImagePath);
            return Array.FindAll(Directory.GetFiles(Path.GetDirectoryName(argImagePath), baseName + ".*"), (string f) => IsSidecar(f, imageExt));
        }

        private static string CreateSideCarDirectory(DateTime argImportTime, ICatalogDocument catalog, Dictionary<string, string> argSourceDirToSidecarPath, string sourcePath)
        {
            string sidecarDirectory = CatalogFileLocationsProvider.CreateSideCarDirectory(argImportTime, catalog);
            // Stored with forward slashes and cached under the original source directory string.
            sidecarDirectory = sidecarDirectory.Replace('\\', '/');
            argSourceDirToSidecarPath[sourcePath] = sidecarDirectory;
            return sidecarDirectory;
        }

        /// <summary>
        /// A file with the same extension as the image (ignoring case) is never counted as a
        /// sidecar.
        /// </summary>
        private static bool IsSidecar(string argOtherFilePath, string argImageExt)
        {
            if (Path.GetExtension(argOtherFilePath ?? string.Empty).ToLowerInvariant() != argImageExt)
            {
                return !ImageCoreImage.CanHandle(argOtherFilePath);
            }
            return false;
        }
    }
}
