using ALLATO.Core.LocalSync.Interfaces;

namespace ALLATO.Core.LocalSync
{
    /// <summary>
    /// Holds synchronization information for a single collection uuid: dictionary of ImageSyncInfo objects, indexed by image uuids
    /// </summary>
    public class CollectionSyncInfo : ICollectionSyncInfo
    {
        /// <inheritdoc />
        public string UUID { get; }

        /// <inheritdoc />
        public Dictionary<string, IImageSyncInfo> ImageSyncInfos { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="argUUID">
        /// Collection UUID
        /// </param>
        public CollectionSyncInfo(string argUUID)
        {
            this.UUID = argUUID;
            // Starts empty. Keys are image UUIDs, so each image has at most one entry, and callers
            // fill the dictionary directly.
            this.ImageSyncInfos = new Dictionary<string, IImageSyncInfo>();
        }
    }
}
