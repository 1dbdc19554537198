/*
 * Option sets for destination output: resize mode, file format, quality, watermark kind and text
 * sizing, output folder choice and measurement unit.
 */
namespace ALLATO.Common.DestinationProcessing
{
  public enum DestinationScaleType
  {
    None,
    Fixed,
    ToWidth,
    ToHeight,
    ToSize,
    WidthByHeight,
    LongEdge,
    ShortEdge,
  }

  public enum DeveloperFileType
  {
    Bmp,
    Jpeg,
    Tiff,
    Dng,
    /// <summary>
    /// The explicit 10 restarts numbering, so Jpeg2000 is 11 and Psd is 14.
    /// </summary>
    JpegQuickProof = 10,
    Jpeg2000,
    JpegXR,
    Png,
    Psd,
  }

  public enum DeveloperQuality
  {
    Low = 10,
    High = 20,
  }

  public enum DeveloperWatermarkTextSize
  {
    Absolute,
    Relative,
  }

  public enum DeveloperWatermarkType
  {
    None,
    Text,
    Image,
  }

  public enum OutputFolderType
  {
    OutputFolder,
    ImageFolder,
    CustomPath,
  }

  public enum ScaleUnitType
  {
    Inch,
    Millimeter,
    Centimeter,
    Pixels,
  }
}
