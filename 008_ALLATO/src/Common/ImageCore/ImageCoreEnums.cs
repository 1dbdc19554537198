/*
 * Small enums for image core settings: CFA layout, configuration, text detail, file type filters,
 * orientation, quality and color spaces.
 */
using System;

namespace ALLATO.Common.ImageCore
{
    public enum CFALayout
    {
        /// <summary>
        /// Real layouts run 1 to 5, and Uninitialized is -1, outside that range.
        /// </summary>
        eCFALayoutRectangular = 1,
        eCFALayoutStaggeredLayoutA = 2,
        eCFALayoutStaggeredLayoutB = 3,
        eCFALayoutStaggeredLayoutC = 4,
        eCFALayoutStaggeredLayoutD = 5,
        eCFALayoutUninitialized = -1,
    }

    public enum CameraCoreConfiguration
    {
        eConfigurationRecognizeAll = 0,
        eConfigurationBriviVelLE = 1,
        eConfigurationBriviVelDB = 2,
        eConfigurationBriviVelPro = 3,
    }

    public enum CameraCoreText
    {
        EShort = 0,
        EShortEmbedded = 1,
        EFull = 2,
        EFullEmbedded = 3,
    }

    /// <summary>
    /// These are flags stored in a short, so All = 1|2|4|8 = 15, and a mask such as Jpeg | Raw = 5
    /// is tested with bitwise AND.
    /// </summary>
    [Flags]
    public enum FilteredFileTypes : short
    {
        None = 0,
        Jpeg = 1,
        Tiff = 2,
        Raw = 4,
        Png = 8,
        All = Jpeg | Tiff | Raw | Png,
    }

    public enum Orientation
    {
        Square = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public enum ProcessQuality
    {
        Best = 0,
        PreviewHigh = 1,
        Preview = 2,
        PreviewLow = 3,
        Thumbnail = 4,
        ThumbnailLow = 5,
        ThumbnailEmbedded = 6,
        /// <summary>
        /// aaHigh is an alias of Best, both 0, so ToString on that value may give either name.
        /// </summary>
        aaHigh = Best
    }

    public enum ProfileColorSpace
    {
        Unknown = 0,
        RGB = 1,
        CMYK = 2,
        GRAY = 3,
    }

    public enum SampleColorSpace
    {
        RGBY = 0,
        CMYK = 1,
        LAB = 2,
    }
}
