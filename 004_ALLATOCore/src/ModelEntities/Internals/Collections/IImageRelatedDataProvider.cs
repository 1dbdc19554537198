using System.Collections.Generic;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework.Windows;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Provider of image related data, and a cache of collection specific image related data/properties.
    /// </summary>
    public interface IImageRelatedDataProvider
    {
        /// <summary>
        /// Tries to fetch a stack for the given image in context of this collection. Note that this operation will only succeed if there is an 
        /// existing stack in the persistency layer.
        /// If multiple instances of the same image are created for different collections by hand (not by database copy), such that the same
        /// database Id is associated with both, finding the database stack will not help you because the database id is associated with just
        /// one instance of the image, and thus one stack.
        /// </summary>
        /// <param name="argImage">The argument image with database id to query in other parameter for stack</param>
        /// <param name="argCollection">Collection in which we are somehow trying to sort that image manually, trying to check the current stack of that image, to see if editing must be handled as new stack.</param>
        /// <returns>Database data containing current stack information or null if image is not stored in a stack</returns>
        [CanBeNull]
        IStackDatabaseData FetchDatabaseStackForImage(IPersistencyImage argImage, ICollection argCollection);


        /// <summary>
        /// Gets the image collections properties.
        /// </summary>
        /// <param name="argImage">The image we are interested in</param>
        /// <param name="collection">Collection for which we are interested to get the image properties</param>
        /// <returns>The properties of the given image in the collection supplied, or defaults defined in the provider if cannot get (can be null or empty)</returns>
        [NotNull]
        ImageCollectionProperties GetImageCollectionProperties(IPersistencyImage argImage, ICollection collection);
    }
}
