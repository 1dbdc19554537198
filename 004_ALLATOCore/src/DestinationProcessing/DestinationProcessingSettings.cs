/*
 * Keeps one output recipe's settings in an McRecipe under numeric ids. Each recipe-backed property
 * calls Get or Set with its own member name, which becomes a RecipeValue number. The value is read
 * or written in the type the recipe keeps, and a per-property default is returned when nothing is
 * stored. Set writes only when the value is absent or different, then raises PropertyChanged. The
 * name, file, two flags, the display forms of the file name, subfolder and watermark text, and the
 * watermark image live in fields. Several getters return fixed values while the capabilities lack
 * a feature.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Media.Imaging;
using ImgCore;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using I18N = ALLATO.Core.Resources.I18N;

namespace ALLATO.Core.DestinationProcessing
{
	/// <summary>
	/// An output recipe: its settings live in the model engine's <see cref="McRecipe"/> (what the
	/// recipe file holds, read and written by <see cref="McRecipePersistency"/>); its name and file
	/// come from the file it was loaded from, and the loaded watermark image is kept beside it.
	/// Written for the recipe classes that construct it (DestinationSerializer, ScaleCalc, the video
	/// colour profile export), after the older field-based copy in 008.
	/// </summary>
	public class DestinationProcessingSettings : IDestinationProcessingSettings
	{
		/// <summary>
		/// Raised with this name when every property may have changed.
		/// </summary>
		public const string DestinationAllProperty = "DestinationAll";

		/// <summary>
		/// Never null: a null recipe given to the constructor is replaced by a new one.
		/// </summary>
		private readonly McRecipe m_recipe;
		/// <summary>
		/// May be null; Has(Feature) then asks the static Caps instead.
		/// </summary>
		private readonly ICapabilities m_capabilities;
		private string m_name = string.Empty;
		private string m_filename;
		private bool m_defaultValues;
		private bool m_updateDisabled;
		/// <summary>
		/// Stored as an object, but WatermarkImageSize and GetImageWatermarkBitmap treat it as a
		/// BitmapSource, and the latter casts to that type.
		/// </summary>
		private object m_watermarkImageReference;
		/// <summary>
		/// These display forms start as the recipe's serialized values, then change only through
		/// their own setters, never the recipe.
		/// </summary>
		private string m_destinationFilename;
		private string m_destinationSubFolder;
		private string m_watermarkText;

		public DestinationProcessingSettings(McRecipe argRecipe, ICapabilities argCapabilities)
		{
			// The display fields below are read from the recipe, so the recipe must be set first.
			m_recipe = argRecipe ?? new McRecipe();
			m_capabilities = argCapabilities;
			m_destinationFilename = DestinationFilenameSerialized;
			m_destinationSubFolder = DestinationSubFolderSerialized;
			m_watermarkText = WatermarkTextSerialized;
		}

		/// <summary>
		/// A copy of another recipe: its settings, name, file and loaded watermark.
		/// </summary>
		public DestinationProcessingSettings(IDestinationProcessingSettings argSource, ICapabilities argCapabilities)
			: this(argSource.McRecipeCopy, argCapabilities)
		{
			// These assignments replace what the chained constructor read from the copied recipe;
			// the capabilities are the argument's, not the source's.
			m_name = argSource.Name;
			m_filename = argSource.Filename;
			m_defaultValues = argSource.DefaultValues;
			m_updateDisabled = argSource.UpdateDisabled;
			m_destinationFilename = argSource.DestinationFilename;
			m_destinationSubFolder = argSource.DestinationSubFolder;
			m_watermarkText = argSource.WatermarkText;
			// The image object is taken as the source returns it; no file is loaded here.
			m_watermarkImageReference = argSource.WatermarkImageReference;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string argPropertyName)
		{
			// With no subscribers nothing happens.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
		}

		/// <summary>
		/// The recipe's values by id: each setting of this class under its own number.
		/// </summary>
		private enum RecipeValue
		{
			/// <summary>
			/// Each member's number is the key passed to the recipe, counted from SortIndex = 1, so
			/// inserting or reordering members shifts the key of every later one. Each member name
			/// must match the property name that Get or Set receives.
			/// </summary>
			SortIndex = 1, Folder, FileType, TiffBits, TiffCompression, TileDimension, SkipThumbnail, JpegQuality,
			JpegFileSizeTargetInBytes, IncludeAdjustments, Resolution, ResolutionUnit, ShowAllProfiles, ColorProfilePath,
			AutoOpenProgramName, AutoOpenProgramPath, ScaleType, ScaleFixed, ScaleLongEdge, ScaleShortEdge,
			ScaleWidthByHeight, NeverUpscale, ScaleWidth, ScaleHeight, ScaleSize, ScaleUnit, DestinationFilename,
			DestinationSubFolder, DestinationSubName, DestinationRootFolder, DestinationCustomRootFolder,
			FileOverwriteAction, CropExportMethod, SharpeningOutputAmount, SharpeningOutputRadius,
			SharpeningOutputThreshold, SharpeningOutputViewingDistance, SharpeningOutputViewingDistanceUnit,
			SharpeningOutputControl, MetadataIncludeRating, MetadataIncludeCopyright, MetadataIncludeGPS,
			MetadataIncludeCameraData, MetadataIncludeKeywords, MetadataSelectedLibrariesWhitelist,
			MetadataIncludeAllOther, IncludeAnnotations, IncludeOverlay, IncludeGuides, IncludeMasksAsAlphaChannels,
			IncludeContentCredentials, ContentCredentialsIncludeAuthor, ContentCredentialsAuthorName,
			ContentCredentialsIncludeEditsAndActivity, WatermarkType, WatermarkText, WatermarkTextFontName,
			WatermarkTextFontSize, WatermarkHTextPlacement, WatermarkVTextPlacement, WatermarkTextScale,
			WatermarkTextOpacity, WatermarkTextColor, WatermarkTextRelativeSize, WatermarkImagePath,
			WatermarkHImagePlacement, WatermarkVImagePlacement, WatermarkImageScale, WatermarkImageOpacity
		}

		/// <summary>
		/// Looks a name up in RecipeValue, for example "SortIndex" gives 1 and "FileType" gives 3;
		/// a name with no member makes Enum.Parse throw.
		/// </summary>
		private static int Id(string argName) => (int)(RecipeValue)Enum.Parse(typeof(RecipeValue), argName);

		/// <summary>
		/// True only when the recipe holds an explicit value for that id, regardless of its type.
		/// </summary>
		private bool Has(string argName) => m_recipe.GetSetKeys().Contains(Id(argName));

		/// <summary>
		/// Reads a value as the recipe keeps it: enums as numbers, doubles as invariant text.
		/// </summary>
		private T Get<T>(T argDefault, [CallerMemberName] string argName = null)
		{
			// The type checks below are made against T, so Get(0) takes the int branch and
			// Get(300.0f) the float branch.
			var id = Id(argName);
			object value = null;
			// Only the branch for T is tried. If its TryGet fails, or T is a type not listed,
			// value stays null and the default is returned.
			if (typeof(T) == typeof(bool) && m_recipe.TryGetBool(id, out var b))
				value = b;
			else if ((typeof(T) == typeof(int) || typeof(T).IsEnum) && m_recipe.TryGetInt(id, out var i))
				value = typeof(T).IsEnum ? Enum.ToObject(typeof(T), i) : i;
			else if (typeof(T) == typeof(float) && m_recipe.TryGetFloat(id, out var f))
				value = f;
			else if (typeof(T) == typeof(double) && m_recipe.TryGetString(id, out var d))
				value = double.Parse(d, System.Globalization.CultureInfo.InvariantCulture);
			else if (typeof(T) == typeof(string) && m_recipe.TryGetString(id, out var s))
				value = s;
			else if (typeof(T) == typeof(SizeF) && m_recipe.TryGetDrawingSizeF(id, out var size))
				value = size;

			// For an enum, Enum.ToObject has already produced a boxed T, so the cast succeeds even
			// for a stored number with no named member.
			return value == null ? argDefault : (T)value;
		}

		private void Set<T>(T argValue, [CallerMemberName] string argName = null)
		{
			// A stored, equal value returns without writing or raising. An absent value is written
			// even when it equals the default, which makes Has true from then on.
			if (Has(argName) && EqualityComparer<T>.Default.Equals(Get(argValue, argName), argValue))
				return;

			// The switch matches on the runtime type of the value, not on T.
			var id = Id(argName);
			switch (argValue)
			{
				case bool b:
					m_recipe.SetBool(id, b);
					break;
				case Enum e:
					m_recipe.SetInt(id, Convert.ToInt32(e));
					break;
				case int i:
					m_recipe.SetInt(id, i);
					break;
				case float f:
					m_recipe.SetFloat(id, f);
					break;
				case double d:
					// The "R" round-trip format lets the next Get parse back the same double, so
					// setting an unchanged value is seen as equal and skipped.
					m_recipe.SetString(id, d.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
					break;
				case SizeF size:
					m_recipe.SetDrawingSizeF(id, size);
					break;
				default:
					// Strings land here; a null string is stored as empty, so it reads back as "".
					m_recipe.SetString(id, argValue as string ?? string.Empty);
					break;
			}

			// The event carries the name passed in, so the serialized setters raise
			// DestinationFilename or DestinationSubFolder, not their own names.
			OnPropertyChanged(argName);
		}

		private bool Has(Feature argFeature) => m_capabilities?.HasFeature(argFeature) ?? Caps.Has(argFeature);

		public McRecipe McRecipeCopy => m_recipe.DeepCopy();

		#region Recipe, name and file

		/// <summary>
		/// Reads 0 until a value is stored.
		/// </summary>
		public int SortIndex { get => Get(0); set => Set(value); }

		public string Name
		{
			get => m_name;
			// Name and the other field-backed setters below raise the event on every assignment,
			// even when the value is unchanged.
			set { m_name = value; OnPropertyChanged(nameof(Name)); }
		}

		public string Folder { get => Get(string.Empty); set => Set(value); }

		public string Filename
		{
			get => m_filename;
			set { m_filename = value; OnPropertyChanged(nameof(Filename)); }
		}

		public bool UpdateDisabled
		{
			get => m_updateDisabled;
			set { m_updateDisabled = value; OnPropertyChanged(nameof(UpdateDisabled)); }
		}

		public bool DefaultValues
		{
			get => m_defaultValues;
			set { m_defaultValues = value; OnPropertyChanged(nameof(DefaultValues)); }
		}

		#endregion

		#region File type, compression, resolution

		public FileFormat FileType
		{
			get => Get(FileFormat.Tif);
			set
			{
				// The bit depth below is adjusted even when Set skipped an unchanged type; other
				// descriptor depths leave TiffBits as it was.
				Set(value);
				// The descriptor's only bit depth wins, so a JPEG is 8 bits and a DNG 16.
				switch (DeveloperFileTypeDescriptor.GetDescriptor(value).SupportedBitsPerPixel)
				{
					case DeveloperFileTypeDescriptor.BitsPerPixel.BPP8:
						TiffBits = 8;
						break;
					case DeveloperFileTypeDescriptor.BitsPerPixel.BPP16:
						TiffBits = 16;
						break;
				}
			}
		}

		/// <summary>
		/// Returns the same value as FileType.
		/// </summary>
		public FileFormat DeveloperFileType => FileType;

		public string FileTypeString => DeveloperFileTypeDescriptor.GetDescriptor(FileType).FileTypeString;

		/// <summary>
		/// The descriptor receives this object to build its description.
		/// </summary>
		public string FileOutputDescription => DeveloperFileTypeDescriptor.GetDescriptor(FileType).GetFileOutputDescription(this);

		public int TiffBits { get => Get(8); set => Set(value); }

		public TiffCompressionMethod TiffCompression { get => Get(TiffCompressionMethod.LZW); set => Set(value); }

		/// <summary>
		/// Reads -1 until a value is stored.
		/// </summary>
		public int TileDimension { get => Get(-1); set => Set(value); }

		public bool SkipThumbnail { get => Get(false); set => Set(value); }

		public int JpegQuality { get => Get(100); set => Set(value); }

		public int JpegFileSizeTargetInBytes { get => Get(0); set => Set(value); }

		public ExportOriginalAdjustments IncludeAdjustments { get => Get(default(ExportOriginalAdjustments)); set => Set(value); }

		public double Resolution { get => Get(300.0); set => Set(value); }

		public ResolutionUnit ResolutionUnit { get => Get(ResolutionUnit.DotsPerInch); set => Set(value); }

		public string GetCompressionString()
		{
			switch (TiffCompression)
			{
				case TiffCompressionMethod.LZW:
					return "LZW";
				case TiffCompressionMethod.Zip:
					return "Zip";
			}

			// Any compression other than LZW or Zip gives an empty string.
			return string.Empty;
		}

		/// <summary>
		/// The resolution in pixels per inch; the original resolution counts as 300 per inch.
		/// </summary>
		public double GetResolutionInInches()
		{
			// For example, 118 dots per centimetre gives 118 × 2.54 = 299.72 per inch; ORIGINAL
			// ignores Resolution.
			switch (ResolutionUnit)
			{
				case ResolutionUnit.DotsPerCentimeter:
					return Resolution * 2.54;
				case ResolutionUnit.DotsPerMillimeter:
					return Resolution * 25.4;
				case ResolutionUnit.ORIGINAL:
					return 300.0;
				default:
					return Resolution;
			}
		}

		#endregion

		#region Colour profile, auto open

		public bool ShowAllProfiles { get => Get(true); set => Set(value); }

		public string ColorProfilePath
		{
			get => Get(string.Empty);
			set
			{
				// The name is raised as well because ColorProfileName is derived from the path,
				// and it is raised even when Set skipped an unchanged path.
				Set(value);
				OnPropertyChanged(nameof(ColorProfileName));
			}
		}

		/// <summary>
		/// For example "profiles/Display.icc" gives "Display"; a null path gives an empty name.
		/// </summary>
		public string ColorProfileName => Path.GetFileNameWithoutExtension(ColorProfilePath ?? string.Empty);

		/// <summary>
		/// Tells the listeners that the profile may have changed after the library was (re)loaded.
		/// The library holds no profile list by path, so the recipe's path stays as stored.
		/// </summary>
		public void RefreshColorProfilePath(IColorProfileLibrary argLibrary)
		{
			OnPropertyChanged(nameof(ColorProfilePath));
			OnPropertyChanged(nameof(ColorProfileName));
		}

		/// <summary>
		/// Read-only here; SetAutoOpenProgram is the only writer of both values.
		/// </summary>
		public string AutoOpenProgramName => Get(string.Empty);

		public string AutoOpenProgramPath => Get(string.Empty);

		public void SetAutoOpenProgram(string argName, string argPath)
		{
			// These writes bypass Set, so no equality check is made, and only the path's change
			// event is raised.
			m_recipe.SetString(Id(nameof(AutoOpenProgramName)), argName ?? string.Empty);
			m_recipe.SetString(Id(nameof(AutoOpenProgramPath)), argPath ?? string.Empty);
			OnPropertyChanged(nameof(AutoOpenProgramPath));
		}

		#endregion

		#region Scale

		public ScalingMethod ScaleType { get => Get(ScalingMethod.Percent); set => Set(value); }

		public double ScaleFixed { get => Get(100.0); set => Set(value); }

		public double ScaleLongEdge { get => Get(5.0); set => Set(value); }

		public double ScaleShortEdge { get => Get(5.0); set => Set(value); }

		public SizeF ScaleWidthByHeight { get => Get(new SizeF(5f, 4f)); set => Set(value); }

		public bool NeverUpscale { get => Get(false); set => Set(value); }

		public double ScaleWidth { get => Get(5.0); set => Set(value); }

		public double ScaleHeight { get => Get(5.0); set => Set(value); }

		public SizeF ScaleSize { get => Get(new SizeF(5f, 4f)); set => Set(value); }

		/// <summary>
		/// Changing the unit converts every stored size from the old unit to the new one (at the
		/// recipe's resolution), each at least 1; the percentage is not converted.
		/// </summary>
		public ScalingUnit ScaleUnit
		{
			get => Get(ScalingUnit.Inches);
			set
			{
				// The old unit must be read before Set(value) replaces it.
				var oldUnit = ScaleUnit;
				// An unchanged unit that was never stored still goes through the conversion.
				// Values stay the same, but any below 1 are raised to 1, and all are stored.
				if (oldUnit == value && Has(nameof(ScaleUnit)))
					return;

				// For example, 100 px at 300 per inch converts to 0.33 in, then Max raises it to
				// 1; 5 in to mm gives 127.
				double Convert(double argValue) => Math.Max(1, CalculateNewScalingUnit(oldUnit, value, argValue));

				// Every value is converted from the old state before any setter runs, so no write
				// can affect a later read.
				var width = Convert(ScaleWidth);
				var height = Convert(ScaleHeight);
				var size = new SizeF((float)Convert(ScaleSize.Width), (float)Convert(ScaleSize.Height));
				var longEdge = Convert(ScaleLongEdge);
				var shortEdge = Convert(ScaleShortEdge);
				var widthByHeight = new SizeF((float)Convert(ScaleWidthByHeight.Width), (float)Convert(ScaleWidthByHeight.Height));

				// The unit is written before the sizes.
				Set(value);
				ScaleWidth = width;
				ScaleHeight = height;
				ScaleSize = size;
				ScaleLongEdge = longEdge;
				ScaleShortEdge = shortEdge;
				ScaleWidthByHeight = widthByHeight;
			}
		}

		/// <summary>
		/// Friendly name of a scale unit.
		/// </summary>
		public static string ScaleUnitToString(ScalingUnit argScalingUnit)
		{
			switch (argScalingUnit)
			{
				case ScalingUnit.Centimeters:
					return "cm";
				case ScalingUnit.Inches:
					return "in";
				case ScalingUnit.Millimeters:
					return "mm";
				case ScalingUnit.Pixels:
					return "px";
			}

			// Units without a short name give an empty string.
			return string.Empty;
		}

		/// <summary>
		/// Converts a length from one unit to another; pixels go through the recipe's resolution.
		/// </summary>
		public double CalculateNewScalingUnit(ScalingUnit argOldType, ScalingUnit argNewType, double argVal)
		{
			// Same units return the value untouched, with no resolution lookup.
			if (argOldType == argNewType)
				return argVal;

			// Every conversion goes through inches, and pixels use the resolution per inch. For
			// example, 10 cm is 3.937 in, which gives 1181.1 px at 300 per inch; ORIGINAL counts
			// as 300.
			var pixelsPerInch = GetResolutionInInches();
			double inches;
			switch (argOldType)
			{
				case ScalingUnit.Pixels:
					inches = argVal / pixelsPerInch;
					break;
				case ScalingUnit.Millimeters:
					inches = argVal / 25.4;
					break;
				case ScalingUnit.Centimeters:
					inches = argVal / 2.54;
					break;
				case ScalingUnit.Inches:
					inches = argVal;
					break;
				default:
					throw new Exception("Unknown unit type");
			}

			switch (argNewType)
			{
				case ScalingUnit.Pixels:
					return inches * pixelsPerInch;
				case ScalingUnit.Millimeters:
					return inches * 25.4;
				case ScalingUnit.Centimeters:
					return inches * 2.54;
				case ScalingUnit.Inches:
					return inches;
				default:
					throw new Exception("Unknown unit type");
			}
		}

		#endregion

		#region Location

		/// <summary>
		/// The file name tokens as the recipe file stores them.
		/// </summary>
		public string DestinationFilenameSerialized { get => Get(string.Empty, nameof(DestinationFilename)); set => Set(value, nameof(DestinationFilename)); }

		/// <summary>
		/// The subfolder as the recipe file stores it, under the same id as DestinationSubFolder;
		/// writing here leaves the display field unchanged.
		/// </summary>
		public string DestinationSubFolderSerialized { get => Get(string.Empty, nameof(DestinationSubFolder)); set => Set(value, nameof(DestinationSubFolder)); }

		/// <summary>
		/// The file name tokens as the user sees them (their names); the loader sets them from the
		/// serialized form.
		/// </summary>
		public string DestinationFilename
		{
			get => m_destinationFilename;
			set { m_destinationFilename = value; OnPropertyChanged(nameof(DestinationFilename)); }
		}

		/// <summary>
		/// While the licence lacks the advanced recipe feature, the location reads as the output folder
		/// with no subfolder or sub name, and the rating, copyright, GPS, camera data and other metadata
		/// flags read as on; the stored values stay.
		/// </summary>
		public string DestinationSubFolder
		{
			// The setter is not gated, so a value set without the feature is kept and appears once
			// the feature is present.
			get => Has(Feature.AdvancedRecipe) ? m_destinationSubFolder : string.Empty;
			set { m_destinationSubFolder = value; OnPropertyChanged(nameof(DestinationSubFolder)); }
		}

		public string DestinationSubName { get => Has(Feature.AdvancedRecipe) ? Get(string.Empty) : string.Empty; set => Set(value); }

		/// <summary>
		/// The root folder, sub name and custom root are stored even without the feature; only
		/// their reads are overridden.
		/// </summary>
		public DestinationRootFolder DestinationRootFolder { get => Has(Feature.AdvancedRecipe) ? Get(DestinationRootFolder.OutputFolder) : DestinationRootFolder.OutputFolder; set => Set(value); }

		public string DestinationCustomRootFolder { get => Has(Feature.AdvancedRecipe) ? Get(string.Empty) : string.Empty; set => Set(value); }

		public ProcessedFileOverwriteAction FileOverwriteAction { get => Get(default(ProcessedFileOverwriteAction)); set => Set(value); }

		public void ResetLocationSettings()
		{
			// Both subfolder forms are cleared, because the serialized and display values are held
			// separately. DestinationFilename is left as it is.
			DestinationRootFolder = DestinationRootFolder.OutputFolder;
			DestinationCustomRootFolder = string.Empty;
			DestinationSubFolderSerialized = string.Empty;
			DestinationSubFolder = string.Empty;
			DestinationSubName = string.Empty;
		}

		#endregion

		#region Adjustments

		public CropExportMethod CropExportMethod { get => Get(CropExportMethod.WholeImage); set => Set(value); }

		public float SharpeningOutputAmount { get => Get(0f); set => Set(value); }

		public float SharpeningOutputRadius { get => Get(0f); set => Set(value); }

		public float SharpeningOutputThreshold { get => Get(0f); set => Set(value); }

		public float SharpeningOutputViewingDistance { get => Get(0f); set => Set(value); }

		public SharpeningOutputViewingDistanceUnit SharpeningOutputViewingDistanceUnit { get => Get(SharpeningOutputViewingDistanceUnit.CM); set => Set(value); }

		/// <summary>
		/// When this is DISABLE_ALL_SHARPENING, PrepareFileDestination also turns on
		/// DisableSharpening.
		/// </summary>
		public SharpeningOutputControl SharpeningOutputControl { get => Get(SharpeningOutputControl.USE_ORIGINAL_SHARPENING); set => Set(value); }

		#endregion

		#region Metadata

		public bool MetadataIncludeRating { get => !Has(Feature.AdvancedRecipe) || Get(false); set => Set(value); }

		public bool MetadataIncludeCopyright { get => !Has(Feature.AdvancedRecipe) || Get(true); set => Set(value); }

		public bool MetadataIncludeGPS { get => !Has(Feature.AdvancedRecipe) || Get(true); set => Set(value); }

		public bool MetadataIncludeCameraData { get => !Has(Feature.AdvancedRecipe) || Get(true); set => Set(value); }

		/// <summary>
		/// Keywords are not gated by the feature.
		/// </summary>
		public MetadataIncludeKeywordsMode MetadataIncludeKeywords { get => Get(MetadataIncludeKeywordsMode.All); set => Set(value); }

		/// <summary>
		/// Stored in the recipe as one line per library: its id, a tab and its name.
		/// </summary>
		public IReadOnlyList<MetadataKeywordLibraryEntry> MetadataSelectedLibrariesWhitelist
		{
			// For example "a1\tTravel\nb2" reads as (a1, Travel) and (b2, ""). The split stops at
			// the first tab, so tabs after it stay in the name, and empty lines are dropped. Ids
			// and names must not contain a newline, and ids must not contain a tab, or they will
			// not read back as written.
			get => Get(string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(argLine => argLine.Split(new[] { '\t' }, 2))
				.Select(argParts => new MetadataKeywordLibraryEntry(argParts[0], argParts.Length > 1 ? argParts[1] : string.Empty))
				.ToList();
			// A null list is stored as an empty string, which reads back as an empty list.
			set => Set(string.Join("\n", (value ?? Array.Empty<MetadataKeywordLibraryEntry>()).Select(argEntry => argEntry.Id + "\t" + argEntry.Name)));
		}

		public bool MetadataIncludeAllOther { get => !Has(Feature.AdvancedRecipe) || Get(true); set => Set(value); }

		public bool IncludeAnnotations { get => Get(false); set => Set(value); }

		public bool IncludeOverlay { get => Get(false); set => Set(value); }

		public bool IncludeGuides { get => Get(false); set => Set(value); }

		public bool IncludeMasksAsAlphaChannels { get => Get(false); set => Set(value); }

		#endregion

		#region Content credentials

		public bool IncludeContentCredentials { get => Get(false); set => Set(value); }

		public bool ContentCredentialsIncludeAuthor { get => Get(false); set => Set(value); }

		public string ContentCredentialsAuthorName { get => Get(string.Empty); set => Set(value); }

		public bool ContentCredentialsIncludeEditsAndActivity { get => Get(false); set => Set(value); }

		#endregion

		#region Watermark

		/// <summary>
		/// No watermark while the licence lacks the recipe watermark feature.
		/// </summary>
		public WatermarkType WatermarkType
		{
			// The setter stores the type even without the feature; LoadWatermark reads that stored
			// type directly.
			get => Has(Feature.RecipeWatermark) ? Get(WatermarkType.None) : WatermarkType.None;
			set => Set(value);
		}

		/// <summary>
		/// Derived from the held image's GetHashCode; it is 0 when no image is held.
		/// </summary>
		public int WatermarkID => m_watermarkImageReference?.GetHashCode() ?? 0;

		/// <summary>
		/// Both visibility flags follow the gated WatermarkType, so they are false without the
		/// feature.
		/// </summary>
		public bool WatermarkVisible => WatermarkType != WatermarkType.None;

		public bool TextWatermarkVisible => WatermarkType == WatermarkType.Text;

		/// <summary>
		/// Size.Empty when nothing is held, or when the object is not a BitmapSource.
		/// </summary>
		public Size WatermarkImageSize => m_watermarkImageReference is BitmapSource image
			? new Size(image.PixelWidth, image.PixelHeight)
			: Size.Empty;

		public object WatermarkImageReference
		{
			get => m_watermarkImageReference;
			set { m_watermarkImageReference = value; OnPropertyChanged(nameof(WatermarkImageReference)); }
		}

		/// <summary>
		/// The watermark text tokens as the recipe file stores them.
		/// </summary>
		public string WatermarkTextSerialized { get => Get(string.Empty, nameof(WatermarkText)); set => Set(value, nameof(WatermarkText)); }

		public string WatermarkText
		{
			get => m_watermarkText;
			set { m_watermarkText = value; OnPropertyChanged(nameof(WatermarkText)); }
		}

		public Font WatermarkTextFont
		{
			// A new Font is built on each read. The name and size are looked up by literal names
			// because no property carries them; the defaults are the system font name and size
			// 300.
			get => new Font(Get(SystemFonts.DefaultFont.Name, "WatermarkTextFontName"), Get(300.0f, "WatermarkTextFontSize"));
			set
			{
				// The setter writes directly, without an equality check, and needs a non-null
				// font.
				m_recipe.SetString(Id("WatermarkTextFontName"), value.Name);
				m_recipe.SetFloat(Id("WatermarkTextFontSize"), value.Size);
				OnPropertyChanged(nameof(WatermarkTextFont));
			}
		}

		public float WatermarkHTextPlacement { get => Get(0.5f); set => Set(value); }

		public float WatermarkVTextPlacement { get => Get(0.5f); set => Set(value); }

		public float WatermarkTextScale { get => Get(1.0f); set => Set(value); }

		public float WatermarkTextOpacity { get => Get(0.5f); set => Set(value); }

		public Color WatermarkTextColor
		{
			// The colour is kept as its ARGB int, so it goes through the int path of Get and Set;
			// the default is white.
			get => Color.FromArgb(Get(Color.White.ToArgb()));
			set => Set(value.ToArgb());
		}

		public bool WatermarkTextRelativeSize { get => Get(false); set => Set(value); }

		public string WatermarkImagePath { get => Get(string.Empty); set => Set(value); }

		public float WatermarkHImagePlacement { get => Get(0.5f); set => Set(value); }

		public float WatermarkVImagePlacement { get => Get(0.5f); set => Set(value); }

		public float WatermarkImageScale { get => Get(1.0f); set => Set(value); }

		public float WatermarkImageOpacity { get => Get(0.5f); set => Set(value); }

		/// <summary>
		/// Loads an image watermark's file, converted to the given proofing profile; a missing file
		/// clears the path. Text watermarks are drawn when they are asked for.
		/// </summary>
		public void LoadWatermark(string argFullProofProfilePath)
		{
			// The stored type is read, not the gated property, so an image watermark loads even
			// without the feature. For any other type nothing changes, not even the held image.
			if (Get(WatermarkType.None, nameof(WatermarkType)) != WatermarkType.Image)
				return;

			try
			{
				// An empty or missing path is cleared in the recipe, which raises its change
				// event, and any image already held stays.
				if (!string.IsNullOrEmpty(WatermarkImagePath) && File.Exists(WatermarkImagePath))
					LoadWatermarkImage(argFullProofProfilePath);
				else
					WatermarkImagePath = string.Empty;
			}
			catch (Exception)
			{
				// A failed load is only logged; the path and the previously held image stay as
				// they were.
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Developer, "Could not load file as watermark: {0}", WatermarkImagePath);
			}
		}

		private void LoadWatermarkImage(string argFullProofProfilePath)
		{
			// Assigning through the property raises its change event.
			WatermarkImageReference = BitmapHelper.LoadImageAndConvertToColorSpace(WatermarkImagePath, argFullProofProfilePath, 0);
		}

		public ImageCoreBitmapHandle CreateTextWatermarkBitmap(string argText, float argScale, IEventLogger argEventLog)
		{
			// The resolution is passed per inch as a float; the result is null when the cache
			// entry has no bitmap.
			return TextWatermarkBitmapCache.GetBitmap(argText, WatermarkTextFont, WatermarkTextColor, WatermarkTextRelativeSize,
				(float)GetResolutionInInches(), argScale, argEventLog).Bitmap?.Handle;
		}

		public ImageCoreBitmapHandle GetImageWatermarkBitmap(float argScale, IEventLogger argEventLog)
		{
			if (m_watermarkImageReference == null)
				return null;

			// The held object is cast to BitmapSource.
			return ImageWatermarkBitmapCache.GetBitmap((BitmapSource)m_watermarkImageReference, argScale, argEventLog).ScaledImage?.Handle;
		}

		#endregion

		#region Summary, defaults, copies

		public string Summary
		{
			get
			{
				var summary = new StringBuilder();
				// The summary has one line for the output, a profile line for every type except
				// DNG, and an "open with" part that is not followed by a newline.
				summary.AppendFormat(I18N.RECIPE_SUMMARY_FORMAT, FileOutputDescription).AppendLine();
				if (FileType != FileFormat.Dng)
				{
					summary.AppendFormat(I18N.RECIPE_SUMMARY_PROFILE, Path.GetFileName(ColorProfilePath ?? string.Empty)).AppendLine();
				}

				summary.Append(I18N.RECIPE_SUMMARY_OPENWITH);
				summary.Append(string.IsNullOrEmpty(AutoOpenProgramName) ? I18N.NONE : AutoOpenProgramName);
				return summary.ToString();
			}
		}

		/// <summary>
		/// Back to a new recipe's settings; name, file, sort index, folder and location stay.
		/// </summary>
		public void ApplyDefaultSettings()
		{
			// These names share their ids with the serialized location values, so the stored file
			// name and subfolder are kept. Root folder, custom root and overwrite action are unset
			// along with everything else.
			var keep = new[] { nameof(SortIndex), nameof(Folder), nameof(DestinationFilename), nameof(DestinationSubFolder), nameof(DestinationSubName) }
				.Select(Id).ToList();
			// An unset id makes its getter return the coded default again. Name, file, flags and
			// the display fields are not touched.
			foreach (var id in m_recipe.GetSetKeys().Where(argId => !keep.Contains(argId)))
				m_recipe.UnSet(id);
			// The image is dropped directly, so no event names WatermarkImageReference; the single
			// DestinationAll event stands for all changes.
			m_watermarkImageReference = null;
			OnPropertyChanged(DestinationAllProperty);
		}

		public IDestinationProcessingSettings CreateDeepCopy(IColorProfileLibrary argColorProfileLibrary, string argWatermarkProfilePath)
		{
			// The copy gets this object's capabilities, and its recipe is built from McRecipeCopy.
			var copy = new DestinationProcessingSettings(this, m_capabilities);
			copy.RefreshColorProfilePath(argColorProfileLibrary);
			// For an image watermark this reloads the file with the given profile and replaces the
			// image taken over from this object.
			copy.LoadWatermark(argWatermarkProfilePath);
			return copy;
		}

		/// <summary>
		/// Fills a file destination for the renderer from a recipe and the size of the output before
		/// scaling.
		/// </summary>
		public static void PrepareFileDestination(IDestinationProcessingSettings argDestination, FileDestination argFileDestination, Size argOriginalSize)
		{
			// UseQuickProof is only ever set to true here, so a reused destination keeps an
			// earlier true.
			if (argDestination.FileType == FileFormat.JpgQp || argDestination.FileType == FileFormat.QuickProof)
				argFileDestination.UseQuickProof = true;

			argFileDestination.Bits = argDestination.TiffBits;
			// A type whose descriptor has no IcFileType is written as TIFF.
			argFileDestination.FileType = DeveloperFileTypeDescriptor.GetDescriptor(argDestination.FileType).IcFileType ?? IC_FileType.ftTIFF;
			argFileDestination.JpegQuality = argDestination.JpegQuality;
			argFileDestination.JpegFileSizeTargetInBytes = argDestination.JpegFileSizeTargetInBytes;
			argFileDestination.Resolution = argDestination.Resolution;
			argFileDestination.ResolutionUnit = argDestination.ResolutionUnit;
			argFileDestination.TiffCompression = argDestination.TiffCompression;
			argFileDestination.TileDimension = argDestination.TileDimension;
			argFileDestination.SkipThumbnail = argDestination.SkipThumbnail;
			argFileDestination.FileAction = argDestination.FileOverwriteAction;
			argFileDestination.CropExportMethod = argDestination.CropExportMethod;
			argFileDestination.IncludeAdjustments = argDestination.IncludeAdjustments;
			argFileDestination.SharpeningOutputControl = argDestination.SharpeningOutputControl;
			argFileDestination.SharpeningOutputAmount = argDestination.SharpeningOutputAmount;
			argFileDestination.SharpeningOutputRadius = argDestination.SharpeningOutputRadius;
			argFileDestination.SharpeningOutputThreshold = argDestination.SharpeningOutputThreshold;
			argFileDestination.SharpeningOutputViewingDistance = argDestination.SharpeningOutputViewingDistance;
			argFileDestination.SharpeningOutputViewingDistanceUnit = argDestination.SharpeningOutputViewingDistanceUnit;
			argFileDestination.DisableSharpening = argDestination.SharpeningOutputControl == SharpeningOutputControl.DISABLE_ALL_SHARPENING;

			// Reads go through the interface, so for this class the licence gating above applies
			// to these values.
			argFileDestination.IncludeRatingMetadata = argDestination.MetadataIncludeRating;
			argFileDestination.IncludeCopyrightMetadata = argDestination.MetadataIncludeCopyright;
			argFileDestination.IncludeOtherMetadata = argDestination.MetadataIncludeAllOther;
			argFileDestination.IncludeMasksAsAlphaChannels = argDestination.IncludeMasksAsAlphaChannels;
			argFileDestination.IncludeContentCredentials = argDestination.IncludeContentCredentials;
			argFileDestination.ContentCredentialsIncludeAuthor = argDestination.ContentCredentialsIncludeAuthor;
			argFileDestination.ContentCredentialsAuthorName = argDestination.ContentCredentialsAuthorName;
			argFileDestination.ContentCredentialsIncludeEditsAndActivity = argDestination.ContentCredentialsIncludeEditsAndActivity;
			argFileDestination.DestinationName = argDestination.Name;

			var scale = new ScaleCalc(argOriginalSize, argDestination).Scale;
			// The computed scale is clamped to the range from ScaleCalc.IC_MIN_SCALE to
			// ScaleCalc.IC_MAX_SCALE.
			argFileDestination.Scale = Math.Min(Math.Max(scale, ScaleCalc.IC_MIN_SCALE), ScaleCalc.IC_MAX_SCALE);

			// A null profile path becomes an empty override.
			argFileDestination.DestinationProfileOverride = argDestination.ColorProfilePath ?? string.Empty;
			argFileDestination.AutoOpenProgram = argDestination.AutoOpenProgramPath;
		}

		#endregion
	}
}
