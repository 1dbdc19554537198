/*
 * Gathers an image's metadata into four tag lists that are ready to be written as IPTC, EXIF, GPS
 * and IFD blocks. The constructor does all the work. It reads each IPTC-mapped metadata ID through
 * GetMetadataValue and turns each value into a string tag, split into several entries for
 * multi-value fields. It then passes the image's XMP packet to XmpParser.RetrieveExifMetadata,
 * copies the GPS tags into their own list, and fills missing camera IFD tags from other metadata.
 * GetMetadataValue decides, per ID and per the includeSettings flag, whether a value comes from
 * the variant's own properties or from the core image. After construction the lists are only read,
 * through the array getters.
 */
using ALLATO.Core;

using System;
using System.Collections.Generic;
using System.Linq;

namespace GARTARO.COPE.Core.Metadata
{
    /// <summary>
    /// Only code in the same assembly can build this, since the constructor is internal. An
    /// instance is filled once at construction and is not refreshed from the variant afterwards.
    /// </summary>
    public class MetadataInfo
    {
        /// <summary>
        /// Holds the flag the constructor was given; the same value chooses, in GetMetadataValue,
        /// between variant properties and core image metadata. It is set only in the constructor.
        /// </summary>
        public bool IncludeSettings
        {
            get;
            private set;
        }
        #region CONSTANTS
        /// <summary>
        /// List of BriviVel metadata IDs corresponding to metadata fields that are stored in the
        /// IPTC data block of the TIFF file.
        /// </summary>
        private static readonly Dictionary<string, uint> CO_TO_IPTCID = new
            Dictionary<string, uint>
        {
            {"IB_S_STATUS_TITLE",               517 },
            {"IB_S_BASIC_URGENCY",              522 },
            {"IB_S_CONTENT_SUBJECTCODE",        524 },
            {"IB_S_CONTENT_CATEGORY",           527 },
            {"IB_S_CONTENT_SUPPLEMENTALCATEGORIES", 532 },
            {"IB_S_CONTENT_KEYWORDS",           537 },
            {"IB_S_STATUS_INSTRUCTIONS",        552 },
            {"IB_S_IMAGE_DATECREATED",          567 },
            {"IB_S_CONTACT_CREATOR",            592 },
            {"IB_S_CONTACT_CREATORSTITLE",      597 },
            {"IB_S_IMAGE_CITY",                 602 },
            {"IB_S_IMAGE_LOCATION",             604 },
            {"IB_S_IMAGE_STATE",                607 },
            {"IB_S_IMAGE_ISOCOUNTRYCODE",       612 },
            {"IB_S_IMAGE_COUNTRY",              613 },
            {"IB_S_STATUS_JOBIDENTIFIER",       615 },
            {"IB_S_CONTENT_HEADLINE",           617 },
            {"IB_S_STATUS_PROVIDER",            622 },
            {"IB_S_STATUS_SOURCE",              627 },
            {"IB_S_STATUS_COPYRIGHTNOTICE",     628 },
            {"IB_S_CONTENT_DESCRIPTION",        632 },
            {"IB_S_CONTENT_DESCRIPTIONWRITER",  634 },
            {"IB_S_CONTACT_ADDRESS",            720 },
            {"IB_S_CONTACT_CITY",               721 },
            {"IB_S_CONTACT_STATE_PROVINCE",     722 },
            {"IB_S_CONTACT_POSTALCODE",         723 },
            {"IB_S_CONTACT_COUNTRY",            724 },
            {"IB_S_CONTACT_PHONES",             725 },
            {"IB_S_CONTACT_EMAILS",             726 },
            {"IB_S_CONTACT_WEBSITES",           727 },
            {"IB_S_IMAGE_SCENE",                736 },
            {"IB_S_IMAGE_INTELLECTUALGENRE",    737 },
            {"IB_S_STATUS_USAGETERMS",          738 },
            {"IB_S_STATUS_URL",                 739 },
            {"IB_I_BASIC_RATING",               754 },
            
            {"IB_S_IMAGE_EVENT",                534 },
            {"IB_S_IMAGE_STATUS",               519 },
            {"IB_S_IMAGE_PEOPLE",               630 },
        };

