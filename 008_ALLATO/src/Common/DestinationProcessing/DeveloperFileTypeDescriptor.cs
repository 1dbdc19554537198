using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common.Resources;
using ALLATO.Framework;

namespace ALLATO.Common.DestinationProcessing
{
    /// <summary>
    /// Class to encapsulate knowledge of each file type that we support.
    /// </summary>
    public class DeveloperFileTypeDescriptor
    {
        /// <summary>
        /// Get a descriptor for the specified file type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DeveloperFileTypeDescriptor GetDescriptor(DeveloperFileType type)
        {
            DeveloperFileTypeDescriptor descriptor;
            // Known types come straight from the lookup; anything else, including a value cast
            // from an out-of-range integer, is logged and answered with the JPEG descriptor, so
            // callers never get null back.
            if (sFileTypeDescriptorsByDeveloperFileType.Value.TryGetValue(type, out descriptor))
            {
                return descriptor;
            }
            Log.LogLine(
                Log.TraceLevel.Error,
                Log.TraceTag.Global,
                               $"Error - unknown {nameof(DeveloperFileType)}: {type} - falling back to jpeg");
            // This relies on Descriptors always holding a Jpeg entry; without one this indexer
            // throws KeyNotFoundException instead of falling back.
            return sFileTypeDescriptorsByDeveloperFileType.Value[DeveloperFileType.Jpeg];
        }

