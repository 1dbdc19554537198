using ALLATO.Core.LocalSync.Interfaces;

namespace ALLATO.Core.LocalSync
{
    /// <summary>
    /// Holds synchronization information for a single iamge uuid.
    /// Similar to Image Control Settings, but also holds the uuid that these settings are for.
    /// </summary>
    public class ImageSyncInfo : IImageSyncInfo
    {
        /// <inheritdoc />
        public string UUID { get; }
        /// <summary>
        /// Image Control Settings
        /// </summary>
        public string COSettings { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="argUUID">Image UUID</param>
        public ImageSyncInfo(string argUUID)
        {
            // Only the UUID is set here. COSettings stays null until assigned, even though its
            // type is declared non-nullable.
            this.UUID = argUUID;
        }
    }
}
