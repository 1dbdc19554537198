/*
 * Combines the per-aspect processing settings interfaces (color profile, TIFF compression,
 * resolution, scale, path, metadata, watermark, content credentials and others) into one contract.
 * It adds identity and display strings, a deep copy, default settings and unit-conversion helpers.
 */
using GARTARO.ModelCoreWrapper;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.Interfaces;


namespace ALLATO.Core.DestinationProcessing;

public interface IDestinationProcessingSettings :
    IBasicProcessingSettings,
    IColorProfileProcessingSettings,
    ITiffCompressionProcessingSettings,
    IResolutionProcessingSettings,
    IScaleProcessingSettings,
    IAutoOpenProcessingSettings,
    IFileTypeProcessSettings,
    IPathProcessingSettings,
    IAdjustmentsProcessingSettings,
    IMetadataProcessingSettings,
    IWatermarkProcessingSettings,
    IContentCredentialsProcessSettings
{
    int SortIndex { get; set; }

    string Name { get; set; }

    string Folder { get; set; }

    string Filename { get; set; }

    string Summary { get; }

    bool UpdateDisabled { get; set; }

    string FileTypeString { get; }


    string FileOutputDescription { get; }

    FileFormat DeveloperFileType { get; }

    string GetCompressionString();

    void ApplyDefaultSettings();

    McRecipe McRecipeCopy { get; }

    /// <summary>
    /// The caller passes in the color profile library and the watermark profile path that the copy
    /// is created with.
    /// </summary>
    IDestinationProcessingSettings CreateDeepCopy(IColorProfileLibrary argColorProfileLibrary,
        string argWatermarkProfilePath);

    double GetResolutionInInches();
    /// <summary>
    /// Converts argVal from the argOldType scaling unit to the argNewType unit.
    /// </summary>
    double CalculateNewScalingUnit(ScalingUnit argOldType, ScalingUnit argNewType, double argVal);
}
