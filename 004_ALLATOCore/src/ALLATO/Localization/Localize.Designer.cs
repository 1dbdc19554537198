// Missing part: the ALLATO.Localization strings, written from their callers; each text is the one the code gives, the key otherwise.
namespace ALLATO.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Localize {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Localize() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ALLATO.Localization.Localize", typeof(Localize).Assembly);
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

        public static string ACTION_MENU_RECALCULATE_HAZE_COLOR {
            get {
                return ResourceManager.GetString("ACTION_MENU_RECALCULATE_HAZE_COLOR", resourceCulture);
            }
        }

        public static string ADD_SUBMASK_ACTION_NAME {
            get {
                return ResourceManager.GetString("ADD_SUBMASK_ACTION_NAME", resourceCulture);
            }
        }

        public static string AI_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("AI_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_BAD_EXPOSURE {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_BAD_EXPOSURE", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_CANT_TELL {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_CANT_TELL", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_CLOSED_EYES {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_CLOSED_EYES", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_ISSUES_DETECTED {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_ISSUES_DETECTED", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_LIKELY_CLOSED_EYES {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_LIKELY_CLOSED_EYES", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_LIKELY_OUT_OF_FOCUS_EYES {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_LIKELY_OUT_OF_FOCUS_EYES", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_NEED_REVIEW {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_NEED_REVIEW", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_NOT_REVIEWED {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_NOT_REVIEWED", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_NO_ISSUES_DETECTED {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_NO_ISSUES_DETECTED", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_FILTER_OUT_OF_FOCUS_EYES {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_FILTER_OUT_OF_FOCUS_EYES", resourceCulture);
            }
        }

        public static string ASSISTED_REVIEW_TOOL_NAME {
            get {
                return ResourceManager.GetString("ASSISTED_REVIEW_TOOL_NAME", resourceCulture);
            }
        }

        public static string BACKGROUND_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("BACKGROUND_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string BLEMISH_PROTECTION_RESET_MASK {
            get {
                return ResourceManager.GetString("BLEMISH_PROTECTION_RESET_MASK", resourceCulture);
            }
        }

        public static string BODY_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("BODY_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string BRUSH_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("BRUSH_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_IMAGESIZE_DIFFERENCE {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_IMAGESIZE_DIFFERENCE", resourceCulture);
            }
        }

        public static string CATALOG_IMPORT_TRASHED_IMAGE {
            get {
                return ResourceManager.GetString("CATALOG_IMPORT_TRASHED_IMAGE", resourceCulture);
            }
        }

        public static string CLOTHES_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("CLOTHES_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string COLOR_RANGE_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("COLOR_RANGE_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string COMMAND_MOVE_BACKGROUND_ADJUSTMENTS_TO_NEW_LAYER {
            get {
                return ResourceManager.GetString("COMMAND_MOVE_BACKGROUND_ADJUSTMENTS_TO_NEW_LAYER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to JPEG - 2048px for web use.
        /// </summary>
        public static string DEFAULT_RECIPE_JPEG_2048_FOR_WEB {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_2048_FOR_WEB", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to JPEG - Full size, highest quality.
        /// </summary>
        public static string DEFAULT_RECIPE_JPEG_FULL_SIZE_HQ {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_FULL_SIZE_HQ", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to JPEG - Instagram optimized.
        /// </summary>
        public static string DEFAULT_RECIPE_JPEG_INSTAGRAM_OPTIMIZED {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_INSTAGRAM_OPTIMIZED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to JPEG - QuickProof (preview size).
        /// </summary>
        public static string DEFAULT_RECIPE_JPEG_QUICKPROOF {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_JPEG_QUICKPROOF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copy original files.
        /// </summary>
        public static string DEFAULT_RECIPE_ORIGINALS {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_ORIGINALS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PSD - Adobe RGB (1998) (16bit).
        /// </summary>
        public static string DEFAULT_RECIPE_PSD_ADOBERGB_16BIT {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_PSD_ADOBERGB_16BIT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to TIFF - A3 Print (300 dpi).
        /// </summary>
        public static string DEFAULT_RECIPE_TIFF_A3_PRINT {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_TIFF_A3_PRINT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to TIFF - Adobe RGB (1998) (8bit).
        /// </summary>
        public static string DEFAULT_RECIPE_TIFF_ADOBERGB_8BIT {
            get {
                return ResourceManager.GetString("DEFAULT_RECIPE_TIFF_ADOBERGB_8BIT", resourceCulture);
            }
        }

        public static string DELETE_SUBMASK_ACTION_NAME {
            get {
                return ResourceManager.GetString("DELETE_SUBMASK_ACTION_NAME", resourceCulture);
            }
        }

        public static string EXPORTED {
            get {
                return ResourceManager.GetString("EXPORTED", resourceCulture);
            }
        }

        public static string EYEBROWS_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("EYEBROWS_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string FACE_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("FACE_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string FILLED_LAYER_NAME {
            get {
                return ResourceManager.GetString("FILLED_LAYER_NAME", resourceCulture);
            }
        }

        public static string GENERIC_PROCESSING_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION {
            get {
                return ResourceManager.GetString("GENERIC_PROCESSING_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION", resourceCulture);
            }
        }

        public static string GENERIC_UNSUPPORTED_MULTIPLE_FILES_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION {
            get {
                return ResourceManager.GetString("GENERIC_UNSUPPORTED_MULTIPLE_FILES_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION", resourceCulture);
            }
        }

        public static string GENERIC_UNSUPPORTED_ONE_FILE_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION {
            get {
                return ResourceManager.GetString("GENERIC_UNSUPPORTED_ONE_FILE_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION", resourceCulture);
            }
        }

        public static string GROUP_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("GROUP_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string HAIR_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("HAIR_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string HAIR_PROTECTION_RESET_MASK {
            get {
                return ResourceManager.GetString("HAIR_PROTECTION_RESET_MASK", resourceCulture);
            }
        }

        public static string IDENTITY_ACTIVATION_LIMIT_EXCEEDED {
            get {
                return ResourceManager.GetString("IDENTITY_ACTIVATION_LIMIT_EXCEEDED", resourceCulture);
            }
        }

        public static string IDENTITY_CODE_DISABLED {
            get {
                return ResourceManager.GetString("IDENTITY_CODE_DISABLED", resourceCulture);
            }
        }

        public static string IDENTITY_ERROR_TRY_AGAIN_LATER {
            get {
                return ResourceManager.GetString("IDENTITY_ERROR_TRY_AGAIN_LATER", resourceCulture);
            }
        }

        public static string IDENTITY_INCORRECT_ACTIVATION_PROFILE {
            get {
                return ResourceManager.GetString("IDENTITY_INCORRECT_ACTIVATION_PROFILE", resourceCulture);
            }
        }

        public static string IDENTITY_INVALID_CODE {
            get {
                return ResourceManager.GetString("IDENTITY_INVALID_CODE", resourceCulture);
            }
        }

        public static string IDENTITY_TRIAL_ALREADY_USED {
            get {
                return ResourceManager.GetString("IDENTITY_TRIAL_ALREADY_USED", resourceCulture);
            }
        }

        public static string IDENTITY_UPGRADE_LIMIT_EXCEEDED {
            get {
                return ResourceManager.GetString("IDENTITY_UPGRADE_LIMIT_EXCEEDED", resourceCulture);
            }
        }

        public static string INSPECTOR_TOOL_BETA_LABEL {
            get {
                return ResourceManager.GetString("INSPECTOR_TOOL_BETA_LABEL", resourceCulture);
            }
        }

        public static string LINEAR_GRADIENT_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("LINEAR_GRADIENT_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string LIPS_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("LIPS_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string MAGIC_BRUSH_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("MAGIC_BRUSH_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string MATCH_LOOK_FAILED_TO_APPLY_TO_MULTIPLE_IMAGES_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("MATCH_LOOK_FAILED_TO_APPLY_TO_MULTIPLE_IMAGES_ERROR_MESSAGE", resourceCulture);
            }
        }

        public static string MATCH_LOOK_FAILED_TO_APPLY_TO_ONE_IMAGE_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("MATCH_LOOK_FAILED_TO_APPLY_TO_ONE_IMAGE_ERROR_MESSAGE", resourceCulture);
            }
        }

        public static string MATCH_LOOK_FAILED_TO_SET_MULTIPLE_REFERENCES_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("MATCH_LOOK_FAILED_TO_SET_MULTIPLE_REFERENCES_ERROR_MESSAGE", resourceCulture);
            }
        }

        public static string MATCH_LOOK_FAILED_TO_SET_ONE_REFERENCE_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("MATCH_LOOK_FAILED_TO_SET_ONE_REFERENCE_ERROR_MESSAGE", resourceCulture);
            }
        }

        public static string MAXIMUM_NUMBER_OF_LAYERS_HAS_BEEN_REACHED_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("MAXIMUM_NUMBER_OF_LAYERS_HAS_BEEN_REACHED_ERROR_MESSAGE", resourceCulture);
            }
        }

        public static string MOVED_FROM_IMAGE_LAYER_NAME {
            get {
                return ResourceManager.GetString("MOVED_FROM_IMAGE_LAYER_NAME", resourceCulture);
            }
        }

        public static string NOTIFICATION_CALCULATING_MASK {
            get {
                return ResourceManager.GetString("NOTIFICATION_CALCULATING_MASK", resourceCulture);
            }
        }

        public static string ONLINE_REQUIRED_WARNING {
            get {
                return ResourceManager.GetString("ONLINE_REQUIRED_WARNING", resourceCulture);
            }
        }

        public static string OUTPUT_FILE_SIZE_LIMIT_LABEL {
            get {
                return ResourceManager.GetString("OUTPUT_FILE_SIZE_LIMIT_LABEL", resourceCulture);
            }
        }

        public static string PEOPLE_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("PEOPLE_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string PRIMARY_VARIANT_HAS_REACHED_MAXIMUM_NUMBER_OF_LAYERS_ERROR_DESCRIPTION {
            get {
                return ResourceManager.GetString("PRIMARY_VARIANT_HAS_REACHED_MAXIMUM_NUMBER_OF_LAYERS_ERROR_DESCRIPTION", resourceCulture);
            }
        }

        public static string PRIMARY_VARIANT_IS_READ_ONLY_ERROR_DESCRIPTION {
            get {
                return ResourceManager.GetString("PRIMARY_VARIANT_IS_READ_ONLY_ERROR_DESCRIPTION", resourceCulture);
            }
        }

        public static string PUPILANDIRIS_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("PUPILANDIRIS_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string RADIAL_GRADIENT_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("RADIAL_GRADIENT_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string RENAME_SUBMASK_ACTION_NAME {
            get {
                return ResourceManager.GetString("RENAME_SUBMASK_ACTION_NAME", resourceCulture);
            }
        }

        public static string SCLERA_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("SCLERA_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string SKIN_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("SKIN_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string SUBJECT_MASK_LAYER_NAME {
            get {
                return ResourceManager.GetString("SUBJECT_MASK_LAYER_NAME", resourceCulture);
            }
        }

        public static string SUBMASK_AI_SELECT {
            get {
                return ResourceManager.GetString("SUBMASK_AI_SELECT", resourceCulture);
            }
        }

        public static string SUBMASK_BRUSH {
            get {
                return ResourceManager.GetString("SUBMASK_BRUSH", resourceCulture);
            }
        }

        public static string SUBMASK_FALLBACK_NAME {
            get {
                return ResourceManager.GetString("SUBMASK_FALLBACK_NAME", resourceCulture);
            }
        }

        public static string SUBMASK_LINEAR_GRADIENT {
            get {
                return ResourceManager.GetString("SUBMASK_LINEAR_GRADIENT", resourceCulture);
            }
        }

        public static string SUBMASK_LUMA {
            get {
                return ResourceManager.GetString("SUBMASK_LUMA", resourceCulture);
            }
        }

        public static string SUBMASK_LUMA_NO_INDEX {
            get {
                return ResourceManager.GetString("SUBMASK_LUMA_NO_INDEX", resourceCulture);
            }
        }

        public static string SUBMASK_MAGIC_BRUSH {
            get {
                return ResourceManager.GetString("SUBMASK_MAGIC_BRUSH", resourceCulture);
            }
        }

        public static string SUBMASK_RADIAL_GRADIENT {
            get {
                return ResourceManager.GetString("SUBMASK_RADIAL_GRADIENT", resourceCulture);
            }
        }

        public static string SYNC_DIRECTORY_FAILED_TO_LOAD {
            get {
                return ResourceManager.GetString("SYNC_DIRECTORY_FAILED_TO_LOAD", resourceCulture);
            }
        }

        public static string UNTITLED_RECIPE {
            get {
                return ResourceManager.GetString("UNTITLED_RECIPE", resourceCulture);
            }
        }
    }
}
