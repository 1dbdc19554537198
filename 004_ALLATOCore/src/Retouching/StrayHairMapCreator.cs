/*
 * Builds the stray hair removal map for a variant's image from the faces found in its retouching
 * layers, and reports whether such a map already exists. A map is either a standalone file at the
 * image's removal path or, when that path equals the image file itself, stored inside the package
 * file. In the package case the map is extracted to a temporary file, created there and written
 * back into the package. Creation first binds the image as the processor's source, then skips all
 * work if the existing map is still valid for the current process settings.
 */
using System;
using System.IO;
using System.Linq;
using ImgCore;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Retouching
{
    internal class StrayHairMapCreator
    {
        private readonly ICoreVariant m_variant;
        private readonly ImageCoreProcessor m_imageCoreProcessor;
        private readonly RetouchingMaskCreator m_retouchingMaskCreator;

        private StrayHairMapCreator(ICoreVariant argVariant, ImageCoreProcessor argProcessor,
            RetouchingMaskCreator argRetouchingMaskCreator)
        {
            m_variant = argVariant;
            m_imageCoreProcessor = argProcessor;
            m_retouchingMaskCreator = argRetouchingMaskCreator;
        }

        /// <summary>
        /// Returns null instead of throwing when construction fails, after logging the exception,
        /// so callers must check the result for null.
        /// </summary>
        public static StrayHairMapCreator TryCreate(ICoreVariant argVariant, ImageCoreProcessor argProcessor,
            RetouchingMaskCreator argRetouchingMaskCreator)
        {
            try
            {
                return new StrayHairMapCreator(argVariant, argProcessor, argRetouchingMaskCreator);
            }
            catch (Exception ex)
            {
                Log.LogExceptionAndDebugFailApplication(ex, "Failed to create a StrayHairMapCreator");
                return null;
            }
        }

        /// <summary>
        /// A null image counts as having no map. An existing standalone file is enough; otherwise
        /// all three package conditions must hold, e.g. a package image whose removal path equals
        /// its own file path but whose package lacks the map yields false.
        /// </summary>
        public static bool HasStrayHairMap(ICoreImage argImage)
        {
            if (argImage == null)
                return false;

            var strayHairRemovalPath = argImage.StrayHairRemovalPath;

            if (!string.IsNullOrEmpty(strayHairRemovalPath) && File.Exists(strayHairRemovalPath))
                return true;

            var fullPathFilename = argImage.FullpathFilename;
            return argImage.IsPackageFile
                && PathHelper.PathEquals(strayHairRemovalPath, fullPathFilename)
                && Core.Package.PackageManager.HasStrayHairMapInPackage(fullPathFilename);
        }

        public void CreateStrayHairMapIfNeeded()
        {
            // Layers are created first because the faces below are read from them.
            m_retouchingMaskCreator.CreateLayersIfNeeded();

            // Collect the detected faces directly from the retouching layers
            var icFaces = m_variant.RetouchingLayers
                .Select(x => x.Face)
                .Where(f => f.HasValue)
                .Select(f => McRetouchingFaceHelper.ToIcDetectedFace(f.Value))
                .ToArray();

            // With no detected face nothing is created, and neither the package nor a temp file is
            // touched.
            if (icFaces == null || icFaces.Length == 0)
                return;

            var coreImage = m_variant.CoreImage;

            var strayHairRemovalPath = coreImage.StrayHairRemovalPath;
            var fullPathFilename = coreImage.FullpathFilename;
            // A removal path equal to the image's own path marks the map as stored inside the
            // package rather than as a separate file.
            var isPackageFileWithStrayHairRemoval = coreImage.IsPackageFile
                                                && PathHelper.PathEquals(strayHairRemovalPath, fullPathFilename);

            // Only used if creating a stray hair removal map in the package
            string tempFile = null;

            try
            {
                // The native calls below work on the processor's current source, so the image must
                // be bound first; on failure the method logs and stops before any file work.
                var result = coreImage.SetAsSource(m_imageCoreProcessor);
                if (result != IC_Result.resOK)
                {
                    Log.LogLineAndDebugFail(
                        $"Failed to set source for hair removal map creation: {ImgCoreDll.ICS_ResultToString(result)}");
                    return;
                }

                var icProcessSettings = m_variant.GetICProcessSettings();

                // Check if a hair removal map already exists that is valid for the current setup
                if (File.Exists(strayHairRemovalPath) &&
                    coreImage.Handle != null &&
                    ImgCoreDll.IC_HairRemovalMapIsValid(coreImage.Handle.Handle, ref icProcessSettings, strayHairRemovalPath))
                {
                    // A map that the native check accepts for the current process settings is
                    // kept, so repeated calls do not rebuild it.
                    return;
                }

                if (isPackageFileWithStrayHairRemoval)
                {
                    // Export package file to temp file and use that to create the hair removal map
                    tempFile = Path.GetTempFileName();

                    if (!Core.Package.PackageManager.ExtractStrayHairMapFromPackage(fullPathFilename, tempFile))
                    {
                        try
                        {
                            // Attempts to cleanup as we expect no file to exist on failure
                            File.Delete(tempFile);
                        }
                        catch
                        {
                        }
                    }

                    // From here on all file work targets the temporary file; the package itself is
                    // only updated at the end, after a successful creation.
                    strayHairRemovalPath = tempFile;
                }

                // Make sure the target directory exists
                var directoryName = Path.GetDirectoryName(strayHairRemovalPath);
                // Path.GetDirectoryName returns null or empty for a root or a bare file name,
                // hence the guard before creating the directory.
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);

                // A denoise path is looked up only when the variant uses AI denoising; otherwise
                // null is passed to the native call.
                var denoisePath = m_variant.DenoiseMethod == DenoiseMethod.Ai
                    ? RetouchingManager.GetPathOfValidDenoiseOrNull(coreImage)
                    : null;

                // The face count is passed alongside the array so the native side knows its
                // length, e.g. two detected faces give (uint)2.
                result = ImgCoreDll.IC_CreateHairRemovalMap2(m_imageCoreProcessor.Handle,
                    icFaces,
                    (uint)icFaces.Length,
                    strayHairRemovalPath,
                    denoisePath);
                if (result != IC_Result.resOK)
                {
                    Log.LogLineAndDebugFail(
                        $"Failed to create hair removal map: {ImgCoreDll.ICS_ResultToString(result)}");
                    return;
                }

                // Any layer that has hair removal masks?
                var hasAnyHairRemovalMask = m_variant.RetouchingLayers.Any(layer =>
                    CoreRetouchingLayer.ImplementedMaskTypes.Any(mt => layer.GetMaskWithType(mt) != null));

                // Reported only after a successful creation; the flag is true when any layer holds
                // a mask of any type in ImplementedMaskTypes.
                RetouchingAnalyticsReporter.ReportRetouchHair(s_userAnalyticsMonitor, hasAnyHairRemovalMask);

                // Writes the newly created temp map back into the package file.
                if (isPackageFileWithStrayHairRemoval)
                    Core.Package.PackageManager.UpdateStrayHairMapInPackage(fullPathFilename, strayHairRemovalPath);
            }
            finally
            {
                // Runs on every exit after the temp file was named, including the early return on
                // native failure, so it is removed on those paths too.
                if (tempFile != null)
                    PathHelper.TryDelete(tempFile);
            }
        }

        /// <summary>
        /// Shared by all instances and created once with the class.
        /// </summary>
        private static readonly IUserAnalyticsMonitor s_userAnalyticsMonitor
            = new UserAnalyticsMonitorInstance();
    }
}
