using ALLATO.Common;
using ALLATO.Core.Database;
using ALLATO.Framework;
namespace ALLATO.Core.Filters {
    /// <summary>
    /// Category names are lowercase apart from a few mixed-case members, so any code mapping them
    /// by name to text must keep the exact casing.
    /// </summary>
    public enum FilterCategoryType {
        any,
        displayname,
        filename,
        copyright,
        cameramake,
        cameramodel,
        cameraserialnumber,
        cameraowner,
        cameralens,
        contactcreator,
        contactcreatortitle,
        contactaddress,
        contactcity,
        contactstateprovince,
        contactpostalcode,
        contactphones,
        contactemails,
        contactwebsites,
        contactcountry,
        contentheadline,
        contentdescription,
        contentdescriptionwriter,
        contentsubjectcode,
        contentsupplementalcategories,
        contentcategory,
        imageintellectualgenre,
        imagescene,
        imagelocation,
        imagecity,
        imageisocountrycode,
        imagecountry,
        imagestate,
        statustitle,
        statusjobidentifier,
        statusinstructions,
        statusprovider,
        statussource,
        statuscopyrightnotice,
        statususageterms,
        shutterspeed,
        aperture,
        exposurecompensation,
        focallength,
        date,
        keywords,
        /// <summary>
        /// IPTC and EXIF are grouping categories beside the individual metadata fields listed
        /// above.
        /// </summary>
        IPTC,
        EXIF,
        fileType,
        rating,
        colortag,
        iso,
        processed,
        adjusted,
        annotated,
        cropped,
        geotagged,
        /// <summary>
        /// File-format categories (jpeg, raw, movie, tiff, png) act as separate flags rather than
        /// values of fileType.
        /// </summary>
        jpeg,
        raw,
        movie,
        tiff,
        flashmode,
        flashcompensation,
        exposureprogram,
        exposuremode,
        meteringmode,
        drivemode,
        colorspace,
        dimensions,
        width,
        height,
        places,
        whitebalance,
        png,
        personality,
        originalFilename,
        parentMEID,
        /// <summary>
        /// The Multishot members describe sequence grouping: type, count and total.
        /// </summary>
        MultishotSequence,
        MultishotType,
        MultishotCount,
        MultishotTotal,
        orientation,
        Duplicate
    }
}
