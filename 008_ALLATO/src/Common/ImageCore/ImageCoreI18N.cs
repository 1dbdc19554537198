/*
 * Turns English text, metadata field ids and enumerated metadata values into localized display
 * strings, and falls back to the input or to a generic unknown label when no translation exists.
 * Free-form English is reduced to a resource key by ResourceSuffixFromEnglish and looked up
 * through two lazily created ResourceManager fields. s_resourceStringsMan is shared by Translate
 * and TranslateWhiteBalance, and s_i18nResourcesMan is used only by TranslateWhiteBalance. Group
 * names, field ids and enum values are matched in switch statements that return ResourceStrings or
 * ImageCoreI18NResources properties directly, without touching those fields. No call order is
 * needed, because each method creates the manager it uses on first use.
 */
namespace ALLATO.Common.ImageCore
{
    using System;
    using System.Resources;

    /// <summary>
    /// Internationalization utilities for strings that come out of ImageCore.  Often times these are English-only
    /// strings that cannot be directly linked because they are come from the field definitions database inside
    /// ImageCore.  This class has methods for translating these various English strings into localized text that
    /// can be shown to the user.
    /// </summary>
    public static class ImageCoreI18N
    {
        // the resource manager to load translations from

        /// <summary>
        /// The resource manager used to look up resource strings.  This is independent of the
        /// standard CLR resource name overrides since imagecore data is dynamic.
        /// </summary>
        private static ResourceManager s_resourceStringsMan;

        /// <summary>
        /// The resource manager used to look up resource strings.  This is independent of the
        /// standard CLR resource name overrides since imagecore data is dynamic.
        /// </summary>
        private static ResourceManager s_i18nResourcesMan;

        /// <summary>
        /// Takes an English string that was sourced from imagecore's metadata definition database, and
        /// tries to find the matching resource that has been localized.  A fall back to the
        /// original English value is done if no match is found.
        /// </summary>
        /// <param name="argEnglish">The English input string.</param>
        /// <returns>The localized form if possible, otherwise the original English string.</returns>
        [GARTARO.ResharperAnnotations.CanBeNull]
        public static string Translate(string argEnglish)
        {
            // The shared manager is built on the first call to either Translate or
            // TranslateWhiteBalance and is then reused. Both methods build it from the same base
            // name and assembly, so whichever method runs first creates the instance the other one
            // reads afterwards.
            if (s_resourceStringsMan == null)
            {
                // The base name and typeof(ResourceStrings).Assembly tell ResourceManager which
                // embedded table to open. GetString then resolves keys for the current UI culture
                // and falls back through parent cultures to the neutral resources in that
                // assembly.
                s_resourceStringsMan = new ResourceManager("ALLATO.Common.ImageCore.ResourceStrings", typeof(ResourceStrings).Assembly);
            }

            // if it is null, return null
            if (string.IsNullOrEmpty(argEnglish))
            {
                // Both null and the empty string come back as null rather than as the input, so a
                // caller that passes an empty string receives null. The early return also keeps
                // ResourceSuffixFromEnglish from being called with null, where reading
                // argEnglish.Length would throw.
                return null;
            }

            // The key is the fixed "IC_" prefix plus the normalized suffix. For example, "Shutter
            // Speed" is lowercased to "shutter speed", the space becomes an underscore, and the
            // lookup key is "IC_shutter_speed". Inputs that differ only in case or in
            // non-alphanumeric characters, such as "F-Stop" and "f stop", produce the same key and
            // therefore share one translation.
            string key = "IC_" + ResourceSuffixFromEnglish(argEnglish);

            // do a lookup in the resource manager
            string localVal = s_resourceStringsMan.GetString(key);

            // if we got something other than a null back, return it, otherwise return the original
            if (!string.IsNullOrEmpty(localVal))
            {
                // GetString returns null when the key is not found for the current culture or its
                // fallbacks, so a non-empty result means a translation exists. An entry that is
                // present but empty is treated the same as a missing one.
                return localVal;
            }

            // With no usable resource, the original English argument is returned unchanged, so any
            // non-empty input always yields displayable text.
            return argEnglish;
        }

        /// <summary>
        /// Translates a whitebalance name to the corresponding value
        /// </summary>
        /// <param name="argEnglish">the name of the white balance</param>
        /// <returns>the translated value</returns>
        public static string TranslateWhiteBalance(string argEnglish)
        {
            // argEnglish must not be null, because ToUpper is called on it without a check. Unlike
            // Translate, an empty string is not turned into null: both lookups run with the bare
            // prefixes "WBNAME_" and "WB_", and if neither finds anything the empty input is
            // returned unchanged.
            if (s_i18nResourcesMan == null)
            {
                // This manager reads a different resource table from s_resourceStringsMan. Only the
                // white balance names with the "WBNAME_" prefix are looked up through it.
                s_i18nResourcesMan = new ResourceManager("ALLATO.Common.ImageCore.ImageCoreI18NResources", typeof(ResourceStrings).Assembly);
            }

            // first lookup the exact name
            string translated = s_i18nResourcesMan.GetString("WBNAME_" + argEnglish.ToUpper());

            // check if we found anything
            if (string.IsNullOrEmpty(translated))
            {
                // otherwise try using the generic translation
                if (s_resourceStringsMan == null)
                {
                    // The generic table is consulted only when the exact-name lookup fails. The
                    // two keys are built differently: the first upper-cases the name but keeps
                    // every other character, while this one uses the lowercased underscore suffix.
                    // For "Cloudy Day", the first key is "WBNAME_CLOUDY DAY" and this one is
                    // "WB_cloudy_day". If Translate has not yet created the shared manager, it is
                    // created here with the same base name and assembly.
                    s_resourceStringsMan = new ResourceManager("ALLATO.Common.ImageCore.ResourceStrings", typeof(ResourceStrings).Assembly);
                }

                // get the value from the generic table
                translated = s_resourceStringsMan.GetString("WB_" + ResourceSuffixFromEnglish(argEnglish));
            }

            // check for failed lookup
            if (string.IsNullOrEmpty(translated))
            {
                // return the english itself
                return argEnglish;
            }

            // return the translated string
            return translated;
        }

