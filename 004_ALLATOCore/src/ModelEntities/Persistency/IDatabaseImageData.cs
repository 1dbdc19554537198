using System;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Database information about image, with a different vertical of information from settings. Indexed to both the image folder, and the image uid.
    /// Uniquely keeps track of the image.
    /// </summary>
    public interface IDatabaseImageData
    {
        /// <summary>
        /// Gets or sets the name of the image file.
        /// </summary>
        /// <value>The name of the image file.</value>
        string ImageFileName { get; set; }

        /// <summary>
        /// Gets or sets the image location PK.
        /// </summary>
        /// <value>The image location PK.</value>
        long ImageLocationPK { get; set; }

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <value>The image path.</value>
        CrossPlatformPath ImageCrossPlatformPath { get; set; }

        /// <summary>
        /// Gets or sets the image metadata ID.
        /// </summary>
        /// <value>The image metadata ID.</value>
        long ImageMetadataID { get; set; }


        /// <summary>
        /// Gets or sets the image database ID.
        /// </summary>
        /// <value>The image database ID.</value>
        long ImageDatabaseID { get; set; }

        /// <summary>
        /// Gets or sets the height of the pixel.
        /// </summary>
        /// <value>The height of the pixel.</value>
        double? PixelHeight { get; set; }


        /// <summary>
        /// Gets or sets the width of the pixel.
        /// </summary>
        /// <value>The width of the pixel.</value>
        double? PixelWidth { get; set; }


        /// <summary>
        /// Gets or sets the import date.
        /// </summary>
        /// <value>The import date.</value>
        DateTime? ImportDate { get; set; }


        /// <summary>
        /// Gets or sets the XMP metadata modified date.
        /// </summary>
        /// <value>The XMP metadata modified date.</value>
        DateTime? XmpMetadataModifiedDate { get; set; }


        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        long Version { get; set; }


        /// <summary>
        /// Gets or sets the settings modified date.
        /// </summary>
        /// <value>The settings modified date.</value>
        DateTime? SettingsModifiedDate { get; set; }


        /// <summary>
        /// Gets or sets the raw metadata modified date.
        /// </summary>
        /// <value>The raw metadata modified date.</value>
        DateTime? RawMetadataModifiedDate { get; set; }


        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        long Index { get; set; }


        /// <summary>
        /// Gets or sets the image UUID.
        /// </summary>
        /// <value>The image UUID.</value>
        string ImageUUID { get; set; }


        /// <summary>
        /// Gets or sets the width of the image.
        /// </summary>
        /// <value>The width of the image.</value>
        long? ImageWidth { get; set; }


        /// <summary>
        /// Gets or sets the height of the image.
        /// </summary>
        /// <value>The height of the image.</value>
        long? ImageHeight { get; set; }


        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        /// <value>The author.</value>
        string Author { get; set; }


        /// <summary>
        /// Gets or sets the side car path.
        /// </summary>
        /// <value>The side car path.</value>
        string SideCarPath { get; set; }


        /// <summary>
        /// Gets or sets the bitmap hash.
        /// </summary>
        /// <value>The bitmap hash.</value>
        string BitmapHash { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is managed by document
        /// </summary>
        /// <value><c>true</c> if the image is managed by document; otherwise, <c>false</c>.</value>
        bool IsDocumentManaged { get; set; }


        /// <summary>
        /// Gets or sets the image classification mask.
        /// </summary>
        /// <value>The image classification mask.</value>
        uint ImageClassificationMask { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [image is trashed].
        /// </summary>
        /// <value><c>true</c> if [image is trashed]; otherwise, <c>false</c>.</value>
        bool IsImageTrashed { get; set; }


        /// <summary>
        /// Gets or sets the RAW file full hash.
        /// </summary>
        /// <value>The RAW file full hash.</value>
        string RawFileFullHash { get; set; }


        /// <summary>
        /// Gets or sets the RAW file quick hash.
        /// </summary>
        /// <value>The RAW file quick hash.</value>
        string RawFileQuickHash { get; set; }


        /// <summary>
        /// Gets or sets the RAW file hash date.
        /// </summary>
        /// <value>The RAW file hash date.</value>
        DateTime? RawFileHashDate { get; set; }

        /// <summary>
        /// Gets or sets the GPS altitude.
        /// </summary>
        /// <value>The GPS altitude.</value>
        string GpsAltitude { get; set; }

        /// <summary>
        /// Gets or sets the GPS latitude.
        /// </summary>
        /// <value>
        /// The GPS latitude.
        /// </value>
        /// <remarks>
        /// Due to backwards persistency compatibility reasons, other processes engaging in persisting the db need to work with
        /// data in a format not accessible.
        /// </remarks>
        string GpsLatitude { get; set; }

        /// <summary>
        /// Gets or sets the GPS longitude.
        /// </summary>
        /// <value>
        /// The GPS longitude.
        /// </value>
        string GpsLongitude { get; set; }

    }
}
