// Missing part: the ImageCore label strings, written from their callers; the code gives no texts, so each key stands as its text.
namespace ALLATO.Common.ImageCore {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ResourceStrings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ResourceStrings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ALLATO.Common.ImageCore.ResourceStrings", typeof(ResourceStrings).Assembly);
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

        public static string Any {
            get {
                return ResourceManager.GetString("Any", resourceCulture);
            }
        }

        public static string EPOMDActionProgram {
            get {
                return ResourceManager.GetString("EPOMDActionProgram", resourceCulture);
            }
        }

        public static string EPOMDAperturePriorityProgram {
            get {
                return ResourceManager.GetString("EPOMDAperturePriorityProgram", resourceCulture);
            }
        }

        public static string EPOMDCreativeProgram {
            get {
                return ResourceManager.GetString("EPOMDCreativeProgram", resourceCulture);
            }
        }

        public static string EPOMDFlashCompulsoryMode {
            get {
                return ResourceManager.GetString("EPOMDFlashCompulsoryMode", resourceCulture);
            }
        }

        public static string EPOMDFlashCompulsoryModeNoReturnLight {
            get {
                return ResourceManager.GetString("EPOMDFlashCompulsoryModeNoReturnLight", resourceCulture);
            }
        }

        public static string EPOMDFlashCompulsoryModeReturnLightDetected {
            get {
                return ResourceManager.GetString("EPOMDFlashCompulsoryModeReturnLightDetected", resourceCulture);
            }
        }

