using System.Collections.Generic;
using System.ComponentModel;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.DestinationProcessing;

public interface IMetadataProcessingSettings : INotifyPropertyChanged
{
    #region Public Exif

    /// <summary>
    /// Include the image's rating in the Exif data
    /// </summary>
    bool MetadataIncludeRating { get; set; }

    /// <summary>
    /// Include the image's copyright in the Exif data (artist and copyright fields)
    /// </summary>
    bool MetadataIncludeCopyright { get; set; }

    /// <summary>
    /// Include the image's gps coordinates
    /// </summary>
    bool MetadataIncludeGPS { get; set; }

    /// <summary>
    /// Include information about the camera and camera-settings
    /// </summary>
    bool MetadataIncludeCameraData { get; set; }

    /// <summary>
    /// Which keywords to include
    /// </summary>
    MetadataIncludeKeywordsMode MetadataIncludeKeywords { get; set; }

    /// <summary>
    /// The libraries to include
    /// </summary>
    IReadOnlyList<MetadataKeywordLibraryEntry> MetadataSelectedLibrariesWhitelist { get; set; }

    bool MetadataIncludeAllOther { get; set; }

    #endregion

    #region Annotations

    /// <summary>
    /// These annotation, overlay and guide flags are independent of the Exif flags above, and each
    /// is set separately.
    /// </summary>
    bool IncludeAnnotations { get; set; }
    bool IncludeOverlay { get; set; }
    bool IncludeGuides { get; set; }

    bool IncludeMasksAsAlphaChannels { get; set; }

    #endregion
}
