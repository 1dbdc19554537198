/*
 * Reads and writes output recipes as flat XML documents whose "OR" root holds "E" elements, each a
 * key in attribute "K" and a text value in attribute "V". On load, LoadUserRecipes or
 * LoadAppRecipes lists the top-level ".xml" files of a configured folder. AddDestination turns
 * each file into settings through LoadDestinationProcessingSettings, and ReorderDestinations then
 * sorts and renumbers them. SerializeToXml updates the recipe's existing file, or builds a new
 * document, through the SaveElement overloads and writes it in one step. Both folder paths are
 * static state that must be set before loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Drawing;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.DestinationNaming;
using ALLATO.Common.Resources;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Common.State;

namespace ALLATO.Common.DestinationProcessing
{
    /// <summary>
    /// Serializer that allows read write of the output Destinations
    /// </summary>
    public static class DestinationSerializer
    {
        #region Fields

        /// <summary>
        /// Folder for user recipes. It stays null until UserRecipesPath is set, and
        /// LoadRecipesFromFolder turns a null path into an empty collection.
        /// </summary>
        private static string userRecipesPath;
        /// <summary>
        /// Folder for application recipes. It is null whenever the value last given to
        /// AppRecipesPath did not exist as a directory.
        /// </summary>
        private static string appRecipesPath;

        #endregion

        #region Constants

        /// <summary>
        /// Keys stored in the "K" attribute of each "E" element. Reader and writer use the same
        /// constants, so changing a string makes existing recipe files lose that setting on the
        /// next load.
        /// </summary>
        private const string AutoOpenProgramPathNode                      = "programPathPc";
        private const string OutputProfileNode                            = "outputProfile";
        private const string ResolutionUnitNode                           = "resolutionUnit";
        private const string ResolutionNode                               = "resolution";
        private const string TiffCompressionNode                          = "tiffCompression";
        private const string SkipThumbnailNode                            = "skipThumbnail";
        private const string TileDimensionNode                            = "tileDimension";
        private const string FixedScaleNode                               = "fixedScale";
        private const string WidthScaleNode                               = "widthScale";
        private const string ScaleMethodNode                              = "scaleMethod";
        private const string HeightScaleNode                              = "heightScale";
        private const string WidthByHeightScaleNode                       = "widthByHeightScale";
        private const string ShortEdgeScaleNode                           = "shortEdgeScale";
        private const string LongEdgeScaleNode                            = "longEdgeScale";
        private const string NeverUpscaleNode                             = "neverUpscale";
        private const string ShowAllNode                                  = "showAll";
        private const string TiffBitsNode                                 = "tiffBits";
        private const string BoudingBoxScaleNode                          = "boundingBoxScale";
        private const string FileFormatNode                               = "fileFormat";
        private const string SharpeningDisableNode                        = "sharpeningDisable";
        private const string IgnoreCropNode                               = "ignoreCrop";
        private const string JpegQualityNode                              = "jpegQuality";
        private const string DestinationSubNameNode                       = "destinationSubName";
		private const string DestinationSubFolderNode                     = "destinationSubFolder";
        private const string DestinationRootFolder                        = "outputRootFolder";
        private const string DestinationCustomRootFolder                  = "outputCustomRootFolder";
        private const string DestinationSortIndex                         = "sortIndex";
        private const string DestinationWatermarkType                     = "WatermarkType";
        private const string DestinationWatermarkHTextPlacement           = "WatermarkHTextPlacement";
        private const string DestinationWatermarkVTextPlacement           = "WatermarkVTextPlacement";
        private const string DestinationWatermarkHImagePlacement          = "WatermarkHImagePlacement";
        private const string DestinationWatermarkVImagePosition           = "WatermarkVImagePlacement";
        private const string DestinationWatermarkTextOpacity              = "WatermarkTextOpacity";
        private const string DestinationWatermarkImageOpacity             = "WatermarkImageOpacity";
        private const string DestinationWatermarkTextScale                = "WatermarkTextScale";
        private const string DestinationWatermarkImageScale               = "WatermarkImageScale";
        private const string DestinationWatermarkText                     = "WatermarkText";
        private const string DestinationWatermarkFontName                 = "WatermarkFontName";
        private const string DestinationWatermarkFontSize                 = "WatermarkFontSize";
        private const string DestinationWatermarkColor                    = "WatermarkColor";
        private const string DestinationWatermarkFilePath                 = "WatermarkImageFilePath";
        private const string DestinationWatermarkTextRelativeSize         = "WatermarkTextRelativeSize";
        private const string DestinationWatermarkStrikeThrough            = "WatermarkStrikeThrough";
        private const string DestinationWatermarkUnderline                = "WatermarkUnderline";
        private const string DestinationWatermarkFontType                 = "WatermarkFontType";
        private const string DestinationMetadataIncludeRating             = "MetadataIncludeRating";
        private const string DestinationMetadataIncludeGPS                = "MetadataIncludeGPS";
        private const string DestinationMetadataIncludeCameraData         = "MetadataIncludeCameraData";
        private const string DestinationMetadataIncludeCopyright          = "MetadataIncludeCopyright";
        private const string DestinationMetadataIncludeAllOther           = "MetadataIncludeAllOther";

        /// <summary>
        /// Written into the root "V" attribute on every save. On load, only the value "1.0"
        /// switches DeserializeTokenString to the older token handling.
        /// </summary>
        private const string c_recipeXMLVersion = "1.1";

        #endregion

        #region Public

        /// <summary>
        /// Gets the default extension for the recipes
        /// </summary>
        public static string Extension
        {
            // Also used as the search pattern "*.xml" when a recipe folder is listed.
            get { return ".xml"; }
        }

        /// <summary>
        /// Gets or sets the path to the App recipes
        /// </summary>
        public static string AppRecipesPath
        {
            get { return appRecipesPath; }
            // A folder that does not exist is stored as null rather than kept, so LoadAppRecipes
            // then returns an empty collection instead of failing in Directory.GetFiles.
            set { appRecipesPath = Directory.Exists(value) ? value : null; }
        }

        /// <summary>
        /// Gets or sets the path to the User recipes
        /// </summary>
        public static string UserRecipesPath
        {
            get { return userRecipesPath; }
            set
            {
                // The value is stored before the check, so the getter returns it even while the
                // directory is being created.
                userRecipesPath = value;

                // The folder is created at once, so later listing and saving of user recipes find
                // an existing directory.
                if (!Directory.Exists(userRecipesPath))
                {
                    Directory.CreateDirectory(userRecipesPath);
                }
            }
        }

        /// <summary>
        /// Loads the user recipes.
        /// </summary>
        /// <param name="argLibrary">The color profile library</param>
        /// <param name="argFullProofProfileForWatermarkPath">The full proof profile path</param>
        /// <returns>
        /// The collection of Destinations
        /// </returns>
        public static SortableCollection<IDestinationProcessingSettings> LoadUserRecipes(ColorProfileLibrary argLibrary, string argFullProofProfileForWatermarkPath)
        {
            // User recipes keep their file names as display names; false turns off localization.
            return LoadRecipesFromFolder(UserRecipesPath, argLibrary, argFullProofProfileForWatermarkPath, false);
        }

        /// <summary>
        /// Loads the application recipes.
        /// </summary>
        /// <param name="argLibrary">The color profile library</param>
        /// <param name="argFullProofProfileForWatermarkPath">The full proof profile path</param>
        /// <returns>
        /// The collection of Destinations
        /// </returns>
        public static SortableCollection<IDestinationProcessingSettings> LoadAppRecipes(ColorProfileLibrary argLibrary, string argFullProofProfileForWatermarkPath)
        {
            // True makes every application recipe go through LocalizeDefaultRecipeName. A file
            // whose name is not one of the known default names is shown under the untitled name.
            return LoadRecipesFromFolder(AppRecipesPath, argLibrary, argFullProofProfileForWatermarkPath, true);
        }

        /// <summary>
        /// Loads the recipes from folder.
        /// </summary>
        /// <param name="argPath">The path to use to get the recipes</param>
        /// <param name="library">The color profile library</param>
        /// <param name="argFullProofProfileForWatermarkPath">The full proof profile path</param>
        /// <param name="argLocalizeName">if set to <c>true</c>, localize the recipe name.</param>
        /// <returns>
        /// A collection of Destinations
        /// </returns>
        private static SortableCollection<IDestinationProcessingSettings> LoadRecipesFromFolder(string argPath, ColorProfileLibrary library, string argFullProofProfileForWatermarkPath, bool argLocalizeName)
        {
            // Only the top level of the folder is searched, and a null path yields no files
            // instead of an exception.
            string[] files = argPath == null ? new string[0] : Directory.GetFiles(argPath, "*" + Extension, SearchOption.TopDirectoryOnly);
            var destinations = new SortableCollection<IDestinationProcessingSettings>();

            foreach (string file in files)
            {
                // Each file is loaded on its own. AddDestination logs a failure and leaves that
                // file out, so one broken recipe does not stop the others from loading.
                AddDestination(destinations, file, library, argFullProofProfileForWatermarkPath, argLocalizeName);
            }

            // Directory listing order is not relied on. The stored sortIndex values decide the
            // order, and they are then replaced with consecutive numbers.
            ReorderDestinations(destinations);

            return destinations;
        }

        /// <summary>
        /// Reorders the destinations.
        /// </summary>
        /// <param name="destinations">The destinations.</param>
        public static void ReorderDestinations(SortableCollection<IDestinationProcessingSettings> destinations)
        {
            // Make sure existing destinations are in correct order
            destinations.Sort((s, t) => s.SortIndex - t.SortIndex);

            // Renumber destinations
            for (int i = 0; i < destinations.Count; i++)
            {
                // Stored indexes 2, 5 and 9 become 0, 1 and 2. This closes gaps left by deleted
                // recipes, so SortIndex always matches the position in the collection.
                destinations[i].SortIndex = i;
            }
        }

        /// <summary>
        /// Loads the user output destination.
        /// </summary>
        /// <param name="file">THe file containg an output Destinations stored as XML</param>
        /// <param name="library">The color profile library</param>
        /// <param name="fullProofProfileForWatermarkPath">The full proof profile path</param>
        /// <returns>
        /// A DestinationProcessingSettings object
        /// </returns>
        public static IDestinationProcessingSettings LoadDestinationProcessingSettings(string file, ColorProfileLibrary library, string fullProofProfileForWatermarkPath)
		{
            // Load throws on a missing or malformed file. The exception reaches AddDestination
            // when called from the folder loaders, and that file is skipped.
            var document                     = new XmlDocument();
            document.Load(file);
            // Every setting starts from the defaults, so a key missing from the file leaves the
            // default in place. Several reads pass the current default property as their fallback
            // for this reason.
            IDestinationProcessingSettings destination           = DestinationProcessingSettings.Default();
		    XmlElement documentElement       = document.DocumentElement;
		    // The version is read from the root element's "V" attribute. GetAttribute returns an
		    // empty string when the attribute is absent, so such a file is not treated as version
		    // "1.0".
		    string recipeXMLVersion          = documentElement != null ? documentElement.GetAttribute("V") : string.Empty;

            // The display name comes from the file name, not from the XML content. Filename is
            // kept so that SerializeToXml writes back to the same file.
            destination.Name                                     = Path.GetFileNameWithoutExtension(file);
            destination.Filename                                 = file;

            // Null when the key is missing. In that case no friendly name is looked up, and an
            // empty name is paired with the null path.
            string autoOpenProgramPath = GetStringElementValue(document, AutoOpenProgramPathNode);
            string autoOpenProgramName = string.IsNullOrEmpty(autoOpenProgramPath) ? string.Empty :
                ExtensionAssociationHelper.GetApplicationFriendlyName(autoOpenProgramPath);
            destination.SetAutoOpenProgram(autoOpenProgramName, autoOpenProgramPath);

            // Only a profile file name is stored, as SerializeToXml writes Path.GetFileName. The
            // library maps that name back to a full profile path.
            string outputProfileFilename                         = GetStringElementValue(document, OutputProfileNode);
		    if (!string.IsNullOrEmpty(outputProfileFilename))
		    {
		        ColorProfile outputProfile                            = library.GetOutputProfile(outputProfileFilename);
		        if (outputProfile != null)
		        {
		            // When the library does not know the name, ColorProfilePath keeps its default
		            // value and only the error below is logged.
		            destination.ColorProfilePath = outputProfile.Path;
		        }
		        else
		        {
		            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Serialize, "Could not find the ICC profile for {0} process recipe. Will use 'Embed camera profile' instead.", destination.Name);
		        }
		    }

            // Marks the settings as coming from a file rather than being the untouched defaults
            // returned by DestinationProcessingSettings.Default.
            destination.DefaultValues                            = false;
            destination.DisableSharpening                        = GetBooleanElementValue(document, SharpeningDisableNode, destination.DisableSharpening);
            destination.IgnoreCrop                               = GetBooleanElementValue(document, IgnoreCropNode, destination.IgnoreCrop);
            // The fileFormat key must be present: a missing key gives null, Enum.Parse throws, and
            // the whole file is skipped by AddDestination. The writer stores the enum's integer,
            // which Enum.Parse accepts as a numeric string.
            destination.FileType                                 = (DeveloperFileType)Enum.Parse(typeof(DeveloperFileType), GetStringElementValue(document, FileFormatNode), true);
            // Stored as a number and truncated by the cast, so "80" gives 80 and "80.9" would also
            // give 80.
            destination.JpegQuality                              = (int)GetDoubleElementValue(document, JpegQualityNode, destination.JpegQuality);
            destination.Resolution                               = GetDoubleElementValue(document, ResolutionNode, destination.Resolution);
            // Maps the stored numeric code; a missing key gives null, which
            // ConvertToResolutionUnit maps to inches.
            destination.ResolutionUnit                           = ConvertToResolutionUnit(GetStringElementValue(document, ResolutionUnitNode));
            // Both naming fields are token strings, and their parsing depends on the recipe
            // version read above.
            destination.DestinationSubName                       = DeserializeTokenString(document, recipeXMLVersion, DestinationSubNameNode);
            destination.DestinationSubFolder                     = DeserializeTokenString(document, recipeXMLVersion, DestinationSubFolderNode);
            // A missing key gives 0, which is cast straight to OutputFolderType without a range
            // check.
            destination.DestinationRootFolder                    = (OutputFolderType)GetIntElementValue(document, DestinationRootFolder, 0);
            destination.DestinationCustomRootFolder              = GetStringElementValue(document, DestinationCustomRootFolder);
            // Only the relative order matters, because the folder loaders renumber every recipe
            // afterwards.
            destination.SortIndex                                = GetIntElementValue(document, DestinationSortIndex, 0);
            //Scaling
            string[] scaleFixedArray                             = GetStringElementValue(document, FixedScaleNode).Split(new[] { ';', ':' });
            // "amount:0.5;unit:1" splits on ';' and ':' into ["amount","0.5","unit","1"]: index 1
            // is the value and index 3 is the unit. The fixed, height, width and bounding-box keys
            // must all be present, because a missing key makes Split run on null.
            destination.ScaleUnit                                = ConvertToScaleUnit(scaleFixedArray[3]);
            // Fixed scale is stored as a fraction and held as a percentage: 0.5 becomes 50. This
            // is the inverse of the division by 100 in SerializeToXml.
            destination.ScaleFixed                               = double.Parse(scaleFixedArray[1],CultureInfo.InvariantCulture)*100;
            string[] scaleHeight                                 = GetStringElementValue(document, HeightScaleNode).Split(new[] { ';', ':' });
            // ScaleUnit is assigned again by each scale key read here. The bounding-box unit, read
            // last, is the one that remains; SerializeToXml writes one shared unit for all keys
            // except the fixed scale.
            destination.ScaleUnit                                = ConvertToScaleUnit(scaleHeight[3]);
            // "height:800;unit:0" gives a height of 800. Only the ScaleUnit assignment before it
            // reads the unit part.
            destination.ScaleHeight                              = double.Parse(scaleHeight[1], CultureInfo.InvariantCulture);
            string[] scaleWidth                                  = GetStringElementValue(document, WidthScaleNode).Split(new[] { ';', ':' });
            destination.ScaleUnit                                = ConvertToScaleUnit(scaleWidth[3]);
            destination.ScaleWidth                               = double.Parse(scaleWidth[1],CultureInfo.InvariantCulture);

            // Long-edge and short-edge values are optional. When their keys are absent, the
            // defaults and the unit read so far are kept.
            string longEdgeArrayString                           = GetStringElementValue(document, LongEdgeScaleNode);
            if(!string.IsNullOrEmpty(longEdgeArrayString))
            {
                string[] longEdgeArray                           = longEdgeArrayString.Split(new[] { ';', ':' });
                destination.ScaleUnit                            = ConvertToScaleUnit(longEdgeArray[3]);
                // "length:1280;unit:0" gives 1280 with the unit in pixels.
                destination.ScaleLongEdge                        = double.Parse(longEdgeArray[1],CultureInfo.InvariantCulture);
            }

            string shortEdgeArrayString                          = GetStringElementValue(document, ShortEdgeScaleNode);
            if(!string.IsNullOrEmpty(shortEdgeArrayString))
            {
                string[] shortEdgeArray                          = shortEdgeArrayString.Split(new[] { ';', ':' });
                destination.ScaleUnit                            = ConvertToScaleUnit(shortEdgeArray[3]);
                destination.ScaleShortEdge                       = double.Parse(shortEdgeArray[1],CultureInfo.InvariantCulture);
            }

            // Also optional. The value has three pairs, "width:W;height:H;unit:U", so the width is
            // at index 1, the height at index 3 and the unit at index 5.
            string widthByHeightScaleArrayString                = GetStringElementValue(document, WidthByHeightScaleNode);
            if (!string.IsNullOrEmpty(widthByHeightScaleArrayString))
            {
                var widthByHeightArray = widthByHeightScaleArrayString.Split(new[] {';', ':'});
                destination.ScaleUnit = ConvertToScaleUnit(widthByHeightArray[5]);
                destination.ScaleWidthByHeightWidth = double.Parse(widthByHeightArray[1], CultureInfo.InvariantCulture);
                destination.ScaleWidthByHeightHeight = double.Parse(widthByHeightArray[3], CultureInfo.InvariantCulture);
            }

            // Files without these keys get NeverUpscale off and ShowAllProfiles on, whatever the
            // defaults hold.
            destination.NeverUpscale                             = GetBooleanElementValue(document, NeverUpscaleNode, false);
            destination.ShowAllProfiles                          = GetBooleanElementValue(document, ShowAllNode, true);
            // Written by SerializeToXml as "height:H;width:W;unit:U", so index 1 is the height and
            // index 3 the width.
            string[] scaleSize                                   = GetStringElementValue(document, BoudingBoxScaleNode).Split(new[] { ';', ':' });
            destination.ScaleUnit                                = ConvertToScaleUnit(scaleSize[5]);
            // SizeF takes the width first. "height:600;width:800;unit:0" therefore gives
            // SizeF(800, 600) in pixels.
            destination.ScaleSize                                = new SizeF(float.Parse(scaleSize[3], CultureInfo.InvariantCulture), float.Parse(scaleSize[1], CultureInfo.InvariantCulture));
            // Maps the numeric scale method; an unknown or missing code becomes
            // DestinationScaleType.None.
            destination.ScaleType                                = ConvertToScaleType(GetStringElementValue(document, ScaleMethodNode));
            //File settings
            destination.TiffBits                                 = GetIntElementValue(document, TiffBitsNode, destination.TiffBits);
            // Like the file format, this key must be present or Enum.Parse fails and the file is
            // skipped. The writer stores the enum's integer value.
            destination.TiffCompression                          = (ImgCore.IC_TiffCompression)System.Enum.Parse(typeof(ImgCore.IC_TiffCompression), GetStringElementValue(document, TiffCompressionNode), true);
            destination.SkipThumbnail                            = GetBooleanElementValue(document, SkipThumbnailNode, destination.SkipThumbnail);
            destination.TileDimension                            = GetIntElementValue(document, TileDimensionNode, destination.TileDimension);

            // Missing metadata keys keep every category on except ratings, which stay off.
            destination.MetadataIncludeAllOther                 = GetBooleanElementValue(document, DestinationMetadataIncludeAllOther, true);
            destination.MetadataIncludeCameraData               = GetBooleanElementValue(document, DestinationMetadataIncludeCameraData, true);
            destination.MetadataIncludeCopyright                = GetBooleanElementValue(document, DestinationMetadataIncludeCopyright, true);
            destination.MetadataIncludeGPS                      = GetBooleanElementValue(document, DestinationMetadataIncludeGPS, true);
            destination.MetadataIncludeRating                   = GetBooleanElementValue(document, DestinationMetadataIncludeRating, false);
            //watermarking
            destination.WatermarkType                            = (DeveloperWatermarkType)GetIntElementValue(document, DestinationWatermarkType, 0);
            // Placement and opacity default to 0.5 and scale defaults to 1 when absent. Each value
            // is read as a double and narrowed to float.
            destination.WatermarkHImagePlacement                 = (float)GetDoubleElementValue(document, DestinationWatermarkHImagePlacement, 0.5);
            destination.WatermarkVImagePlacement                 = (float)GetDoubleElementValue(document, DestinationWatermarkVImagePosition, 0.5);
            destination.WatermarkImageOpacity                    = (float)GetDoubleElementValue(document, DestinationWatermarkImageOpacity, 0.5);
            destination.WatermarkImageScale                      = (float)GetDoubleElementValue(document, DestinationWatermarkImageScale, 1);
            destination.WatermarkHTextPlacement                  = (float)GetDoubleElementValue(document, DestinationWatermarkHTextPlacement, 0.5);
            destination.WatermarkVTextPlacement                  = (float)GetDoubleElementValue(document, DestinationWatermarkVTextPlacement, 0.5);
            destination.WatermarkTextOpacity                     = (float)GetDoubleElementValue(document, DestinationWatermarkTextOpacity, 0.5);
            destination.WatermarkTextScale                       = (float)GetDoubleElementValue(document, DestinationWatermarkTextScale, 1);
            // Null when the key is missing.
            destination.WatermarkText                            = GetStringElementValue(document, DestinationWatermarkText);
            destination.WatermarkTextRelativeSize                = GetBooleanElementValue(document, DestinationWatermarkTextRelativeSize, false);
            // The font is rebuilt only when a name is stored. SerializeToXml writes an empty name
            // when no font is set, so such a recipe keeps its default font and color.
            string fontName                                      = GetStringElementValue(document, DestinationWatermarkFontName);
            //default padding to 0 to support for previous type
            int fontStyle                                        = GetIntElementValue(document, DestinationWatermarkFontType, 0);
            // Underline and strikeout are stored as separate flags next to the font style integer.
            bool fontUnderline                                   = GetBooleanElementValue(document, DestinationWatermarkUnderline, false);
            bool fontStrikeout                                   = GetBooleanElementValue(document, DestinationWatermarkStrikeThrough, false);
            // Two formats exist. One is the channel list "red:R;green:G;blue:B;" with fractions
            // from 0 to 1, as written by SerializeToXml; the other is a single integer.
            string fontColor                                     = GetStringElementValue(document, DestinationWatermarkColor);
            string[] fontColorArray                              = new string[0];
            if (!string.IsNullOrEmpty(fontColor))
            {
                // Commas become dots so that a decimal written with a comma still parses with the
                // invariant culture: "red:0,5" becomes "red:0.5".
                fontColor = fontColor.Replace(",", ".");
                // "red:1;green:0;blue:0;" splits into seven parts, the last one empty because of
                // the trailing ';'. The channel values sit at indexes 1, 3 and 5.
                fontColorArray = fontColor.Split(new[] { ';', ':' });
            }
            // Font size falls back to 12 points, the same value SerializeToXml writes when there
            // is no font.
            float fontSize                                       = (float)GetDoubleElementValue(document, DestinationWatermarkFontSize, 12);
            if (!string.IsNullOrEmpty(fontName))
            {
                // The stored integer already holds the full FontStyle flags written from
                // Font.Style. OR-ing in the separate flags again leaves them unchanged: Bold (1)
                // with underline set gives 5.
                var fStyle = (FontStyle)fontStyle;
                if (fontUnderline)
                {
                    fStyle |= FontStyle.Underline;
                }
                if (fontStrikeout)
                {
                    fStyle |= FontStyle.Strikeout;
                }
                destination.WatermarkTextFont = new Font(fontName, fontSize, fStyle);
                // More than one part means the channel format. Each fraction is scaled by 255 and
                // truncated: 1 gives 255, and 0.5 gives 127 rather than 128.
                if (fontColorArray.Length>1)
                {
                    // The three-argument FromArgb makes the color fully opaque, because no alpha
                    // channel is stored.
                    destination.WatermarkTextColor = Color.FromArgb(
                       (int)(float.Parse(fontColorArray[1], CultureInfo.InvariantCulture) * 255), (int)(float.Parse(fontColorArray[3],CultureInfo.InvariantCulture) * 255),
                       (int)(float.Parse(fontColorArray[5],CultureInfo.InvariantCulture) * 255));
                }
                else
                {
                    // A single part is read as a packed 32-bit ARGB integer.
                    var fontColorInt                             = int.Parse(fontColorArray[0], CultureInfo.InvariantCulture);
                    destination.WatermarkTextColor               = Color.FromArgb(fontColorInt);
                }
            }
            // The watermark is loaded only after the image path and every text setting have been
            // assigned, because LoadWatermark runs on the finished settings.
            destination.WatermarkImagePath                       = GetStringElementValue(document, DestinationWatermarkFilePath);
            // The proof profile path is passed through unchanged from the folder loaders or the
            // caller.
            destination.LoadWatermark(fullProofProfileForWatermarkPath);
			return destination;
		}

		/// <summary>
		/// Reads a token string from the given xml document.
		/// </summary>
		/// <param name="argDocument">The document.</param>
		/// <param name="argRecipeXMLVersion">The recipe XML version.</param>
		/// <param name="argNode">The node.</param>
		/// <returns>The token string.</returns>
		private static string DeserializeTokenString(XmlDocument argDocument, string argRecipeXMLVersion, string argNode)
		{
			// Null when the key is missing. That null is passed on to DestinationName.Deserialize.
			string token  = GetStringElementValue(argDocument, argNode);
			DestinationName name = DestinationName.Deserialize(token);
			// Version "1.0" files hold the token text itself. That text goes to the same
			// DestinationName constructor that SerializeToXml uses on the token representation,
			// and the result replaces whatever Deserialize produced.
			if (argRecipeXMLVersion == "1.0" && !string.IsNullOrEmpty(token))
			{
				name = new DestinationName(token);
			}
			// When no name object was produced, the field becomes an empty string rather than
			// null.
			if (null == name)
			{
				return string.Empty;
			}
			
		    // The token representation is what the settings hold; SerializeToXml turns it back
		    // into a DestinationName before saving.
		    return name.TokenNameRepresentation;
		}

		/// <summary>
		/// Adds the destination.
		/// </summary>
		/// <param name="destinations">The destinations.</param>
		/// <param name="file">The file.</param>
		/// <param name="library">The color profile library</param>
		/// <param name="fullProofProfileForWatermarkPath">The full proof profile path</param>
		/// <param name="argLocalizeName">if set to <c>true</c>, localize the recipe name.</param>
		private static void AddDestination(ICollection<IDestinationProcessingSettings> destinations, string file, ColorProfileLibrary library, string fullProofProfileForWatermarkPath, bool argLocalizeName)
        {
            // Any exception from reading, parsing or localizing is caught here, so a bad file is
            // dropped from the collection instead of ending the whole folder load.
            try
            {
                IDestinationProcessingSettings destination              = LoadDestinationProcessingSettings(file, library, fullProofProfileForWatermarkPath);
                if (argLocalizeName)
                {
                    // Only the display name changes; Filename still points at the file on disk.
                    destination.Name                                 = LocalizeDefaultRecipeName(destination.Name);
                }
                destinations.Add(destination);
            }
            catch (Exception ex)
            {
                // The log line holds the file path and the full exception text, including its
                // stack trace.
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Serialize, "Could not load output recipe: " + file + " error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Localizes the default recipe name.
        /// </summary>
        /// <param name="argRecipeName">Name of the argument recipe.</param>
        /// <returns>
        /// The localized version
        /// </returns>
        public static string LocalizeDefaultRecipeName(string argRecipeName)
        {
            // Matching is exact and case-sensitive on the file name without extension. Any other
            // name, including a user's own, maps to the untitled recipe name.
            switch(argRecipeName)
            {
                case "JPEG 80% Quality Full Size (Adobe RGB)" :            // DEFAULT_RECIPE_JPEG_80PCQ_FULL_SIZE_ADOBERGB
                    return I18N.DEFAULT_RECIPE_JPEG_80PCQ_FULL_SIZE_ADOBERGB;
                case "JPEG 80% Quality Half Size (Adobe RGB)" :            // DEFAULT_RECIPE_JPEG_80PCQ_HALF_SIZE_ADOBERGB
                    return I18N.DEFAULT_RECIPE_JPEG_80PCQ_HALF_SIZE_ADOBERGB;
                case "JPEG 1280 Pixels Long Edge (sRGB)" :                 // DEFAULT_RECIPE_JPEG_1280PX_LONG_EDGE_SRGB
                    return I18N.DEFAULT_RECIPE_JPEG_1280PX_LONG_EDGE_SRGB;
                case "JPEG QuickProof (sRGB)" :                            // DEFAULT_RECIPE_JPEG_QUICKPROOF_SRGB
                    return I18N.DEFAULT_RECIPE_JPEG_QUICKPROOF_SRGB;
                case "PNG 1280 Pixels Long Edge (sRGB)" :                  // DEFAULT_RECIPE_PNG_1280PX_LONG_EDGE_SRGB
                    return I18N.DEFAULT_RECIPE_PNG_1280PX_LONG_EDGE_SRGB;
                case "PSD Full Size (Adobe RGB)" :                         // DEFAULT_RECIPE_PSD_FULL_SIZE_ADOBERGB
                    return I18N.DEFAULT_RECIPE_PSD_FULL_SIZE_ADOBERGB;
                case "TIFF 8 Bit Full Size (Adobe RGB)" :                  // DEFAULT_RECIPE_TIFF_8B_FULL_SIZE_ADOBERGB
                    return I18N.DEFAULT_RECIPE_TIFF_8B_FULL_SIZE_ADOBERGB;
                case "TIFF 16 Bit Full Size (Adobe RGB)" :                  // DEFAULT_RECIPE_TIFF_16B_FULL_SIZE_ADOBERGB
                    return I18N.DEFAULT_RECIPE_TIFF_16B_FULL_SIZE_ADOBERGB;
                default :
                    return I18N.UNTITLED_RECIPE;
            }
        }

		/// <summary>
		/// Gets the int element value.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The value</returns>
		private static int GetIntElementValue(XmlDocument document, string key, int defaultValue)
        {
            // Absent keys give the default. A present value must be integer text in the invariant
            // culture, so "12.5" throws FormatException.
            XmlAttribute node = GetAttributeNode(document, key);

            return node != null ? int.Parse(node.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        /// <summary>
        /// Gets the double element value.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>
        /// The value
        /// </returns>
        private static double GetDoubleElementValue(XmlDocument document, string key, double defaultValue)
        {
            // Absent keys give the default; present values are parsed with the invariant culture,
            // matching how SaveElement writes doubles.
            XmlAttribute node = GetAttributeNode(document, key);
            return node != null ? double.Parse(node.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        /// <summary>
        /// Gets the boolean element value.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>
        /// The value
        /// </returns>
        private static bool GetBooleanElementValue(XmlDocument document, string key, bool defaultValue)
        {
            XmlAttribute node = GetAttributeNode(document, key);
            // Only the exact text "0" reads as false; "1", an empty string and any other text read
            // as true. This matches the "1" and "0" written by SaveElement.
            return node != null ? node.Value != "0" : defaultValue;
        }

        /// <summary>
        /// Gets the string element value.
        /// </summary>
        /// <param name="document">The document to look for the value in.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The value
        /// </returns>
        private static string GetStringElementValue(XmlDocument document, string key)
        {
            XmlAttribute node = GetAttributeNode(document, key);
            // Null rather than an empty string when the key is missing, so callers that split or
            // parse the value need the key to exist.
            return node != null ? node.Value : null;
        }

        /// <summary>
        /// Gets the attribute node.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The value
        /// </returns>
        private static XmlAttribute GetAttributeNode(XmlDocument document, string key)
        {
            // Finds the first "E" element with a matching "K" under any "OR" element, so a
            // duplicated key is read from its first occurrence. The key is put into the XPath in
            // single quotes.
            XmlNode node = document.SelectSingleNode("//OR/E[@K='" + key + "']");
            // An element without a "V" attribute is treated the same as a missing key.
            return node != null && node.Attributes != null ? node.Attributes["V"] : null;
        }

        /// <summary>
        /// Serializes the destination to XML.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public static void SerializeToXml(IDestinationProcessingSettings destination)
        {
            // One document is built in memory for the whole recipe and written only once at the
            // end.
            var document = new XmlDocument();

            // An existing file is loaded first, so elements whose keys this method does not write
            // are kept. Every written key is replaced in place or appended.
            if (File.Exists(destination.Filename))
            {
                document.Load(destination.Filename);
                // The version is raised to the current value because all token strings below are
                // rewritten in the current format.
                if (document.DocumentElement != null)
                    document.DocumentElement.SetAttribute("V", c_recipeXMLVersion);
            }
            else
            {
                // A new file gets an XML declaration and an "OR" root. SetElementAttributes gives
                // the root K="recipesXmlVersion" and V set to the version, and the loader reads
                // that "V".
                document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
                var root = document.CreateElement("OR");
                SetElementAttributes(document, root, "recipesXmlVersion", c_recipeXMLVersion);
                document.AppendChild(root);
            }

            // Only the profile's file name is saved; the loader looks it up again in the color
            // profile library.
            SaveElement(document, OutputProfileNode, Path.GetFileName(destination.ColorProfilePath));
            // Inches, millimeters and centimeters are saved as 1, 2 and 3.
            SaveElement(document, ResolutionUnitNode, ConvertResolutionUnit(destination.ResolutionUnit));
            SaveElement(document, ResolutionNode, destination.Resolution);
            SaveElement(document, TiffCompressionNode, (int)destination.TiffCompression);
            SaveElement(document, SkipThumbnailNode, destination.SkipThumbnail);
            SaveElement(document, TileDimensionNode, destination.TileDimension);
            // Saved as a fraction with unit 1 always: a ScaleFixed of 50 becomes
            // "amount:0.5;unit:1". On load this unit is later overwritten by the other scale keys.
            SaveElement(document, FixedScaleNode, "amount", destination.ScaleFixed/100, 1);
            // Width, height and both edge values all carry the same shared ScaleUnit code.
            SaveElement(document, WidthScaleNode, "width", destination.ScaleWidth, ConvertScaleUnit(destination.ScaleUnit));
            SaveElement(document, ScaleMethodNode, ConvertScaleType(destination.ScaleType));
            SaveElement(document, HeightScaleNode, "height", destination.ScaleHeight, ConvertScaleUnit(destination.ScaleUnit));
            SaveElement(document, LongEdgeScaleNode, "length", destination.ScaleLongEdge, ConvertScaleUnit(destination.ScaleUnit));
            SaveElement(document, ShortEdgeScaleNode, "length", destination.ScaleShortEdge, ConvertScaleUnit(destination.ScaleUnit));
            // The float casts select the seven-argument overload, which gives
            // "width:W;height:H;unit:U" as expected by the loader's indexes 1, 3 and 5.
            SaveElement(document, WidthByHeightScaleNode, "width", (float)destination.ScaleWidthByHeightWidth, "height", (float)destination.ScaleWidthByHeightHeight, ConvertScaleUnit(destination.ScaleUnit));
            SaveElement(document, NeverUpscaleNode, destination.NeverUpscale);
            SaveElement(document, ShowAllNode, destination.ShowAllProfiles);
            SaveElement(document, TiffBitsNode, destination.TiffBits);
            // Height comes before width here, and the loader's index 1 (height) and index 3
            // (width) rely on this order.
            SaveElement(document, BoudingBoxScaleNode, "height", destination.ScaleSize.Height, "width", destination.ScaleSize.Width, ConvertScaleUnit(destination.ScaleUnit));
            // Enums are saved as their integer values, which Enum.Parse on load accepts as numeric
            // strings.
            SaveElement(document, FileFormatNode, (int)destination.FileType);
            SaveElement(document, SharpeningDisableNode, destination.DisableSharpening);
            SaveElement(document, IgnoreCropNode, destination.IgnoreCrop);
            SaveElement(document, JpegQualityNode, destination.JpegQuality);
            SaveElement(document, AutoOpenProgramPathNode, destination.AutoOpenProgramPath);
            
            // Token strings are wrapped in DestinationName and saved in its serialized form. The
            // loader reverses this through DestinationName.Deserialize for files that are not
            // version "1.0".
            DestinationName serializableDestinationName       = new DestinationName(destination.DestinationSubName);
            SaveElement(document, DestinationSubNameNode, serializableDestinationName.Serialize());

			DestinationName serializableDestinationSubFolder  = new DestinationName(destination.DestinationSubFolder);
			SaveElement(document, DestinationSubFolderNode, serializableDestinationSubFolder.Serialize());

            // Saved as the integer of OutputFolderType, which the loader casts straight back.
            SaveElement(document, DestinationRootFolder, (int)destination.DestinationRootFolder);
            SaveElement(document, DestinationCustomRootFolder, destination.DestinationCustomRootFolder);
            // The number saved is whatever SortIndex holds now; loading renumbers it from 0 again.
            SaveElement(document, DestinationSortIndex, destination.SortIndex);

            SaveElement(document, DestinationWatermarkType, (int)destination.WatermarkType);
            SaveElement(document, DestinationWatermarkHImagePlacement, destination.WatermarkHImagePlacement);
            SaveElement(document, DestinationWatermarkVImagePosition, destination.WatermarkVImagePlacement);
            SaveElement(document, DestinationWatermarkImageOpacity, destination.WatermarkImageOpacity);
            SaveElement(document, DestinationWatermarkImageScale, destination.WatermarkImageScale);
            SaveElement(document, DestinationWatermarkHTextPlacement, destination.WatermarkHTextPlacement);
            SaveElement(document, DestinationWatermarkVTextPlacement, destination.WatermarkVTextPlacement);
            SaveElement(document, DestinationWatermarkTextOpacity, destination.WatermarkTextOpacity);
            SaveElement(document, DestinationWatermarkTextScale, destination.WatermarkTextScale);
            SaveElement(document, DestinationWatermarkText, destination.WatermarkText);
            // Without a font, the name is written as an empty string and the size as 12, so the
            // loader skips rebuilding the font.
            SaveElement(document, DestinationWatermarkFontName, destination.WatermarkTextFont == null ? "" : destination.WatermarkTextFont.Name);
            SaveElement(document, DestinationWatermarkFontSize, (double)(destination.WatermarkTextFont == null ? 12 : destination.WatermarkTextFont.Size));
            // The full Style flags are saved, and underline and strikeout are also saved
            // separately below; the loader combines both.
            SaveElement(document, DestinationWatermarkFontType, destination.WatermarkTextFont == null ? 0 : (int)destination.WatermarkTextFont.Style);
            SaveElement(document, DestinationWatermarkUnderline, destination.WatermarkTextFont != null && destination.WatermarkTextFont.Underline);
            SaveElement(document, DestinationWatermarkStrikeThrough, destination.WatermarkTextFont != null && destination.WatermarkTextFont.Strikeout);

            // Each channel is saved as a fraction of 255, and alpha is not saved. R=255 becomes
            // "1" and 0 becomes "0", which the loader turns back into 255 and 0.
            string[] fontColorArray = new[] {"red", (destination.WatermarkTextColor.R / 255f).ToString(CultureInfo.InvariantCulture),
                "green", (destination.WatermarkTextColor.G / 255f).ToString(CultureInfo.InvariantCulture),
                "blue", (destination.WatermarkTextColor.B / 255f).ToString(CultureInfo.InvariantCulture)};
            // The array overload joins the pairs into "red:1;green:0;blue:0;", ending with a ';'.
            SaveElement(document, DestinationWatermarkColor, fontColorArray);
            SaveElement(document, DestinationWatermarkFilePath, destination.WatermarkImagePath);
            SaveElement(document, DestinationWatermarkTextRelativeSize, destination.WatermarkTextRelativeSize);

            SaveElement(document, DestinationMetadataIncludeAllOther,      destination.MetadataIncludeAllOther);
            SaveElement(document, DestinationMetadataIncludeCameraData,    destination.MetadataIncludeCameraData);
            SaveElement(document, DestinationMetadataIncludeCopyright,     destination.MetadataIncludeCopyright);
            SaveElement(document, DestinationMetadataIncludeGPS,           destination.MetadataIncludeGPS);
            SaveElement(document, DestinationMetadataIncludeRating,        destination.MetadataIncludeRating);

            try
            {
                // Creates the recipe folder if needed, so the first save into a new folder works.
                Directory.CreateDirectory(Path.GetDirectoryName(destination.Filename));

                using (var ms = new MemoryStream())
                {
                    // The document is saved to memory first, so the target file is only handed
                    // over as a complete stream.
                    document.Save(ms);
                    ms.Flush();
                    // The position is rewound because Save leaves the stream at its end; without
                    // this the helper would read nothing.
                    ms.Position = 0;
                    FileHelpers.CreateOrReplaceFileAtomically(ms, destination.Filename);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller gets no signal that the file
                // was not written.
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.Serialize, ex, "Failed to save destination: " + (destination.SafeGetChild(m => m.Filename) ?? "null"));
            }
        }

        /// <summary>
        /// Saves the element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="value">The value.</param>
        /// <param name="otherDirection">The other direction.</param>
        /// <param name="otherValue">The other value.</param>
        /// <param name="unit">The unit.</param>
        private static void SaveElement(XmlDocument document, string key, string direction, float value, string otherDirection, float otherValue, int unit)
        {
            // Gives "height:600;width:800;unit:0" for the bounding box. The invariant culture
            // keeps decimal points as dots, as the loader expects.
            var elementValue = string.Format("{0}:{1};{2}:{3};unit:{4}", direction, Convert.ToString(value, CultureInfo.InvariantCulture), otherDirection, Convert.ToString(otherValue, CultureInfo.InvariantCulture), Convert.ToString(unit, CultureInfo.InvariantCulture));

            SaveElement(document, key, elementValue);
        }

        /// <summary>
        /// Saves an element as an array
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="values">The values.</param>
        private static void SaveElement(XmlDocument document, string key, string[] values)
        {
            // The values are read as name and value pairs, each pair written as "name:value;".
            var valueString                                             = "";
            for (int i = 0; i < values.Length;i+=2)
            {
                var current                                             = string.Format("{0}:{1};", values[i], values[i+1]);
                valueString+=current;
            }
            SaveElement(document, key, valueString);
        }

        /// <summary>
        /// Saves the element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        private static void SaveElement(XmlDocument document, string key, string direction, double value, int unit)
        {
            // Gives "length:1280;unit:0"; this format is shared by the width, height, edge and
            // fixed scale keys.
            var elementValue =  string.Format("{0}:{1};unit:{2}", direction, Convert.ToString(value, CultureInfo.InvariantCulture), Convert.ToString(unit, CultureInfo.InvariantCulture));
                                          
            SaveElement(document, key, elementValue);
        }

        /// <summary>
        /// Saves the element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private static void SaveElement(XmlDocument document, string key, bool value)
        {
            // Stores "1" or "0"; the loader treats every value except "0" as true.
            SaveElement(document, key, value ? "1" : "0");
        }

        /// <summary>
        /// Saves the element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.s</param>
        private static void SaveElement(XmlDocument document, string key, int value)
        {
            // Invariant formatting keeps the text parseable by int.Parse with the invariant
            // culture on load.
            SaveElement(document, key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Saves the element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static void SaveElement(XmlDocument document, string key, double value)
        {
            // Invariant formatting keeps a dot as the decimal separator, so 0.5 is written as
            // "0.5".
            SaveElement(document, key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Saves the element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static void SaveElement(XmlDocument document, string key, string value)
        {
            // Every other SaveElement overload ends here. An existing key has its "V" value
            // replaced, so repeated saves never duplicate elements.
            XmlNode node = GetRecipeElement(document, key);
            if (node != null && node.Attributes != null)
            {
                node.Attributes["V"].Value = value;
                return;
            }

            // A key not yet in the document, for example one added after the file was first
            // written, is appended as a new element.
            AddNewElement(document, key, value);
        }

        /// <summary>
        /// Adds the new element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static void AddNewElement(XmlDocument document, string key, string value)
        {
            // The new "E" element is attached to the first "OR" element. If the document has none,
            // the element stays unattached and the value does not reach the saved file.
            var newElement = document.CreateElement("E");
            SetElementAttributes(document, newElement, key, value);

            var parent = document.SelectSingleNode("//OR");
            if (parent != null)
            {
                parent.AppendChild(newElement);
            }
        }

        /// <summary>
        /// Sets the element attributes.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="xmlElement">The XML element.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static void SetElementAttributes(XmlDocument document, XmlElement xmlElement, string key, string value)
        {
            // "K" is added before "V". The same pair is used for the root element, where "V" holds
            // the recipe version.
            var name = document.CreateAttribute("K");
            name.Value = key;
            xmlElement.Attributes.Append(name);

            var nameValue = document.CreateAttribute("V");
            nameValue.Value = value;
            xmlElement.Attributes.Append(nameValue);
        }

        /// <summary>
        /// Gets the output recipe element.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The element
        /// </returns>
        private static XmlNode GetRecipeElement(XmlDocument document, string key)
        {
            // Uses the same XPath as GetAttributeNode but returns the element itself, so its "V"
            // can be overwritten.
            return document.SelectSingleNode("//OR/E[@K='" + key + "']");
        }
        #region 1.1 switch functions
        /// <summary>
        /// Converts to scale save to some more meaningfull type
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value</returns>
        private static DestinationScaleType ConvertToScaleType(string value)
        {
            // Codes 0 to 6 match the numbers written by ConvertScaleType. Any other text,
            // including null for a missing key, gives None.
            switch (value)
            {
                case "0": return DestinationScaleType.Fixed;
                case "1": return DestinationScaleType.ToWidth;
                case "2": return DestinationScaleType.ToHeight;
                case "3": return DestinationScaleType.ToSize;
                case "4": return DestinationScaleType.WidthByHeight;
                case "5": return DestinationScaleType.LongEdge;
                case "6": return DestinationScaleType.ShortEdge;
                default:
                    return DestinationScaleType.None;
            }
        }

        /// <summary>
        /// Converts the recipe scale type from Autonomy type.
        /// </summary>
        /// <param name="destinationScaleType">The write value.</param>
        /// <returns>The converted value</returns>
        private static int ConvertScaleType(DestinationScaleType destinationScaleType)
        {
            // None and any unlisted value are written as 0, which reads back as Fixed, so None
            // does not survive a save and reload.
            switch (destinationScaleType)
            {
                case DestinationScaleType.Fixed:
                    return 0;
                case DestinationScaleType.ToHeight:
                    return 2;
                case DestinationScaleType.ToSize:
                    return 3;
                case DestinationScaleType.ToWidth:
                    return 1;
                case DestinationScaleType.WidthByHeight:
                    return 4;
                case DestinationScaleType.LongEdge:
                    return 5;
                case DestinationScaleType.ShortEdge:
                    return 6;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Converts value saved to resolution unit type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The converted value</returns>
        private static ImgCore.IC_ResolutionUnit ConvertToResolutionUnit(string value)
        {
            // A missing key or any code other than 2 or 3 gives inches.
            switch(value)
            {
                case "1" :
                    return ImgCore.IC_ResolutionUnit.ruInch;
                case "2" :
                    return ImgCore.IC_ResolutionUnit.ruMillimeter;
                case "3" :
                    return ImgCore.IC_ResolutionUnit.ruCentimeter;
                default:
                    return ImgCore.IC_ResolutionUnit.ruInch;
            }
        }

        /// <summary>
        /// Converts the recipe resolution unit from Autonomy type.
        /// </summary>
        /// <param name="iC_ResolutionUnit">The write value.</param>
        /// <returns>The converted value</returns>
        private static int ConvertResolutionUnit( ImgCore.IC_ResolutionUnit iC_ResolutionUnit)
        {
            // An unlisted unit is written as 0, which ConvertToResolutionUnit reads back as
            // inches.
            switch(iC_ResolutionUnit)
            {
                case ImgCore.IC_ResolutionUnit.ruInch :
                    return 1;
                case ImgCore.IC_ResolutionUnit.ruMillimeter :
                    return 2;
                case ImgCore.IC_ResolutionUnit.ruCentimeter :
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Converts to scale unit type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>the converted value</returns>
        private static ScaleUnitType ConvertToScaleUnit(string value)
        {
            // Codes 0 to 3 are the inverse of ConvertScaleUnit; null or unknown text falls back to
            // pixels.
            switch (value)
            {
                case "0" :
                    return ScaleUnitType.Pixels;
                case "1" :
                    return ScaleUnitType.Inch;
                case "2" :
                    return ScaleUnitType.Millimeter;
                case "3" :
                    return ScaleUnitType.Centimeter;
                default:
                    return ScaleUnitType.Pixels;
            }
        }

        /// <summary>
        /// Converts the scale unit type.
        /// </summary>
        /// <param name="scaleUnitType">Type of the scale unit.</param>
        /// <returns>The converted value</returns>
        private static int ConvertScaleUnit(ScaleUnitType scaleUnitType)
        {
            // An unlisted unit is written as 0, the pixel code, so it reads back as pixels.
            switch(scaleUnitType)
            {
                case ScaleUnitType.Pixels :
                    return 0;
                case ScaleUnitType.Inch :
                    return 1;
                case ScaleUnitType.Millimeter :
                    return 2;
                case ScaleUnitType.Centimeter :
                    return 3;
                default:
                    return 0;
            }
        }
        #endregion
        #endregion
    }
}
