using System.Collections.Generic;
using ALLATO.Core;

using ALLATO.ModelEntities;
namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Represents collection that holds reference to recently archived imported collections.
    /// Recent collections are used to import a recently captured or imported collection of media into
    /// catalog sessions.
    /// </summary>
    public interface IRecentCollection:
        ICollection,
        ISimpleCollection
    {
        /// <summary>
        /// Returns whether the argument collection can be added to recents imported collections.
        /// </summary>
        /// <param name="collection">Collection to check against</param>
        /// <returns>true if can be added</returns>
        bool CanAddRecentCollection(IImportedImageConsumerCollection collection);

        /// <summary>
        /// Adds the argument collection to the recently archived imported collections.
        /// </summary>
        /// <param name="collection">Collection to add</param>
        void AddRecentCollection(IImportedImageConsumerCollection collection);

        
    }
}