        /// <summary>
        /// Mapping between TIFF tag ids and the BriviVel metadata IDs used when the tag
        /// is not present in the image metadata.
        /// </summary>
        private static readonly Dictionary<uint, string> CO_TO_TIFF_COMPLEMENTARY = new
            Dictionary<uint, string>
        {
            { 271, "IB_S_CAMERA_MAKE" },
            { 272, "IB_S_CAMERA_MODEL" },
            { 305, "IB_S_CAMERA_SOFTWARE" }
        };

        /// <summary>
        /// Mapping between CO Metadata and character to be used to split the value in several elements
        /// to follow the IPTC standard (which uses multiple entries for multiple values.)
        /// eg. concatenated keywords should be placed in several IPTC entries.
        /// based on https://iptc.org/std/photometadata/documentation/mappingguidelines/#keywords
        /// </summary>
        private static readonly Dictionary<string, char> CO_MULTIPLE_ENTRIES_IPTC
            = new Dictionary<string, char>
            {
            { "IB_S_CONTENT_KEYWORDS", ','},
            { "IB_S_IMAGE_SCENE", ',' },
            { "IB_S_CONTENT_SUBJECTCODE", ',' },
            { "IB_S_CONTENT_SUPPLEMENTALCATEGORIES", ',' },
            { "IB_S_IMAGE_PEOPLE", ',' },
            { "IB_S_GETTY_PERSONALITY", ';' }
            };
        #endregion

        /// <summary>
        /// IPTC tags built by the constructor's first loop, one per metadata ID with a non-blank
        /// value, each holding one or more string entries.
        /// </summary>
        private List<MetadataTag> m_iptcMetadata = new List<MetadataTag>();
        /// <summary>
        /// Every tag that XmpParser returned in its EXIF list, GPS tags included, in the order of
        /// its parser table.
        /// </summary>
        private List<MetadataTag> m_exifMetadata = new List<MetadataTag>();
        /// <summary>
        /// The EXIF tags whose IDs are in KNOWN_GPS_TAGS; these same tag objects are also in
        /// m_exifMetadata.
        /// </summary>
        private List<MetadataTag> m_gpsMetadata = new List<MetadataTag>();
        /// <summary>
        /// IFD tags: first those parsed from the XMP TIFF properties, then complementary camera
        /// tags read from metadata for IDs the XMP did not supply.
        /// </summary>
        private List<MetadataTag> m_ifdMetadata = new List<MetadataTag>();

