using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;
using ALLATO.Common.Resources;
using System.IO;
using GARTARO.ModelCoreWrapper;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Common.ImageCore;

namespace ALLATO.Common.DestinationProcessing
{
	/// <summary>
	/// Settings class that identifies how the developer should treat exported image files within a recipe object.
	/// </summary>
	[Serializable]
	public class DestinationProcessingSettings : IDestinationProcessingSettings
	{
		#region Constants

		/// <summary>
		/// Specifies that all properties should be updated
		/// </summary>
        public const string DestinationAllProperty = "DestinationAll";

		/// <summary>
		/// Specifies that the file type property should be updated
		/// </summary>
        public const string DestinationFileTypeProperty = "DestinationFileType";

        /// <summary>
        /// Specifies that the TIFF bits property should be updated
        /// </summary>
        public const string DestinationTiffBitsProperty = "DestinationTiffBits";

        /// <summary>
        /// Specifies that the TIFF compression property should be updated
        /// </summary>
        public const string DestinationTiffCompressionProperty = "DestinationTiffCompression";

        /// <summary>
        /// Specifies that the Tile Dimension property should be updated
        /// </summary>
        public const string DestinationTileDimensionProperty = "DestinationTileDimension";

        /// <summary>
        /// Specifies that the Skip Thumbnail property should be updated
        /// </summary>
        public const string DestinationSkipThumbnailProperty = "DestinationSkipThumbnail";

        /// <summary>
        /// Specifies that the JPEG quality property should be updated
        /// </summary>
        public const string DestinationJpegQualityProperty = "DestinationJpegQuality";

        /// <summary>
        /// Specifies that the resolution property should be updated
        /// </summary>
        public const string DestinationResolutionProperty = "DestinationResolution";

        /// <summary>
        /// Specifies that the resolution unit property should be updated
        /// </summary>
        public const string DestinationResolutionUnitProperty = "DestinationResolutionUnit";

        /// <summary>
        /// Specifies that the color profile property should be updated
        /// </summary>
        public const string DestinationColorProfileProperty = "DestinationColorProfile";

        /// <summary>
        /// Specifies that the scale type property should be updated
        /// </summary>
        public const string DestinationScaleTypeProperty = "DestinationScaleType";

        /// <summary>
        /// Specifies that the scale fixed property should be updated
        /// </summary>
        public const string DestinationScaleFixedProperty = "DestinationScaleFixed";

        /// <summary>
        /// Specifies that the scale width property should be updated
        /// </summary>
        public const string DestinationScaleWidthProperty = "DestinationScaleWidth";

        /// <summary>
        /// Specifies that the scale height property should be updated
        /// </summary>
        public const string DestinationScaleHeightProperty = "DestinationScaleHeight";

        /// <summary>
        /// Specifies that the scale longedge property should be updated
        /// </summary>
        public const string DestinationScaleLongEdgeProperty = "DestinationScaleLongEdge";

        /// <summary>
        /// Specifies that the scale shortedge property should be updated
        /// </summary>
        public const string DestinationScaleShortEdgeProperty = "DestinationScaleShortEdge";

        /// <summary>
        /// Specifies that the scale width by height width property should be updated
        /// </summary>
        public const string DestinationScaleWidthByHeightWidthProperty = "DestinationScaleWidthByHeightWidth";

        /// <summary>
        /// Specifies that the scale width by height height property should be updated
        /// </summary>
        public const string DestinationScaleWidthByHeightHeightProperty = "DestinationScaleWidthByHeightHeight";

        /// <summary>
        /// Specifies that the scale neverupscale property should be updated
        /// </summary>
        public const string DestinationScaleNeverUpscaleProperty = "DestinationScaleNeverUpscale";

        /// <summary>
        /// Specifies that the show all profiles property should be updated
        /// </summary>
        public const string DestinationShowAllProfilesProperty = "DestinationShowAllProfiles";

        /// <summary>
        /// Specifies that the scale size property should be updated
        /// </summary>
        public const string DestinationScaleSizeProperty = "DestinationScaleSize";

        /// <summary>
        /// Specifies that the scale unit property should be updated
        /// </summary>
        public const string DestinationScaleUnitProperty = "DestinationScaleUnit";

        /// <summary>
        /// Specifies that the destination autoopen property should be updated
        /// </summary>
        public const string DestinationAutoOpenProgramProperty = "DestinationAutoOpenAutoOpenProgram";

        /// <summary>
        /// Specifies that the destination colour profile property should be updated
        /// </summary>
        public const string DestinationColorProfilePathProperty = "DestinationColorProfilePath";

        /// <summary>
        /// Specifies that the destination disablesharpening property should be updated
        /// </summary>
        public const string DestinationDisableSharpeningProperty = "DestinationDisableSharpening";

        /// <summary>
        /// Specifies that the destination ignorecrop property should be updated
        /// </summary>
        public const string DestinationIgnoreCropProperty = "DestinationIgnoreCrop";

        /// <summary>
        /// Specifies that the destination name property should be updated
        /// </summary>
        public const string DestinationNameProperty = "DestinationName";

        /// <summary>
        /// Specifies that the destination subname property should be updated
        /// </summary>
        public const string DestinationSubNameProperty = "DestinationSubName";

        /// <summary>
        /// Specifies that the destination subfolder property should be updated
        /// </summary>
        public const string DestinationSubFolderProperty = "DestinationSubFolder";

        /// <summary>
        /// Specifies that the destination rootfolder property should be updated
        /// </summary>
        public const string DestinationRootFolderProperty = "DestinationRootFolder";

        /// <summary>
        /// Specifies that the destination customrootfolder property should be updated
        /// </summary>
        public const string DestinationCustomRootFolderProperty = "DestinationCustomRootFolder";

        /// <summary>
        /// Specifies that the watermark type property should be updated
        /// </summary>
        public const string DestinationWatermarkTypeProperty = "DestinationWatermarkType";

        /// <summary>
        /// Specifies that the watermark reference should be updated
        /// </summary>
        public const string DestinationWatermarkRefProperty = "DestinationWatermarkRef";

        /// <summary>
        /// Specifies that the watermark text should be updated
        /// </summary>
        public const string DestinationWatermarkTextProperty = "DestinationWatermarkText";

        /// <summary>
        /// Specifies that the watermark image should be updated
        /// </summary>
        public const string DestinationWatermarkImageProperty = "DestinationWatermarkImage";

        /// <summary>
        /// Specifies that the horizontal text placement should be updated
        /// </summary>
        public const string DestinationWatermarkHTextPlacementProperty = "DestinationWatermarkHTextPlacement";

        /// <summary>
        /// Specifies that the vertical text placement should be updated
        /// </summary>
        public const string DestinationWatermarkVTextPlacementProperty = "DestinationWatermarkVTextPlacement";

        /// <summary>
        /// Specifies that the horizontal image placement should be updated
        /// </summary>
        public const string DestinationWatermarkHImagePlacementProperty = "DestinationWatermarkHImagePlacement";

        /// <summary>
        /// Specifies that the vertical image placement should be updated
        /// </summary>
        public const string DestinationWatermarkVImagePlacementProperty = "DestinationWatermarkVImagePlacement";

        /// <summary>
        /// Specifies that the watermark text opacity should be updated
        /// </summary>
        public const string DestinationWatermarkTextOpacityProperty = "DestinationWatermarkTextOpacity";

        /// <summary>
        /// Specifies that the watermark image opacity should be updated
        /// </summary>
        public const string DestinationWatermarkImageOpacityProperty = "DestinationWatermarkImageOpacity";

        /// <summary>
        /// Specifies that the watermark text scale should be updated
        /// </summary>
        public const string DestinationWatermarkTextScaleProperty = "DestinationWatermarkTextScale";

        /// <summary>
        /// Specifies that the watermark image scale should be updated
        /// </summary>
        public const string DestinationWatermarkImageScaleProperty = "DestinationWatermarkImageScale";

        /// <summary>
        /// Specifies that the watermark font should be updated
        /// </summary>
        public const string DestinationWatermarkTextFontProperty = "DestinationWatermarkTextFont";

        /// <summary>
        /// Specifies that the watermark text color should be updated
        /// </summary>
        public const string DestinationWatermarkTextColorProperty = "DestinationWatermarkTextColor";

