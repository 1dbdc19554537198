// Missing part: the ALLATO.Common strings, written from their callers. The code gives no texts, so each key stands as its text; keys the code formats with one value get its {0}.
namespace ALLATO.Common.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class I18N {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal I18N() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ALLATO.Common.Resources.I18N", typeof(I18N).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string APERTURE_FORMAT {
            get {
                return ResourceManager.GetString("APERTURE_FORMAT", resourceCulture);
            }
        }

        public static string ASPECT_RATIO {
            get {
                return ResourceManager.GetString("ASPECT_RATIO", resourceCulture);
            }
        }

        public static string AT_QUALITY {
            get {
                return ResourceManager.GetString("AT_QUALITY", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_ {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_BLUE {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_BLUE", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_GREEN {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_GREEN", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_NONE {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_NONE", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_ORANGE {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_ORANGE", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_PINK {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_PINK", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_PURPLE {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_PURPLE", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_RED {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_RED", resourceCulture);
            }
        }

        public static string COLORTAG_COLOR_YELLOW {
            get {
                return ResourceManager.GetString("COLORTAG_COLOR_YELLOW", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_JPEG_1280PX_LONG_EDGE_SRGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_1280PX_LONG_EDGE_SRGB", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_JPEG_80PCQ_FULL_SIZE_ADOBERGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_80PCQ_FULL_SIZE_ADOBERGB", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_JPEG_80PCQ_HALF_SIZE_ADOBERGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_80PCQ_HALF_SIZE_ADOBERGB", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_JPEG_QUICKPROOF_SRGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_QUICKPROOF_SRGB", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_PNG_1280PX_LONG_EDGE_SRGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_PNG_1280PX_LONG_EDGE_SRGB", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_PSD_FULL_SIZE_ADOBERGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_PSD_FULL_SIZE_ADOBERGB", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_TIFF_16B_FULL_SIZE_ADOBERGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_TIFF_16B_FULL_SIZE_ADOBERGB", resourceCulture);
            }
        }

        public static string DEFAULT_RECIPE_TIFF_8B_FULL_SIZE_ADOBERGB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_TIFF_8B_FULL_SIZE_ADOBERGB", resourceCulture);
            }
        }

        public static string IMAGE_AREA {
            get {
                return ResourceManager.GetString("IMAGE_AREA", resourceCulture);
            }
        }

        public static string IMG_001 {
            get {
                return ResourceManager.GetString("IMG_001", resourceCulture);
            }
        }

        public static string NONE {
            get {
                return ResourceManager.GetString("NONE", resourceCulture);
            }
        }

        public static string ORIENTATION_0 {
            get {
                return ResourceManager.GetString("ORIENTATION_0", resourceCulture);
            }
        }

        public static string ORIENTATION_180 {
            get {
                return ResourceManager.GetString("ORIENTATION_180", resourceCulture);
            }
        }

        public static string ORIENTATION_270 {
            get {
                return ResourceManager.GetString("ORIENTATION_270", resourceCulture);
            }
        }

        public static string ORIENTATION_90 {
            get {
                return ResourceManager.GetString("ORIENTATION_90", resourceCulture);
            }
        }

        public static string ORIENTATION_AUTO {
            get {
                return ResourceManager.GetString("ORIENTATION_AUTO", resourceCulture);
            }
        }

        public static string RECIPE_SUMMARY_FORMAT {
            get {
                return ResourceManager.GetString("RECIPE_SUMMARY_FORMAT", resourceCulture);
            }
        }

        public static string RECIPE_SUMMARY_OPENWITH {
            get {
                return ResourceManager.GetString("RECIPE_SUMMARY_OPENWITH", resourceCulture);
            }
        }

        public static string RECIPE_SUMMARY_PROFILE {
            get {
                return ResourceManager.GetString("RECIPE_SUMMARY_PROFILE", resourceCulture);
            }
        }

        public static string RECIPE_SUMMARY_QUALITY {
            get {
                return ResourceManager.GetString("RECIPE_SUMMARY_QUALITY", resourceCulture);
            }
        }

        public static string RECIPE_SUMMARY_SCALE {
            get {
                return ResourceManager.GetString("RECIPE_SUMMARY_SCALE", resourceCulture);
            }
        }

        public static string SCALE_FIXED {
            get {
                return ResourceManager.GetString("SCALE_FIXED", resourceCulture);
            }
        }

        public static string SCALE_TO_HEIGHT {
            get {
                return ResourceManager.GetString("SCALE_TO_HEIGHT", resourceCulture);
            }
        }

        public static string SCALE_TO_SIZE {
            get {
                return ResourceManager.GetString("SCALE_TO_SIZE", resourceCulture);
            }
        }

        public static string SCALE_TO_WIDTH {
            get {
                return ResourceManager.GetString("SCALE_TO_WIDTH", resourceCulture);
            }
        }

        public static string SENSORFLEX {
            get {
                return ResourceManager.GetString("SENSORFLEX", resourceCulture);
            }
        }

        public static string SENSOR_PLUS_OFF {
            get {
                return ResourceManager.GetString("SENSOR_PLUS_OFF", resourceCulture);
            }
        }

        public static string SENSOR_PLUS_ON {
            get {
                return ResourceManager.GetString("SENSOR_PLUS_ON", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_BULB {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_BULB", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_HOUR {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_HOUR", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_HOURS {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_HOURS", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_MINUTE {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_MINUTE", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_MINUTES {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_MINUTES", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_SECOND {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_SECOND", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_SECONDS {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_SECONDS", resourceCulture);
            }
        }

        public static string SHUTTER_TIME_TOGGLE {
            get {
                return ResourceManager.GetString("SHUTTER_TIME_TOGGLE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_CAMERA_COUNTER {
            get {
                return ResourceManager.GetString("STRING_TOKEN_CAMERA_COUNTER", resourceCulture);
            }
        }

        public static string STRING_TOKEN_CAMERA_SERIAL {
            get {
                return ResourceManager.GetString("STRING_TOKEN_CAMERA_SERIAL", resourceCulture);
            }
        }

        public static string STRING_TOKEN_CAPTURE_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_CAPTURE_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_CLIPBOARD_CONTENTS {
            get {
                return ResourceManager.GetString("STRING_TOKEN_CLIPBOARD_CONTENTS", resourceCulture);
            }
        }

        public static string STRING_TOKEN_COLLECTION_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_COLLECTION_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_COUNTER {
            get {
                return ResourceManager.GetString("STRING_TOKEN_COUNTER", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_DATE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_DATE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_DAY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_DAY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_EXPORTDATE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_EXPORTDATE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_IMAGEDATE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_IMAGEDATE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_IMAGEDAY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_IMAGEDAY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_IMAGEMONTH {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_IMAGEMONTH", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_IMAGETIME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_IMAGETIME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_IMAGEWEEKDAY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_IMAGEWEEKDAY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_IMAGEYEAR {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_IMAGEYEAR", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_IMPORTDATE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_IMPORTDATE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_MONTH {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_MONTH", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_TIME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_TIME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_WEEKDAY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_WEEKDAY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DATETIME_YEAR {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DATETIME_YEAR", resourceCulture);
            }
        }

        public static string STRING_TOKEN_DOCUMENT_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_DOCUMENT_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_FOLDER_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_FOLDER_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_IMAGE_FOLDER_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_IMAGE_FOLDER_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_IMAGE_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_IMAGE_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_JOB_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_JOB_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_APERTURE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_APERTURE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CAMERA_MAKE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CAMERA_MAKE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CAMERA_MODEL {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CAMERA_MODEL", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CAMERA_OWNER {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CAMERA_OWNER", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CAMERA_SOFTWARE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CAMERA_SOFTWARE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_COLOR_SPACE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_COLOR_SPACE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_COLOR_TAG {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_COLOR_TAG", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_ADDRESS {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_ADDRESS", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_CITY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_CITY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_COUNTRY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_COUNTRY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_CREATOR {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_CREATOR", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_CREATORS_TITLE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_CREATORS_TITLE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_EMAILS {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_EMAILS", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_PHONES {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_PHONES", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_POSTAL_CODE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_POSTAL_CODE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_STATE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_STATE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTACT_WEBSITES {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTACT_WEBSITES", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTENT_CATEGORY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTENT_CATEGORY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTENT_DESCRIPTION {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTENT_DESCRIPTION", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTENT_DESCRIPTION_WRITER {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTENT_DESCRIPTION_WRITER", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTENT_HEADLINE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTENT_HEADLINE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTENT_SUBJECT_CODE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTENT_SUBJECT_CODE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_CONTENT_SUPPLEMENTAL_CATEGORIES {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_CONTENT_SUPPLEMENTAL_CATEGORIES", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_DIMENSIONS {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_DIMENSIONS", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_DRIVE_MODE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_DRIVE_MODE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_EXPOSURE_COMPENSATION {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_EXPOSURE_COMPENSATION", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_EXPOSURE_FLASH_MODE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_EXPOSURE_FLASH_MODE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_EXPOSURE_METERING_MODE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_EXPOSURE_METERING_MODE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_EXPOSURE_MODE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_EXPOSURE_MODE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_EXPOSURE_PROGRAM {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_EXPOSURE_PROGRAM", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_EXPOSURE_WHITE_BALANCE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_EXPOSURE_WHITE_BALANCE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_FIRMWARE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_FIRMWARE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_FLASH_COMPENSATION {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_FLASH_COMPENSATION", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_FOCALLENGTH {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_FOCALLENGTH", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_FORMAT {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_FORMAT", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_GETTY_ORIGINAL_FILENAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_GETTY_ORIGINAL_FILENAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_GETTY_PARENT_MEID {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_GETTY_PARENT_MEID", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_GETTY_PERSONALITY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_GETTY_PERSONALITY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_GPS_ALTITUDE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_GPS_ALTITUDE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_GPS_LATITUDE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_GPS_LATITUDE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_GPS_LONGITUDE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_GPS_LONGITUDE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_IMAGE_CITY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_IMAGE_CITY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_IMAGE_COUNTRY {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_IMAGE_COUNTRY", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_IMAGE_INTELLECTUAL_GENRE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_IMAGE_INTELLECTUAL_GENRE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_IMAGE_ISO_COUNTRY_CODE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_IMAGE_ISO_COUNTRY_CODE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_IMAGE_LOCATION {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_IMAGE_LOCATION", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_IMAGE_SCENE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_IMAGE_SCENE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_IMAGE_STATE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_IMAGE_STATE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_ISO {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_ISO", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_LENS {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_LENS", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_RATING {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_RATING", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_SHUTTERSPEED {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_SHUTTERSPEED", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_STATUS_COPYRIGHT_NOTICE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_STATUS_COPYRIGHT_NOTICE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_STATUS_INSTRUCTIONS {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_STATUS_INSTRUCTIONS", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_STATUS_JOB_IDENTIFIER {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_STATUS_JOB_IDENTIFIER", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_STATUS_PROVIDER {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_STATUS_PROVIDER", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_STATUS_RIGHTS_USAGE_TERMS {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_STATUS_RIGHTS_USAGE_TERMS", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_STATUS_SOURCE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_STATUS_SOURCE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_STATUS_TITLE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_STATUS_TITLE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_METADATA_WHITE_BALANCE {
            get {
                return ResourceManager.GetString("STRING_TOKEN_METADATA_WHITE_BALANCE", resourceCulture);
            }
        }

        public static string STRING_TOKEN_ORIENTATION {
            get {
                return ResourceManager.GetString("STRING_TOKEN_ORIENTATION", resourceCulture);
            }
        }

        public static string STRING_TOKEN_RECIPE_FORMAT {
            get {
                return ResourceManager.GetString("STRING_TOKEN_RECIPE_FORMAT", resourceCulture);
            }
        }

        public static string STRING_TOKEN_RECIPE_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_RECIPE_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_SESSION_SUB_PATH {
            get {
                return ResourceManager.GetString("STRING_TOKEN_SESSION_SUB_PATH", resourceCulture);
            }
        }

        public static string STRING_TOKEN_SESSION_SUB_PATH_LONG {
            get {
                return ResourceManager.GetString("STRING_TOKEN_SESSION_SUB_PATH_LONG", resourceCulture);
            }
        }

        public static string STRING_TOKEN_SUB_NAME {
            get {
                return ResourceManager.GetString("STRING_TOKEN_SUB_NAME", resourceCulture);
            }
        }

        public static string STRING_TOKEN_VARIANT_POSITION {
            get {
                return ResourceManager.GetString("STRING_TOKEN_VARIANT_POSITION", resourceCulture);
            }
        }

        public static string STRINK_TOKEN_METADATA_MULTISHOT_COUNT {
            get {
                return ResourceManager.GetString("STRINK_TOKEN_METADATA_MULTISHOT_COUNT", resourceCulture);
            }
        }

        public static string STRINK_TOKEN_METADATA_MULTISHOT_SEQUENCEID {
            get {
                return ResourceManager.GetString("STRINK_TOKEN_METADATA_MULTISHOT_SEQUENCEID", resourceCulture);
            }
        }

        public static string STRINK_TOKEN_METADATA_MULTISHOT_TOTAL {
            get {
                return ResourceManager.GetString("STRINK_TOKEN_METADATA_MULTISHOT_TOTAL", resourceCulture);
            }
        }

        public static string STRINK_TOKEN_METADATA_MULTISHOT_TYPE {
            get {
                return ResourceManager.GetString("STRINK_TOKEN_METADATA_MULTISHOT_TYPE", resourceCulture);
            }
        }

        public static string UNTITLED_RECIPE {
            get {
                return ResourceManager.GetString("UNTITLED_RECIPE", resourceCulture);
            }
        }
    }
}