        public static string EPOMDFlashFired {
            get {
                return ResourceManager.GetString("EPOMDFlashFired", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredAutoMode {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredAutoMode", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredAutoModeNoReturnLight {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredAutoModeNoReturnLight", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredAutoModeRedEye {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredAutoModeRedEye", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredAutoModeReturnLightDetected {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredAutoModeReturnLightDetected", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredAutoRedEyeNoReturnLight {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredAutoRedEyeNoReturnLight", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredAutoRedEyeReturnLightDetected {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredAutoRedEyeReturnLightDetected", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredCompulsoryRedEye {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredCompulsoryRedEye", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredCompulsoryRedEyeNoReturnLight {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredCompulsoryRedEyeNoReturnLight", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredCompulsoryRedEyeReturnLightDetected {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredCompulsoryRedEyeReturnLightDetected", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredRedEye {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredRedEye", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredRedEyeNoReturnLight {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredRedEyeNoReturnLight", resourceCulture);
            }
        }

        public static string EPOMDFlashFiredRedEyeReturnLightDetected {
            get {
                return ResourceManager.GetString("EPOMDFlashFiredRedEyeReturnLightDetected", resourceCulture);
            }
        }

        public static string EPOMDFlashNoFlash {
            get {
                return ResourceManager.GetString("EPOMDFlashNoFlash", resourceCulture);
            }
        }

        public static string EPOMDFlashNoFlashAutoMode {
            get {
                return ResourceManager.GetString("EPOMDFlashNoFlashAutoMode", resourceCulture);
            }
        }

        public static string EPOMDFlashNoFlashCompulsoryMode {
            get {
                return ResourceManager.GetString("EPOMDFlashNoFlashCompulsoryMode", resourceCulture);
            }
        }

        public static string EPOMDFlashNoFlashFunction {
            get {
                return ResourceManager.GetString("EPOMDFlashNoFlashFunction", resourceCulture);
            }
        }

        public static string EPOMDFlashNoFlashNoFlashFunction {
            get {
                return ResourceManager.GetString("EPOMDFlashNoFlashNoFlashFunction", resourceCulture);
            }
        }

        public static string EPOMDFlashNoFlashNotFiredNoReturnLight {
            get {
                return ResourceManager.GetString("EPOMDFlashNoFlashNotFiredNoReturnLight", resourceCulture);
            }
        }

        public static string EPOMDFlashNoStrobeReturn {
            get {
                return ResourceManager.GetString("EPOMDFlashNoStrobeReturn", resourceCulture);
            }
        }

        public static string EPOMDFlashNotFired {
            get {
                return ResourceManager.GetString("EPOMDFlashNotFired", resourceCulture);
            }
        }

        public static string EPOMDFlashStrobeReturnDetected {
            get {
                return ResourceManager.GetString("EPOMDFlashStrobeReturnDetected", resourceCulture);
            }
        }

        public static string EPOMDLandscapeProgram {
            get {
                return ResourceManager.GetString("EPOMDLandscapeProgram", resourceCulture);
            }
        }

        public static string EPOMDManualProgram {
            get {
                return ResourceManager.GetString("EPOMDManualProgram", resourceCulture);
            }
        }

        public static string EPOMDMeteringModeAverage {
            get {
                return ResourceManager.GetString("EPOMDMeteringModeAverage", resourceCulture);
            }
        }

        public static string EPOMDMeteringModeCenterWeightedAverage {
            get {
                return ResourceManager.GetString("EPOMDMeteringModeCenterWeightedAverage", resourceCulture);
            }
        }

        public static string EPOMDMeteringModeMultiSpot {
            get {
                return ResourceManager.GetString("EPOMDMeteringModeMultiSpot", resourceCulture);
            }
        }

        public static string EPOMDMeteringModePartial {
            get {
                return ResourceManager.GetString("EPOMDMeteringModePartial", resourceCulture);
            }
        }

        public static string EPOMDMeteringModePattern {
            get {
                return ResourceManager.GetString("EPOMDMeteringModePattern", resourceCulture);
            }
        }

        public static string EPOMDMeteringModeSpot {
            get {
                return ResourceManager.GetString("EPOMDMeteringModeSpot", resourceCulture);
            }
        }

        public static string EPOMDMeteringModeUnknown {
            get {
                return ResourceManager.GetString("EPOMDMeteringModeUnknown", resourceCulture);
            }
        }

        public static string EPOMDNormalProgram {
            get {
                return ResourceManager.GetString("EPOMDNormalProgram", resourceCulture);
            }
        }

        public static string EPOMDPortraitProgram {
            get {
                return ResourceManager.GetString("EPOMDPortraitProgram", resourceCulture);
            }
        }

        public static string EPOMDShutterPriorityProgram {
            get {
                return ResourceManager.GetString("EPOMDShutterPriorityProgram", resourceCulture);
            }
        }

        public static string EPOMDUndefinedProgram {
            get {
                return ResourceManager.GetString("EPOMDUndefinedProgram", resourceCulture);
            }
        }

        public static string EPOMDWhiteBalanceAuto {
            get {
                return ResourceManager.GetString("EPOMDWhiteBalanceAuto", resourceCulture);
            }
        }

        public static string EPOMDWhiteBalanceManual {
            get {
                return ResourceManager.GetString("EPOMDWhiteBalanceManual", resourceCulture);
            }
        }

        public static string IC_GPS_ALT {
            get {
                return ResourceManager.GetString("IC_GPS_ALT", resourceCulture);
            }
        }

        public static string IC_GPS_LAT {
            get {
                return ResourceManager.GetString("IC_GPS_LAT", resourceCulture);
            }
        }

        public static string IC_GPS_LONG {
            get {
                return ResourceManager.GetString("IC_GPS_LONG", resourceCulture);
            }
        }

        public static string IC_aperture {
            get {
                return ResourceManager.GetString("IC_aperture", resourceCulture);
            }
        }

        public static string IC_basic_label {
            get {
                return ResourceManager.GetString("IC_basic_label", resourceCulture);
            }
        }

        public static string IC_camera_owner {
            get {
                return ResourceManager.GetString("IC_camera_owner", resourceCulture);
            }
        }

        public static string IC_camera_serial_number {
            get {
                return ResourceManager.GetString("IC_camera_serial_number", resourceCulture);
            }
        }

        public static string IC_caption {
            get {
                return ResourceManager.GetString("IC_caption", resourceCulture);
            }
        }

        public static string IC_color_space {
            get {
                return ResourceManager.GetString("IC_color_space", resourceCulture);
            }
        }

        public static string IC_contact_address {
            get {
                return ResourceManager.GetString("IC_contact_address", resourceCulture);
            }
        }

        public static string IC_contact_city {
            get {
                return ResourceManager.GetString("IC_contact_city", resourceCulture);
            }
        }

        public static string IC_contact_country {
            get {
                return ResourceManager.GetString("IC_contact_country", resourceCulture);
            }
        }

        public static string IC_contact_creator {
            get {
                return ResourceManager.GetString("IC_contact_creator", resourceCulture);
            }
        }

        public static string IC_contact_creatorstitle {
            get {
                return ResourceManager.GetString("IC_contact_creatorstitle", resourceCulture);
            }
        }

        public static string IC_contact_emails {
            get {
                return ResourceManager.GetString("IC_contact_emails", resourceCulture);
            }
        }

        public static string IC_contact_phones {
            get {
                return ResourceManager.GetString("IC_contact_phones", resourceCulture);
            }
        }

        public static string IC_contact_postalcode {
            get {
                return ResourceManager.GetString("IC_contact_postalcode", resourceCulture);
            }
        }

        public static string IC_contact_state_province {
            get {
                return ResourceManager.GetString("IC_contact_state_province", resourceCulture);
            }
        }

        public static string IC_contact_websites {
            get {
                return ResourceManager.GetString("IC_contact_websites", resourceCulture);
            }
        }

        public static string IC_content_category {
            get {
                return ResourceManager.GetString("IC_content_category", resourceCulture);
            }
        }

        public static string IC_content_description {
            get {
                return ResourceManager.GetString("IC_content_description", resourceCulture);
            }
        }

        public static string IC_content_descriptionwriter {
            get {
                return ResourceManager.GetString("IC_content_descriptionwriter", resourceCulture);
            }
        }

        public static string IC_content_headline {
            get {
                return ResourceManager.GetString("IC_content_headline", resourceCulture);
            }
        }

        public static string IC_content_keywords {
            get {
                return ResourceManager.GetString("IC_content_keywords", resourceCulture);
            }
        }

        public static string IC_content_subjectcode {
            get {
                return ResourceManager.GetString("IC_content_subjectcode", resourceCulture);
            }
        }

        public static string IC_content_supplementalcategories {
            get {
                return ResourceManager.GetString("IC_content_supplementalcategories", resourceCulture);
            }
        }

        public static string IC_copyright {
            get {
                return ResourceManager.GetString("IC_copyright", resourceCulture);
            }
        }

        public static string IC_date {
            get {
                return ResourceManager.GetString("IC_date", resourceCulture);
            }
        }

        public static string IC_dimensions {
            get {
                return ResourceManager.GetString("IC_dimensions", resourceCulture);
            }
        }

        public static string IC_drive_mode {
            get {
                return ResourceManager.GetString("IC_drive_mode", resourceCulture);
            }
        }

        public static string IC_exposure_compensation {
            get {
                return ResourceManager.GetString("IC_exposure_compensation", resourceCulture);
            }
        }

        public static string IC_exposure_mode {
            get {
                return ResourceManager.GetString("IC_exposure_mode", resourceCulture);
            }
        }

        public static string IC_exposure_program {
            get {
                return ResourceManager.GetString("IC_exposure_program", resourceCulture);
            }
        }

        public static string IC_file_name {
            get {
                return ResourceManager.GetString("IC_file_name", resourceCulture);
            }
        }

        public static string IC_firmware {
            get {
                return ResourceManager.GetString("IC_firmware", resourceCulture);
            }
        }

        public static string IC_flash_compensation {
            get {
                return ResourceManager.GetString("IC_flash_compensation", resourceCulture);
            }
        }

        public static string IC_flash_mode {
            get {
                return ResourceManager.GetString("IC_flash_mode", resourceCulture);
            }
        }

        public static string IC_focal_length {
            get {
                return ResourceManager.GetString("IC_focal_length", resourceCulture);
            }
        }

        public static string IC_format {
            get {
                return ResourceManager.GetString("IC_format", resourceCulture);
            }
        }

        public static string IC_getty_original_filename {
            get {
                return ResourceManager.GetString("IC_getty_original_filename", resourceCulture);
            }
        }

        public static string IC_getty_parent_media_id {
            get {
                return ResourceManager.GetString("IC_getty_parent_media_id", resourceCulture);
            }
        }

        public static string IC_getty_personality {
            get {
                return ResourceManager.GetString("IC_getty_personality", resourceCulture);
            }
        }

        public static string IC_image_city {
            get {
                return ResourceManager.GetString("IC_image_city", resourceCulture);
            }
        }

        public static string IC_image_country {
            get {
                return ResourceManager.GetString("IC_image_country", resourceCulture);
            }
        }

        public static string IC_image_datecreated {
            get {
                return ResourceManager.GetString("IC_image_datecreated", resourceCulture);
            }
        }

        public static string IC_image_height {
            get {
                return ResourceManager.GetString("IC_image_height", resourceCulture);
            }
        }

        public static string IC_image_intellectualgenre {
            get {
                return ResourceManager.GetString("IC_image_intellectualgenre", resourceCulture);
            }
        }

        public static string IC_image_isocountrycode {
            get {
                return ResourceManager.GetString("IC_image_isocountrycode", resourceCulture);
            }
        }

        public static string IC_image_location {
            get {
                return ResourceManager.GetString("IC_image_location", resourceCulture);
            }
        }

        public static string IC_image_scene {
            get {
                return ResourceManager.GetString("IC_image_scene", resourceCulture);
            }
        }

        public static string IC_image_state {
            get {
                return ResourceManager.GetString("IC_image_state", resourceCulture);
            }
        }

        public static string IC_image_width {
            get {
                return ResourceManager.GetString("IC_image_width", resourceCulture);
            }
        }

        public static string IC_iso {
            get {
                return ResourceManager.GetString("IC_iso", resourceCulture);
            }
        }

        public static string IC_lens {
            get {
                return ResourceManager.GetString("IC_lens", resourceCulture);
            }
        }

        public static string IC_make {
            get {
                return ResourceManager.GetString("IC_make", resourceCulture);
            }
        }

        public static string IC_metering_mode {
            get {
                return ResourceManager.GetString("IC_metering_mode", resourceCulture);
            }
        }

        public static string IC_model {
            get {
                return ResourceManager.GetString("IC_model", resourceCulture);
            }
        }

        public static string IC_rating {
            get {
                return ResourceManager.GetString("IC_rating", resourceCulture);
            }
        }

        public static string IC_shutter_speed {
            get {
                return ResourceManager.GetString("IC_shutter_speed", resourceCulture);
            }
        }

        public static string IC_software {
            get {
                return ResourceManager.GetString("IC_software", resourceCulture);
            }
        }

        public static string IC_status_URL {
            get {
                return ResourceManager.GetString("IC_status_URL", resourceCulture);
            }
        }

        public static string IC_status_copyrightnotice {
            get {
                return ResourceManager.GetString("IC_status_copyrightnotice", resourceCulture);
            }
        }

        public static string IC_status_instructions {
            get {
                return ResourceManager.GetString("IC_status_instructions", resourceCulture);
            }
        }

        public static string IC_status_jobidentifier {
            get {
                return ResourceManager.GetString("IC_status_jobidentifier", resourceCulture);
            }
        }

        public static string IC_status_provider {
            get {
                return ResourceManager.GetString("IC_status_provider", resourceCulture);
            }
        }

        public static string IC_status_source {
            get {
                return ResourceManager.GetString("IC_status_source", resourceCulture);
            }
        }

        public static string IC_status_title {
            get {
                return ResourceManager.GetString("IC_status_title", resourceCulture);
            }
        }

        public static string IC_status_usageterms {
            get {
                return ResourceManager.GetString("IC_status_usageterms", resourceCulture);
            }
        }

        public static string IC_status_vendor_whitebalance {
            get {
                return ResourceManager.GetString("IC_status_vendor_whitebalance", resourceCulture);
            }
        }

        public static string IC_urgency {
            get {
                return ResourceManager.GetString("IC_urgency", resourceCulture);
            }
        }

        public static string IC_white_balance {
            get {
                return ResourceManager.GetString("IC_white_balance", resourceCulture);
            }
        }

        public static string MULTISHOT_COUNT {
            get {
                return ResourceManager.GetString("MULTISHOT_COUNT", resourceCulture);
            }
        }

        public static string MULTISHOT_SEQUENCEID {
            get {
                return ResourceManager.GetString("MULTISHOT_SEQUENCEID", resourceCulture);
            }
        }

        public static string MULTISHOT_SEQUENCEINFO {
            get {
                return ResourceManager.GetString("MULTISHOT_SEQUENCEINFO", resourceCulture);
            }
        }

        public static string MULTISHOT_TOTAL {
            get {
                return ResourceManager.GetString("MULTISHOT_TOTAL", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE_APERTUREBRACKETING {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE_APERTUREBRACKETING", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE_FOCUSSTACKING {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE_FOCUSSTACKING", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE_HDR {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE_HDR", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE_HYPERFOCAL {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE_HYPERFOCAL", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE_ISOBRACKETING {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE_ISOBRACKETING", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE_SHUTTERTIMEBRACKETING {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE_SHUTTERTIMEBRACKETING", resourceCulture);
            }
        }

        public static string MULTISHOT_TYPE_TIMELAPSE {
            get {
                return ResourceManager.GetString("MULTISHOT_TYPE_TIMELAPSE", resourceCulture);
            }
        }

        public static string ORIENTATION_TYPE_LANDSCAPE {
            get {
                return ResourceManager.GetString("ORIENTATION_TYPE_LANDSCAPE", resourceCulture);
            }
        }

        public static string ORIENTATION_TYPE_PORTRAIT {
            get {
                return ResourceManager.GetString("ORIENTATION_TYPE_PORTRAIT", resourceCulture);
            }
        }

        public static string ORIENTATION_TYPE_SQUARE {
            get {
                return ResourceManager.GetString("ORIENTATION_TYPE_SQUARE", resourceCulture);
            }
        }

        public static string POMDDriveModeBracketing {
            get {
                return ResourceManager.GetString("POMDDriveModeBracketing", resourceCulture);
            }
        }

        public static string POMDDriveModeBurst {
            get {
                return ResourceManager.GetString("POMDDriveModeBurst", resourceCulture);
            }
        }

        public static string POMDDriveModeContinuous {
            get {
                return ResourceManager.GetString("POMDDriveModeContinuous", resourceCulture);
            }
        }

        public static string POMDDriveModeContinuousHigh {
            get {
                return ResourceManager.GetString("POMDDriveModeContinuousHigh", resourceCulture);
            }
        }

        public static string POMDDriveModeContinuousLow {
            get {
                return ResourceManager.GetString("POMDDriveModeContinuousLow", resourceCulture);
            }
        }

        public static string POMDDriveModeInterval {
            get {
                return ResourceManager.GetString("POMDDriveModeInterval", resourceCulture);
            }
        }

        public static string POMDDriveModeMirrorUp {
            get {
                return ResourceManager.GetString("POMDDriveModeMirrorUp", resourceCulture);
            }
        }

        public static string POMDDriveModeSelfTimer {
            get {
                return ResourceManager.GetString("POMDDriveModeSelfTimer", resourceCulture);
            }
        }

        public static string POMDDriveModeSingleShot {
            get {
                return ResourceManager.GetString("POMDDriveModeSingleShot", resourceCulture);
            }
        }

        public static string POMDDriveModeUnknown {
            get {
                return ResourceManager.GetString("POMDDriveModeUnknown", resourceCulture);
            }
        }
    }
}
