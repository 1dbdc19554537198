using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using ALLATO.FileSystem;

namespace ALLATO.Common.DestinationProcessing
{
  using ImgCore;

  /// <summary>
  /// This interface specifies various properties used for file processing.  Some of the
  /// properties are for general file settings.  Others are for watermarking.
  /// </summary>
  public interface IDestinationProcessingSettings
  {
    /// <summary>
    /// Raised when a property value changes.
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;

    #region General Settings Properties

    /// <summary>
    /// Determines the index position of this destination when performing publish.
    /// </summary>
    int SortIndex { get; set; }

    /// <summary>
    /// Whether this destination holds the default values.
    /// </summary>
    bool DefaultValues { get; set; }

    /// <summary>
    /// What is the name of this destination.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// This is the unit of measure for the scale value.
    /// </summary>
    ScaleUnitType ScaleUnit { get; set; }

    /// <summary>
    /// This is the name of the program to be opened after the file is published to disk.
    /// </summary>
    string AutoOpenProgramName { get; set; }

    /// <summary>
    /// This is path for the program to be opened after the file is published to disk.
    /// </summary>
    string AutoOpenProgramPath { get; set; }

    /// <summary>
    /// The profile used for soft-proofing the image.
    /// </summary>
    string ColorProfilePath { get; set; }

    /// <summary>
    /// This is the format to save the file to disk.
    /// </summary>
    DeveloperFileType FileType { get; set; }

    /// <summary>
    /// This is the bit-depth that we will save the file as.
    /// </summary>
    int TiffBits { get; set; }

    /// <summary>
    /// This is the compression method that we will save the file as.
    /// </summary>
    ImgCore.IC_TiffCompression TiffCompression { get; set; }

    /// <summary>
    /// The size of the tile used for tiled based compression.
    /// </summary>
    int TileDimension { get; set; }

    /// <summary>
    /// Should we leave out saving or resizing the thumbnail.
    /// </summary>
    bool SkipThumbnail { get; set; }

    /// <summary>
    /// This is the jpeg quality that we will save the file as.
    /// </summary>
    int JpegQuality { get; set; }

    /// <summary>
    /// The resolution to be saved in the file, sometimes used when scaling the image.
    /// </summary>
    double Resolution { get; set; }

    /// <summary>
    /// The unit of measure for the resolution.
    /// </summary>
    IC_ResolutionUnit ResolutionUnit { get; set; }

    #endregion

    #region Scale Settings

    /// <summary>
    /// How will we be resizing the image.
    /// </summary>
    DestinationScaleType ScaleType { get; set; }

    /// <summary>
    /// The percentage by which we should resize.
    /// </summary>
    double ScaleFixed { get; set; }

    /// <summary>
    /// The value to which we will be downsizing the longest edge.
    /// </summary>
    double ScaleLongEdge { get; set; }

    /// <summary>
    /// The value to which we will be downsizing the shortest edge.
    /// </summary>
    double ScaleShortEdge { get; set; }

    /// <summary>
    /// The width to which we will be downsizing the width, aspect ratio will be maintained.
    /// </summary>
    double ScaleWidthByHeightWidth { get; set; }

    /// <summary>
    /// The height to which we will be downsizing the height, aspect ratio will be maintained.
    /// </summary>
    double ScaleWidthByHeightHeight { get; set; }

    /// <summary>
    /// Can we upscale during any of the scaling actions.
    /// </summary>
    bool NeverUpscale { get; set; }

    /// <summary>
    /// The width to which we will be downsizing, aspect ratio will be maintained.
    /// </summary>
    double ScaleWidth { get; set; }

    /// <summary>
    /// The height to which we will be downsizing, aspect ratio will be maintained.
    /// </summary>
    double ScaleHeight { get; set; }

    /// <summary>
    /// The rectangle to which we will be downsizing, aspect ratio would change.
    /// </summary>
    SizeF ScaleSize { get; set; }

    #endregion

    #region Sharpening, Noise Reduction, and Cropping 

    /// <summary>
    /// Should we keep the sharpness for this band or manipulate the sharpening.
    /// </summary>
    bool DisableSharpening { get; set; }

    /// <summary>
    /// Should we ignore the userdefined crop.
    /// </summary>
    bool IgnoreCrop { get; set; }

    #endregion

    #region File Naming and Location   

    /// <summary>
    /// The naming pattern for automatic file naming, will basically be a pattern that will use tokens.
    /// </summary>
    string Filename { get; set; }

    /// <summary>
    /// Subfolders to the already calculated file destination path. This only appears when the output
    /// path is relative (such as being located within a session).
    /// </summary>
    string DestinationSubName { get; set; }

    /// <summary>
    /// This folder is to be added to whatever the DestinationRootFolderPath is.
    /// </summary>
    string DestinationSubFolder { get; set; }

    /// <summary>
    /// This is the type of settings used to figure out the output root folder.
    /// </summary>
    OutputFolderType DestinationRootFolder { get; set; }

    /// <summary>
    /// This is the custom root folder set by the user.
    /// </summary>
    string DestinationCustomRootFolder { get; set; }

    /// <summary>
    /// The summary of the file parameters that are set.  Basically this is how the information if formatted in the UI.
    /// </summary>
    /// <value>Read Only</value>
    string Summary { get; }

    #endregion

    #region Watermarking

    /// <summary>
    /// Is the watermark is on or off, or which type of watermark is being used.
    /// </summary>
    DeveloperWatermarkType WatermarkType { get; set; }

    /// <summary>
    /// Simply the size of the watermark image chosen.
    /// </summary>
    /// <value>Read Only</value>
    Size WatermarkImageSize { get; }