        /// <summary>
        /// Creates a resource key suffix from an English string.  The way it currently
        /// works is that it takes all letters and numbers and makes them lower case, and converts any other
        /// character into an underscore.
        /// </summary>
        /// <param name="argEnglish">The input string to convert.</param>
        /// <returns>The output resource key suffix.</returns>
        public static string ResourceSuffixFromEnglish(string argEnglish)
        {
            // create the result string builder
            System.Text.StringBuilder sb = new System.Text.StringBuilder(argEnglish.Length);

            // lowercase the whole string
            string lower = argEnglish.ToLowerInvariant();

            // loop over all characters
            for (int i = 0; i < lower.Length; i++)
            {
                // get the char
                char ch = lower[i];

                // look for letters or numbers
                int ich = (int)ch;
                // Only ASCII a-z and 0-9 are kept. Upper-case ASCII letters already fall into a-z
                // after ToLowerInvariant, while spaces, punctuation and any non-ASCII character,
                // accented letters included, each become one underscore. For example, "EXIF -
                // Exposure" gives "exif___exposure", with three underscores for the space, hyphen
                // and space. Exactly one character is appended per input char, so the suffix is as
                // long as the lowercased string.
                if ((ich >= (int)'a' && ich <= (int)'z') ||
                    (ich >= (int)'0' && ich <= (int)'9'))
                {
                    // yes, it's a letter
                    sb.Append(ch);
                }
                else
                {
                    // not a letter
                    sb.Append('_');
                }
            }

            // For non-null input the result is never null, and an empty input gives an empty
            // suffix. A null input throws when argEnglish.Length is read, so callers must check
            // first, as Translate does before building its key.
            return sb.ToString();
        }

        /// <summary>
        /// Translate a metadata group name (as it comes from imagecore) into a localized string
        /// </summary>
        /// <param name="argName">the english group name</param>
        /// <returns>the localized form of the metadata group name</returns>
        public static string TranslateMetadataGroupName(string argName)
        {
            // switch on the group name to translate until ImageCore migrates to the new field ids
            switch (argName)
            {
                // Group names are matched exactly and case-sensitively, including the spaces
                // around the hyphens. A null argName matches no case and reaches the default
                // branch, which returns it unchanged as null.
                case "Basic":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_BASIC;
                case "EXIF - Exposure":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_EXIFEXPOSURE;
                case "EXIF - Camera":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_EXIFCAMERA;
                // "Keywords" here and "IPTC - Keywords" below both return
                // LEAD_METADATA_IPTC_CONTENT_KEYWORDS, the same string used as a field label. The
                // two group names therefore display identically.
                case "Keywords":
                    return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_KEYWORDS;
                case "IPTC - Content":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_IPTCCONTENT;
                case "IPTC - Image":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_IPTCIMAGE;
                case "IPTC - Contact":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_IPTCCONTACT;
                case "IPTC - Status":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_IPTCSTATUS;
                case "IPTC - Keywords":
                    return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_KEYWORDS;
                case "Vendor Specific":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_VENDORSPECIFIC;
                case "EXIF - GPS":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_EXIFGPS;
                case "IPTC - Getty":
                    return ImageCoreI18NResources.LEAD_METADATACATEGORY_IPTCGETTY;
                // Any group name without a case is shown in the English form it arrived in, so a
                // new group from the metadata definitions still displays, but untranslated.
                default:
                    return argName;
            }
        }