        /// <summary>
        /// Specifies that the watermark image path should be updated
        /// </summary>
        public const string DestinationWatermarkImagePathProperty = "DestinationWatermarkImagePath";

        /// <summary>
        /// Specifies that the watermark textrelativesize property should be updated.
        /// </summary>
        public const string DestinationWatermarkTextRelativeSizeProperty = "DestinationWatermarkTextRelativeSize";

        /// <summary>
        /// Specifies that the watermark settings have changed
        /// </summary>
        public const string DestinationWatermark = "DestinationWatermark";

        /// <summary>
        /// Specifies that the MetadataIncludeRating property has changed
        /// </summary>
        public const string DestinationMetadataIncludeRatingProperty = "DestinationMetadataIncludeRating";

        /// <summary>
        /// Specifies that the MetadataIncludeGPS property has changed
        /// </summary>
        public const string DestinationMetadataIncludeGPSProperty = "DestinationMetadataIncludeGPS";

        /// <summary>
        /// Specifies that the MetadataIncludeCameraData property has changed
        /// </summary>
        public const string DestinationMetadataIncludeCameraDataProperty = "DestinationMetadataIncludeCameraData";

        /// <summary>
        /// Specifies that the MetadataIncludeCopyright property has changed
        /// </summary>
        public const string DestinationMetadataIncludeCopyrightProperty = "DestinationMetadataIncludeCopyright";

        /// <summary>
        /// Specifies that the MetadataIncludeAllOther property has changed
        /// </summary>
        public const string DestinationMetadataIncludeAllHiddenProperty = "DestinationMetadataIncludeAllHidden";

        /// <summary>
        /// Maximum number of pixels in the rendering of the watermark text
        /// </summary>
        public const int MAX_WATERMARK_TEXT_BITMAP_SIZE = 20000000;

        /// <summary>
        /// Maximum width of a watermark image
        /// </summary>
        public const int MAX_WATERMARK_IMAGE_WIDTH = 0;

        #endregion

        #region Members

        /// <summary>
        /// The plain setters in this class always raise PropertyChanged, even when the value is
        /// unchanged. The watermark and metadata setters raise it only on a real change.
        /// </summary>
        private DeveloperFileType fileType;
        /// <summary>
        /// The exported file type
        /// </summary>
        public DeveloperFileType FileType
        {
            get { return fileType; }
            // The FileType event fires first, so its listeners still see the old TiffBits. The
            // TiffBits event follows.
            set 
            { 
                fileType = value;
                OnPropertyChanged(DestinationFileTypeProperty);
                
                // This means we are in DestinationProcessingSettings, we need to update BitDepth
                switch (DeveloperFileTypeDescriptor.GetDescriptor(fileType).SupportedBitsPerPixel)
                {
                    // Only descriptors with a single 8-bit or 16-bit depth force TiffBits. Any
                    // other value leaves the current depth in place.
                    case DeveloperFileTypeDescriptor.BitsPerPixel.BPP8:
                        TiffBits = 8;
                        break;
                    case DeveloperFileTypeDescriptor.BitsPerPixel.BPP16:
                        TiffBits = 16;
                        break;
                }
            }
        }

        private int tiffBits;
        /// <summary>
        /// The TIFF bit depth
        /// </summary>
        public int TiffBits
        {
            get { return tiffBits; }
            set
            {
                tiffBits = value;
                OnPropertyChanged(DestinationTiffBitsProperty);
            }
        }

        private ImgCore.IC_TiffCompression tiffCompression;
        /// <summary>
        /// TIFF compression type
        /// </summary>
        public ImgCore.IC_TiffCompression TiffCompression
        {
            get { return tiffCompression; }
            set
            {
                tiffCompression = value;
                OnPropertyChanged(DestinationTiffCompressionProperty);
            }
        }

        private int tileDimension;
        /// <summary>
        /// TIFF tile dimension
        /// </summary>
        public int TileDimension
        {
            get { return tileDimension; }
            set
            {
                tileDimension = value;
                OnPropertyChanged(DestinationTileDimensionProperty);
            }
        }

        private bool skipThumbnail;
        /// <summary>
        /// Determines whether embedding a thumbnail in the exported file should be skipped
        /// </summary>
        public bool SkipThumbnail
        {
            get { return skipThumbnail; }
            set
            {
                skipThumbnail = value;
                OnPropertyChanged(DestinationSkipThumbnailProperty);
            }
        }

        private int jpegQuality;
        /// <summary>
        /// JPEG quality (from 1 to 100)
        /// </summary>
        public int JpegQuality
        {
            // The setter does not clamp the value to 1–100.
            get { return jpegQuality; }
            set
            {
                jpegQuality = value;
                OnPropertyChanged(DestinationJpegQualityProperty);
            }
        }

        private double resolution;
        /// <summary>
        /// Resolution to export with
        /// </summary>
        public double Resolution
        {
            get{return resolution;}
            set
            {
                resolution = value;
                OnPropertyChanged(DestinationResolutionProperty);
            }
        }

        private ImgCore.IC_ResolutionUnit resolutionUnit;
        /// <summary>
        /// Resolution unit to export with
        /// </summary>
        public ImgCore.IC_ResolutionUnit ResolutionUnit
        {
            get { return resolutionUnit; }
            set
            {
                resolutionUnit = value;
                OnPropertyChanged(DestinationResolutionUnitProperty);
            }
        }

        private DestinationScaleType scaleType;
        /// <summary>
        /// Scaling type
        /// </summary>
        public DestinationScaleType ScaleType
        {
            get{ return scaleType; }
            set
            {
                scaleType = value;
                OnPropertyChanged(DestinationScaleTypeProperty);
            }
        }

        /// <summary>
        /// 100 leaves the size unchanged. The setter does no range check.
        /// </summary>
        private double scaleFixed;
        /// <summary>
        /// Percent to scale. This value is only used when ScaleType is set to Fixed
        /// </summary>
        public double ScaleFixed
        {
            get{ return scaleFixed; }
            set
            {
                scaleFixed = value;
                OnPropertyChanged(DestinationScaleFixedProperty);
            }
        }

        private double scaleWidth;
        private double scaleLongEdge;
        /// <summary>
        /// The length of the long edge in pixels
        /// </summary>
        public double ScaleLongEdge
        {
            get { return scaleLongEdge; }
            set
            {
                scaleLongEdge = value;
                OnPropertyChanged(DestinationScaleLongEdgeProperty);
            }
        }

        private double scaleHeight;
        private double scaleShortEdge;
        /// <summary>
        /// The length of the short edge in pixels
        /// </summary>
        public double ScaleShortEdge
        {
            get { return scaleShortEdge; }
            set
            {
                scaleShortEdge = value;
                OnPropertyChanged(DestinationScaleShortEdgeProperty);
            }
        }

        private double scaleWidthByHeightWidth;
        /// <summary>
        /// The width to scale
        /// </summary>
        public double ScaleWidthByHeightWidth
        {
            get { return scaleWidthByHeightWidth; }
            set
            {
                scaleWidthByHeightWidth = value;
                OnPropertyChanged(DestinationScaleWidthByHeightWidthProperty);
            }
        }

        private double scaleWidthByHeightHeight;
        /// <summary>
        /// The height to scale
        /// </summary>
        public double ScaleWidthByHeightHeight
        {
            get { return scaleWidthByHeightHeight; }
            set
            {
                scaleWidthByHeightHeight = value;
                OnPropertyChanged(DestinationScaleWidthByHeightHeightProperty);
            }
        }

        private bool neverUpscale;
        /// <summary>
        /// Whether the image should never be upscaled
        /// </summary>
        public bool NeverUpscale
        {
            get { return neverUpscale; }
            set
            {
                neverUpscale = value;
                OnPropertyChanged(DestinationScaleNeverUpscaleProperty);
            }
        }

        /// <summary>
        /// The width to scale to in this.ScaleUnit
        /// </summary>
        public double ScaleWidth
        {
            get{ return scaleWidth; }
            set
            {
                scaleWidth = value;
                OnPropertyChanged(DestinationScaleWidthProperty);
            }
        }

        /// <summary>
        /// The height to scale to in this.ScaleUnit
        /// </summary>
        public double ScaleHeight
        {
            get{ return scaleHeight; }
            set 
            {
                scaleHeight = value;
                OnPropertyChanged(DestinationScaleHeightProperty);
            }
        }

