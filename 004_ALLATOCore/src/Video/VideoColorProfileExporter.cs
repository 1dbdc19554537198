/*
 * Builds a video color profile package. In a fresh temp directory it writes a profile settings
 * file from a filtered copy of the variant. It then renders a reference image of the preview
 * variant with a loaded export recipe and writes white-balance reference data and a metadata file.
 * Finally it zips the whole directory to the output path. Export wraps ExportInternal, sets
 * IsExporting for the duration and turns any unexpected exception into a failed ExportResult. The
 * first failing step ends the export with a logged message; every failure after the temp directory
 * step also sends an identifier to user analytics.
 */
using System;
using System.IO;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Framework;
using ALLATO.Framework.IO;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ImageCoreWrapper.Interfaces;

namespace ALLATO.Core.Video;

public sealed class VideoColorProfileExporter : IDisposable
{
    private const string c_exportVideoColorProfileKey = "ExportVideoColorProfile";
    /// <summary>
    /// Feature keys for analytics; success is sent with the variant UUID, errors with a short step
    /// identifier.
    /// </summary>
    private const string c_exportSuccessKey = "ExportVideoColorProfile|Success";
    private const string c_exportErrorKey = "ExportVideoColorProfile|Error";

    private readonly VideoProfileFiltering m_filtering;
    /// <summary>
    /// Owned here: Dispose disposes it, which also disposes its image-core processor.
    /// </summary>
    private readonly ReferenceImageFileProcessor m_referenceImageFileProcessor;
    private readonly IRecipeLoader m_referenceImageRecipeLoader;
    private readonly VideoColorProfileWriter m_profileWriter;
    private readonly VideoColorProfileMetadataWriter m_metadataWriter;
    private readonly IWhiteBalanceReferenceWriter m_whiteBalanceReferenceWriter;
    private readonly ALLATO.Framework.IO.IZipServices m_createZipFromDirectory;
    private readonly IUserAnalyticsMonitor m_userAnalytics;
    private readonly IDirectoryServices m_directoryServices;
    private readonly ITemporaryFileManager m_temporaryFileManager;

    public VideoColorProfileExporter(IDirectoryServices argDirectoryServices, ITemporaryFileManager argTemporaryFileManager,
        VideoProfileFiltering argFiltering, ReferenceImageFileProcessor argReferenceImageFileProcessor, IRecipeLoader argDestinationProcessingSettings,
        VideoColorProfileWriter argProfileWriter, VideoColorProfileMetadataWriter argMetadataWriter, IWhiteBalanceReferenceWriter argWhiteBalanceReferenceWriter,
        IZipServices argCreateZipFromDirectory, IUserAnalyticsMonitor argUserAnalytics)
    {
        m_directoryServices = argDirectoryServices;
        m_temporaryFileManager = argTemporaryFileManager;
        m_filtering = argFiltering;
        m_referenceImageFileProcessor = argReferenceImageFileProcessor;
        m_referenceImageRecipeLoader = argDestinationProcessingSettings;
        m_profileWriter = argProfileWriter;
        m_metadataWriter = argMetadataWriter;
        m_whiteBalanceReferenceWriter = argWhiteBalanceReferenceWriter;
        m_createZipFromDirectory = argCreateZipFromDirectory;
        m_userAnalytics = argUserAnalytics;
    }

    /// <summary>
    /// Set before each export and cleared in the finally block, so it resets even when
    /// ExportInternal throws.
    /// </summary>
    public bool IsExporting { get; private set; } = false;
        
    public ExportResult Export(ICoreVariant argVariant, ICoreVariant argPreviewVariant, Interfaces.AuthorInfo argAuthorInfo, FilePath argOutputFilePath)
    {
        // An overlapping call is only logged; it still runs.
        if (IsExporting)
            Log.LogLineAndDebugFail("WARNING Trying to export when an export is already ongoing. This seems wrong since we only allow one export at a time.");
            
        IsExporting = true;
        try
        {
            return ExportInternal(argVariant, argPreviewVariant, argAuthorInfo, argOutputFilePath);
        }
        catch (Exception e)
        {
            // The same text goes to the log and to the caller as the user message, naming the
            // variant UUID and image file name.
            var outputMessage = $"Failed to export the video color profile. Variant UUID: '{argVariant.UUID}' Image file name '{argVariant.CoreImage.FileName}'";
            Log.LogExceptionAndDebugFailApplication(e, outputMessage);
            // Analytics gets only the exception's type, not its message.
            ReportExportError("Exception: " + e.GetType());
            return new ExportResult(false, outputMessage);
        }
        finally
        {
            IsExporting = false;
        }
    }