        /// <summary>
        /// Every later step reads through variant.CoreImage and its native handle, so the whole
        /// chain is checked up front. An invalid native handle is reported as
        /// ArgumentNullException, the same as a null reference.
        /// </summary>
        internal MetadataInfo(ICoreVariant variant, bool includeSettings)
        {
            if (variant == null ||
                variant.CoreImage == null ||
                variant.CoreImage.Handle == null ||
                variant.CoreImage.Handle.Handle == null ||
                variant.CoreImage.Handle.Handle.IsInvalid)
            {
                throw new ArgumentNullException("variant");
            }
            IncludeSettings = includeSettings;

            #region IPTC DATA BLOCK

            // first parse IPTC data block
            foreach (string metadataId in CO_TO_IPTCID.Keys)
            {
                // The value is trimmed before the emptiness check, so a value of only spaces adds
                // no tag. For list fields such as IB_S_CONTENT_KEYWORDS, the value may be a
                // comma-joined string built by GetMetadataValue.
                string value = GetMetadataValue(metadataId, variant, includeSettings);
                if (value != null)
                {
                    value = value.Trim();
                }
                if (string.IsNullOrEmpty(value)) continue;

                MetadataTag tag;
                if (!CO_MULTIPLE_ENTRIES_IPTC.ContainsKey(metadataId))
                {
                    // Every IPTC tag made here is a String tag, including the urgency and rating
                    // numbers. A single-value field gets one entry.
                    tag = new MetadataTag(
                        CO_TO_IPTCID[metadataId], MetadataTag.DataType.String, 1);
                    tag.SetValue(value, 0);
                }
                else
                {
                    // split up the value into multiple entries.
                    var separator = CO_MULTIPLE_ENTRIES_IPTC[metadataId];
                    // Example: keywords "sky,sea,sun" split on ',' give three pieces, so the tag
                    // is created with Count 3 and entries 0 to 2 are filled in order. A value with
                    // no separator gives a one-entry tag.
                    var splitValues = value.Split(separator);

                    tag = new MetadataTag(
                        CO_TO_IPTCID[metadataId], MetadataTag.DataType.String, splitValues.Length);
                    for (int i = 0; i < splitValues.Length; i++)
                    {
                        tag.SetValue(splitValues[i], i);
                    }
                }

                // Tags are appended in the enumeration order of CO_TO_IPTCID's keys.
                m_iptcMetadata.Add(tag);
            }
            #endregion

            #region EXIF DATA BLOCK
            // Parsing EXIF
            XmpParser.RetrieveExifMetadata(variant.CoreImage.Handle.GetMetadataInXMPFormat(), out List<MetadataTag> exifMetadata, out List<MetadataTag> ifdTags);

            // A blank XMP packet gives empty lists, so no EXIF, GPS or IFD tags come from XMP in
            // that case.
            foreach (var tag in exifMetadata)
            {
                // The latitude, longitude and altitude parsers in XmpParser produce IDs 1 to 6,
                // which are exactly the values in KNOWN_GPS_TAGS, so those tags are copied here as
                // well.
                if (KNOWN_GPS_TAGS.Contains(tag.TagId))
                {
                    // If it is part of the gps tags, put the information on the GPS dictionary
                    m_gpsMetadata.Add(tag);
                }

                // and always put it on the exif dictionary
                m_exifMetadata.Add(tag);
            }
            #endregion

            #region TIFF Private Tags
            // Starts with every complementary IFD tag and strikes off those the XMP already
            // supplies; only the rest are filled from BriviVel metadata.
            var ifdTagIds = new List<uint>(CO_TO_TIFF_COMPLEMENTARY.Keys);
            foreach (var tag in ifdTags)
            {
                // An XMP tag for Make, Model or Software removes its ID from the fallback list.
                // Every parsed IFD tag is kept, whatever its ID.
                if (ifdTagIds.Contains(tag.TagId))
                {
                    ifdTagIds.Remove(tag.TagId);
                }
                m_ifdMetadata.Add(tag);
            }

            // The remaining IDs are the entries of CO_TO_TIFF_COMPLEMENTARY that have no XMP tag.
            // Each is looked up by its mapped metadata ID; a null or empty value adds nothing, and
            // any other value is stored as read, without trimming.
            foreach (var tagId in ifdTagIds)
            {
                var value = GetMetadataValue(CO_TO_TIFF_COMPLEMENTARY[tagId], variant, includeSettings);

                if (string.IsNullOrEmpty(value)) continue;

                var tag = new MetadataTag(tagId,
                    MetadataTag.DataType.String, 1);
                tag.SetValue(value, 0);
                m_ifdMetadata.Add(tag);
            }
            #endregion
        }

