/*
 * Enumerates the token kinds a destination name can be built from, such as names, counters, dates
 * and camera, IPTC and Getty metadata fields. Each member has an explicit number and members are
 * grouped by topic rather than by value, so the values run out of order and leave gaps.
 */
using System.Runtime.CompilerServices;
using ALLATO.Framework;

namespace ALLATO.Common.DestinationNaming
{
    /// <summary>
    /// Represents a naming token type
    /// </summary>
    public enum NameTokenType
    {
        /// <summary>
        /// No member is 0, so an unset NameTokenType field holds a value that names no token.
        /// </summary>
        OriginalName = 1,

        MetadataCameraSerial = 2,

        CameraCounter = 3,

        DestinationFolderName = 4,

        CaptureCustomName = 5,
        
        JobName = 6,
        
        SubName = 7,

        /// <summary>
        /// Numbering jumps here from 7 to 19, and values such as 17 and 18 appear nowhere in this
        /// enum, so a new member can't assume that the next free number follows the last one
        /// listed.
        /// </summary>
        DocumentName = 19,
        
        RecipeName = 20,

        /// <summary>
        /// RecipeFormat = 86 sits among the low values, while the next higher values, 87 to 94, are
        /// at the end of the enum.
        /// </summary>
        RecipeFormat = 86,

        VariantPosition = 21,

        Orientation = 22,
        
        UserString = 12,
        
        Counter = 13,
        
        DateTime = 14,  

        ClipboardContents = 16, 

        // ---

        MetadataRating = 23,

        MetadataColorTag = 24,
 
        MetadataColorSpace = 25,

        MetadataDimensions = 26,

        MetadataFormat = 27,

        MetadataFirmware = 28,

        // ---

        MetadataLens = 29,

        MetadataFlashCompensation = 30,

        MetadataDriveMode = 31,
  
        MetadataWhiteBalance = 32,

        // ---

        MetadataCameraMake = 33,

        MetadataCameraModel = 34,

        MetadataCameraSoftware = 35,

        MetadataCameraOwner = 36,

        // ---

        MetadataISO = 10,

        MetadataShutterSpeed = 9,

        MetadataAperture = 8,

        MetadataExposureCompensation = 40,

        MetadataExposureFlashMode = 41,

        MetadataExposureProgram = 42,  

        MetadataExposureMode = 43,
        
        MetadataExposureMeteringMode = 44,

        MetadataFocalLength = 11,  

        /// <summary>
        /// This is a separate token from MetadataWhiteBalance = 32, with its own value.
        /// </summary>
        MetadataExposureWhiteBalance = 45,

        MetadataGpsLatitude = 46,

        MetadataGpsLongitude = 47,

        MetadataGpsAltitude = 48,

        // --- // IPTC Core: Contact

        MetadataContactCreator = 50,

        MetadataContactCreatorsTitle = 51,

        MetadataContactAddress = 52,

        MetadataContactCity = 53,

        MetadataContactStateProvince = 54,

        MetadataContactPostalCode = 55,

        MetadataContactCountry = 56,

        MetadataContactPhones = 57,

        MetadataContactEmails = 58,

        MetadataContactWebsites = 59,


        // --- // IPTC Core: Content

        MetadataContentHeadline = 60,

        MetadataContentDescription = 61,

        MetadataContentCategory = 62,

        MetadataContentSupplementalCategories = 63,

        MetadataContentSubjectCode = 64,

        MetadataContentDescriptionWriter = 65,

        MetadataImageIntellectualGenre = 70,

        MetadataImageScene = 71,

        /// <summary>
        /// ImageLocation takes 15, out of step with its neighbours at 72 to 75.
        /// </summary>
        MetadataImageLocation = 15,

        MetadataImageCity = 72,

        MetadataImageStateProvince = 73,

        MetadataImageCountry = 74,

        MetadataImageIsoCountryCode = 75,

        // --- // IPTC Core: Status

        MetadataStatusTitle = 76,  

        MetadataStatusJobIdentifier = 77,

        MetadataStatusInstructions = 78,

        MetadataStatusProvider = 79,

        MetadataStatusSource = 80,

        MetadataStatusCopyrightNotice = 81,

        MetadataStatusUsageTerms = 82,


        // ---  // Getty

        MetadataGettyPersonality = 83,

        MetadataGettyOriginalFilename = 84,

        MetadataGettyParentMeid = 85,

        SessionSubPath = 87,    

        SessionSubPathLong = 88, 
  
        ImageFolderName = 89, 
        
        CollectionName = 90,

        MetadataMultishotSequenceId = 91,

        MetadataMultishotType = 92,

        MetadataMultishotCount = 93,

        MetadataMultishotTotal = 94,
    }
}