        private SizeF scaleSize;
        /// <summary>
        /// The length of the width and height when using ScaleType = ToSize
        /// </summary>
        public SizeF ScaleSize
        {
            get { return scaleSize; }
            set
            {
                scaleSize = value;
                OnPropertyChanged(DestinationScaleSizeProperty);
            }
        }

        private ScaleUnitType scaleUnit;
        /// <summary>
        /// The scale unit
        /// </summary>
        public ScaleUnitType ScaleUnit
        {
            get { return scaleUnit; }
            set
            {
                // Conversion runs only on a real change of unit. Assigning the current unit does
                // nothing and raises no event. All seven stored sizes are converted from the old
                // unit to the new one using the current Resolution and ResolutionUnit, so set
                // those two first. ScaleFixed is a percentage and is not converted.
                if (value != scaleUnit) // Lets convert the sizes
                {
                    // The old unit is kept because every conversion below needs both units after
                    // scaleUnit has already been replaced.
                    ScaleUnitType oldType = scaleUnit;
                    scaleUnit = value;
                    double temp;
                    
                    // Each converted value is floored at 1. This makes a round trip lossy for
                    // small values: 1 px at 300 per inch becomes 0.0033 in, is raised to 1 in, and
                    // comes back as 300 px. A normal case: 5 in at 300 per inch becomes 1500 px,
                    // and 1500 px becomes 12.7 cm.
                    temp = CalculateNewUnit(oldType, scaleUnit, scaleWidth);
                    if (temp < 1) temp = 1;
                    scaleWidth = temp;

                    temp = CalculateNewUnit(oldType, scaleUnit, scaleHeight);
                    if (temp < 1) temp = 1;
                    scaleHeight = temp;

                    // SizeF holds floats, so both sides are converted as doubles, narrowed to
                    // float, and stored together as a new SizeF.
                    temp = (float)CalculateNewUnit(oldType, scaleUnit, scaleSize.Width);
                    if (temp < 1) temp = 1;
                    float temp2 = (float)CalculateNewUnit(oldType, scaleUnit, scaleSize.Height);
                    if (temp2 < 1) temp2 = 1;
                    scaleSize = new SizeF((float)temp, (float)temp2);

                    temp = CalculateNewUnit(oldType, scaleUnit, scaleLongEdge);
                    if (temp < 1) temp = 1;
                    scaleLongEdge = temp;

                    temp = CalculateNewUnit(oldType, scaleUnit, scaleShortEdge);
                    if (temp < 1) temp = 1;
                    scaleShortEdge = temp;

                    temp = CalculateNewUnit(oldType, scaleUnit, scaleWidthByHeightWidth);
                    if (temp < 1) temp = 1;
                    scaleWidthByHeightWidth = temp;

                    temp = CalculateNewUnit(oldType, scaleUnit, scaleWidthByHeightHeight);
                    if (temp < 1) temp = 1;
                    scaleWidthByHeightHeight = temp;

                    // Events are raised only after every field is converted, so no listener sees a
                    // mix of old-unit and new-unit sizes. If a conversion throws, scaleUnit has
                    // already been changed and none of these events is raised.
                    OnPropertyChanged(DestinationScaleSizeProperty);
                    OnPropertyChanged(DestinationScaleWidthProperty);
                    OnPropertyChanged(DestinationScaleHeightProperty);
                    OnPropertyChanged(DestinationScaleUnitProperty);
                    OnPropertyChanged(DestinationScaleLongEdgeProperty);
                    OnPropertyChanged(DestinationScaleShortEdgeProperty);
                    OnPropertyChanged(DestinationScaleWidthByHeightHeightProperty);
                    OnPropertyChanged(DestinationScaleWidthByHeightWidthProperty);
                }
            }
        }

        private string autoOpenProgramPath;
        private string autoOpenProgramName;
        /// <summary>
        /// Program to automatically open the file with
        /// </summary>
        public string AutoOpenProgramName
        {
            // The name and path setters raise no event. SetAutoOpenProgram assigns both and then
            // raises one event, so listeners always see a matching pair.
            get { return autoOpenProgramName; }
            set
            {
                autoOpenProgramName = value;
            }
        }

        /// <summary>
        /// Program to automatically open the file with
        /// </summary>
        public string AutoOpenProgramPath
        {
            get { return autoOpenProgramPath; }
            set
            {
                autoOpenProgramPath = value;
            }
        }

        /// <summary>
        /// Sets the program to automatically open the file with
        /// </summary>
        public void SetAutoOpenProgram(string name, string path)
        {
            // A null or empty name appears as "none" in Summary. A null or empty path turns
            // AutoOpen off in PrepareFileDestination.
            autoOpenProgramName = name;
            autoOpenProgramPath = path;
            OnPropertyChanged(DestinationAutoOpenProgramProperty);
        }

        private string colorProfilePath;
        /// <summary>
        /// Color profile to use for the exported file
        /// </summary>
        public string ColorProfilePath
        {
            get { return colorProfilePath; }
            set
            {
                colorProfilePath = value;
                OnPropertyChanged(DestinationColorProfilePathProperty);
            }
        }

        /// <summary>
        /// Flag to determine if settings are just defaults and needs to be updated
        /// </summary>
        private bool defaultValues = false;
        /// <summary>
        /// Flag to determine if settings are just defaults and needs to be updated
        /// </summary>
        public bool DefaultValues
        {
            // No event is raised for this flag. The copy constructor does not copy it, so copies
            // start as false.
            get { return this.defaultValues;}
            set { this.defaultValues = value; }
        }

        private bool disableSharpening;
        /// <summary>
        /// Whether sharpening is disabled for the exported file
        /// </summary>
        public bool DisableSharpening
        {
            get
            {
                return disableSharpening;
            }
            set
            {
                disableSharpening = value;
                OnPropertyChanged(DestinationDisableSharpeningProperty);
            }
        }

        private bool ignoreCrop;
        /// <summary>
        /// Whether the crop is ignored for the exported file
        /// </summary>
        public bool IgnoreCrop
        {
            get { return ignoreCrop; }
            set
            {
                ignoreCrop = value;
                OnPropertyChanged(DestinationIgnoreCropProperty);
            }
        }

