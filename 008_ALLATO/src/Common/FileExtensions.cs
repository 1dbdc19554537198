/*
 * Holds the file extensions used for package, sidecar, thumbnail, settings and color profile
 * files.
 */
using GARTARO.CaptureCoreEnumNet;

namespace ALLATO.Common
{
    public static class FileExtensions
    {
        /// <summary>
        /// Only this constant includes the leading dot, and every other one here is bare, so
        /// callers must add the dot themselves for the rest.
        /// </summary>
        public const string PackageFileExtension = ".eip";
        public const string ProxyFileExtension = "cop";
        public const string FocusMaskExtension = "cof";
        public const string LocalAdjustmentsExtension = "comask";
        public const string ThumbnailFileExtension = "cot";
        public const string SettingsFileExtension = "cos";
        public const string SidecarXMPExtension = "xmp";
        public const string LccFileExtension = "lcc";
        public const string IccFileExtension = "icm";
        public const string IccFileExtensionMac = "icc";
        public const string SkinToneFileExtension = "xml";
    }
}
