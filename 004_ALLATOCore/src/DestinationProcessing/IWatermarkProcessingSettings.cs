/*
 * Describes a watermark for processed output, either text or image. It covers the type,
 * visibility, placement, scale and opacity, plus font and color for text. Methods load the
 * watermark and render it as an image-core bitmap. Placement, scale and opacity are kept
 * separately for text and for image. Both bitmap methods may return null.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using ImgCore;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;
using ALLATO.FileSystem;
using System.Xml.Serialization;

namespace ALLATO.Core.DestinationProcessing;

public interface IWatermarkProcessingSettings
{
    int WatermarkID { get; }
    bool WatermarkVisible { get; }
    WatermarkType WatermarkType { get; set; }

    #region ImageWatermark

    Size WatermarkImageSize { get; }
    /// <summary>
    /// The loaded watermark image, a WPF BitmapSource; typed object so that recipes load where WPF
    /// does not (Mono resolves every interface member's types when it loads an implementing class).
    /// </summary>
    object WatermarkImageReference { get; set; }

    #endregion

    #region TextWatermark

    bool TextWatermarkVisible { get; }
    string WatermarkText { get; set; }
    
    /// <summary>
    /// Declared non-null and marked XmlIgnore, so XML serialization of the settings skips the font.
    /// </summary>
    [NotNull]
    [XmlIgnore]
    Font WatermarkTextFont { get; set; }
    float WatermarkHTextPlacement { get; set; }
    float WatermarkVTextPlacement { get; set; }
    float WatermarkTextScale { get; set; }
    float WatermarkTextOpacity { get; set; }
    Color WatermarkTextColor { get; set; }
    bool WatermarkTextRelativeSize { get; set; }

    #endregion

    #region ImageWatermark

    string WatermarkImagePath { get; set; }
    float WatermarkHImagePlacement { get; set; }
    float WatermarkVImagePlacement { get; set; }
    float WatermarkImageScale { get; set; }
    float WatermarkImageOpacity { get; set; }

    #endregion

    void LoadWatermark(string argFullProofProfilePath);
    
    /// <summary>
    /// Renders argText at argScale, and may return null; the event logger is passed in with the
    /// request.
    /// </summary>
    [CanBeNull]
    ImageCoreBitmapHandle CreateTextWatermarkBitmap(string argText, float argScale, IEventLogger argEventLog);
    
    /// <summary>
    /// Returns the image watermark at argScale, or null.
    /// </summary>
    [CanBeNull]
    ImageCoreBitmapHandle GetImageWatermarkBitmap(float argScale, IEventLogger argEventLog);
}
