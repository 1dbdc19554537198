using System;
using System.Collections.Generic;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Defines a session folder collection, the collection underlying the file system
    /// directory represented, as well as the associated special operations (such as 
    /// deleting a collection).
    /// </summary>
    public interface ISessionFolderCollection :
        IFolderCollectionBase,
        ILocationBasedCollection
    {
        
        /// <summary>
        /// Deletes asynchronously all the collections recursively on disk and reports the completed operation.
        /// Note that sub-folders are shown and offered even if image database is dirty. The deletion
        /// semantic from user poiunt of view is aware of this semantic and adapts accordingly.
        /// </summary>
        /// <param name="argOnDeletionCompleted">Receives a list of the images that were not deleted, as well as the individual result of the file system operations</param>
        void DeleteAllImagesOfCollectionAndChildren(Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted);



        /// <summary>
        /// Gets the number of images referenced at location or at the location of children folder collections.
        /// </summary>
        /// <returns>Number of images belonging to the image database, recursively</returns>
        int GetAllImagesOfCollectionAndChildren();
    }
}
