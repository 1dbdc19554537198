using System;
using System.Collections.Generic;
using System.Threading;
using ALLATO.ModelEntities;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// Internal functionality for operations such as async collection fill notify.
    /// </summary>
    internal interface IInternalDocument
    {

        /// <summary>
        /// Schedules the collection fill.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Handle to be used to wait on the collection to be filled.</returns>
        IAsyncResult ScheduleCollectionFill(Collection collection, CancellationToken cancellationToken);

        
        
        /// <summary>
        /// Sets a value indicating whether the document is dirty [meaning that some collections may not be properly loaded or fully filled].
        /// </summary>
        /// <value><c>true</c> if is to be tagged as dirty, otherwise, <c>false</c>.</value>
        bool IsDirty { set; }

        /// <summary>
        /// Gets the exisitng folder location.
        /// </summary>
        /// <param name="argDataFolderLocationData">The argument location data.</param>
        /// <returns></returns>
        FolderLocation GetExisitingFolderLocation(ILocationIdentificationData argDataFolderLocationData);

        /// <summary>
        /// Fills the variants collection
        /// </summary>
        /// <param name="collection">Collection to fill</param>
        /// <param name="prioritizedVariants">Variants to prioritize on while reading</param>
        /// <param name="abort">Cancellation source.</param>
        void LoadContentForCollection(ICollection collection, List<long> prioritizedVariants, CancellationToken abort);
    }

    /// <summary>
    /// Location data identification
    /// </summary>
    public interface ILocationIdentificationData
    {
        /// <summary>
        /// The database id of the location
        /// </summary>
        long DatabaseId { get; set; }

        /// <summary>
        /// True if the instance supports Database Id set.
        /// </summary>
        bool SupportsDatabaseIdSet { get; }
        
        /// <summary>
        /// Paths details of the location
        /// </summary>
        CrossPlatformPath PathDetails { get; }
    }
}