    private ExportResult ExportInternal(ICoreVariant argVariant, ICoreVariant argPreviewVariant, Interfaces.AuthorInfo argAuthorInfo, FilePath argOutputFilePath)
    {
        // Create a temporary directory to assemble the file structure
        var tempDir = m_temporaryFileManager.GetTempSubDirectory();
        // A null or empty path means no working directory, so nothing is written.
        if (string.IsNullOrEmpty(tempDir))
        {
            var outputMessage = "Failed to create a temporary directory when exporting the video color profile.";
            Log.LogLineAndDebugFail(outputMessage);
            return new ExportResult(false, outputMessage);
        }

        // Filter the variant
        var filteredVariant = m_filtering.FilterVariant(argVariant, false, false);
        // A null result means filtering failed; the two false flags are passed as they stand.
        if (filteredVariant == null)
        {
            var outputMessage = $"Failed to filter variant for when exporting the video color profile. Variant: {argVariant.UUID} Filepath: '{argVariant.CoreImage.FullpathFilename}'";
            Log.LogLineAndDebugFail(outputMessage);
            ReportExportError("VariantFiltering");
            return new ExportResult(false, outputMessage);
        }
                
        // Write the profile settings file
        var ccrpFilePath = FileExtensions.GetVideoColorProfileSettingsFilePath(tempDir);
        try
        {
            // The settings file is built from the filtered variant, not the original.
            m_profileWriter.Write(filteredVariant, argAuthorInfo, ccrpFilePath);
        }
        catch (Exception e)
        {
            var outputMessage = $"Failed to write video color profile settings. File Path: '{ccrpFilePath}'";
            Log.LogExceptionAndDebugFailApplication(e, outputMessage);
            ReportExportError("WritingVideoColorProfile");
            return new ExportResult(false, outputMessage);
        }

        // Prepare the reference image export info
        var destinationProcessingSettings = m_referenceImageRecipeLoader.Load();
        // The recipe loader returns null when the recipe cannot be read; that ends the export
        // here.
        if (destinationProcessingSettings == null)
        {
            var outputMessage = "Failed to load export recipe.";
            Log.LogLineAndDebugFail(outputMessage);
            ReportExportError("LoadExportRecipe");
            return new ExportResult(false, outputMessage);
        }
        var outputImageFilePath = FileExtensions.GetVideoColorProfileReferenceImageFilePath(tempDir);
        // The destination is built from the preview variant, the same variant that is rendered
        // next.
        var referenceImageFileDestination = CreateReferenceImageFileDestination(argPreviewVariant, destinationProcessingSettings, outputImageFilePath);
            
        // Bake out the reference image
        if (!m_referenceImageFileProcessor.ProcessToDisk(argPreviewVariant, referenceImageFileDestination))
        {
            var outputMessage = $"Failed to process the reference image to disk when exporting the video color profile. Variant: {argVariant.UUID} Filepath: '{argVariant.CoreImage.FullpathFilename}'";
            Log.LogLineAndDebugFail(outputMessage);
            ReportExportError("ProcessReferenceImage");
            return new ExportResult(false, outputMessage);
        }

        // Write white balance reference
        var whiteBalanceReferenceFilePath = FileExtensions.GetVideoColorProfileWbReferencePath(tempDir);
        try
        {
            // White balance data comes from the original, unfiltered variant.
            m_whiteBalanceReferenceWriter.Write(argVariant, whiteBalanceReferenceFilePath);
        }
        catch (Exception e)
        {
            var outputMessage = "Failed to write white balance reference data for the video color profile package. File Path: '" + whiteBalanceReferenceFilePath.FullFilePath + "'";
            Log.LogExceptionAndDebugFailApplication(e, outputMessage);
            ReportExportError("WritingWhiteBalanceReference");
            return new ExportResult(false, outputMessage);
        }

        // Write metadata
        var metadataFilePath = FileExtensions.GetVideoColorProfileMetadataFilePath(tempDir);
        try
        {
            // The metadata holds only fixed format fields, so it needs no variant.
            m_metadataWriter.Write(metadataFilePath);
        }
        catch (Exception e)
        {
            var outputMessage = $"Failed to write metadata for the video color profile package. File Path: '{metadataFilePath}'";
            Log.LogExceptionAndDebugFailApplication(e, outputMessage);
            ReportExportError("WritingMetadata");
            return new ExportResult(false, outputMessage);
        }
            
        // Zip the files to the output file path
        try
        {
            // The output file's folder is created first so the zip has somewhere to go.
            m_directoryServices.CreateDirectory(argOutputFilePath.Directory);
            // Zips everything in the temp directory; this is why every file above must already be
            // written.
            m_createZipFromDirectory.CreateFromDirectory(tempDir, argOutputFilePath.FullFilePath);
        }
        catch (Exception e)
        {
            var outputMessage = "Failed to zip the video color profile files. File Path: '" + argOutputFilePath.FullFilePath + "'";
            Log.LogExceptionAndDebugFailApplication(e, outputMessage);
            // The exception type is added to the identifier so analytics can tell zip failures
            // apart.
            ReportExportError("PackingVideoColorProfile: " + e.GetType());
            return new ExportResult(false, outputMessage);
        }
            
        ReportExportSuccess(argVariant.UUID);

        return ExportResult.Success;
    }

    /// <summary>
    /// Uses the full output path as the file name and the variant's constrained crop size, rounded
    /// to whole pixels, as the output size. For example, 1919.6 x 1080.4 becomes 1920 x 1080.
    /// PrepareFileDestination then applies the recipe settings for that size.
    /// </summary>
    private static FileDestination CreateReferenceImageFileDestination(ICoreVariant argVariant, IDestinationProcessingSettings argDestinationProcessingSettings, FilePath argOutputImageFilePath)
    {
        var referenceImageFileDestination = new FileDestination()
        {
            FileName = argOutputImageFilePath.FullFilePath,
        };
        var variantGeometry = VariantGeometryTransformer.FromVariant(argVariant);
        var originalOutputZoomedSize = System.Drawing.Size.Round(variantGeometry.CropCanvasConstrained.Size);
        DestinationProcessingSettings.PrepareFileDestination(argDestinationProcessingSettings, referenceImageFileDestination, originalOutputZoomedSize);
        return referenceImageFileDestination;
    }

    private void ReportExportSuccess(Guid argVariantUuid)
    {
        m_userAnalytics.TrackFeature(c_exportSuccessKey, argVariantUuid.ToString());
    }

    private void ReportExportError(string argErrorIdentifier)
    {
        m_userAnalytics.TrackFeature(c_exportErrorKey, argErrorIdentifier);
    }

    public void Dispose()
    {
        m_referenceImageFileProcessor.Dispose();
    }
}
