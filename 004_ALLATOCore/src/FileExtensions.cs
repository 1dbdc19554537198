/*
 * Collects the extension and file-name constants the core uses for its files, plus helpers that
 * build video colour profile paths. The extensions differ in form: PackageFileExtension and the
 * video profile extensions include the leading dot, while ProxyFileExtension through
 * PresetFileExtension are bare. Each path helper passes a directory, a fixed or given name and a
 * dotted extension to a FilePath constructor.
 */
using ALLATO.Framework.IO;

namespace ALLATO.Core
{
	public static class FileExtensions
	{
		/// <summary>
		/// This value has a leading dot, unlike the bare constants that follow it, so the two
		/// groups cannot be compared or appended in the same way.
		/// </summary>
		public const string PackageFileExtension                    = ".eip";
		public const string ProxyFileExtension				        = "cop";
		public const string DenoiseFileExtension			        = "conoisereduced";
		public const string FocusMaskExtension				        = "cof";
		public const string LocalAdjustmentsExtension               = "comask";
		public const string StrayHairRemovalMapExtension	        = "cohair";
		public const string ThumbnailFileExtension			        = "cot";
		public const string SettingsFileExtension			        = "cos";
		public const string SidecarXMPExtension				        = "xmp";
		public const string LccFileExtension				        = "lcc";
		public const string IccFileExtension				        = "icm";
		public const string IccFileExtensionMac				        = "icc";
		public const string PresetFileExtension				        = "xml";

	    #region Colorvideo profiles

        /// <summary>
        /// Each name below is paired with the dotted extension after it and used by the matching
        /// Get...Path helper.
        /// </summary>
        public const string VideoColorProfileMetadataFileName       = "metadata";
	    public const string VideoColorProfileMetadataFileExtension  = ".json";
	    public const string VideoColorProfileSettingsFileName       = "settings";
	    /// <summary>
	    /// The same text as SettingsFileExtension, but with the leading dot.
	    /// </summary>
	    public const string VideoColorProfileSettingsImageFileExtension = ".cos";
        public const string VideoColorProfileReferenceImageFileName = "reference";
	    public const string VideoColorProfileReferenceImageFileExtension = ".jpeg";
	    public const string VideoColorProfileWbReferenceFileName    = "wb-reference";
	    public const string VideoColorProfileWbReferenceFileExtension = ".icst";
	    public const string VideoProfilePackageExtension			= ".covcp";

        /// <summary>
        /// Lowercases with the invariant culture, then accepts exactly ".jpg", ".jpeg" (through the
        /// reference image constant) or ".jpe". So ".JPEG" returns true, "jpg" without a dot
        /// returns false, and a null argument throws NullReferenceException.
        /// </summary>
        public static bool IsJpegFromExtension( string argExtension ) {

		    string ext = argExtension.ToLowerInvariant( );
            return (  ext == ".jpg" || ext == VideoColorProfileReferenceImageFileExtension || ext == ".jpe" );
	    }

        public static FilePath GetVideoColorProfileMetadataFilePath( string argDirectory ) {

	        return new FilePath( argDirectory, VideoColorProfileMetadataFileName, VideoColorProfileMetadataFileExtension );
	    }
	    public static FilePath GetVideoColorProfileSettingsFilePath( string argDirectory ) {

	        return new FilePath( argDirectory, VideoColorProfileSettingsFileName, VideoColorProfileSettingsImageFileExtension );
        }
	    public static FilePath GetVideoColorProfileReferenceImageFilePath( string argDirectory ) {

	        return new FilePath( argDirectory, VideoColorProfileReferenceImageFileName, VideoColorProfileReferenceImageFileExtension );
        }
	    public static FilePath GetVideoColorProfileWbReferencePath( string argDirectory ) {

	        return new FilePath( argDirectory, VideoColorProfileWbReferenceFileName, VideoColorProfileWbReferenceFileExtension );
        }

	    /// <summary>
	    /// Unlike the other helpers, the caller chooses the file name here, and only the .covcp
	    /// extension is fixed.
	    /// </summary>
	    public static FilePath GetVideoColorProfilePackageFilePath ( string argOutputDirectory, string argOutputFileName ) {
	        return new FilePath( argOutputDirectory, argOutputFileName, VideoProfilePackageExtension );
	    }

        #endregion
    
    }
}