        /// <summary>
        /// Returns the text for one metadata ID; it may be null, and callers skip null or empty
        /// results. With includeSettings false, every ID is read from the core image's metadata.
        /// With it true, the IDs named in the switch come from the variant's own properties
        /// instead.
        /// </summary>
        private string GetMetadataValue(string BriviVelMetadataID,
            ICoreVariant v, bool includeSettings)
        {
            if (!includeSettings)
            {
                return v.CoreImage.GetMetaDataValueString(BriviVelMetadataID);
            }

            // The ID is upper-cased with the invariant culture before matching, so IDs that differ
            // only in letter case pick the same branch.
            switch (BriviVelMetadataID.ToUpperInvariant())
            {
                // Note that not all values are read from metadata. Some are retrieved from other
                // values than store in the metadata
                // for example, IB_S_CONTACT_CREATOR should be the one in setting and not the one
                // in metadata.
                case "IB_S_CONTACT_CREATOR":
                    return v.IptcCreator;
                case "IB_S_CONTACT_CREATORSTITLE":
                    return v.IptcCreatorTitle;
                case "IB_S_CONTACT_ADDRESS":
                    return v.IptcContactAddress;
                case "IB_S_CONTACT_CITY":
                    return v.IptcContactCity;
                case "IB_S_CONTACT_STATE_PROVINCE":
                    return v.IptcContactState;
                case "IB_S_CONTACT_POSTALCODE":
                    return v.IptcContactPostcode;
                case "IB_S_CONTACT_COUNTRY":
                    return v.IptcContactCountry;
                case "IB_S_CONTACT_PHONES":
                    return v.IptcPhones;
                case "IB_S_CONTACT_EMAILS":
                    return v.IptcEmails;
                case "IB_S_CONTACT_WEBSITES":
                    return v.IptcWebSites;
                case "IB_S_CONTENT_HEADLINE":
                    return v.IptcHeadline;
                case "IB_S_CONTENT_DESCRIPTION":
                    return v.IptcDescription;
                case "IB_S_CONTENT_KEYWORDS":
                    // Collections are joined with ',', the separator that CO_MULTIPLE_ENTRIES_IPTC
                    // uses to split them back into entries. A null collection gives null and so no
                    // tag. An element that itself contains a comma ends up as two entries.
                    return v.Keywords != null ? string.Join(",", v.Keywords) : null;
                case "IB_S_CONTENT_SUBJECTCODE":
                    return v.IptcSubjectCode != null ? string.Join(",", v.IptcSubjectCode) : null;
                case "IB_S_CONTENT_DESCRIPTIONWRITER":
                    return v.IptcDescriptionWriter;
                case "IB_S_IMAGE_DATECREATED":
                    return v.IptcImageDateCreated;
                case "IB_S_IMAGE_INTELLECTUALGENRE":
                    return v.IptcImageIntellectualGenre;
                case "IB_S_IMAGE_SCENE":
                    return v.IptcImageScene != null ? string.Join(",", v.IptcImageScene) : null;
                case "IB_S_IMAGE_LOCATION":
                    return v.IptcImageLocation;
                case "IB_S_IMAGE_CITY":
                    return v.IptcImageCity;
                case "IB_S_IMAGE_STATE":
                    return v.IptcImageState;
                case "IB_S_IMAGE_ISOCOUNTRYCODE":
                    return v.IptcImageCountryCode;
                case "IB_S_STATUS_TITLE":
                    return v.IptcStatusTitle;
                case "IB_S_STATUS_JOBIDENTIFIER":
                    return v.IptcStatusJobID;
                case "IB_S_STATUS_INSTRUCTIONS":
                    return v.IptcStatusInstructions;
                case "IB_S_STATUS_PROVIDER":
                    return v.IptcStatusProvider;
                case "IB_S_STATUS_SOURCE":
                    return v.IptcStatusSource;
                case "IB_S_STATUS_COPYRIGHTNOTICE":
                    return v.IptcCopyrightNotice;
                case "IB_S_STATUS_USAGETERMS":
                    return v.IptcUsageTerms;
                case "IB_S_IMAGE_COUNTRY":
                    return v.IptcImageCountry;
                case "IB_S_BASIC_URGENCY":
                    // Urgency takes the variant's color tag ID as text, and the rating below takes
                    // the Rating property as text; neither is read from the core image in this
                    // mode.
                    return v.ColorTagId.ToString();
                case "IB_I_BASIC_RATING":
                    return v.Rating.ToString();
                case "IB_S_CONTENT_CATEGORY":
                    return v.IptcContentCategory;

                default:
                    // IDs not listed above are read from the core image even with includeSettings
                    // true. These include IB_S_IMAGE_EVENT, IB_S_IMAGE_STATUS, IB_S_IMAGE_PEOPLE
                    // and the camera IDs used for IFD fallback.
                    return v.CoreImage.GetMetaDataValueString(BriviVelMetadataID);
            }
        }

        #region GETTERS
        /// <summary>
        /// Each getter returns a new array copied from its list, so callers cannot add or remove
        /// tags. The MetadataTag objects themselves are shared, not copied.
        /// </summary>
        public MetadataTag[] ExifMetadataBlock
        {
            get
            {
                return m_exifMetadata.ToArray();
            }
        }

        public MetadataTag[] IPTCMetadataBlock
        {
            get
            {
                return m_iptcMetadata.ToArray();
            }
        }

        public MetadataTag[] IFDMetadataBlock
        {
            get
            {
                return m_ifdMetadata.ToArray();
            }
        }

        /// <summary>
        /// The tags here are the same objects as the matching entries in ExifMetadataBlock.
        /// </summary>
        public MetadataTag[] GPSMetadataBlock
        {
            get
            {
                return m_gpsMetadata.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// IDs of the tags emitted by the GPS parsers in XmpParser. Each latitude or longitude
        /// parser returns a coordinate tag and a direction helper tag, and both IDs are listed.
        /// </summary>
        private static readonly uint[] KNOWN_GPS_TAGS = { 1, 2, 3, 4, 5, 6 };
    }
}