        /// <summary>
        /// Maps a metadata field id to a localized label, with the flag choosing between two
        /// parallel switches. When the flag is true, most labels come from ImageCoreI18NResources;
        /// when it is false, all labels come from ResourceStrings. Ids are compared exactly and
        /// case-sensitively. A null id, or an id the chosen switch does not list, returns
        /// argEnglishName unchanged, which may itself be null. Because the flag defaults to false,
        /// callers that omit it get the ResourceStrings labels. A new field id needs a case in both
        /// switches, or one of the two modes will show only the English name.
        /// </summary>
        public static string TranslateMetadataFieldName(string argFieldId, string argEnglishName, bool argUseImageCoreResources = false)
        {
            // When the flag is set, this branch always returns, so the second switch is never
            // reached. Even in this branch, four ids resolve through ResourceStrings: urgency and
            // the multishot type, count and total ids.
            if (argUseImageCoreResources)
            {
                // map the field Id to it's corresponding localized string
                switch (argFieldId)
                {
                    case "IB_I_WIDTH":
                        return ImageCoreI18NResources.IMAGEWIDTH;
                    case "IB_I_HEIGHT":
                        return ImageCoreI18NResources.IMAGEHEIGHT;
                    case "IB_S_BASIC_FILENAME":
                        return ImageCoreI18NResources.LEAD_METADATA_FILENAME_FULL;
                    case "IB_I_BASIC_RATING":
                        return ImageCoreI18NResources.LEAD_METADATA_RATING_FULL;
                    case "IB_S_BASIC_URGENCY":
                        // Urgency reads ResourceStrings.IC_urgency, the same property the second
                        // switch returns, so this id shows identical text in both modes.
                        return ResourceStrings.IC_urgency;
                    case "IB_S_BASIC_CAPTION":
                        return ImageCoreI18NResources.LEAD_METADATA_CAPTION_FULL;
                    case "IB_S_BASIC_COPYRIGHT":
                        return ImageCoreI18NResources.LEAD_METADATA_COPYRIGHT_FULL;

                    // exposure group
                    case "IB_F_EXP_SHUTTERSPEED":
                        return ImageCoreI18NResources.LEAD_METADATA_SHUTTER_SPEED_FULL;
                    case "IB_F_EXP_APERTURE": // an odd case
                        return ImageCoreI18NResources.LEAD_METADATA_APERTURE_BY_FNUMBER_FULL;
                    // Whichever of the two ISO id spellings arrives, the result is
                    // LEAD_METADATA_ISO_FULL. The second switch folds the same pair onto IC_iso.
                    case "IB_S_EXP_ISO":
                    case "IB_I_ISO": // another odd case, both folded together
                        return ImageCoreI18NResources.LEAD_METADATA_ISO_FULL;
                    // The S and F variants of exposure compensation, and further down of flash
                    // compensation, each share one label. Removing one label of a pair would make
                    // that id fall through to argEnglishName in this mode only.
                    case "IB_S_EXP_EXPOSURECOMPENSATION":
                    case "IB_F_EXP_EXPOSURECOMPENSATION": // same as before
                        return ImageCoreI18NResources.LEAD_METADATA_EXPOSURE_BIAS_FULL;
                    case "IB_I_EXP_FLASHMODE":
                        return ImageCoreI18NResources.LEAD_METADATA_FLASH_MODE_FULL;
                    case "IB_S_EXP_FLASHCOMPENSATION":
                    case "IB_F_EXP_FLASHCOMPENSATION":
                        return ImageCoreI18NResources.LEAD_METADATA_FLASH_BIAS_FULL;
                    case "IB_I_EXP_EXPOSUREPROG":
                        return ImageCoreI18NResources.LEAD_METADATA_EXPOSURE_PROGRAM_FULL;
                    case "IB_I_EXP_EXPOSUREMODE":
                        return ImageCoreI18NResources.LEAD_METADATA_EXPOSUREMODE_FULL;
                    case "IB_I_EXP_METERINGMODE":
                        return ImageCoreI18NResources.LEAD_METADATA_METERING_MODE_FULL;
                    case "IB_I_EXP_DRIVEMODE":
                        return ImageCoreI18NResources.LEAD_METADATA_DRIVE_MODE_FULL;
                    case "IB_F_EXP_FOCALLENGTH":
                        return ImageCoreI18NResources.LEAD_METADATA_FOCAL_LENGTH_FULL;
                    // In this branch, the exposure white balance id and IB_S_VENDOR_WHITEBALANCE
                    // further down both return LEAD_METADATA_NAMED_WHITE_BALANCE_FULL.
                    case "IB_I_EXP_WHITEBALANCE":
                        return ImageCoreI18NResources.LEAD_METADATA_NAMED_WHITE_BALANCE_FULL;
                    case "IB_S_EXP_COLORSPACE":
                        return ImageCoreI18NResources.LEAD_METADATA_COLOR_SPACE_FULL;
                    case "IB_S_EXP_DIMENSIONS":
                        return ImageCoreI18NResources.LEAD_METADATA_IMAGE_DIMENSION_FULL;
                    case "IB_S_EXP_FORMAT":
                        return ImageCoreI18NResources.LEAD_METADATA_FORMAT_FULL;
                    case "IB_S_EXP_DATE":
                        return ImageCoreI18NResources.LEAD_METADATA_DATE_FULL;

                    // camera group
                    case "IB_S_CAMERA_MAKE":
                        // The camera ids return the _ABRV variants of their constants, whereas the
                        // basic and exposure ids above return _FULL variants.
                        return ImageCoreI18NResources.LEAD_METADATA_MAKE_ABRV;
                    case "IB_S_CAMERA_MODEL":
                        return ImageCoreI18NResources.LEAD_METADATA_MODEL_ABRV;
                    case "IB_S_CAMERA_SERIAL":
                        return ImageCoreI18NResources.LEAD_METADATA_CAMERASERIAL_ABRV;
                    case "IB_S_CAMERA_FIRMWARE":
                        return ImageCoreI18NResources.LEAD_METADATA_FIRMWARE_ABRV;
                    case "IB_S_CAMERA_SOFTWARE":
                        return ImageCoreI18NResources.LEAD_METADATA_SOFTWARE_ABRV;
                    case "IB_S_CAMERA_OWNER":
                        return ImageCoreI18NResources.LEAD_METADATA_ARTIST_NAME_ABRV;
                    case "IB_S_CAMERA_LENS":
                        return ImageCoreI18NResources.LEAD_METADATA_FOCAL_LENGTH_RANGE_ABRV;

                    // contact group
                    case "IB_S_CONTACT_CREATOR":
                        // Each contact id maps to the LEAD_METADATA_IPTC_CONTACT_ constant with
                        // the same suffix; for example, IB_S_CONTACT_STATE_PROVINCE maps to
                        // LEAD_METADATA_IPTC_CONTACT_STATE_PROVINCE.
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_CREATOR;
                    case "IB_S_CONTACT_CREATORSTITLE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_CREATORSTITLE;
                    case "IB_S_CONTACT_ADDRESS":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_ADDRESS;
                    case "IB_S_CONTACT_CITY":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_CITY;
                    case "IB_S_CONTACT_STATE_PROVINCE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_STATE_PROVINCE;
                    case "IB_S_CONTACT_POSTALCODE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_POSTALCODE;
                    case "IB_S_CONTACT_COUNTRY":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_COUNTRY;
                    case "IB_S_CONTACT_PHONES":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_PHONES;
                    case "IB_S_CONTACT_EMAILS":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_EMAILS;
                    case "IB_S_CONTACT_WEBSITES":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTACT_WEBSITES;

                    // content group
                    case "IB_S_CONTENT_HEADLINE":
                        // The content ids follow the same pattern: the id suffix is reused after
                        // LEAD_METADATA_IPTC_CONTENT_.
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_HEADLINE;
                    case "IB_S_CONTENT_DESCRIPTION":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_DESCRIPTION;
                    case "IB_S_CONTENT_KEYWORDS":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_KEYWORDS;
                    case "IB_S_CONTENT_SUBJECTCODE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_SUBJECTCODE;
                    case "IB_S_CONTENT_DESCRIPTIONWRITER":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_DESCRIPTIONWRITER;

                    // image group
                    case "IB_S_IMAGE_DATECREATED":
                        // The image ids map to LEAD_METADATA_IPTC_IMAGE_ constants with matching
                        // suffixes, in the same way as the contact and content ids above.
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_DATECREATED;
                    case "IB_S_IMAGE_INTELLECTUALGENRE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_INTELLECTUALGENRE;
                    case "IB_S_IMAGE_SCENE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_SCENE;
                    case "IB_S_IMAGE_LOCATION":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_LOCATION;
                    case "IB_S_IMAGE_CITY":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_CITY;
                    case "IB_S_IMAGE_STATE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_STATE;
                    case "IB_S_IMAGE_ISOCOUNTRYCODE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_ISOCOUNTRYCODE;

                    // status group
                    case "IB_S_STATUS_TITLE":
                        // The status ids map to LEAD_METADATA_IPTC_STATUS_ constants with matching
                        // suffixes, and the same holds for IB_S_STATUS_URL further down.
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_TITLE;
                    case "IB_S_STATUS_JOBIDENTIFIER":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_JOBIDENTIFIER;
                    case "IB_S_STATUS_INSTRUCTIONS":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_INSTRUCTIONS;
                    case "IB_S_STATUS_PROVIDER":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_PROVIDER;
                    case "IB_S_STATUS_SOURCE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_SOURCE;
                    case "IB_S_STATUS_COPYRIGHTNOTICE":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_COPYRIGHTNOTICE;
                    case "IB_S_STATUS_USAGETERMS":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_USAGETERMS;

                    // vendor group
                    case "IB_S_IMAGE_COUNTRY":
                        // IB_S_IMAGE_COUNTRY is listed under the vendor heading but returns the
                        // IPTC image country constant. Where a case sits in a switch has no effect
                        // on matching.
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_IMAGE_COUNTRY;

                    case "IB_S_VENDOR_WHITEBALANCE":
                        return ImageCoreI18NResources.LEAD_METADATA_NAMED_WHITE_BALANCE_FULL;

                    // newer fields
                    case "IB_S_STATUS_URL":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_STATUS_URL;

                    // GPS group
                    case "IB_S_GPS_LATITUDE":
                        return ImageCoreI18NResources.LEAD_METADATA_GPS_LATITUDE_FULL;
                    case "IB_S_GPS_LONGITUDE":
                        return ImageCoreI18NResources.LEAD_METADATA_GPS_LONGITUDE_FULL;
                    case "IB_S_GPS_ALTITUDE":
                        return ImageCoreI18NResources.LEAD_METADATA_GPS_ALTITUDE_FULL;
                    case "IB_S_CONTENT_SUPPLEMENTALCATEGORIES":
                        // The supplemental-category and category ids are content fields, even
                        // though they sit after the GPS cases; they resolve to
                        // LEAD_METADATA_IPTC_CONTENT_ constants.
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_SUPPLEMENTALCATEGORIES;
                    case "IB_S_CONTENT_CATEGORY":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_CONTENT_CATEGORY;

                    // getty group
                    case "IB_S_GETTY_PARENTMEID":
                        // These three ids map to LEAD_METADATA_IPTC_ constants whose suffixes
                        // match the id suffixes.
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_GETTY_PARENTMEID;
                    case "IB_S_GETTY_ORIGINALFILENAME":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_GETTY_ORIGINALFILENAME;
                    case "IB_S_GETTY_PERSONALITY":
                        return ImageCoreI18NResources.LEAD_METADATA_IPTC_GETTY_PERSONALITY;

                    // the label ProMedia metadata field
                    case "IB_S_BASIC_LABEL":
                        return ImageCoreI18NResources.LEAD_METADATA_LABEL_FULL;

                    // multishot group
                    case "IB_S_MULTISHOT_SEQUENCEID":
                        return ImageCoreI18NResources.LEAD_METADATA_SEQUENCEID;
                    case "IB_S_MULTISHOT_SEQUENCEINFO":
                        return ImageCoreI18NResources.LEAD_METADATA_SEQUENCEINFO;
                    case "IB_I_MULTISHOT_TYPE":
                        // The multishot type, count and total labels come from ResourceStrings in
                        // both modes, so these three ids read the same whichever flag value is
                        // passed.
                        return ResourceStrings.MULTISHOT_TYPE;
                    case "IB_I_MULTISHOT_COUNT":
                        return ResourceStrings.MULTISHOT_COUNT;
                    case "IB_I_MULTISHOT_TOTAL":
                        return ResourceStrings.MULTISHOT_TOTAL;
                    default:
                        // Any other id, such as a field that is newly added to the metadata
                        // definitions, shows the English name the caller supplied.
                        return argEnglishName;
                }
            }

            // This switch is reached only when the flag is false. Every id here resolves to a
            // ResourceStrings IC_ property, except the multishot ids, which use the MULTISHOT_
            // properties.
            switch (argFieldId)
            {
                // The basic and exposure ids map to IC_ properties whose names are short lowercase
                // forms of the field, such as IC_image_width for IB_I_WIDTH.
                case "IB_I_WIDTH":
                    return ResourceStrings.IC_image_width;
                case "IB_I_HEIGHT":
                    return ResourceStrings.IC_image_height;
                case "IB_S_BASIC_FILENAME":
                    return ResourceStrings.IC_file_name;
                case "IB_I_BASIC_RATING":
                    return ResourceStrings.IC_rating;
                case "IB_S_BASIC_URGENCY":
                    return ResourceStrings.IC_urgency;
                case "IB_S_BASIC_CAPTION":
                    return ResourceStrings.IC_caption;
                case "IB_S_BASIC_COPYRIGHT":
                    return ResourceStrings.IC_copyright;

                // exposure
                case "IB_F_EXP_SHUTTERSPEED":
                    return ResourceStrings.IC_shutter_speed;
                case "IB_F_EXP_APERTURE": // an odd case
                    return ResourceStrings.IC_aperture;
                case "IB_S_EXP_ISO":
                // As in the first switch, both ISO id spellings share IC_iso, and the S and F
                // compensation pairs below share one label each.
                case "IB_I_ISO": // another odd case, both folded together
                    return ResourceStrings.IC_iso;
                case "IB_S_EXP_EXPOSURECOMPENSATION":
                case "IB_F_EXP_EXPOSURECOMPENSATION": // same as before
                    return ResourceStrings.IC_exposure_compensation;
                case "IB_I_EXP_FLASHMODE":
                    return ResourceStrings.IC_flash_mode;
                case "IB_S_EXP_FLASHCOMPENSATION":
                case "IB_F_EXP_FLASHCOMPENSATION":
                    return ResourceStrings.IC_flash_compensation;
                case "IB_I_EXP_EXPOSUREPROG":
                    return ResourceStrings.IC_exposure_program;
                case "IB_I_EXP_EXPOSUREMODE":
                    return ResourceStrings.IC_exposure_mode;
                case "IB_I_EXP_METERINGMODE":
                    return ResourceStrings.IC_metering_mode;
                case "IB_I_EXP_DRIVEMODE":
                    return ResourceStrings.IC_drive_mode;
                case "IB_F_EXP_FOCALLENGTH":
                    return ResourceStrings.IC_focal_length;
                case "IB_I_EXP_WHITEBALANCE":
                    return ResourceStrings.IC_white_balance;
                case "IB_S_EXP_COLORSPACE":
                    return ResourceStrings.IC_color_space;
                case "IB_S_EXP_DIMENSIONS":
                    return ResourceStrings.  IC_dimensions;
                case "IB_S_EXP_FORMAT":
                    return ResourceStrings.IC_format;
                case "IB_S_EXP_DATE":
                    return ResourceStrings.IC_date;

                // camera
                case "IB_S_CAMERA_MAKE":
                    return ResourceStrings.IC_make;
                case "IB_S_CAMERA_MODEL":
                    return ResourceStrings.IC_model;
                case "IB_S_CAMERA_SERIAL":
                    return ResourceStrings.IC_camera_serial_number;
                case "IB_S_CAMERA_FIRMWARE":
                    return ResourceStrings.IC_firmware;
                case "IB_S_CAMERA_SOFTWARE":
                    return ResourceStrings.IC_software;
                case "IB_S_CAMERA_OWNER":
                    return ResourceStrings.IC_camera_owner;
                case "IB_S_CAMERA_LENS":
                    return ResourceStrings.IC_lens;

                // contact
                case "IB_S_CONTACT_CREATOR":
                    // Each contact id maps to an IC_contact_ property whose suffix is the
                    // lowercased id suffix; for example, IB_S_CONTACT_CREATORSTITLE maps to
                    // IC_contact_creatorstitle.
                    return ResourceStrings.IC_contact_creator;
                case "IB_S_CONTACT_CREATORSTITLE":
                    return ResourceStrings.IC_contact_creatorstitle;
                case "IB_S_CONTACT_ADDRESS":
                    return ResourceStrings.IC_contact_address;
                case "IB_S_CONTACT_CITY":
                    return ResourceStrings.IC_contact_city;
                case "IB_S_CONTACT_STATE_PROVINCE":
                    return ResourceStrings.IC_contact_state_province;
                case "IB_S_CONTACT_POSTALCODE":
                    return ResourceStrings.IC_contact_postalcode;
                case "IB_S_CONTACT_COUNTRY":
                    return ResourceStrings.IC_contact_country;
                case "IB_S_CONTACT_PHONES":
                    return ResourceStrings.IC_contact_phones;
                case "IB_S_CONTACT_EMAILS":
                    return ResourceStrings.IC_contact_emails;
                case "IB_S_CONTACT_WEBSITES":
                    return ResourceStrings.IC_contact_websites;

                // content
                case "IB_S_CONTENT_HEADLINE":
                    // The content, image and status ids below follow the same pattern, with
                    // IC_content_, IC_image_ and IC_status_ prefixes.
                    return ResourceStrings.IC_content_headline;
                case "IB_S_CONTENT_DESCRIPTION":
                    return ResourceStrings.IC_content_description;
                case "IB_S_CONTENT_KEYWORDS":
                    return ResourceStrings.IC_content_keywords;
                case "IB_S_CONTENT_SUBJECTCODE":
                    return ResourceStrings.IC_content_subjectcode;
                case "IB_S_CONTENT_DESCRIPTIONWRITER":
                    return ResourceStrings.IC_content_descriptionwriter;

                // image group        
                case "IB_S_IMAGE_DATECREATED":
                    return ResourceStrings.IC_image_datecreated;
                case "IB_S_IMAGE_INTELLECTUALGENRE":
                    return ResourceStrings.IC_image_intellectualgenre;
                case "IB_S_IMAGE_SCENE":
                    return ResourceStrings.IC_image_scene;
                case "IB_S_IMAGE_LOCATION":
                    return ResourceStrings.IC_image_location;
                case "IB_S_IMAGE_CITY":
                    return ResourceStrings.IC_image_city;
                case "IB_S_IMAGE_STATE":
                    return ResourceStrings.IC_image_state;
                case "IB_S_IMAGE_ISOCOUNTRYCODE":
                    return ResourceStrings.IC_image_isocountrycode;
                    
                // status
                case "IB_S_STATUS_TITLE":
                    return ResourceStrings.IC_status_title;
                case "IB_S_STATUS_JOBIDENTIFIER":
                    return ResourceStrings.IC_status_jobidentifier;
                case "IB_S_STATUS_INSTRUCTIONS":
                    return ResourceStrings.IC_status_instructions;
                case "IB_S_STATUS_PROVIDER":
                    return ResourceStrings.IC_status_provider;
                case "IB_S_STATUS_SOURCE":
                    return ResourceStrings.IC_status_source;
                case "IB_S_STATUS_COPYRIGHTNOTICE":
                    return ResourceStrings.IC_status_copyrightnotice;
                case "IB_S_STATUS_USAGETERMS":
                    return ResourceStrings.IC_status_usageterms;

                // vendor       
                case "IB_S_IMAGE_COUNTRY":
                    return ResourceStrings.IC_image_country;

                // Unlike the first switch, the vendor white balance id gets its own label,
                // IC_status_vendor_whitebalance, which is separate from the IC_white_balance label
                // returned for IB_I_EXP_WHITEBALANCE.
                case "IB_S_VENDOR_WHITEBALANCE":
                    return ResourceStrings.IC_status_vendor_whitebalance;

                // newer fields
                case "IB_S_STATUS_URL":
                    return ResourceStrings.IC_status_URL;

                // GPS
                case "IB_S_GPS_LATITUDE":
                    return ResourceStrings.IC_GPS_LAT;
                case "IB_S_GPS_LONGITUDE":
                    return ResourceStrings.IC_GPS_LONG;
                case "IB_S_GPS_ALTITUDE":
                    return ResourceStrings.IC_GPS_ALT;
                case "IB_S_CONTENT_SUPPLEMENTALCATEGORIES":
                    // As in the first switch, the two content category ids are listed after the
                    // GPS ids but return IC_content_ labels.
                    return ResourceStrings.IC_content_supplementalcategories;
                case "IB_S_CONTENT_CATEGORY":
                    return ResourceStrings.IC_content_category;

                // getty metadata group
                case "IB_S_GETTY_PARENTMEID":
                    return ResourceStrings.IC_getty_parent_media_id;
                case "IB_S_GETTY_ORIGINALFILENAME":
                    return ResourceStrings.IC_getty_original_filename;
                case "IB_S_GETTY_PERSONALITY":
                    return ResourceStrings.IC_getty_personality;

                // the label ProMedia metadata field
                case "IB_S_BASIC_LABEL":
                    return ResourceStrings.IC_basic_label;

                // multishot group
                case "IB_S_MULTISHOT_SEQUENCEID":
                    // The five multishot ids return MULTISHOT_ properties instead of IC_ ones. The
                    // type, count and total values are the same properties the first switch
                    // returns for those ids.
                    return ResourceStrings.MULTISHOT_SEQUENCEID;
                case "IB_I_MULTISHOT_SEQUENCEINFO":
                    return ResourceStrings.MULTISHOT_SEQUENCEINFO;
                case "IB_I_MULTISHOT_TYPE":
                    return ResourceStrings.MULTISHOT_TYPE;
                case "IB_I_MULTISHOT_COUNT":
                    return ResourceStrings.MULTISHOT_COUNT;
                case "IB_I_MULTISHOT_TOTAL":
                    return ResourceStrings.MULTISHOT_TOTAL;
                default:
                    // Unknown ids fall back to argEnglishName, just as the first switch's default
                    // does, so both modes show the same text for fields they do not list.
                    return argEnglishName;
            }
        }

