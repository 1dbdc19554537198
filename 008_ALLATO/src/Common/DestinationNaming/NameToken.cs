/*
 * Maps each NameTokenType other than Counter and UserString to two things: the display token shown
 * for it, through GetStringToken, and the text it adds to a generated name, through
 * RetrieveString. The constructor resolves the display token once and passes it with the type to
 * NameTokenBase, so a type unknown to GetStringToken fails when the token is built, not when a
 * name is generated. RetrieveString later switches on the stored Type and reads the value from the
 * NameGenerationData passed in. A few types come from dedicated properties of that data, and the
 * rest come from argData.Metadata, keyed by the token type itself.
 */
using System;

using ALLATO.Common.Resources;

namespace ALLATO.Common.DestinationNaming
{
    /// <summary>
    /// Declares no fields of its own. The token type and its display text are handed to
    /// NameTokenBase in the constructor.
    /// </summary>
    public class NameToken : NameTokenBase
    {
        /// <summary>
        /// GetStringToken is evaluated as the base constructor argument, so passing
        /// NameTokenType.Counter or NameTokenType.UserString throws ArgumentOutOfRangeException
        /// here, because neither switch lists them. Those two types are built through
        /// NameTokenCounter and NameTokenUserString, which supply their own display tokens.
        /// </summary>
        public NameToken(NameTokenType argType)
            : base(argType, GetStringToken(argType))
        {
        }

