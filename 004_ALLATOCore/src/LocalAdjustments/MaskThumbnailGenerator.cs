using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using ALLATO.Common;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments
{
    /// <summary>
    /// Renders a mask as a thumbnail through the image core in Show Mask mode.
    /// </summary>
    public static class MaskThumbnailGenerator
    {
        /// <summary>
        /// Creates a thumbnail bitmap of a mask handle's processed contents.
        /// The mask is positioned and scaled using the crop settings from the variant's process settings.
        /// </summary>
        /// <param name="argMaskHandle">The mask handle containing the mask data</param>
        /// <param name="argVariant">The variant for exposure settings and geometry</param>
        /// <param name="argThumbnailSize">Maximum thumbnail dimension (width or height)</param>
        /// <param name="argMaskThumbnailProcessor">
        /// Optional mask thumbnail processor for IPC routing (e.g., to headless F16 process).
        /// </param>
        /// <returns>A BitmapSource containing the thumbnail, or null if creation fails</returns>
        public static BitmapSource CreateMaskThumbnail(
            LocalAdjustmentsMaskHandle argMaskHandle,
            ICoreVariant argVariant,
            int argThumbnailSize,
            ProcessToBitmapDelegate argMaskThumbnailProcessor = null)
        {
            // An invalid handle returns null before any processing settings are built.
            if (argMaskHandle.IsInvalid)
            {
                Log.LogLineAndDebugFail("Could not create mask thumbnail - mask handle is invalid");
                return null;
            }

            try
            {
                // Create process settings with Show Mask mode enabled
                var settings = argVariant.GetProcessSettingsNoLocalAdjLayers(true).Get();

                // Configure "Show Mask" mode with white overlay
                // Use MONO_TRANSPARENT mode so non-masked areas are transparent,
                // allowing the mask caching system to composite correctly with the original image
                settings.localAdjustMaskDisplayType = IC_MaskDisplayType.MONO_TRANSPARENT;
                // Opaque white marks the masked area; with MONO_TRANSPARENT everything else stays
                // transparent.
                settings.localAdjustShowColor = new IC_RGB32(255, 255, 255);
                settings.localAdjustShowAlpha = 255;
                settings.localAdjustShowHdl = argMaskHandle.DangerousGetHandle();
                // The mask goes in both the show slot and the first local adjustment slot, so
                // layer 0 is the one rendered.
                settings.localAdjust[0].maskHdl = argMaskHandle.DangerousGetHandle();

                // Display color profile (used for Show Mask visualization)
                if (settings.colorProfileList.count != 2)
                {
                    // According to ICE core, this happens with default values, but we're constructing ours in VariantGeometryTransformer
                    Log.LogLineAndDebugFail($"Unexpected color profile count when creating Mask Thumbnail. Count: {settings.colorProfileList.count}. Expected 2.");
                }
                else
                {
                    // The second profile is set to sRGB, so the mask preview is shown in sRGB.
                    settings.colorProfileList.profile2 = Utf8Marshaled_IC_MAX_PATH.Create(EnvironmentCommon.Default.ColorProfileLibrary.SRGBProfilePath);
                }

                // Calculate crop dimensions and thumbnail scale
                // IMPORTANT: We need to explicitly set cropWidth and cropHeight in process settings.
                // The ICE library uses a global SourceInfo that is set when an image is loaded.
                // If a different image was loaded last (e.g., the filmstrip thumbnail), the SourceInfo
                // will have stale dimensions. The cropCenterX/Y are set, but the dimensions are not.
                // By explicitly setting cropWidth/Height, we ensure the crop works correctly
                // regardless of what SourceInfo contains.
                var baseGeom = VariantGeometryTransformer.FromProcessSettings(ref settings);
                var cropRect = baseGeom.CropRawConstrained;
                var cropWidth = cropRect.Width;
                var cropHeight = cropRect.Height;

                // A zero-sized crop would divide by zero when computing the scale, so null is
                // returned instead.
                if (cropWidth <= 0 || cropHeight <= 0)
                {
                    Log.LogLineApplication($"Could not create mask thumbnail - invalid crop dimensions: {cropWidth}x{cropHeight}");
                    return null;
                }

                // Set crop geometry explicitly to ensure consistency with current image
                settings.cropCenterX = cropRect.CenterX;
                settings.cropCenterY = cropRect.CenterY;
                settings.cropWidth = cropWidth;
                settings.cropHeight = cropHeight;

                // Calculate thumbnail dimensions preserving aspect ratio
                var maxDim = Math.Max(cropWidth, cropHeight);
                // Images are only shrunk, never enlarged. For example, a 4000x3000 crop with size
                // 256 gives scale 0.064 and about 256x192. A 200x100 crop keeps scale 1.0.
                var thumbnailScale = maxDim > argThumbnailSize
                    ? (double)argThumbnailSize / maxDim
                    : 1.0;

                // These values are only logged; the core computes the real output size from
                // cropScaleView.
                var thumbnailWidth = cropWidth * thumbnailScale;
                var thumbnailHeight = cropHeight * thumbnailScale;

                // Use crop view scaling to create a properly sized thumbnail from geometry
                // IMPORTANT: Do NOT set outputWidth/outputHeight along with cropScaleView.
                // The ICE library prioritizes outputSize over cropScaleView, which causes the output
                // to be squashed to a square if the aspect ratios don't match.
                // Instead, use ONLY cropScaleView and let ProcessToBitmap size the output naturally.
                settings.cropScaleView = (float)thumbnailScale;

                var coreBitmap = new ImageCoreBitmap();

                // Process to bitmap
                IC_Result processResult;
                if (argMaskThumbnailProcessor != null)
                {
                    // Use IPC routing (e.g., to headless F16 process)
                    processResult = argMaskThumbnailProcessor(
                        ref settings,
                        argVariant,
                        coreBitmap).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                else
                {
                    // Direct ICE call on F16 thread
                    processResult = ImageCoreProcessor.ProcessToBitmap(
                        "MaskThumbnail",
                        coreBitmap,
                        argVariant.CoreImage.Handle,
                        ref settings,
                        ProcessQuality.Thumbnail,
                        null,       // no target ID
                        null,       // no status callback
                        false);     // non-nowait
                }

                // A zero-sized bitmap is treated as a failure even when the result is OK.
                if (processResult != IC_Result.resOK || coreBitmap.Width == 0 || coreBitmap.Height == 0)
                {
                    Log.LogLineAndDebugFail(
                        $"ProcessToBitmap failed when trying to create a mask thumbnail: {processResult}, " +
                        $"bitmap size: {coreBitmap.Width}x{coreBitmap.Height}, " +
                        $"mask handle valid: {!argMaskHandle.IsInvalid}, " +
                        $"crop: {cropWidth}x{cropHeight}, scale: {thumbnailScale}, " +
                        $"scaled size: {thumbnailWidth}x{thumbnailHeight}, " +
                        $"center: ({settings.cropCenterX}, {settings.cropCenterY})");
                    return null;
                }

                // Convert to BitmapSource (deep copy to avoid lifetime issues)
                var bitmap = coreBitmap.ToBitmapSourceDeepCopy(true);
                // Explicit keepalive for the mask handle
                GC.KeepAlive(argMaskHandle);
                return bitmap;
            }
            catch (Exception exc)
            {
                // Any exception, including one from the IPC processor, becomes a null result after
                // logging.
                Log.LogExceptionAndDebugFailApplication(exc, "Exception while creating mask thumbnail");
                return null;
            }
        }
    }
}
