// Missing part: the ImageCore label strings, written from their callers; the code gives no texts, so each key stands as its text.
namespace ALLATO.Common.ImageCore {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ImageCoreI18NResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ImageCoreI18NResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ALLATO.Common.ImageCore.ImageCoreI18NResources", typeof(ImageCoreI18NResources).Assembly);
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

        public static string IMAGEHEIGHT {
            get {
                return ResourceManager.GetString("IMAGEHEIGHT", resourceCulture);
            }
        }

        public static string IMAGEWIDTH {
            get {
                return ResourceManager.GetString("IMAGEWIDTH", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_BASIC {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_BASIC", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_EXIFCAMERA {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_EXIFCAMERA", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_EXIFEXPOSURE {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_EXIFEXPOSURE", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_EXIFGPS {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_EXIFGPS", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_IPTCCONTACT {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_IPTCCONTACT", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_IPTCCONTENT {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_IPTCCONTENT", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_IPTCGETTY {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_IPTCGETTY", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_IPTCIMAGE {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_IPTCIMAGE", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_IPTCSTATUS {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_IPTCSTATUS", resourceCulture);
            }
        }

        public static string LEAD_METADATACATEGORY_VENDORSPECIFIC {
            get {
                return ResourceManager.GetString("LEAD_METADATACATEGORY_VENDORSPECIFIC", resourceCulture);
            }
        }

        public static string LEAD_METADATA_APERTURE_BY_FNUMBER_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_APERTURE_BY_FNUMBER_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_ARTIST_NAME_ABRV {
            get {
                return ResourceManager.GetString("LEAD_METADATA_ARTIST_NAME_ABRV", resourceCulture);
            }
        }

        public static string LEAD_METADATA_CAMERASERIAL_ABRV {
            get {
                return ResourceManager.GetString("LEAD_METADATA_CAMERASERIAL_ABRV", resourceCulture);
            }
        }

        public static string LEAD_METADATA_CAPTION_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_CAPTION_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_COLOR_SPACE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_COLOR_SPACE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_COPYRIGHT_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_COPYRIGHT_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_DATE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_DATE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_DRIVE_MODE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_DRIVE_MODE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_EXPOSUREMODE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_EXPOSUREMODE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_EXPOSURE_BIAS_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_EXPOSURE_BIAS_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_EXPOSURE_PROGRAM_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_EXPOSURE_PROGRAM_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_FILENAME_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_FILENAME_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_FIRMWARE_ABRV {
            get {
                return ResourceManager.GetString("LEAD_METADATA_FIRMWARE_ABRV", resourceCulture);
            }
        }

        public static string LEAD_METADATA_FLASH_BIAS_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_FLASH_BIAS_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_FLASH_MODE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_FLASH_MODE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_FOCAL_LENGTH_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_FOCAL_LENGTH_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_FOCAL_LENGTH_RANGE_ABRV {
            get {
                return ResourceManager.GetString("LEAD_METADATA_FOCAL_LENGTH_RANGE_ABRV", resourceCulture);
            }
        }

        public static string LEAD_METADATA_FORMAT_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_FORMAT_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_GPS_ALTITUDE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_GPS_ALTITUDE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_GPS_LATITUDE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_GPS_LATITUDE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_GPS_LONGITUDE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_GPS_LONGITUDE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IMAGE_DIMENSION_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IMAGE_DIMENSION_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_ADDRESS {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_ADDRESS", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_CITY {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_CITY", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_COUNTRY {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_COUNTRY", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_CREATOR {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_CREATOR", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_CREATORSTITLE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_CREATORSTITLE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_EMAILS {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_EMAILS", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_PHONES {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_PHONES", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_POSTALCODE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_POSTALCODE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_STATE_PROVINCE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_STATE_PROVINCE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTACT_WEBSITES {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTACT_WEBSITES", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTENT_CATEGORY {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTENT_CATEGORY", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTENT_DESCRIPTION {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTENT_DESCRIPTION", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTENT_DESCRIPTIONWRITER {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTENT_DESCRIPTIONWRITER", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTENT_HEADLINE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTENT_HEADLINE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTENT_KEYWORDS {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTENT_KEYWORDS", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTENT_SUBJECTCODE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTENT_SUBJECTCODE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_CONTENT_SUPPLEMENTALCATEGORIES {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_CONTENT_SUPPLEMENTALCATEGORIES", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_GETTY_ORIGINALFILENAME {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_GETTY_ORIGINALFILENAME", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_GETTY_PARENTMEID {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_GETTY_PARENTMEID", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_GETTY_PERSONALITY {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_GETTY_PERSONALITY", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_CITY {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_CITY", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_COUNTRY {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_COUNTRY", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_DATECREATED {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_DATECREATED", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_INTELLECTUALGENRE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_INTELLECTUALGENRE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_ISOCOUNTRYCODE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_ISOCOUNTRYCODE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_LOCATION {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_LOCATION", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_SCENE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_SCENE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_IMAGE_STATE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_IMAGE_STATE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_COPYRIGHTNOTICE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_COPYRIGHTNOTICE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_INSTRUCTIONS {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_INSTRUCTIONS", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_JOBIDENTIFIER {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_JOBIDENTIFIER", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_PROVIDER {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_PROVIDER", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_SOURCE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_SOURCE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_TITLE {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_TITLE", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_URL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_URL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_IPTC_STATUS_USAGETERMS {
            get {
                return ResourceManager.GetString("LEAD_METADATA_IPTC_STATUS_USAGETERMS", resourceCulture);
            }
        }

        public static string LEAD_METADATA_ISO_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_ISO_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_LABEL_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_LABEL_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_MAKE_ABRV {
            get {
                return ResourceManager.GetString("LEAD_METADATA_MAKE_ABRV", resourceCulture);
            }
        }

        public static string LEAD_METADATA_METERING_MODE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_METERING_MODE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_MODEL_ABRV {
            get {
                return ResourceManager.GetString("LEAD_METADATA_MODEL_ABRV", resourceCulture);
            }
        }

        public static string LEAD_METADATA_NAMED_WHITE_BALANCE_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_NAMED_WHITE_BALANCE_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_RATING_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_RATING_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_SEQUENCEID {
            get {
                return ResourceManager.GetString("LEAD_METADATA_SEQUENCEID", resourceCulture);
            }
        }

        public static string LEAD_METADATA_SEQUENCEINFO {
            get {
                return ResourceManager.GetString("LEAD_METADATA_SEQUENCEINFO", resourceCulture);
            }
        }

        public static string LEAD_METADATA_SHUTTER_SPEED_FULL {
            get {
                return ResourceManager.GetString("LEAD_METADATA_SHUTTER_SPEED_FULL", resourceCulture);
            }
        }

        public static string LEAD_METADATA_SOFTWARE_ABRV {
            get {
                return ResourceManager.GetString("LEAD_METADATA_SOFTWARE_ABRV", resourceCulture);
            }
        }

        public static string Otherwise {
            get {
                return ResourceManager.GetString("Otherwise", resourceCulture);
            }
        }

        public static string VALUE_METADATA_EXPOSURE_MODE_AUTO_FULL {
            get {
                return ResourceManager.GetString("VALUE_METADATA_EXPOSURE_MODE_AUTO_FULL", resourceCulture);
            }
        }

        public static string VALUE_METADATA_EXPOSURE_MODE_BRACKET_FULL {
            get {
                return ResourceManager.GetString("VALUE_METADATA_EXPOSURE_MODE_BRACKET_FULL", resourceCulture);
            }
        }

        public static string VALUE_METADATA_EXPOSURE_PROGRAM_MANUAL_FULL {
            get {
                return ResourceManager.GetString("VALUE_METADATA_EXPOSURE_PROGRAM_MANUAL_FULL", resourceCulture);
            }
        }

        public static string VALUE_METADATA_GENERIC_UNKNOWN_FULL {
            get {
                return ResourceManager.GetString("VALUE_METADATA_GENERIC_UNKNOWN_FULL", resourceCulture);
            }
        }

        public static string VALUE_METADATA_NONE_FULL {
            get {
                return ResourceManager.GetString("VALUE_METADATA_NONE_FULL", resourceCulture);
            }
        }
    }
}