        /// <summary>
        /// Translate the enumerated POMD exposure mode value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateExposureModeEnumValue(ImgCore.IC_POMDExposureMode_t argMode)
        {
            // Three named modes have labels. Any other value, including an integer outside the
            // enum's named members cast to it, returns the generic unknown label.
            switch (argMode)
            {
                case ImgCore.IC_POMDExposureMode_t.EPOMDAutoExposure:
                    return ImageCoreI18NResources.VALUE_METADATA_EXPOSURE_MODE_AUTO_FULL;
                // Manual exposure reuses the exposure-program manual string from
                // ImageCoreI18NResources, while the auto and bracket modes use
                // VALUE_METADATA_EXPOSURE_MODE_ strings.
                case ImgCore.IC_POMDExposureMode_t.EPOMDManualExposure:
                    return ImageCoreI18NResources.VALUE_METADATA_EXPOSURE_PROGRAM_MANUAL_FULL;
                case ImgCore.IC_POMDExposureMode_t.EPOMDAutoBracketExposure:
                    return ImageCoreI18NResources.VALUE_METADATA_EXPOSURE_MODE_BRACKET_FULL;
                default:
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }

        /// <summary>
        /// Translate the enumerated POMD white balance value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateWhiteBalanceEnumValue(ImgCore.IC_POMDWhiteBalance_t argMode)
        {
            // Only auto and manual have their own ResourceStrings text, named after the enum
            // members. Every other value returns VALUE_METADATA_GENERIC_UNKNOWN_FULL from
            // ImageCoreI18NResources.
            switch (argMode)
            {
                case ImgCore.IC_POMDWhiteBalance_t.EPOMDWhiteBalanceAuto:
                    return ResourceStrings.EPOMDWhiteBalanceAuto;
                case ImgCore.IC_POMDWhiteBalance_t.EPOMDWhiteBalanceManual:
                    return ResourceStrings.EPOMDWhiteBalanceManual;
                default:
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }

        /// <summary>
        /// Translate the enumerated POMD drive mode value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateDriveModeEnumValue(ImgCore.IC_POMDDriveMode_t argMode)
        {
            // Each listed member maps to the ResourceStrings property with its exact name.
            // POMDDriveModeUnknown is a named member with its own text, which can differ from the
            // generic unknown label that the default returns for values not listed.
            switch (argMode)
            {
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeUnknown:
                    return ResourceStrings.POMDDriveModeUnknown;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeSingleShot:
                    return ResourceStrings.POMDDriveModeSingleShot;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeContinuous:
                    return ResourceStrings.POMDDriveModeContinuous;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeContinuousLow:
                    return ResourceStrings.POMDDriveModeContinuousLow;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeContinuousHigh:
                    return ResourceStrings.POMDDriveModeContinuousHigh;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeSelfTimer:
                    return ResourceStrings.POMDDriveModeSelfTimer;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeMirrorUp:
                    return ResourceStrings.POMDDriveModeMirrorUp;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeBracketing:
                    return ResourceStrings.POMDDriveModeBracketing;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeInterval:
                    return ResourceStrings.POMDDriveModeInterval;
                case ImgCore.IC_POMDDriveMode_t.POMDDriveModeBurst:
                    return ResourceStrings.POMDDriveModeBurst;
                default:
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }

        /// <summary>
        /// Translate the enumerated POMD flash mode value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateFlashModeEnumValue(ImgCore.IC_POMDFlash_t argMode)
        {
            // Each of the 25 listed flash members maps to the ResourceStrings property with its
            // identical name. A new member needs both a case and a property of that name, or it
            // falls to the generic unknown label.
            switch (argMode)
            {
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNoFlash:
                    return ResourceStrings.EPOMDFlashNoFlash;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFired:
                    return ResourceStrings.EPOMDFlashFired;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNoStrobeReturn:
                    return ResourceStrings.EPOMDFlashNoStrobeReturn;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashStrobeReturnDetected:
                    return ResourceStrings.EPOMDFlashStrobeReturnDetected;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNotFired:
                    return ResourceStrings.EPOMDFlashNotFired;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashCompulsoryMode:
                    return ResourceStrings.EPOMDFlashCompulsoryMode;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashCompulsoryModeNoReturnLight:
                    return ResourceStrings.EPOMDFlashCompulsoryModeNoReturnLight;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashCompulsoryModeReturnLightDetected:
                    return ResourceStrings.EPOMDFlashCompulsoryModeReturnLightDetected;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNoFlashCompulsoryMode:
                    return ResourceStrings.EPOMDFlashNoFlashCompulsoryMode;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNoFlashNotFiredNoReturnLight:
                    return ResourceStrings.EPOMDFlashNoFlashNotFiredNoReturnLight;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNoFlashAutoMode:
                    return ResourceStrings.EPOMDFlashNoFlashAutoMode;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredAutoMode:
                    return ResourceStrings.EPOMDFlashFiredAutoMode;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredAutoModeNoReturnLight:
                    return ResourceStrings.EPOMDFlashFiredAutoModeNoReturnLight;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredAutoModeReturnLightDetected:
                    return ResourceStrings.EPOMDFlashFiredAutoModeReturnLightDetected;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNoFlashFunction:
                    return ResourceStrings.EPOMDFlashNoFlashFunction;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashNoFlashNoFlashFunction:
                    return ResourceStrings.EPOMDFlashNoFlashNoFlashFunction;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredRedEye:
                    return ResourceStrings.EPOMDFlashFiredRedEye;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredRedEyeNoReturnLight:
                    return ResourceStrings.EPOMDFlashFiredRedEyeNoReturnLight;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredRedEyeReturnLightDetected:
                    return ResourceStrings.EPOMDFlashFiredRedEyeReturnLightDetected;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredCompulsoryRedEye:
                    return ResourceStrings.EPOMDFlashFiredCompulsoryRedEye;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredCompulsoryRedEyeNoReturnLight:
                    return ResourceStrings.EPOMDFlashFiredCompulsoryRedEyeNoReturnLight;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredCompulsoryRedEyeReturnLightDetected:
                    return ResourceStrings.EPOMDFlashFiredCompulsoryRedEyeReturnLightDetected;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredAutoModeRedEye:
                    return ResourceStrings.EPOMDFlashFiredAutoModeRedEye;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredAutoRedEyeNoReturnLight:
                    return ResourceStrings.EPOMDFlashFiredAutoRedEyeNoReturnLight;
                case ImgCore.IC_POMDFlash_t.EPOMDFlashFiredAutoRedEyeReturnLightDetected:
                    return ResourceStrings.EPOMDFlashFiredAutoRedEyeReturnLightDetected;
                default:
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }

        /// <summary>
        /// Translate the enumerated POMD exposure program value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateExposureProgramEnumValue(ImgCore.IC_POMDExposureProgram_t argMode)
        {
            // EPOMDUndefinedProgram has its own ResourceStrings text, so only values outside the
            // nine listed members reach the generic unknown label from ImageCoreI18NResources.
            switch (argMode)
            {
                case ImgCore.IC_POMDExposureProgram_t.EPOMDUndefinedProgram:
                    return ResourceStrings.EPOMDUndefinedProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDManualProgram:
                    return ResourceStrings.EPOMDManualProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDNormalProgram:
                    return ResourceStrings.EPOMDNormalProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDAperturePriorityProgram:
                    return ResourceStrings.EPOMDAperturePriorityProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDShutterPriorityProgram:
                    return ResourceStrings.EPOMDShutterPriorityProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDCreativeProgram:
                    return ResourceStrings.EPOMDCreativeProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDActionProgram:
                    return ResourceStrings.EPOMDActionProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDPortraitProgram:
                    return ResourceStrings.EPOMDPortraitProgram;
                case ImgCore.IC_POMDExposureProgram_t.EPOMDLandscapeProgram:
                    return ResourceStrings.EPOMDLandscapeProgram;
                default:
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }

        /// <summary>
        /// Translate the enumerated POMD metering mode value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateMeteringModeEnumValue(ImgCore.IC_POMDMeteringMode_t argMode)
        {
            // Seven members are listed, and each maps to the ResourceStrings property of the same
            // name. EPOMDMeteringModeUnknown has its own entry, which is separate from the generic
            // unknown label used for unlisted values.
            switch (argMode)
            {
                case ImgCore.IC_POMDMeteringMode_t.EPOMDMeteringModeUnknown:
                    return ResourceStrings.EPOMDMeteringModeUnknown;
                case ImgCore.IC_POMDMeteringMode_t.EPOMDMeteringModeAverage:
                    return ResourceStrings.EPOMDMeteringModeAverage;
                case ImgCore.IC_POMDMeteringMode_t.EPOMDMeteringModeCenterWeightedAverage:
                    return ResourceStrings.EPOMDMeteringModeCenterWeightedAverage;
                case ImgCore.IC_POMDMeteringMode_t.EPOMDMeteringModeSpot:
                    return ResourceStrings.EPOMDMeteringModeSpot;
                case ImgCore.IC_POMDMeteringMode_t.EPOMDMeteringModeMultiSpot:
                    return ResourceStrings.EPOMDMeteringModeMultiSpot;
                case ImgCore.IC_POMDMeteringMode_t.EPOMDMeteringModePattern:
                    return ResourceStrings.EPOMDMeteringModePattern;
                case ImgCore.IC_POMDMeteringMode_t.EPOMDMeteringModePartial:
                    return ResourceStrings.EPOMDMeteringModePartial;
                default:
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }

        /// <summary>
        /// Translate the enumerated POMD multishot type value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateMultishotTypeEnumValue(GARTARO.ModelCoreWrapper.McMultiShotType argMode)
        {
            // The raw value -1 is checked before the switch and returns the "none" label rather
            // than the unknown one; every other value goes through the switch.
            if (((int)argMode) == -1)
            {
                return ImageCoreI18NResources.VALUE_METADATA_NONE_FULL;
            }

            // The argument is a McMultiShotType, but the cases are enMultiShotType members, so
            // both are compared as int. A match therefore depends only on the two enums giving
            // these members the same numeric values; if either enum is renumbered, values would
            // map to a different label or to unknown.
            switch ((int)argMode)
            {
                case (int)enMultiShotType.enMultiShotTypeShutterTimeBracketing:
                    return ResourceStrings.MULTISHOT_TYPE_SHUTTERTIMEBRACKETING;
                case (int)enMultiShotType.enMultiShotTypeApertureBracketing:
                    return ResourceStrings.MULTISHOT_TYPE_APERTUREBRACKETING;
                case (int)enMultiShotType.enMultiShotTypeIsoBracketing:
                    return ResourceStrings.MULTISHOT_TYPE_ISOBRACKETING;
                case (int)enMultiShotType.enMultiShotTypeHyperFocalShot:
                    return ResourceStrings.MULTISHOT_TYPE_HYPERFOCAL;
                case (int)enMultiShotType.enMultiShotTypeTimeLapse:
                    return ResourceStrings.MULTISHOT_TYPE_TIMELAPSE;
                case (int)enMultiShotType.enMultiShotTypeHighDynamicRange:
                    return ResourceStrings.MULTISHOT_TYPE_HDR;
                case (int)enMultiShotType.enMultiShotTypeFocusStacking:
                    return ResourceStrings.MULTISHOT_TYPE_FOCUSSTACKING;
                default:
                    // Values other than -1 and the seven listed members return the generic unknown
                    // label.
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }

        /// <summary>
        /// Translate the enumerated orientation value
        /// </summary>
        /// <param name="argMode">the metadata value</param>
        /// <returns>the translated value</returns>
        public static string TranslateOrientationTypeEnumValue(Orientation argMode)
        {
            // Only Square, Portrait and Landscape have labels, each from ResourceStrings. Any
            // other Orientation value returns the generic unknown label from
            // ImageCoreI18NResources.
            switch (argMode)
            {
                case Orientation.Square:
                    return ResourceStrings.ORIENTATION_TYPE_SQUARE;
                case Orientation.Portrait:
                    return ResourceStrings.ORIENTATION_TYPE_PORTRAIT;
                case Orientation.Landscape:
                    return ResourceStrings.ORIENTATION_TYPE_LANDSCAPE;
                default:
                    return ImageCoreI18NResources.VALUE_METADATA_GENERIC_UNKNOWN_FULL;
            }
        }
    }
}
