/*
 * Renders a variant's image to one file through an injected image-core processor. The public
 * ProcessToDisk reads the variant's process settings. The private overload then checks the image
 * handle, proxy path and proxy validity. After that it points the processor at the source and at
 * this single destination and runs the render. Failures caught by these checks, or by the try
 * blocks, are logged and returned as false. This class owns the processor and disposes it.
 */
using System;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ImageCoreWrapper.Interfaces;

namespace ALLATO.Core.Video;

public class ReferenceImageFileProcessor : IDisposable
{
    /// <summary>
    /// Reused for every call; its source and file destinations are reset on each run, and Dispose
    /// releases it.
    /// </summary>
    private readonly IImageCoreProcessor m_processor;

    public ReferenceImageFileProcessor(IImageCoreProcessor argProcessor)
    {
        m_processor = argProcessor;
    }

    public bool ProcessToDisk(ICoreVariant argVariant, FileDestination argFileDestination)
    {
        ICProcessSettings icProcessSettings;
        try
        {
            // Reading the settings can throw; it is caught so the caller gets false.
            icProcessSettings = argVariant.GetProcessSettings();
        }
        catch (Exception e)
        {
            Log.LogException(Log.TraceLevel.Error, Log.TraceTag.VideoColorProfile, e, "Failed to get variant process settings for when processing video color profile reference image to file.");
            return false;
        }
            
        return ProcessToDisk(argVariant.CoreImage, icProcessSettings, argFileDestination);
    }

    private bool ProcessToDisk(ICoreImage argInputImage, ICProcessSettings argIcProcessSettings, FileDestination argFileDestination)
    {
        var srcImage = argInputImage.Handle;
        // Without a native handle there is nothing to give the processor as a source.
        if (srcImage == null)
        {
            Log.LogLineAndDebugFail("Image handle was null when processing reference image for video color profile.");
            return false;
        }

        var srcFilePath = argInputImage.ProxyPath;
        if (string.IsNullOrEmpty(srcFilePath))
        {
            Log.LogLineAndDebugFail("Invalid proxy path when processing reference image for video color profile.");
            return false;
        }

        // Only resOK lets processing continue; any other result is logged and gives false.
        var isProxyValid = argInputImage.IsProxyValid(argThrowIfInvalid: true, argAutoUpdate: false);
        if (isProxyValid != ImgCore.IC_Result.resOK)
        {
            Log.LogLineAndDebugFail("Invalid proxy when processing reference image for video color profile.");
            return false;
        }
            
        ImgCore.ICPStatusCallback callback = StatusCallback;

        // The destination's own overrides are applied on top of the variant's settings, so the
        // recipe decides format and size.
        var icSettings = argFileDestination.OverrideSettings(argIcProcessSettings.Get());
        // The argument passed here is null.
        var icDestination = argFileDestination.GetICFileDestination(null);

        try
        {
            m_processor.SetSource(new ALLATO.Common.ImageCore.SourceSettings((ALLATO.Common.ImageCore.ImageCoreImage)srcImage, srcFilePath));
            // Destinations are cleared first, so only this file is written even if earlier runs
            // added others.
            m_processor.ClearFileDestinations();
            m_processor.AddFileDestination(icDestination);
                
            // Runs in Quality detail mode; only resOK counts as success, and any other code is
            // logged as readable text.
            var result = m_processor.ProcessToFiles(icSettings, argDetailMode:ImgCore.IC_ProcessQuality.Quality, callback);
            if (result == ImgCore.IC_Result.resOK)
            {
                return true;
            }
                
            Log.LogLineAndDebugFail("Failed to process video color profile reference image to file. Error: " + ImgCore.ImgCoreDll.ICS_ResultToString(result));
        }
        catch (Exception e)
        {
            Log.LogException(Log.TraceLevel.Error, Log.TraceTag.VideoColorProfile, e, "Failed to process video color profile reference image to file.");
        }

        return false;
    }

    /// <summary>
    /// Always answers Continue, so the render is never cancelled from here; the callback type and
    /// completed-item count are ignored.
    /// </summary>
    private void StatusCallback(ImgCore.IC_CallbackType callbackType,
        int argCompletedItems, ref ImgCore.IC_CallbackReturnValue argReturnValue, nint cbPtr)
    {
        argReturnValue = ImgCore.IC_CallbackReturnValue.Continue;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        (m_processor as IDisposable)?.Dispose();
    }
}