        private string name;
        /// <summary>
        /// Name of the destination
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(DestinationNameProperty);
            }
        }

        /// <summary>
        /// Index of the destination in the list of destinations. Used when retrieving destinations as setting the sort index might not immediately reorder them in recipe.
        /// </summary>
        public int SortIndex
        {
            get;
            set;
        }

        private string filename;
        /// <summary>
        /// File name of the destination
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        private string destinationSubFolder;
        /// <summary>
        /// String indicating which subfolder of the destination folder the files should be placed in
        /// </summary>
        public string DestinationSubFolder
        {
            get
            {
                // Without Caps.Has(Feature.AdvancedRecipe) this returns "". The stored value is
                // kept and appears again once the feature is present.
                if (!Caps.Has(Feature.AdvancedRecipe))
                    return "";
                
                // The value is trimmed on both set and get. A stored null comes back as null.
                if (this.destinationSubFolder != null)
                    return this.destinationSubFolder.Trim();
                else
                    return null;
            }
            set 
            {
                // A null value leaves the stored subfolder unchanged, but the change event is
                // still raised.
                if (value != null)
                {
                    value = value.Trim();
                    this.destinationSubFolder = value;
                }
                OnPropertyChanged(DestinationSubFolderProperty);
            }
        }

        private string destinationSubName;
        /// <summary>
        /// String indicating the sub name of the destination file
        /// </summary>
        public string DestinationSubName
        {
            get
            {
                // The setter below stores values even without the feature. Only the getter hides
                // them.
                if (!Caps.Has(Feature.AdvancedRecipe))
                    return "";
                
                return destinationSubName;
            }
            set
            {
                destinationSubName = value;
                OnPropertyChanged(DestinationSubNameProperty);
            }
        }

        private OutputFolderType destinationRootFolder;
        /// <summary>
        /// Enum indicting which root folder the destination files should be placed in
        /// </summary>
        public OutputFolderType DestinationRootFolder
        {
            get
            {
                // The root folder and custom root folder follow the same rule: the stored value
                // survives, and the getter substitutes OutputFolder or an empty string.
                if (!Caps.Has(Feature.AdvancedRecipe))
                {
                    return OutputFolderType.OutputFolder;
                }

                return destinationRootFolder;
            }
            set
            {
                this.destinationRootFolder = value;
                OnPropertyChanged(DestinationRootFolderProperty);
            }
        }

        private string destinationCustomRootFolder;
        /// <summary>
        /// A path to a custom output root folder
        /// </summary>
        public string DestinationCustomRootFolder
        {
            get
            {
                if (!Caps.Has(Feature.AdvancedRecipe))
                {
                    return string.Empty;
                }

                return destinationCustomRootFolder;
            }
            set
            {
                destinationCustomRootFolder = value;
                OnPropertyChanged(DestinationCustomRootFolderProperty);
            }
        }

        /// <summary> What should be printed in a view if destination is selected </summary>
        public string Summary
        {
            get
            {
                StringBuilder summaryString = new StringBuilder();
                summaryString.Append(String.Format(I18N.RECIPE_SUMMARY_FORMAT, FileOutputDescription));
                summaryString.AppendLine();
                // DNG output leaves out the profile and scale lines. Values are read from the
                // fields, so the feature checks do not apply.
                if (fileType != DeveloperFileType.Dng)
                {
                    // A null or empty profile path gives an empty file name in the text.
                    summaryString.Append(String.Format(I18N.RECIPE_SUMMARY_PROFILE, Path.GetFileName(colorProfilePath)));
                    summaryString.AppendLine();
                    summaryString.Append(I18N.RECIPE_SUMMARY_SCALE);
                    // Scale types not listed here (long edge, short edge, width by height) leave
                    // the scale line with only its label.
                    switch (scaleType)
                    {
                        case DestinationScaleType.Fixed:
                            // The numbers are formatted with the current culture.
                            summaryString.AppendFormat("{0} {1}%", I18N.SCALE_FIXED, this.scaleFixed.ToString());
                            break;

                        case DestinationScaleType.ToHeight:
                            summaryString.AppendFormat("{0} {1} {2}", I18N.SCALE_TO_HEIGHT, this.scaleHeight.ToString(),
                                                       ScaleUnitToString(this.scaleUnit));
                            break;

                        case DestinationScaleType.ToSize:
                            summaryString.AppendFormat("{0} {1} x {2} {3}", I18N.SCALE_TO_SIZE,
                                                       this.scaleSize.Height.ToString(),
                                                       this.scaleSize.Width.ToString(),
                                                       ScaleUnitToString(this.scaleUnit));
                            break;

                        case DestinationScaleType.ToWidth:
                            summaryString.AppendFormat("{0} {1} {2}", I18N.SCALE_TO_WIDTH, this.scaleWidth.ToString(),
                                                       ScaleUnitToString(this.scaleUnit));
                            break;
                    }
                    summaryString.AppendLine();
                }
                
                summaryString.Append(I18N.RECIPE_SUMMARY_OPENWITH);
                if (!string.IsNullOrEmpty(autoOpenProgramName))
                {
                    summaryString.Append(autoOpenProgramName);
                }
                else
                {
                    summaryString.Append(I18N.NONE);
                }

                return summaryString.ToString();
            }
        }

        /// <summary>
        /// String with friendly name for scale unit
        /// </summary>
        /// <param name="argScaleUnitType">Scale unit type</param>
        /// <returns>String</returns>
        public static string ScaleUnitToString(ScaleUnitType argScaleUnitType)
        {
            switch (argScaleUnitType)
            {
                case ScaleUnitType.Centimeter:
                    return "cm";

                case ScaleUnitType.Inch:
                    return "in";

                case ScaleUnitType.Millimeter:
                    return "mm";

                case ScaleUnitType.Pixels:
                    return "px";
            }
            // Any unit not listed, including values outside the enum, gives an empty label.
            return String.Empty;
        }

        /// <summary>
        /// Gets the label indicating which compression is used 
        /// </summary>
        public string GetCompressionString()
        {
            switch (this.tiffCompression)
            {
                case ImgCore.IC_TiffCompression.tcLZW:
                    return "LZW";

                case ImgCore.IC_TiffCompression.tcZip:
                    return "Zip";
            }

            // tcNone, and any compression not listed, gives an empty label.
            return String.Empty;
        }

        private DeveloperWatermarkType watermarkType;
        /// <summary>
        /// selected watermark type
        /// </summary>
        public DeveloperWatermarkType WatermarkType
        {
            get
            {
                // The setter compares against the stored type, not against the None reported here,
                // so it still stores values while the feature is off.
                if (!Caps.Has(Feature.RecipeWatermark))
                    return DeveloperWatermarkType.None;

                return this.watermarkType;
            }
            set
            {
                if (this.watermarkType != value)
                {
                    this.watermarkType = value;
                    OnPropertyChanged(DestinationWatermarkTypeProperty);
                }
            }
        }

        /// <summary>
        /// Size of watermark image
        /// </summary>
        public Size WatermarkImageSize
        {
            get
            {
                if (!Caps.Has(Feature.RecipeWatermark))
                    return Size.Empty;

                return this.watermarkImageSize;
            }
        }

        private Size watermarkImageSize;
        private Bitmap watermarkImageReference;
        /// <summary>
        /// watermark image reference
        /// </summary>
        public Bitmap WatermarkImageReference
        {
            get
            {
                if (!Caps.Has(Feature.RecipeWatermark))
                    return null;

                return this.watermarkImageReference;
            }
            set
            {
                // The comparison is by reference. Assigning the same Bitmap again is a no-op and
                // does not dispose it.
                if (!Object.ReferenceEquals(this.watermarkImageReference, value))
                {
                    // From this point this object owns the assigned Bitmap. The previous one is
                    // disposed here, so no caller may keep using a bitmap after replacing it.
                    // Assigning null disposes the current bitmap and clears the size and the
                    // ImageCore wrapper.
                    this.watermarkImageSize = Size.Empty;
                    if (this.watermarkImageReference != null)
                    {
                        this.watermarkImageReference.Dispose();
                        this.watermarkImageReference = null;
                    }
                    this.watermarkImageReference = value;
                    if (this.watermarkImageReference != null)
                        this.watermarkImageSize = this.watermarkImageReference.Size;
                    // The ImageCore wrapper and the cached size are rebuilt from the new bitmap,
                    // so WatermarkICRef and WatermarkImageSize always describe the current bitmap.
                    if (this.watermarkImageReference != null)
                        watermarkICRef = new ImageCoreBitmap(watermarkImageReference);
                    else
                        watermarkICRef = null;
                    // Every replacement, including one to null, gets a new ID, so a queued render
                    // can tell which watermark it was built with.
                    this.watermarkID++;
                    OnPropertyChanged(DestinationWatermarkRefProperty);
                }
            }
        }

        /// <summary>
        /// The wrapper and watermarkID are not serialized. After deserialization WatermarkICRef
        /// returns Empty and WatermarkID is 0 until WatermarkImageReference is assigned again.
        /// </summary>
        [NonSerialized]
        private ImageCoreBitmap watermarkICRef;
        /// <summary>
        /// The cached IC representation of the watermark image
        /// </summary>
        public ImgCore.ImageCoreBitmapHandle WatermarkICRef
        {
            get
            {
                // This returns Empty when there is no bitmap, when the feature is off, or after
                // deserialization.
                if (watermarkICRef == null || !Caps.Has(Feature.RecipeWatermark))
                    return ImgCore.ImageCoreBitmapHandle.Empty;

                return watermarkICRef.Handle;
            }
        }

        private string watermarkText;
        /// <summary>
        /// Watermark text
        /// </summary>
        public string WatermarkText
        {
            get
            {
                if (!Caps.Has(Feature.RecipeWatermark))
                    return "";
                
                return this.watermarkText;
            }
            set
            {
                if (this.watermarkText != value)
                {
                    this.watermarkText = value;
                    OnPropertyChanged(DestinationWatermarkTextProperty);
                }
            }
        }

        private string watermarkImagePath;
        private float watermarkHImagePlacement;
        private float watermarkVImagePlacement;
        private float watermarkHTextPlacement;
        private float watermarkVTextPlacement;
        
        /// <summary>
        /// scalingvalue for watermark text and image
        /// </summary>
        private float watermarkImageScale;
        private float watermarkTextScale;

        /// <summary>
        /// opacity for watermark text and image
        /// </summary>
        private float watermarkTextOpacity;
        private float watermarkImageOpacity;

        private Font watermarkTextFont;
        private Color watermarkTextColor;

        private bool watermarkTextRelativeSize;

        /// <summary>
        /// selected watermark font
        /// </summary>
        [XmlIgnore]
        public Font WatermarkTextFont
 
       {
            get { return this.watermarkTextFont; }
            set
            {
                // The comparison is by reference, so an equal but separate Font still counts as a
                // change. The Font is excluded from XML serialization. After an XML load it keeps
                // whatever the constructor left, which is null for the parameterless constructor.
                if (!Object.ReferenceEquals(this.watermarkTextFont, value))
                {
                    this.watermarkTextFont = value;
                    OnPropertyChanged(DestinationWatermarkTextFontProperty);
                }
            }
        }

        /// <summary>
        /// selected watermark text color
        /// </summary>
        public Color WatermarkTextColor
        {
            get { return watermarkTextColor; }
            set
            {
                if ((watermarkTextColor != value))
                {
                    watermarkTextColor = value;
                    OnPropertyChanged( DestinationWatermarkTextColorProperty );
                }
            }
        }
        /// <summary>
        /// Whether the watermark text size is relative
        /// </summary>
        public bool WatermarkTextRelativeSize
        {
            get { return watermarkTextRelativeSize; }
            set
            {
                if (watermarkTextRelativeSize != value)
                {
                    watermarkTextRelativeSize = value;
                    OnPropertyChanged(DestinationWatermarkTextRelativeSizeProperty);
                }
            }
        }
        /// <summary>
        /// path for selected watermark image file
        /// </summary>
        public string WatermarkImagePath
        {
            get
            {
                if (!Caps.Has(Feature.RecipeWatermark))
                    return "";
                
                return this.watermarkImagePath;
            }
            set
            {
                if (watermarkImagePath != value)
                {
                    watermarkImagePath = value;
                    // The path setter raises DestinationWatermarkImageProperty. Listeners must
                    // match on that name, not on DestinationWatermarkImagePathProperty.
                    OnPropertyChanged(DestinationWatermarkImageProperty);
                }
            }
        }

        private bool updateDisabled;
        /// <summary>
        /// When set to true, updates of watermark properties are disabled, setting it back to false will generate an update
        /// </summary>
        public bool UpdateDisabled
        {
            get
            {
                return this.updateDisabled;
            }
            set
            {
                // Setting true raises nothing. Only a change from true back to false raises the
                // single DestinationWatermark event, and repeating the same value does nothing.
                if (this.updateDisabled != value)
                {
                    this.updateDisabled = value;

                    // when enabled, raise event
                    if (!this.updateDisabled)
                        OnPropertyChanged(DestinationWatermark);
                }
            }
        }

        /// <summary>
        /// Horizontal placement of image watermark in percent
        /// </summary>
        public float WatermarkHImagePlacement
        {
            get
            {
                return watermarkHImagePlacement;
            }
            set
            {
                if (this.watermarkHImagePlacement != value)
                {
                    this.watermarkHImagePlacement = value;
                    OnPropertyChanged(DestinationWatermarkHImagePlacementProperty);
                }
            }
        }

        /// <summary>
        /// Vertical placement of image watermark in percent
        /// </summary>
        public float WatermarkVImagePlacement
        {
            get
            {
                return watermarkVImagePlacement;
            }
            set
            {
                if (this.watermarkVImagePlacement != value)
                {
                    this.watermarkVImagePlacement = value;
                    OnPropertyChanged(DestinationWatermarkVImagePlacementProperty);
                }
            }
        }

        /// <summary>
        /// Horizontal placement of text watermark in percent
        /// </summary>
        public float WatermarkHTextPlacement
        {
            get
            {
                return watermarkHTextPlacement;
            }
            set
            {
                if (this.watermarkHTextPlacement != value)
                {
                    this.watermarkHTextPlacement = value;
                    OnPropertyChanged(DestinationWatermarkHTextPlacementProperty);
                }
            }
        }

        /// <summary>
        /// Vertical placement of text watermark in percent
        /// </summary>
        public float WatermarkVTextPlacement
        {
            get
            {
                return watermarkVTextPlacement;

            }
            set
            {
                if (watermarkVTextPlacement != value)
                {
                    watermarkVTextPlacement = value;
                    OnPropertyChanged(DestinationWatermarkVTextPlacementProperty);
                }
            }
        }

        /// <summary>
        /// Scale of the image watermark
        /// </summary>
        public float WatermarkImageScale
        {
            get
            {
                return this.watermarkImageScale;

            }
            set
            {
                if (this.watermarkImageScale != value)
                {
                    this.watermarkImageScale = value;
                    OnPropertyChanged(DestinationWatermarkImageScaleProperty);
                }
            }
        }

        /// <summary>
        /// Scale of the text watermark
        /// </summary>
        public float WatermarkTextScale
        {
            get
            {
                return this.watermarkTextScale;

            }
            set
            {
                if (this.watermarkTextScale != value)
                {
                    this.watermarkTextScale = value;
                    OnPropertyChanged(DestinationWatermarkTextScaleProperty);
                }
            }
        }

        /// <summary>
        /// opacity of watermark in percent
        /// </summary>
        public float WatermarkImageOpacity
        {
            get
            {
                return this.watermarkImageOpacity;
            }
            set
            {
                if (this.watermarkImageOpacity != value)
                {
                    this.watermarkImageOpacity = value;
                    OnPropertyChanged(DestinationWatermarkImageOpacityProperty);
                }
            }
        }

        /// <summary>
        /// opacity of watermark in percent
        /// </summary>
        public float WatermarkTextOpacity
        {
            get
            {
                return this.watermarkTextOpacity;
            }
            set
            {
                if (this.watermarkTextOpacity != value)
                {
                    this.watermarkTextOpacity = value;
                    OnPropertyChanged(DestinationWatermarkTextOpacityProperty);
                }
            }
        }


        private bool metadataIncludeRating;
        /// <summary>
        /// Flag for whether rating metadata should be included in saved files
        /// </summary>
        public bool MetadataIncludeRating
        {
            get
            {
                // Without Caps.Has(Feature.AdvancedRecipe) every metadata flag reports true, so
                // all metadata is kept whatever was stored.
                if (!Caps.Has(Feature.AdvancedRecipe))
                    return true;

                return metadataIncludeRating;
            }
            set
            {
                if (this.metadataIncludeRating != value)
                {
                    this.metadataIncludeRating = value;
                    OnPropertyChanged(DestinationMetadataIncludeRatingProperty);
                }
            }
        }

        private bool metadataIncludeCopyright;
        /// <summary>
        /// Flag for whether copyright metadata should be included in saved files
        /// </summary>
        public bool MetadataIncludeCopyright
        {
            get
            {
                if (!Caps.Has(Feature.AdvancedRecipe))
                    return true;

                return metadataIncludeCopyright;
            }
            set
            {
                if (this.metadataIncludeCopyright != value)
                {
                    this.metadataIncludeCopyright = value;
                    OnPropertyChanged(DestinationMetadataIncludeCopyrightProperty);
                }
            }
        }

        private bool metadataIncludeGPS;
        /// <summary>
        /// Flag for whether gps metadata should be included in saved files
        /// </summary>
        public bool MetadataIncludeGPS
        {
            get
            {
                if (!Caps.Has(Feature.AdvancedRecipe))
                    return true;

                return metadataIncludeGPS;
            }
            set
            {
                if (this.metadataIncludeGPS != value)
                {
                    this.metadataIncludeGPS = value;
                    OnPropertyChanged(DestinationMetadataIncludeGPSProperty);
                }
            }
        }

        private bool metadataIncludeCameraData;
        /// <summary>
        /// Flag for whether camera data metadata should be included in saved files
        /// </summary>
        public bool MetadataIncludeCameraData
        {
            get
            {
                if (!Caps.Has(Feature.AdvancedRecipe))
                    return true;

                return metadataIncludeCameraData;
            }
            set
            {
                if (this.metadataIncludeCameraData != value)
                {
                    this.metadataIncludeCameraData = value;
                    OnPropertyChanged(DestinationMetadataIncludeCameraDataProperty);
                }
            }
        }

        private bool metadataIncludeAllOther;
        /// <summary>
        /// Flag for whether remaining metadata should be included in saved files
        /// </summary>
        public bool MetadataIncludeAllOther
        {
            get
            {
                if (!Caps.Has(Feature.AdvancedRecipe))
                    return true;

                return metadataIncludeAllOther;
            }
            set
            {
                if (this.metadataIncludeAllOther != value)
                {
                    this.metadataIncludeAllOther = value;
                    // This flag raises the AllHidden constant, not a name containing AllOther.
                    // Listeners must match on DestinationMetadataIncludeAllHiddenProperty.
                    OnPropertyChanged(DestinationMetadataIncludeAllHiddenProperty);
                }
            }
        }

        [NonSerialized]
        private int watermarkID;
        /// <summary>
        /// Unique id for a given watermark. When updating watermarkimagereference, id will be incremented. 
        /// This is done to check the current watermark doesn't already exist in queue
        /// </summary>
        public int WatermarkID
        {
             get
             {
                return this.watermarkID;
             }
        }
        
        private bool showAllProfiles;
        /// <summary>
        /// If all profiles will be shown in the destination
        /// </summary>
        public bool ShowAllProfiles
        {
            get { return showAllProfiles ; }
            set
            {
                this.showAllProfiles = value;
                OnPropertyChanged(DestinationShowAllProfilesProperty);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DestinationProcessingSettings()
        {
            // Only the name is set. All other settings stay at C# defaults until
            // ApplyDefaultSettings or a factory method runs.
            this.name = I18N.UNTITLED_RECIPE;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="destination">Destination to use as baseset</param>
        public DestinationProcessingSettings(IDestinationProcessingSettings destination)
        {
            // Every field is read through the other object's public getters, so the feature checks
            // apply to what gets copied. If Caps.Has(Feature.AdvancedRecipe) is false, the copy
            // gets "" for the subfolder and sub name, OutputFolder for the root folder, and true
            // for every metadata flag, whatever the source stored. If
            // Caps.Has(Feature.RecipeWatermark) is false, it gets None for the watermark type and
            // "" for the watermark text and image path.
            this.name = I18N.UNTITLED_RECIPE;
            // Fields not assigned here keep their C# defaults: tileDimension and SortIndex are 0,
            // skipThumbnail and DefaultValues are false, and Filename, the custom root folder and
            // the watermark bitmap are null. Changes here must also be matched against
            // ApplyDefaultsImpl so both list the same settings.
            this.fileType = destination.FileType;
            this.tiffBits = destination.TiffBits;
            this.tiffCompression = destination.TiffCompression;
            this.jpegQuality = destination.JpegQuality;
            this.resolution = destination.Resolution;
            this.resolutionUnit = destination.ResolutionUnit;
            this.scaleType = destination.ScaleType;
            this.scaleFixed = destination.ScaleFixed;
            this.scaleWidth = destination.ScaleWidth;
            this.scaleHeight = destination.ScaleHeight;
            this.scaleSize = destination.ScaleSize;
            this.scaleShortEdge = destination.ScaleShortEdge;
            this.scaleLongEdge = destination.ScaleLongEdge;
            // This line and WatermarkType, WatermarkImagePath and the metadata flags go through
            // setters, which may raise PropertyChanged. No handler can be attached yet during
            // construction, so the effect is the same as assigning the field.
            this.ScaleWidthByHeightWidth = destination.ScaleWidthByHeightWidth;
            this.scaleWidthByHeightHeight = destination.ScaleWidthByHeightHeight;
            this.neverUpscale = destination.NeverUpscale;
            this.scaleUnit = destination.ScaleUnit;
            this.autoOpenProgramName = destination.AutoOpenProgramName;
            this.autoOpenProgramPath = destination.AutoOpenProgramPath;
            this.disableSharpening = destination.DisableSharpening;
            this.ignoreCrop = destination.IgnoreCrop;
            this.colorProfilePath = destination.ColorProfilePath;
            this.destinationRootFolder = destination.DestinationRootFolder;
            this.watermarkHImagePlacement = destination.WatermarkHImagePlacement;
            this.watermarkVImagePlacement = destination.WatermarkVImagePlacement;
            this.watermarkImageScale = destination.WatermarkImageScale;
            this.watermarkImageOpacity = destination.WatermarkImageOpacity;
            this.watermarkHTextPlacement = destination.WatermarkHTextPlacement;
            this.watermarkVTextPlacement = destination.WatermarkVTextPlacement;
            this.watermarkTextScale = destination.WatermarkTextScale;
            this.watermarkTextOpacity = destination.WatermarkTextOpacity;
            // The Font reference is shared with the source, not duplicated. Both settings objects
            // then point to the same Font instance.
            this.watermarkTextFont = destination.WatermarkTextFont;
            this.watermarkTextColor = destination.WatermarkTextColor;
            this.watermarkTextRelativeSize = destination.WatermarkTextRelativeSize;
            this.WatermarkType = destination.WatermarkType;
            this.watermarkText = destination.WatermarkText;
            this.WatermarkImagePath = destination.WatermarkImagePath;
            this.MetadataIncludeAllOther = destination.MetadataIncludeAllOther;
            this.MetadataIncludeCopyright = destination.MetadataIncludeCopyright;
            this.MetadataIncludeGPS = destination.MetadataIncludeGPS;
            this.MetadataIncludeRating = destination.MetadataIncludeRating;
            this.MetadataIncludeCameraData = destination.MetadataIncludeCameraData;
            this.destinationSubFolder = destination.DestinationSubFolder;
            this.destinationSubName = destination.DestinationSubName;
            this.showAllProfiles = destination.ShowAllProfiles;
        }
        #endregion

        #region Interface
        /// <summary> Event raised when a property is changed </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            EventHandlerEx.RaiseEvent(this.PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// String describing the selected file type extension
        /// </summary>
        public string FileTypeString
        {
            get
            {
                return GetFileTypeString(this.FileType);
            }
        }

        public static string GetFileTypeString(DeveloperFileType fileType)
        {
            return DeveloperFileTypeDescriptor.GetDescriptor(fileType).FileTypeString;
        }

        /// <summary>
        /// Returns a description of the output file
        /// </summary>
        public string FileOutputDescription
        {
            get
            {
                // The descriptor for the current type builds the text from this object. Summary
                // puts it first.
                return DeveloperFileTypeDescriptor.GetDescriptor(this.fileType).GetFileOutputDescription(this);
            }
        }

        /// <summary>
        /// Default settings
        /// </summary>
        /// <returns>DestinationSettings</returns>
        public static IDestinationProcessingSettings Default()
        {
            DestinationProcessingSettings defaultSettings = new DestinationProcessingSettings();
            // The flag is set before defaults are applied. ApplyDefaultsImpl never clears it, so
            // it stays true until a caller resets it.
            defaultSettings.defaultValues = true;
            defaultSettings.ApplyDefaultSettings();
            return defaultSettings;
        }

        /// <summary>
        /// Gives default settings for an export destination
        /// </summary>
        /// <returns>DestinationProcessingSettings</returns>
        public static DestinationProcessingSettings ExportDefault()
        {
            DestinationProcessingSettings exportDefaults = new DestinationProcessingSettings();
            exportDefaults.defaultValues = true;
            exportDefaults.ApplyDefaultSettings();
            // The order matters here. The FileType setter sets TiffBits from the JPEG descriptor,
            // so TiffBits is assigned afterwards to end at 8 whatever the descriptor reports.
            exportDefaults.FileType = DeveloperFileType.Jpeg;
            exportDefaults.TiffBits = 8;
            exportDefaults.JpegQuality = 80;
            return exportDefaults;
        }

        /// <summary>
        /// Default settings for editing a file
        /// </summary>
        public static DestinationProcessingSettings EditDefault()
        {
            // ApplyDefaultSettings raises DestinationAll before the editing values are applied. No
            // handler can be attached to a new instance yet, so neither event reaches anyone.
            DestinationProcessingSettings defaultSettings = new DestinationProcessingSettings();
            defaultSettings.defaultValues = true;
            defaultSettings.ApplyDefaultSettings();
            SetSettingsForEditing(defaultSettings);
            return defaultSettings;
        }

        /// <summary>Sets this to use the settings for opening a recipe with</summary>
        public static void SetSettingsForEditing(DestinationProcessingSettings argSettings)
        {
            // A null argument is ignored, not rejected.
            if (argSettings == null)
                return;
                
            // As in ExportDefault, TiffBits must follow FileType, or the descriptor's bit depth
            // would replace 16.
            argSettings.FileType = DeveloperFileType.Tiff;
            argSettings.TiffBits = 16;
            argSettings.JpegQuality = 100;
            argSettings.MetadataIncludeAllOther = true;
            argSettings.MetadataIncludeRating = true;
            argSettings.MetadataIncludeCameraData = true;
            argSettings.MetadataIncludeCopyright = true;
            argSettings.MetadataIncludeGPS = true;
            argSettings.IgnoreCrop = false;
            argSettings.DisableSharpening = true;
            // This is assigned to the field, so no TileDimension event is raised.
            argSettings.tileDimension = -1;//Since we set it in EditDefault normally this should be safe.
        }

        #endregion

        /// <summary>
        /// Converts from the unit type oldtype to pixels
        /// </summary>
        double ToPixelsUnit(ScaleUnitType oldtype, double val)
        {
            // Pixels equal length times resolution, with the length converted into the
            // resolution's unit first. For example, 2 in at 300 per inch gives 600 px, and 2.54 cm
            // at 300 per inch gives 300 px. A resolution of 0 gives 0 px.
            switch (oldtype)
            {
                case ScaleUnitType.Centimeter:
                    switch (this.ResolutionUnit)
                    {
                        case ImgCore.IC_ResolutionUnit.ruCentimeter:
                            return val * this.Resolution;
                        case ImgCore.IC_ResolutionUnit.ruMillimeter:
                            return (val * this.Resolution) * 10;
                        case ImgCore.IC_ResolutionUnit.ruInch:
                            return val * this.Resolution / 2.54;
                    }
                    break;

                case ScaleUnitType.Millimeter:
                    switch(this.ResolutionUnit)
                    {
                        case ImgCore.IC_ResolutionUnit.ruCentimeter:
                            return (val * this.Resolution) / 10;
                        case ImgCore.IC_ResolutionUnit.ruMillimeter:
                            return val * this.Resolution;
                        case ImgCore.IC_ResolutionUnit.ruInch:
                            return val * this.Resolution / 25.4;                            
                    }
                    break;

                case ScaleUnitType.Inch:
                    switch (this.ResolutionUnit)
                    {
                        case ImgCore.IC_ResolutionUnit.ruCentimeter:
                            return (val * this.Resolution) * 2.54;
                        case ImgCore.IC_ResolutionUnit.ruMillimeter:
                            return (val * this.Resolution) * 25.4;
                        case ImgCore.IC_ResolutionUnit.ruInch:
                            return val * this.Resolution;
                    }
                    break;
            }

            // Pixels as the source unit, or an unlisted resolution unit, returns 0. The ScaleUnit
            // setter then floors that to 1.
            return 0;
        }

        /// <summary>
        /// Converts from Pixels to newtype
        /// </summary>
        double FromPixelsUnit(ScaleUnitType newtype, double val)
        {
            // This is the inverse of ToPixelsUnit. For example, 600 px at 300 per inch gives 2 in,
            // or 5.08 cm. With Resolution at 0 the double division yields infinity, or NaN for 0
            // px, instead of throwing, and the floor at 1 does not catch NaN.
            switch (newtype)
            {
                case ScaleUnitType.Centimeter:
                    switch (this.ResolutionUnit)
                    {
                        case ImgCore.IC_ResolutionUnit.ruCentimeter:
                            return val / this.Resolution;
                        case ImgCore.IC_ResolutionUnit.ruMillimeter:
                            return val / (this.Resolution * 10);
                        case ImgCore.IC_ResolutionUnit.ruInch:
                            return val / this.Resolution * 2.54;                            
                    }
                    break;

                case ScaleUnitType.Millimeter:
                    switch (this.ResolutionUnit)
                    {
                        case ImgCore.IC_ResolutionUnit.ruCentimeter:
                            return val / this.Resolution * 10;
                        case ImgCore.IC_ResolutionUnit.ruMillimeter:
                            return val / this.Resolution;
                        case ImgCore.IC_ResolutionUnit.ruInch:
                            return (val / this.Resolution) * 25.4;
                    }
                    break;

                case ScaleUnitType.Inch:
                    switch (this.ResolutionUnit)
                    {
                        case ImgCore.IC_ResolutionUnit.ruCentimeter:
                            return val / (this.Resolution * 2.54);
                        case ImgCore.IC_ResolutionUnit.ruMillimeter:
                            return val / (this.Resolution * 25.4);                           
                        case ImgCore.IC_ResolutionUnit.ruInch:
                            return val / this.Resolution;                            
                    }
                    break;

            }

            // Unlike ToPixelsUnit, an unlisted unit or resolution unit throws here.
            throw new Exception("Unknown unittype");
        }
        
        //converts val from the unit oldtype to the unit newtype
        double CalculateNewUnit(ScaleUnitType oldtype, ScaleUnitType newtype, double val)
        {
            // The same unit returns the value untouched, Pixels to Pixels included. Only
            // conversions to or from Pixels depend on Resolution.
            if (oldtype == newtype)
            {
                return val;
            }

            if (oldtype == ScaleUnitType.Pixels)
            {
                return FromPixelsUnit(newtype, val);
            }
            if (newtype == ScaleUnitType.Pixels)
            {
                return ToPixelsUnit(oldtype, val);
            }

            // Length-to-length conversions use fixed factors. For example, 5 in is 127 mm, which
            // is 12.7 cm.
            switch (oldtype)
            {
                case ScaleUnitType.Centimeter:
                    switch (newtype)
                    {
                        case ScaleUnitType.Inch:
                            return val / 2.54;   //cm to inch
                        case ScaleUnitType.Millimeter:
                            return val * 10.0;   //cm to mm
                    }
                    break;

                case ScaleUnitType.Millimeter:

                    switch (newtype)
                    {
                        case ScaleUnitType.Inch:
                            return val / 25.4;
                        case ScaleUnitType.Centimeter:
                            return val / 10.0;
                    }
                    break;

                case ScaleUnitType.Inch:
                    switch (newtype)
                    {
                        case ScaleUnitType.Millimeter:
                            return val * 25.4;   
                        case ScaleUnitType.Centimeter:
                            return val * 2.54;
                    }
                    break;

                
            }

            // A pair not covered above, such as a unit outside the enum, throws. Through the
            // ScaleUnit setter this leaves the change half applied.
            throw new Exception("Unknown unit type");
        }


        // Have to load the watermark while the color profile is set to the fullproof profile
        public void LoadWatermark(string fullProofProfilePath)
        {
            try
            {
                // This reads the fields, not the feature-checked properties, so it loads a
                // watermark even when Caps.Has(Feature.RecipeWatermark) is false. A type of None
                // loads nothing and leaves the current bitmap in place.
                if (this.watermarkType == DeveloperWatermarkType.Text)
                {
                    // 20000000 is the same value as MAX_WATERMARK_TEXT_BITMAP_SIZE and limits the
                    // pixel count of the rendered text.
                    this.WatermarkImageReference = BitmapHelper.CreateBitmapFromText(this.watermarkText, this.watermarkTextFont, this.watermarkTextColor, false, 100.0f, 20000000);
                }
                else if (this.watermarkType == DeveloperWatermarkType.Image)
                {
                    if (!string.IsNullOrEmpty(this.watermarkImagePath) && File.Exists(this.watermarkImagePath))
                    {
                        this.WatermarkImageReference = BitmapHelper.LoadImageAndConvertToColorSpace(this.watermarkImagePath, fullProofProfilePath, 0);
                    }
                    else
                    {
                        // A missing or empty image path clears the stored path through the field,
                        // so no event is raised. The previous WatermarkImageReference is kept.
                        this.watermarkImagePath = "";
                    }
                }
            }
            catch (Exception)
            {
                // Any failure is logged and swallowed. The caller is not told, and the previous
                // bitmap stays assigned.
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Developer,
                            "Could not load file as watermark: {0}", this.watermarkImagePath);
                return;
            }
        }

        #region Private methods
		/// <summary>
		/// Most fields are assigned directly, so no per-property events fire. This matters for
		/// fileType: the FileType setter would overwrite tiffBits from the descriptor. It also
		/// matters for scaleUnit: the ScaleUnit setter would convert the 5 and 4 defaults out of
		/// the previous unit.
		/// </summary>
		public void ApplyDefaultsImpl()
        {
            //Defaults
            fileType = DeveloperFileType.Tiff;
            // Name, Filename, SortIndex, DefaultValues, the subfolder, the sub name and the
            // watermark bitmap are not touched here. They keep their current values across a
            // reset.
            tiffBits = 8;
            tiffCompression = ImgCore.IC_TiffCompression.tcNone;
            tileDimension = -1;
            skipThumbnail = false;
            jpegQuality = 100;
            resolution = 300;
            resolutionUnit = ImgCore.IC_ResolutionUnit.ruInch;
            scaleType = DestinationScaleType.Fixed;
            scaleFixed = 100;
            scaleWidth = 5;
            scaleHeight = 5;
            scaleSize = new SizeF(5.0f, 4.0f);
            this.scaleShortEdge = 5;
            this.scaleLongEdge = 5;
            this.ScaleWidthByHeightWidth = 5;
            this.scaleWidthByHeightHeight = 4;
            this.neverUpscale = false;
            this.showAllProfiles = true;
            scaleUnit = ScaleUnitType.Inch;
            autoOpenProgramName = String.Empty;
            autoOpenProgramPath = String.Empty;
            disableSharpening = false;
            ignoreCrop = false;
            colorProfilePath = String.Empty;
            destinationRootFolder = OutputFolderType.OutputFolder;
            destinationCustomRootFolder = String.Empty;
            watermarkHImagePlacement = 0.5f;
            watermarkVImagePlacement = 0.5f;
            watermarkImageScale = 1.0f;
            watermarkImageOpacity = 0.5f;
            watermarkHTextPlacement = 0.5f;
            watermarkVTextPlacement = 0.5f;
            watermarkTextScale = 1.0f;
            watermarkTextOpacity = 0.5f;
            // A new Font is created on every call and replaces the current reference.
            watermarkTextFont = new Font(SystemFonts.DefaultFont.Name, 300.0f);
            watermarkTextColor = Color.White;
            watermarkTextRelativeSize = false;
            // WatermarkType, WatermarkImagePath, ScaleWidthByHeightWidth and the metadata flags
            // below go through their setters. Each may raise its own event before
            // ApplyDefaultSettings raises DestinationAll.
            this.WatermarkType = DeveloperWatermarkType.None;
            this.watermarkText = "";
            this.WatermarkImagePath = "";
            MetadataIncludeAllOther = true;
            MetadataIncludeCopyright = true;
            MetadataIncludeGPS = true;
            // Rating is the only metadata flag off by default. Without
            // Caps.Has(Feature.AdvancedRecipe), MetadataIncludeRating still reports true.
            MetadataIncludeRating = false;
            MetadataIncludeCameraData = true;
        }
		#endregion

        public void ApplyDefaultSettings()
        {
			// Listeners get one DestinationAll event for the reset, plus any events raised by the
			// setters ApplyDefaultsImpl calls.
			ApplyDefaultsImpl();
            OnPropertyChanged(DestinationAllProperty);
        }

        /// <summary>
        /// Used for OpenRecipe dialog
        /// </summary>
        /// <param name="defaultICCPath"></param>
        public void ApplyDefaultSettingsForEditing(string defaultICCPath = null)
        {
            // The editing values are applied after the base defaults, so they win. A null profile
            // path keeps the empty default. An empty string is assigned as given.
            ApplyDefaultsImpl();
            SetSettingsForEditing(this);

            if (defaultICCPath != null)
                ColorProfilePath = defaultICCPath;
            // DestinationAll is raised last, after any per-property events from
            // SetSettingsForEditing.
            OnPropertyChanged(DestinationAllProperty);
        }

        /// <summary>
        /// Takes the destination (file type destination only) and fills in a filedestination struct for the Rendering use.
        /// </summary>
        public static void PrepareFileDestination(IDestinationProcessingSettings destination, ref FileDestination fileDest, CropRectangle cropRectangle)
        {
            // UseQuickProof is only ever set to true here, never reset to false. For other file
            // types, fileDest keeps whatever value the caller passed in.
            if (destination.FileType == DeveloperFileType.JpegQuickProof)
                fileDest.UseQuickProof = true;
            
            fileDest.Bits = destination.TiffBits;
            fileDest.FileType = GetIcFileType(destination.FileType);
            fileDest.JpegQuality = destination.JpegQuality;
            fileDest.Resolution = destination.Resolution;
            fileDest.TiffCompression = destination.TiffCompression;
            fileDest.TileDimension = destination.TileDimension;
            fileDest.SkipThumbnail = destination.SkipThumbnail;
            fileDest.ResolutionUnit = destination.ResolutionUnit;
            fileDest.DisableSharpening = destination.DisableSharpening;
            fileDest.IgnoreCrop = destination.IgnoreCrop;

            fileDest.IncludeCameraMetadata = destination.MetadataIncludeCameraData;
            fileDest.IncludeGPSMetadata = destination.MetadataIncludeGPS;
            fileDest.IncludeRatingMetadata = destination.MetadataIncludeRating;
            fileDest.IncludeCopyrightMetadata = destination.MetadataIncludeCopyright;
            fileDest.IncludeOtherMetadata = destination.MetadataIncludeAllOther;

            // This getter returns null when Caps.Has(Feature.RecipeWatermark) is false. In that
            // case none of the watermark fields, nor DestinationName, is written, and fileDest
            // keeps its incoming values for them.
            if (destination.WatermarkImageReference != null)
            {
                fileDest.WatermarkImage = destination.WatermarkICRef;
                // the watermarkID is saved since WatermarkImage will be ImageReference on the other side of the
                // WCF-based Render process and therefore not possible to resolve remotely.
                fileDest.watermarkID = destination.WatermarkID;
                fileDest.WatermarkImageSize = destination.WatermarkImageSize;
                fileDest.DestinationName = destination.Name;
                // Only the Image type takes the image placement, scale and opacity. Text, and any
                // other type that has a bitmap, takes the text values.
                if (destination.WatermarkType == DeveloperWatermarkType.Image)
                {
                    fileDest.WatermarkOpacity = destination.WatermarkImageOpacity;
                    fileDest.WatermarkHorizontalPosition = destination.WatermarkHImagePlacement;
                    fileDest.WatermarkVerticalPosition = destination.WatermarkVImagePlacement;
                    fileDest.WatermarkProportionalScale = destination.WatermarkImageScale;
                }
                else
                {
                    fileDest.WatermarkOpacity = destination.WatermarkTextOpacity;
                    fileDest.WatermarkHorizontalPosition = destination.WatermarkHTextPlacement;
                    fileDest.WatermarkVerticalPosition = destination.WatermarkVTextPlacement;
                    fileDest.WatermarkProportionalScale = destination.WatermarkTextScale;
                }
            }

            // The scale depends on the crop rectangle as well as the destination settings. It is
            // clamped to the range ImgCore accepts before being stored.
            ScaleCalc scale = new ScaleCalc(ScaleCalc.CropFToSizeRound(cropRectangle), destination);
            double s = scale.GetScale;
            if (s < ScaleCalc.IC_MIN_SCALE) s = ScaleCalc.IC_MIN_SCALE;
            if (s > ScaleCalc.IC_MAX_SCALE) s = ScaleCalc.IC_MAX_SCALE;
            fileDest.Scale = s;

            // A null profile path is sent as an empty string.
            fileDest.DestinationProfileOverride = destination.ColorProfilePath ?? string.Empty;
            // AutoOpen depends only on the program path. A name without a path opens nothing.
            fileDest.AutoOpen = !string.IsNullOrEmpty(destination.AutoOpenProgramPath);
            fileDest.AutoOpenProgram = destination.AutoOpenProgramPath;

        }

        private static ImgCore.IC_FileType GetIcFileType(DeveloperFileType fileType)
        {
            return DeveloperFileTypeDescriptor.GetDescriptor(fileType).IcFileType;
        }
    }
}
