/*
 * Turns an export recipe held as a string into destination processing settings for the reference
 * image. Load deserializes the text and wraps it with the capabilities. It then refreshes the
 * color profile path from the library and sets DefaultValues to false. A deserialization exception
 * is logged and yields null, which the exporter treats as a failed export. A Tiff recipe with
 * TiffBits of 0 is set to 8.
 */
using System;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Framework;

namespace ALLATO.Core.Video;

public sealed class VideoColorProfileRecipeLoader : IRecipeLoader
{
    private readonly ICapabilities m_capabilities;
    private readonly IColorProfileLibrary m_colorProfileLibrary;
    /// <summary>
    /// Kept as text and parsed again on each Load, so every call returns a new settings object.
    /// </summary>
    private readonly string m_videoProfileExportRecipeAsString;
        
    public VideoColorProfileRecipeLoader(IColorProfileLibrary argColorProfileLibrary, ICapabilities argCapabilities, string argVideoProfileExportRecipeAsString)
    {
        m_colorProfileLibrary = argColorProfileLibrary;
        m_capabilities = argCapabilities;
        m_videoProfileExportRecipeAsString = argVideoProfileExportRecipeAsString;
    }
        
    public IDestinationProcessingSettings Load()
    {
        GARTARO.ModelCoreWrapper.McRecipe mcRecipe;
        try
        {
            GARTARO.ModelCoreWrapper.McRecipePersistency.ReadFromString(m_videoProfileExportRecipeAsString, "In memory",
                new GARTARO.ModelCoreWrapper.McRecipeMigrationData("", ""), out  mcRecipe);
        }
        catch (Exception e)
        {
            Log.LogExceptionAndDebugFailApplication(e, "Failed to deserialize recipe for exporting video color profile.");
            return null;
        }

        // Reached only when deserialization did not throw, so mcRecipe is assigned.
        var   dpSettings = new DestinationProcessingSettings(mcRecipe, m_capabilities);
        dpSettings.RefreshColorProfilePath(m_colorProfileLibrary);
        dpSettings.DefaultValues = false;

        // Workaround
        // For some reason the the recipe can gets saved and loaded with this invalid TiffBits setting
        // which will produce an invalid recipe and disable the convert button.
        if (dpSettings.FileType == GARTARO.ModelCoreWrapper.FileFormat.Tiff &&
            dpSettings.TiffBits == 0)
        {
            dpSettings.TiffBits = 8;
        }
            
        return dpSettings;
    }
}
