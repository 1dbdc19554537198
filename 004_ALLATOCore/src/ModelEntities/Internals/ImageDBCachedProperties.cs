using System;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals
{

    /// <summary>
    /// Used to hold values in case the image information must be serialized in XML.
    /// SQL DB has its own serialization classes directly build from the document model
    /// in <see cref="DML.DBImageData"></see>
    /// </summary>
    internal class ImageDBCachedProperties
    {
        /// <summary>
        /// Standard constructor
        /// </summary>
        public ImageDBCachedProperties()
        { }

        /// <summary>
        /// Constructor to use when a value should get serialized
        /// </summary>
        /// <param name="argGpsInfo"> gps information to serialize</param>
        public ImageDBCachedProperties([NotNull] GPSCoordinates argGpsInfo)
        {
            // Only the GPS value is taken here. Neither constructor assigns the get-only hash
            // properties, so they stay null and DateTime.MinValue.
            GPSCachedCoordinates = argGpsInfo;
        }

        /// <summary>
        /// GPS Coordinates of image. See <see cref="IImage.GPSCoordinates"/>
        /// </summary>
        public GPSCoordinates GPSCachedCoordinates { get; }

        /// <summary>
        /// Quick hash of raw file. See <see cref="IImage.FileSystemQuickHash"/>
        /// </summary>
        public string RawFileQuickHash { get; }

        /// <summary>
        /// Full hash of raw file. See <see cref="IImage.FileSystemFullHash"/>
        /// </summary>
        public string RawFileFullHash { get; }

        /// <summary>
        /// Hash date of raw file. See <see cref="IImage.FileSystemHashDate"/>
        /// </summary>
        public DateTime RawFileHashDate { get; }
    }
}
