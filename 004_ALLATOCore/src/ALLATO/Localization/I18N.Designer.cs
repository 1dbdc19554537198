// Missing part: the ALLATO.Localization strings, written from their callers; each text is the one the code gives, the key otherwise.
namespace ALLATO.Localization {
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
                    resourceMan = new global::System.Resources.ResourceManager("ALLATO.Localization.I18N", typeof(I18N).Assembly);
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

        public static string ADD_TERM {
            get {
                return ResourceManager.GetString("ADD_TERM", resourceCulture);
            }
        }

        public static string APERTURE {
            get {
                return ResourceManager.GetString("APERTURE", resourceCulture);
            }
        }

        public static string BETA {
            get {
                return ResourceManager.GetString("BETA", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_COMPLETE {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_COMPLETE", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_GENERAL_FAILURE {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_GENERAL_FAILURE", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_IMAGE_CREATION_FAILED {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_IMAGE_CREATION_FAILED", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_INCOMPATIBLE_FILE_TYPE {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_INCOMPATIBLE_FILE_TYPE", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_INTERRUPTED {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_INTERRUPTED", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_MISSING_IMAGE_PATH {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_MISSING_IMAGE_PATH", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_SHORT_DESCRIPTION_ERROR {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_SHORT_DESCRIPTION_ERROR", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_STARTED {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_STARTED", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_ADJUSTMENTS {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_ADJUSTMENTS", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_DEFAULTS {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_DEFAULTS", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_PROPERTY {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_PROPERTY", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_XMP {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_XMP", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_UNABLE_TO_OPEN_CATALOG {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_UNABLE_TO_OPEN_CATALOG", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_VARIANT_CREATION_FAILED {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_VARIANT_CREATION_FAILED", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_VARIANT_PARSING_FAILED {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_VARIANT_PARSING_FAILED", resourceCulture);
            }
        }

        public static string CLONE_NEW_LAYER_NAME {
            get {
                return ResourceManager.GetString("CLONE_NEW_LAYER_NAME", resourceCulture);
            }
        }

        public static string COLOR_TAG {
            get {
                return ResourceManager.GetString("COLOR_TAG", resourceCulture);
            }
        }

        public static string CONTRAST {
            get {
                return ResourceManager.GetString("CONTRAST", resourceCulture);
            }
        }

        public static string COPY_STAND_CONFIGURATION_CENTIMETERS {
            get {
                return ResourceManager.GetString("COPY_STAND_CONFIGURATION_CENTIMETERS", resourceCulture);
            }
        }

        public static string COPY_STAND_CONFIGURATION_INCHES {
            get {
                return ResourceManager.GetString("COPY_STAND_CONFIGURATION_INCHES", resourceCulture);
            }
        }

        public static string COPY_STAND_CONFIGURATION_METER {
            get {
                return ResourceManager.GetString("COPY_STAND_CONFIGURATION_METER", resourceCulture);
            }
        }

        public static string COPY_STAND_CONFIGURATION_MILLIMETERS {
            get {
                return ResourceManager.GetString("COPY_STAND_CONFIGURATION_MILLIMETERS", resourceCulture);
            }
        }

        public static string COPY_STAND_POSITION_UNIT_CM {
            get {
                return ResourceManager.GetString("COPY_STAND_POSITION_UNIT_CM", resourceCulture);
            }
        }

        public static string COPY_STAND_POSITION_UNIT_INCH {
            get {
                return ResourceManager.GetString("COPY_STAND_POSITION_UNIT_INCH", resourceCulture);
            }
        }

        public static string COPY_STAND_POSITION_UNIT_METER {
            get {
                return ResourceManager.GetString("COPY_STAND_POSITION_UNIT_METER", resourceCulture);
            }
        }

        public static string COPY_STAND_POSITION_UNIT_MM {
            get {
                return ResourceManager.GetString("COPY_STAND_POSITION_UNIT_MM", resourceCulture);
            }
        }

        public static string CROP {
            get {
                return ResourceManager.GetString("CROP", resourceCulture);
            }
        }

        public static string DATE {
            get {
                return ResourceManager.GetString("DATE", resourceCulture);
            }
        }

        public static string EXPOSURE {
            get {
                return ResourceManager.GetString("EXPOSURE", resourceCulture);
            }
        }

        public static string FLIP {
            get {
                return ResourceManager.GetString("FLIP", resourceCulture);
            }
        }

        public static string FOCALLENGTH {
            get {
                return ResourceManager.GetString("FOCALLENGTH", resourceCulture);
            }
        }

        public static string HEAL_NEW_LAYER_NAME {
            get {
                return ResourceManager.GetString("HEAL_NEW_LAYER_NAME", resourceCulture);
            }
        }

        public static string IMAGES {
            get {
                return ResourceManager.GetString("IMAGES", resourceCulture);
            }
        }

        public static string ISO {
            get {
                return ResourceManager.GetString("ISO", resourceCulture);
            }
        }

        public static string KELVIN {
            get {
                return ResourceManager.GetString("KELVIN", resourceCulture);
            }
        }

        public static string LOADING_CATALOG_DOCUMENT {
            get {
                return ResourceManager.GetString("LOADING_CATALOG_DOCUMENT", resourceCulture);
            }
        }

        public static string LOCAL_ADJUSTMENTS_NEW_LAYER_NAME {
            get {
                return ResourceManager.GetString("LOCAL_ADJUSTMENTS_NEW_LAYER_NAME", resourceCulture);
            }
        }

        public static string NAME {
            get {
                return ResourceManager.GetString("NAME", resourceCulture);
            }
        }

        public static string PERPETUAL {
            get {
                return ResourceManager.GetString("PERPETUAL", resourceCulture);
            }
        }

        public static string RATING {
            get {
                return ResourceManager.GetString("RATING", resourceCulture);
            }
        }

        public static string READING_X_CATALOG_ITEMS {
            get {
                return ResourceManager.GetString("READING_X_CATALOG_ITEMS", resourceCulture);
            }
        }

        public static string REMOVE {
            get {
                return ResourceManager.GetString("REMOVE", resourceCulture);
            }
        }

        public static string RESET_VALUES {
            get {
                return ResourceManager.GetString("RESET_VALUES", resourceCulture);
            }
        }

        public static string ROTATION {
            get {
                return ResourceManager.GetString("ROTATION", resourceCulture);
            }
        }

        public static string SATURATION {
            get {
                return ResourceManager.GetString("SATURATION", resourceCulture);
            }
        }

        public static string SHUTTERSPEED {
            get {
                return ResourceManager.GetString("SHUTTERSPEED", resourceCulture);
            }
        }

        public static string SIZE {
            get {
                return ResourceManager.GetString("SIZE", resourceCulture);
            }
        }

        public static string SORT_ORDER_EXTENSION {
            get {
                return ResourceManager.GetString("SORT_ORDER_EXTENSION", resourceCulture);
            }
        }

        public static string SORT_ORDER_HEIGHT {
            get {
                return ResourceManager.GetString("SORT_ORDER_HEIGHT", resourceCulture);
            }
        }

        public static string SORT_ORDER_MANUAL {
            get {
                return ResourceManager.GetString("SORT_ORDER_MANUAL", resourceCulture);
            }
        }

        public static string SORT_ORDER_SEQUENCEID {
            get {
                return ResourceManager.GetString("SORT_ORDER_SEQUENCEID", resourceCulture);
            }
        }

        public static string SUBSCRIPTION {
            get {
                return ResourceManager.GetString("SUBSCRIPTION", resourceCulture);
            }
        }

        public static string SUBSCRIPTION_ERROR_ONLINE_REQUIRED {
            get {
                return ResourceManager.GetString("SUBSCRIPTION_ERROR_ONLINE_REQUIRED", resourceCulture);
            }
        }

        public static string SUBSCRIPTION_WARNING_ONLINE_REQUIRED {
            get {
                return ResourceManager.GetString("SUBSCRIPTION_WARNING_ONLINE_REQUIRED", resourceCulture);
            }
        }

        public static string TINT {
            get {
                return ResourceManager.GetString("TINT", resourceCulture);
            }
        }

        public static string TRIAL {
            get {
                return ResourceManager.GetString("TRIAL", resourceCulture);
            }
        }

        public static string WHITE_BALANCE {
            get {
                return ResourceManager.GetString("WHITE_BALANCE", resourceCulture);
            }
        }

        public static string WIDTH {
            get {
                return ResourceManager.GetString("WIDTH", resourceCulture);
            }
        }
    }
}