        /// <summary>
        /// Describe the supported file types.
        /// </summary>        
        public static readonly DeveloperFileTypeDescriptor[] Descriptors =
        {
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.Dng,
                ImgCore.IC_FileType.ftDNG,
                "dng",
                _ => "DNG",
                "DNG",
                supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPP16,
                supportsSettingCompression: false,
                supportsSettingScale: false,
                supportsSettingColorProfile: false,
                supportsSettingResolution: false),
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.Jpeg,
                ImgCore.IC_FileType.ftJPEG,
                "jpg",
                x => $"JPEG {I18N.RECIPE_SUMMARY_QUALITY} {x.JpegQuality}",
                "JPEG",
                supportsSettingQuality: true,
                supportedBitsPerPixel: BitsPerPixel.BPP8,
                supportsSettingCompression: false,
                supportsSettingScale: true,
                supportsSettingColorProfile: true,
                supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.Jpeg2000,
                ImgCore.IC_FileType.ftJPEG2000,
                "jp2",
                x => $"JPEG 2000 ({x.TiffBits}-bit) {I18N.RECIPE_SUMMARY_QUALITY} {x.JpegQuality}",
                "JPEG 2000",
                supportsSettingQuality: true,
                supportedBitsPerPixel: BitsPerPixel.BPPOptional,
                supportsSettingCompression: false,
                supportsSettingScale: true,
                supportsSettingColorProfile: true,
                supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.JpegQuickProof,
                ImgCore.IC_FileType.ftJPEG,
                "jpg",
                x => $"JPEG {I18N.RECIPE_SUMMARY_QUALITY} {x.JpegQuality}",
                "JPEG QuickProof ™",
                supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPP8,
                supportsSettingCompression: false,
                supportsSettingScale: false,
                supportsSettingColorProfile: true,
                supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.JpegXR,
                ImgCore.IC_FileType.ftJPEGXR,
                "jxr",
                x => $"JPEG XR {I18N.RECIPE_SUMMARY_QUALITY} {x.JpegQuality}",
                "JPEG XR",
                supportsSettingQuality: true,
                supportedBitsPerPixel: BitsPerPixel.BPP16,
                supportsSettingCompression: false,
                supportsSettingScale: true,
                supportsSettingColorProfile: true,
                supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.Png,
                ImgCore.IC_FileType.ftPNG,
                "png",
                _ => $"PNG",
                "PNG",
                supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPP8,
                supportsSettingCompression: false,
                supportsSettingScale: true,
                supportsSettingColorProfile: true,
                supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.Psd,
                ImgCore.IC_FileType.ftPSD,
                "psd",
                x => $"PSD ({x.TiffBits}-bit)",
                "PSD",
                supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPPOptional,
                supportsSettingCompression: false,
                supportsSettingScale: true,
                supportsSettingColorProfile: true,
                supportsSettingResolution: true),
            new DeveloperFileTypeDescriptor(
                DeveloperFileType.Tiff,
                ImgCore.IC_FileType.ftTIFF,
                "tif",
                x => $"TIFF ({x.TiffBits}-bit) {x.GetCompressionString()}",
                "TIFF",
                supportsSettingQuality: false,
                supportedBitsPerPixel: BitsPerPixel.BPPOptional,
                supportsSettingCompression: true,
                supportsSettingScale: true,
                supportsSettingColorProfile: true,
                supportsSettingResolution: true),
        };

        /// <summary>
        /// Built on first use from Descriptors, so Descriptors must already be initialised by then.
        /// ToDictionary throws if two entries share a DeveloperFileType, which keeps each type to
        /// exactly one descriptor. JpegQuickProof may share IcFileType ftJPEG and extension "jpg"
        /// with Jpeg because the key is DeveloperFileType, not IcFileType.
        /// </summary>
        static Lazy<Dictionary<DeveloperFileType, DeveloperFileTypeDescriptor>> sFileTypeDescriptorsByDeveloperFileType
            = new Lazy<Dictionary<DeveloperFileType, DeveloperFileTypeDescriptor>>(() => Descriptors.ToDictionary(v => v.DeveloperFileType));

        /// <summary>
        /// Default constructor.  Not publicly available - use GetDescriptor to get a known instance.
        /// </summary>
        private DeveloperFileTypeDescriptor(
            DeveloperFileType developerFileType,
            ImgCore.IC_FileType icFileType,
            string fileTypeString,
            Func<DestinationProcessingSettings, string> fileOutputDescription,
            string displayName,
            bool supportsSettingQuality,
            BitsPerPixel supportedBitsPerPixel,
            bool supportsSettingCompression,
            bool supportsSettingScale,
            bool supportsSettingColorProfile,
            bool supportsSettingResolution)
        {
            // All values are fixed here and have private setters, so every descriptor in
            // Descriptors is immutable after the static initialiser runs. Only this class can
            // create instances.
            DeveloperFileType = developerFileType;
            IcFileType = icFileType;
            FileTypeString = fileTypeString;
            // The function is stored rather than a string because the summary depends on the
            // settings chosen at export time. For example, Jpeg with JpegQuality 90 gives "JPEG",
            // the localised quality label, then 90.
            mFileOutputDescription = fileOutputDescription;
            DisplayName = displayName;
            SupportsSettingQuality = supportsSettingQuality;
            SupportedBitsPerPixel = supportedBitsPerPixel;
            SupportsSettingCompression = supportsSettingCompression;
            SupportsSettingScale = supportsSettingScale;
            SupportsSettingColorProfile = supportsSettingColorProfile;
            SupportsSettingResolution = supportsSettingResolution;
        }

        /// <summary>
        /// Retrieves the developer file type.
        /// </summary>
        public DeveloperFileType DeveloperFileType { get; private set; }

        /// <summary>
        /// Retrieves the File Type string.
        /// </summary>
        public string FileTypeString { get; private set; }

        /// <summary>
        /// Retrieves the display name.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Retrieves the native IC_FileType.
        /// </summary>
        public ImgCore.IC_FileType IcFileType { get; private set; }

        /// <summary>
        /// Retrieves whether or not we can set a file type's quality value.
        /// </summary>
        public bool SupportsSettingQuality { get; private set; }

        /// <summary>
        /// Retrieves the bit depth supported by a file type.
        /// </summary>
        public BitsPerPixel SupportedBitsPerPixel { get; private set; }

        /// <summary>
        /// Retrieves whether or not we can set a file type's compression option.
        /// </summary>
        public bool SupportsSettingCompression { get; private set; }

        /// <summary>
        /// Retrieves whether or not we can set a file type's scale value.
        /// </summary>
        public bool SupportsSettingScale { get; private set; }

        /// <summary>
        /// Retrieves whether or not we can set a file type's color profile name value.
        /// </summary>
        public bool SupportsSettingColorProfile { get; private set; }

        /// <summary>
        /// Retrieves whether or not we can set a file type's resolution value.
        /// </summary>
        public bool SupportsSettingResolution { get; private set; }

        /// <summary>
        /// Supported number of bits per pixel
        /// </summary>
        public enum BitsPerPixel
        {
            /// <summary>
            /// 8 bpp.
            /// </summary>
            BPP8,

            /// <summary>
            /// 16 bpp.
            /// </summary>
            BPP16,

            /// <summary>
            /// Bits per pixel is an option.
            /// </summary>
            BPPOptional,
        }

        /// <summary>
        /// Never reassigned after construction, and every entry in Descriptors passes a non-null
        /// lambda.
        /// </summary>
        readonly Func<DestinationProcessingSettings, string> mFileOutputDescription;

        /// <summary>
        /// Get a description of a file of this type with the specified processing settings.
        /// </summary>
        /// <param name="processingSettings"></param>
        /// <returns></returns>
        public string GetFileOutputDescription(DestinationProcessingSettings processingSettings)
        {
            // Each summary lambda reads properties of processingSettings without a null check,
            // except the DNG and PNG lambdas, which ignore their argument.
            return mFileOutputDescription.Invoke(processingSettings);
        }
    }
}
