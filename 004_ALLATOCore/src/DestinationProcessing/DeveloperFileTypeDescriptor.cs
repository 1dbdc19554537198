/*
 * A fixed table describing each output file format. For every format it gives the extension, the
 * display name, the image-core file type, which recipe settings apply, and a function that builds
 * a short summary from the current settings. Descriptors are created only through the two private
 * constructors into the static Descriptors array. A lazily built dictionary keyed by format serves
 * GetDescriptor, which falls back to the JPEG entry for any format not in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ModelCore = GARTARO.ModelCoreWrapper;
using ALLATO.Framework;
using ALLATO.Localization;
using ALLATO.Core.Resources;

namespace ALLATO.Core.DestinationProcessing
{
    using I18N = ALLATO.Core.Resources.I18N;

    public class DeveloperFileTypeDescriptor
    {
        /// <summary>
        /// Bit-depth support per format. In the table, PSD, PSB and TIFF use BPPOptional, and their
        /// summaries print TiffBits; the pass-through entry uses NA.
        /// </summary>
        public enum BitsPerPixel
        {
            BPP8,
            BPP16,
            BPPOptional,
            NA
        }

        public ModelCore.FileFormat DeveloperFileType { get; private set;  }
        public string FileTypeString { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// This is null only for the pass-through entry, which has no image-core file type.
        /// </summary>
        public ImgCore.IC_FileType? IcFileType { get; private set; }
        public bool SupportsSettingQuality { get; private set;  }
        public BitsPerPixel SupportedBitsPerPixel { get; private set; }
        public bool SupportsSettingCompression { get; private set; }
        public bool SupportsSettingScale { get; private set; }
        public bool SupportsSettingColorProfile { get; private set; }
        public bool SupportsSettingResolution { get; private set; }
        public bool SupportsPackAsEip { get; private set; }
        public bool SupportsIncludeAdjustments { get; private set; }

        /// <summary>
        /// Invokes the format's summary function with the current settings. The null-conditional
        /// call returns null if no function was supplied.
        /// </summary>
        public string GetFileOutputDescription(DestinationProcessingSettings processingSettings)
        {
            return mFileOutputDescription?.Invoke(processingSettings);
        }

        private readonly Func<DestinationProcessingSettings, string> mFileOutputDescription;

        /// <summary>
        /// A positive size target replaces the quality figure with the size-limit label. For
        /// example, a target of 0 with quality 90 yields "JPEG", the quality label, then 90.
        /// </summary>
        private static string GetJpgFormatString(DestinationProcessingSettings argSettings)
        {
            if (argSettings.JpegFileSizeTargetInBytes > 0)
                return "JPEG " + Localize.OUTPUT_FILE_SIZE_LIMIT_LABEL;

            return "JPEG " + I18N.RECIPE_SUMMARY_QUALITY + " " + argSettings.JpegQuality;
        }

        /// <summary>
        /// Constructor for formats that render an image. Packing and adjustment inclusion are
        /// always false for these.
        /// </summary>
        private DeveloperFileTypeDescriptor(ModelCore.FileFormat developerFileType, ImgCore.IC_FileType icFileType, string fileTypeString,
            Func<DestinationProcessingSettings, string> fileOutputDescription, string displayName, bool supportsSettingQuality, BitsPerPixel supportedBitsPerPixel,
            bool supportsSettingCompression, bool supportsSettingScale, bool supportsSettingColorProfile, bool supportsSettingResolution)
        {
            this.DeveloperFileType = developerFileType;
            this.IcFileType = icFileType;
            this.FileTypeString = fileTypeString;
            this.mFileOutputDescription = fileOutputDescription;
            this.DisplayName = displayName;
            this.SupportsSettingQuality = supportsSettingQuality;
            this.SupportedBitsPerPixel = supportedBitsPerPixel;
            this.SupportsSettingCompression = supportsSettingCompression;
            this.SupportsSettingScale = supportsSettingScale;
            this.SupportsSettingColorProfile = supportsSettingColorProfile;
            this.SupportsSettingResolution = supportsSettingResolution;

			//default false
			SupportsPackAsEip = false;
			SupportsIncludeAdjustments = false;
		}

		/// <summary>
		/// Constructor for the pass-through entry. It has no file type or extension, no adjustable
		/// settings and no bit depth, and its summary is just the display name. It is the only kind
		/// of entry with packing and adjustment inclusion enabled.
		/// </summary>
		private DeveloperFileTypeDescriptor(ModelCore.FileFormat argDeveloperFileType, string argDisplayName)
		{
			DeveloperFileType = argDeveloperFileType;
			IcFileType = null;
			FileTypeString = null;
			mFileOutputDescription = (x) => argDisplayName;
			DisplayName = argDisplayName;
			SupportsSettingQuality = false;
			SupportedBitsPerPixel = BitsPerPixel.NA;
			SupportsSettingCompression = false;
			SupportsSettingScale = false;
			SupportsSettingColorProfile = false;
			SupportsSettingResolution = false;
			SupportsPackAsEip = true;
			SupportsIncludeAdjustments = true;
		}


		/// <summary>
		/// Each format must appear only once, because building the lookup dictionary with
		/// ToDictionary throws on a duplicate key. JPEG and QuickProof share the jpg extension and
		/// file type but are separate formats. QuickProof does not allow setting quality or scale,
		/// yet its summary still prints JpegQuality.
		/// </summary>
		public static readonly DeveloperFileTypeDescriptor[] Descriptors =
        {
            new DeveloperFileTypeDescriptor(ModelCore.FileFormat.Dng, ImgCore.IC_FileType.ftDNG, "dng",
                x => "DNG", "DNG" , supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPP16, supportsSettingCompression: false, supportsSettingScale: false,
                supportsSettingColorProfile: false, supportsSettingResolution: false),
            new DeveloperFileTypeDescriptor(ModelCore.FileFormat.Jpg, ImgCore.IC_FileType.ftJPEG, "jpg",
                GetJpgFormatString, "JPEG", supportsSettingQuality: true, supportedBitsPerPixel: BitsPerPixel.BPP8,
                supportsSettingCompression: false, supportsSettingScale: true, supportsSettingColorProfile: true, supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(ModelCore.FileFormat.JpgQp, ImgCore.IC_FileType.ftJPEG, "jpg",
                x => "JPEG " + I18N.RECIPE_SUMMARY_QUALITY + " " + x.JpegQuality, "JPEG QuickProof ™",
                supportsSettingQuality: false, supportedBitsPerPixel: BitsPerPixel.BPP8,
                supportsSettingCompression: false, supportsSettingScale: false, supportsSettingColorProfile: true, supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(ModelCore.FileFormat.Png, ImgCore.IC_FileType.ftPNG , "png",
                x => "PNG", "PNG", supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPP8, supportsSettingCompression: false, supportsSettingScale: true,
                supportsSettingColorProfile: true, supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(ModelCore.FileFormat.Psd, ImgCore.IC_FileType.ftPSD, "psd",
                x => string.Format("PSD ({0}-bit)", x.TiffBits), "PSD", supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPPOptional, supportsSettingCompression: false, supportsSettingScale: true, supportsSettingColorProfile: true, supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(ModelCore.FileFormat.Psb, ImgCore.IC_FileType.IC_FileTypePsb, "psb",
                x => string.Format("PSB ({0}-bit)", x.TiffBits), "PSB", supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPPOptional, supportsSettingCompression: false, supportsSettingScale: true, supportsSettingColorProfile: true, supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(ModelCore.FileFormat.Tif, ImgCore.IC_FileType.ftTIFF, "tif",
                x => $"TIFF ({x.TiffBits}-bit) {x.GetCompressionString()}", "TIFF", supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPPOptional, supportsSettingCompression: true, supportsSettingScale: true, supportsSettingColorProfile: true, supportsSettingResolution: true),
			new DeveloperFileTypeDescriptor(ModelCore.FileFormat.NoChange, "Original") // special case
		};

        /// <summary>
        /// Built once on first access and then reused by every lookup.
        /// </summary>
        private static readonly Lazy<Dictionary<ModelCore.FileFormat, DeveloperFileTypeDescriptor>> s_fileTypeDescriptorsByDeveloperFileType =
            new Lazy<Dictionary<ModelCore.FileFormat, DeveloperFileTypeDescriptor>>(
                () => Descriptors.ToDictionary(v => v.DeveloperFileType));

        /// <summary>
        /// An unknown format is logged and mapped to the JPEG descriptor, so callers never receive
        /// null.
        /// </summary>
        public static DeveloperFileTypeDescriptor GetDescriptor(ModelCore.FileFormat type)
        {
            DeveloperFileTypeDescriptor ret;

            if(s_fileTypeDescriptorsByDeveloperFileType.Value.TryGetValue(type, out ret))
            {
                return ret;
            }
            else
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DevelopperRecipes, "Error - unknown DeveloperFileType: " + type.ToString() + " - falling back to jpeg");
                // This indexer call relies on the table always containing a Jpg entry.
                return s_fileTypeDescriptorsByDeveloperFileType.Value[ModelCore.FileFormat.Jpg];
            }
        }
    }
}