        /// <summary>
        /// Resolves this token's text for one item being named. argData is dereferenced without a
        /// null check, and so is argData.Metadata for every metadata-backed type. Values read from
        /// NameGenerationData properties are turned from null into an empty string. Metadata-backed
        /// values are returned as Get gives them, except for OriginalName, which has a fallback.
        /// </summary>
        public override string RetrieveString(NameGenerationData argData)
        {
            string result;

            // The cases here cover the same set of token types as GetStringToken, so a type
            // accepted at construction also has a case here. When adding a type, keep the two
            // switches in step, or it will throw in one method but not the other.
            switch (Type)
            {
                case NameTokenType.OriginalName:
                    // This is the only type with a substitute value. If the metadata entry is null
                    // or empty, the localized I18N.IMG_001 resource is used instead. Example: Get
                    // returns "" and the result is I18N.IMG_001; Get returns "DSC_0042" and the
                    // result is "DSC_0042".
                    if (!string.IsNullOrEmpty(argData.Metadata.Get(Type)))
                    {
                        // Get is called a second time rather than reusing the first read, so this
                        // branch relies on both calls returning the same value for the same Type.
                        result = argData.Metadata.Get(Type);
                    }
                    else
                    {
                        result = I18N.IMG_001;
                    }

                    break;
                case NameTokenType.DestinationFolderName:
                    // A null FolderName becomes an empty string, so this token always yields a
                    // non-null value. Within this method, only DestinationFolderName reads
                    // FolderName.
                    result = argData.FolderName ?? string.Empty;
                    break;

                // CaptureCustomName and JobName share one source: both read argData.JobName. They
                // differ only in the display token GetStringToken assigns them.
                case NameTokenType.CaptureCustomName:
                case NameTokenType.JobName:
                    result = argData.JobName ?? string.Empty;
                    break;

                case NameTokenType.SubName:
                    // SubName is read from metadata like the large group below but has its own
                    // case. Its result is not coalesced, so a null returned by Get reaches the
                    // caller unchanged.
                    result = argData.Metadata.Get(Type);
                    break;

                // RecipeName, RecipeFormat and DocumentName each read their own NameGenerationData
                // property. Like the folder and job names, they turn null into an empty string.
                case NameTokenType.RecipeName:
                    result = argData.RecipeName ?? string.Empty;
                    break;

                case NameTokenType.RecipeFormat:
                    result = argData.RecipeFormat ?? string.Empty;
                    break;

                case NameTokenType.DocumentName:
                    result = argData.DocumentName ?? string.Empty;
                    break;

                // Every type in this group is looked up in argData.Metadata with the token type
                // itself as the key. Adding another metadata-backed token therefore needs a case
                // label here and a display token in GetStringToken. CameraCounter belongs to this
                // group: it is read from metadata, unlike NameTokenCounter, which formats
                // CounterValue.
                case NameTokenType.MetadataCameraSerial:
                case NameTokenType.CameraCounter:
                case NameTokenType.MetadataAperture:
                case NameTokenType.MetadataShutterSpeed:
                case NameTokenType.MetadataISO:
                case NameTokenType.MetadataFocalLength:
                case NameTokenType.MetadataImageLocation:
                case NameTokenType.ClipboardContents:
                case NameTokenType.VariantPosition:
                case NameTokenType.Orientation:
                case NameTokenType.MetadataRating:
                case NameTokenType.MetadataColorTag:
                case NameTokenType.MetadataColorSpace:
                case NameTokenType.MetadataDimensions:
                case NameTokenType.MetadataFormat:
                case NameTokenType.MetadataFirmware:
                case NameTokenType.MetadataLens:
                case NameTokenType.MetadataFlashCompensation:
                case NameTokenType.MetadataDriveMode:
                case NameTokenType.MetadataWhiteBalance:
                case NameTokenType.MetadataCameraMake:
                case NameTokenType.MetadataCameraModel:
                case NameTokenType.MetadataCameraSoftware:
                case NameTokenType.MetadataCameraOwner:
                case NameTokenType.MetadataExposureCompensation:
                case NameTokenType.MetadataExposureFlashMode:
                case NameTokenType.MetadataExposureProgram:
                case NameTokenType.MetadataExposureMode:
                case NameTokenType.MetadataExposureMeteringMode:
                case NameTokenType.MetadataExposureWhiteBalance:
                case NameTokenType.MetadataGpsLatitude:
                case NameTokenType.MetadataGpsLongitude:
                case NameTokenType.MetadataGpsAltitude:
                case NameTokenType.MetadataContactCreator:
                case NameTokenType.MetadataContactCreatorsTitle:
                case NameTokenType.MetadataContactAddress:
                case NameTokenType.MetadataContactCity:
                case NameTokenType.MetadataContactStateProvince:
                case NameTokenType.MetadataContactPostalCode:
                case NameTokenType.MetadataContactCountry:
                case NameTokenType.MetadataContactPhones:
                case NameTokenType.MetadataContactEmails:
                case NameTokenType.MetadataContactWebsites:
                case NameTokenType.MetadataContentHeadline:
                case NameTokenType.MetadataContentDescription:
                case NameTokenType.MetadataContentCategory:
                case NameTokenType.MetadataContentSupplementalCategories:
                case NameTokenType.MetadataContentSubjectCode:
                case NameTokenType.MetadataContentDescriptionWriter:
                case NameTokenType.MetadataImageIntellectualGenre:
                case NameTokenType.MetadataImageScene:
                case NameTokenType.MetadataImageCity:
                case NameTokenType.MetadataImageStateProvince:
                case NameTokenType.MetadataImageCountry:
                case NameTokenType.MetadataImageIsoCountryCode:
                case NameTokenType.MetadataStatusTitle:
                case NameTokenType.MetadataStatusJobIdentifier:
                case NameTokenType.MetadataStatusInstructions:
                case NameTokenType.MetadataStatusProvider:
                case NameTokenType.MetadataStatusSource:
                case NameTokenType.MetadataStatusCopyrightNotice:
                case NameTokenType.MetadataStatusUsageTerms:
                case NameTokenType.MetadataGettyPersonality:
                case NameTokenType.MetadataGettyOriginalFilename:
                case NameTokenType.MetadataGettyParentMeid:
                // Session sub-paths, the image folder name and the collection name also come from
                // metadata, not from FolderName.
                case NameTokenType.SessionSubPath:
                case NameTokenType.SessionSubPathLong:
                case NameTokenType.ImageFolderName:
                case NameTokenType.CollectionName:
                case NameTokenType.MetadataMultishotSequenceId:
                case NameTokenType.MetadataMultishotType:
                case NameTokenType.MetadataMultishotCount:
                case NameTokenType.MetadataMultishotTotal:
                    // No null-to-empty step here: whatever Get returns for the key is the token's
                    // text.
                    result = argData.Metadata.Get(Type);
                    break;

                default:
                    // Reached only by a type with no case above, such as Counter or UserString.
                    // Those two are handled by NameTokenCounter and NameTokenUserString, which
                    // override RetrieveString themselves. The exception carries no parameter name
                    // or message.
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Public and static, so it can be called without an instance. The constructor uses it to
        /// give NameTokenBase its display token. Each case returns an I18N resource member, so the
        /// display text comes from the resources rather than from the enum name.
        /// </summary>
        public static string GetStringToken(NameTokenType argType)
        {
            // The case order differs from RetrieveString's. Only which types are listed matters,
            // not their order.
            switch (argType)
            {
                case NameTokenType.OriginalName:
                    return I18N.STRING_TOKEN_IMAGE_NAME;

                // CameraCounter has its own display token, separate from the counter token that
                // NameTokenCounter builds from I18N.STRING_TOKEN_COUNTER with a digit count.
                case NameTokenType.CameraCounter:
                    return I18N.STRING_TOKEN_CAMERA_COUNTER;

                case NameTokenType.DestinationFolderName:
                    return I18N.STRING_TOKEN_FOLDER_NAME;

                case NameTokenType.JobName:
                    return I18N.STRING_TOKEN_JOB_NAME;

                // CaptureCustomName and JobName resolve to the same value in RetrieveString, yet
                // each gets a different display token here.
                case NameTokenType.CaptureCustomName:
                    return I18N.STRING_TOKEN_CAPTURE_NAME;

                case NameTokenType.SubName:
                    return I18N.STRING_TOKEN_SUB_NAME;

                case NameTokenType.RecipeName:
                    return I18N.STRING_TOKEN_RECIPE_NAME;

                case NameTokenType.RecipeFormat:
                    return I18N.STRING_TOKEN_RECIPE_FORMAT;

                case NameTokenType.DocumentName:
                    return I18N.STRING_TOKEN_DOCUMENT_NAME;

                case NameTokenType.ClipboardContents:
                    return I18N.STRING_TOKEN_CLIPBOARD_CONTENTS;

                case NameTokenType.VariantPosition:
                    return I18N.STRING_TOKEN_VARIANT_POSITION;

                case NameTokenType.Orientation:
                    return I18N.STRING_TOKEN_ORIENTATION;

                case NameTokenType.MetadataRating:
                    return I18N.STRING_TOKEN_METADATA_RATING;

                case NameTokenType.MetadataColorTag:
                    return I18N.STRING_TOKEN_METADATA_COLOR_TAG;

                case NameTokenType.MetadataColorSpace:
                    return I18N.STRING_TOKEN_METADATA_COLOR_SPACE;

                case NameTokenType.MetadataDimensions:
                    return I18N.STRING_TOKEN_METADATA_DIMENSIONS;

                case NameTokenType.MetadataFormat:
                    return I18N.STRING_TOKEN_METADATA_FORMAT;

                case NameTokenType.MetadataCameraSerial:
                    return I18N.STRING_TOKEN_CAMERA_SERIAL;

                case NameTokenType.MetadataFirmware:
                    return I18N.STRING_TOKEN_METADATA_FIRMWARE;

                case NameTokenType.MetadataLens:
                    return I18N.STRING_TOKEN_METADATA_LENS;

                case NameTokenType.MetadataFlashCompensation:
                    return I18N.STRING_TOKEN_METADATA_FLASH_COMPENSATION;

                case NameTokenType.MetadataDriveMode:
                    return I18N.STRING_TOKEN_METADATA_DRIVE_MODE;

                case NameTokenType.MetadataWhiteBalance:
                    return I18N.STRING_TOKEN_METADATA_WHITE_BALANCE;

                case NameTokenType.MetadataMultishotSequenceId:
                    // These four multishot resource members begin with STRINK_. They are
                    // referenced exactly as the resource class declares them.
                    return I18N.STRINK_TOKEN_METADATA_MULTISHOT_SEQUENCEID;

                case NameTokenType.MetadataMultishotType:
                    return I18N.STRINK_TOKEN_METADATA_MULTISHOT_TYPE;

                case NameTokenType.MetadataMultishotCount:
                    return I18N.STRINK_TOKEN_METADATA_MULTISHOT_COUNT;

                case NameTokenType.MetadataMultishotTotal:
                    return I18N.STRINK_TOKEN_METADATA_MULTISHOT_TOTAL;

                case NameTokenType.MetadataCameraMake:
                    return I18N.STRING_TOKEN_METADATA_CAMERA_MAKE;

                case NameTokenType.MetadataCameraModel:
                    return I18N.STRING_TOKEN_METADATA_CAMERA_MODEL;

                case NameTokenType.MetadataCameraSoftware:
                    return I18N.STRING_TOKEN_METADATA_CAMERA_SOFTWARE;

                case NameTokenType.MetadataCameraOwner:
                    return I18N.STRING_TOKEN_METADATA_CAMERA_OWNER;

                case NameTokenType.MetadataISO:
                    return I18N.STRING_TOKEN_METADATA_ISO;

                case NameTokenType.MetadataShutterSpeed:
                    return I18N.STRING_TOKEN_METADATA_SHUTTERSPEED;

                case NameTokenType.MetadataAperture:
                    return I18N.STRING_TOKEN_METADATA_APERTURE;

                case NameTokenType.MetadataExposureCompensation:
                    return I18N.STRING_TOKEN_METADATA_EXPOSURE_COMPENSATION;

                case NameTokenType.MetadataExposureFlashMode:
                    return I18N.STRING_TOKEN_METADATA_EXPOSURE_FLASH_MODE;

                case NameTokenType.MetadataExposureProgram:
                    return I18N.STRING_TOKEN_METADATA_EXPOSURE_PROGRAM;

                case NameTokenType.MetadataExposureMode:
                    return I18N.STRING_TOKEN_METADATA_EXPOSURE_MODE;

                case NameTokenType.MetadataExposureMeteringMode:
                    return I18N.STRING_TOKEN_METADATA_EXPOSURE_METERING_MODE;

                case NameTokenType.MetadataFocalLength:
                    return I18N.STRING_TOKEN_METADATA_FOCALLENGTH;

                case NameTokenType.MetadataExposureWhiteBalance:
                    return I18N.STRING_TOKEN_METADATA_EXPOSURE_WHITE_BALANCE;

                case NameTokenType.MetadataGpsLatitude:
                    return I18N.STRING_TOKEN_METADATA_GPS_LATITUDE;

                case NameTokenType.MetadataGpsLongitude:
                    return I18N.STRING_TOKEN_METADATA_GPS_LONGITUDE;

                case NameTokenType.MetadataGpsAltitude:
                    return I18N.STRING_TOKEN_METADATA_GPS_ALTITUDE;

                case NameTokenType.MetadataContactCreator:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_CREATOR;

                case NameTokenType.MetadataContactCreatorsTitle:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_CREATORS_TITLE;

                case NameTokenType.MetadataContactAddress:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_ADDRESS;

                case NameTokenType.MetadataContactCity:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_CITY;

                case NameTokenType.MetadataContactStateProvince:
                    // Resource names do not always mirror the enum names: both state/province
                    // types use resources ending in _STATE, and MetadataStatusUsageTerms maps to
                    // STRING_TOKEN_METADATA_STATUS_RIGHTS_USAGE_TERMS.
                    return I18N.STRING_TOKEN_METADATA_CONTACT_STATE;

                case NameTokenType.MetadataContactPostalCode:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_POSTAL_CODE;

                case NameTokenType.MetadataContactCountry:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_COUNTRY;

                case NameTokenType.MetadataContactPhones:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_PHONES;

                case NameTokenType.MetadataContactEmails:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_EMAILS;

                case NameTokenType.MetadataContactWebsites:
                    return I18N.STRING_TOKEN_METADATA_CONTACT_WEBSITES;

                case NameTokenType.MetadataContentHeadline:
                    return I18N.STRING_TOKEN_METADATA_CONTENT_HEADLINE;

                case NameTokenType.MetadataContentDescription:
                    return I18N.STRING_TOKEN_METADATA_CONTENT_DESCRIPTION;

                case NameTokenType.MetadataContentCategory:
                    return I18N.STRING_TOKEN_METADATA_CONTENT_CATEGORY;

                case NameTokenType.MetadataContentSupplementalCategories:
                    return I18N.STRING_TOKEN_METADATA_CONTENT_SUPPLEMENTAL_CATEGORIES;

                case NameTokenType.MetadataContentSubjectCode:
                    return I18N.STRING_TOKEN_METADATA_CONTENT_SUBJECT_CODE;

                case NameTokenType.MetadataContentDescriptionWriter:
                    return I18N.STRING_TOKEN_METADATA_CONTENT_DESCRIPTION_WRITER;

                case NameTokenType.MetadataImageIntellectualGenre:
                    return I18N.STRING_TOKEN_METADATA_IMAGE_INTELLECTUAL_GENRE;

                case NameTokenType.MetadataImageScene:
                    return I18N.STRING_TOKEN_METADATA_IMAGE_SCENE;

                case NameTokenType.MetadataImageLocation:
                    return I18N.STRING_TOKEN_METADATA_IMAGE_LOCATION;

                case NameTokenType.MetadataImageCity:
                    return I18N.STRING_TOKEN_METADATA_IMAGE_CITY;

                case NameTokenType.MetadataImageStateProvince:
                    return I18N.STRING_TOKEN_METADATA_IMAGE_STATE;

                case NameTokenType.MetadataImageCountry:
                    return I18N.STRING_TOKEN_METADATA_IMAGE_COUNTRY;

                case NameTokenType.MetadataImageIsoCountryCode:
                    return I18N.STRING_TOKEN_METADATA_IMAGE_ISO_COUNTRY_CODE;

                case NameTokenType.MetadataStatusTitle:
                    return I18N.STRING_TOKEN_METADATA_STATUS_TITLE;

                case NameTokenType.MetadataStatusJobIdentifier:
                    return I18N.STRING_TOKEN_METADATA_STATUS_JOB_IDENTIFIER;

                case NameTokenType.MetadataStatusInstructions:
                    return I18N.STRING_TOKEN_METADATA_STATUS_INSTRUCTIONS;

                case NameTokenType.MetadataStatusProvider:
                    return I18N.STRING_TOKEN_METADATA_STATUS_PROVIDER;

                case NameTokenType.MetadataStatusSource:
                    return I18N.STRING_TOKEN_METADATA_STATUS_SOURCE;

                case NameTokenType.MetadataStatusCopyrightNotice:
                    return I18N.STRING_TOKEN_METADATA_STATUS_COPYRIGHT_NOTICE;

                case NameTokenType.MetadataStatusUsageTerms:
                    return I18N.STRING_TOKEN_METADATA_STATUS_RIGHTS_USAGE_TERMS;

                case NameTokenType.MetadataGettyPersonality:
                    return I18N.STRING_TOKEN_METADATA_GETTY_PERSONALITY;

                case NameTokenType.MetadataGettyOriginalFilename:
                    return I18N.STRING_TOKEN_METADATA_GETTY_ORIGINAL_FILENAME;

                case NameTokenType.MetadataGettyParentMeid:
                    return I18N.STRING_TOKEN_METADATA_GETTY_PARENT_MEID;

                case NameTokenType.SessionSubPath:
                    return I18N.STRING_TOKEN_SESSION_SUB_PATH;

                case NameTokenType.SessionSubPathLong:
                    return I18N.STRING_TOKEN_SESSION_SUB_PATH_LONG;

                case NameTokenType.ImageFolderName:
                    return I18N.STRING_TOKEN_IMAGE_FOLDER_NAME;

                case NameTokenType.CollectionName:
                    return I18N.STRING_TOKEN_COLLECTION_NAME;

                default:
                    // Counter and UserString land here, which is what makes constructing a
                    // NameToken with either of them throw.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