    /// <summary>
    /// The watermark image for access. This will return the normal Bitmap, while the
    /// ICRef will return the ImageCore Bitmap Handle object.
    /// </summary>
    Bitmap WatermarkImageReference { get; set; }

    /// <summary>
    /// The watermark image for access. This will return the normal Bitmap, while the
    /// ICRef will return the ImageCore Bitmap Handle object.
    /// </summary>
    /// <value>Read Only</value>
    ImgCore.ImageCoreBitmapHandle WatermarkICRef { get; }

    /// <summary>
    /// The watermark text that we draw.
    /// </summary>
    string WatermarkText { get; set; }

    /// <summary>
    /// The font used for watermarking purposes.
    /// </summary>
    [XmlIgnore]
    Font WatermarkTextFont { get; set; }

    /// <summary>
    /// The text color used by the watermark.
    /// </summary>
    Color WatermarkTextColor { get; set; }

    /// <summary>
    /// Do we scale the text to be relative to the image size.
    /// </summary>
    bool WatermarkTextRelativeSize { get; set; }

    /// <summary>
    /// The path of where the image was created.
    /// </summary>
    string WatermarkImagePath { get; set; }

    /// <summary>
    /// A performance based property.  It is used by the UI to specify that we are currently
    /// loading data and not to perform our update.
    /// </summary>
    bool UpdateDisabled { get; set; }

    /// <summary>
    /// Horizontal position of the image from left (0.0) or right (1.0) edge of the image.
    /// </summary>
    float WatermarkHImagePlacement { get; set; }

    /// <summary>
    /// Vertical position of the image from top (0.0) or bottom (1.0) edge of the image.
    /// </summary>
    float WatermarkVImagePlacement { get; set; }

    /// <summary>
    /// Horizontal position of the text from left (0.0) or right (1.0) edge of the image.
    /// </summary>
    float WatermarkHTextPlacement { get; set; }

    /// <summary>
    /// Vertical position of the text from top (0.0) or bottom (1.0) edge of the image.
    /// </summary>
    float WatermarkVTextPlacement { get; set; }

    /// <summary>
    /// Gets or sets the scale of the watermark image.
    /// </summary>
    float WatermarkImageScale { get; set; }

    /// <summary>
    /// Gets or sets the scale of the watermark text.
    /// </summary>
    float WatermarkTextScale { get; set; }

    /// <summary>
    /// Gets or sets the opacity of the watermark image.
    /// </summary>
    float WatermarkImageOpacity { get; set; }

    /// <summary>
    /// Gets or sets the opacity of the watermark text.
    /// </summary>
    float WatermarkTextOpacity { get; set; }

    #endregion
    

    #region Metadata

    /// <summary>
    /// Gets or sets whether to include rating metadata in the output file.
    /// </summary>
    bool MetadataIncludeRating { get; set; }
    
    /// <summary>
    /// Gets or sets whether to include copyright metadata in the output file.
    /// </summary>
    bool MetadataIncludeCopyright { get; set; }

    /// <summary>
    /// Gets or sets whether to include GPS data in the output file.
    /// </summary>
    bool MetadataIncludeGPS { get; set; }

    /// <summary>
    /// Gets or sets whether to include camera data in the output file.
    /// </summary>
    bool MetadataIncludeCameraData { get; set; }

    /// <summary>
    /// Gets or sets whether to include all other metadata, date/time etc
    /// </summary>
    bool MetadataIncludeAllOther { get; set; }

    #endregion


    /// <summary>
    /// Simply a primary key reference for performing database actions. This value should never
    /// be changed by any other class other than the DataManager.
    /// </summary>
    /// <value>Read Only</value>
    int WatermarkID { get; }
    
    /// <summary>
    /// A readonly string representing the type of file we will developer into.  Tiff, Jpeg, Bmp.
    /// </summary>
    /// <value>Read Only</value>
    string FileTypeString { get; }

    /// <summary>
    /// Provides a consistent means to format text for displaying on the destinations page.
    /// This string will include the filetype, destination path, resizing information, and destination
    /// profile.
    /// </summary>
    /// <value>Read Only</value>
    string FileOutputDescription { get; }

    /// <summary>
    /// Allows us to set the auto open program info, and to fire the proper event.
    /// Added notification when the auto open program path is undefined.
    /// </summary>
    /// <param name="name">The name of the program to open</param>
    /// <param name="path">The the path of the program to open</param>
    void SetAutoOpenProgram(string name, string path);

    /// <summary>
    /// Provides a consistent means to format text for displaying on the destinations page.
    /// This string will include the compression type with the compression amount, if compression is
    /// set. If no compression type is defined, it will append ( None ) instead.  ie "None (0%)".
    /// </summary>
    /// <returns>A formatted compression string.</returns>
    string GetCompressionString();

    /// <summary>
    /// A simple method that loads the watermark with the information we need to develop the watermark
    /// image.  In most cases IW will load the information first, then check if it is valid, before
    /// loading the actual image, otherwise we can run out of memory easily.
    /// </summary>
    /// <param name="fullProofProfilePath">The full proof profile path for the image. We need this
    /// information because we are going to apply the full proof before we apply the watermark.</param>
    void LoadWatermark( string fullProofProfilePath );

    /// <summary>
    /// A helper function to reset all values for the destination back to their defaults.
    /// </summary>
    void ApplyDefaultSettings();

    /// <summary>
    /// An app wide switch for the app to show all profiles, or just the limited set of approved profiles
    /// </summary>
    bool ShowAllProfiles { get; set; }
  }
}
