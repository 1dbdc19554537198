using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// Factory contract for creating file system operations.
    /// </summary>
    public interface IFileSystemOperationFactory
    {

        /// <summary>
        /// Create a new simple file system operation with given arguments.
        /// </summary>
        /// <param name="argSrc">Source path</param>
        /// <param name="argDst">Destination path</param>
        /// <param name="argCanBeIgnored">Can this file system operation be ignored if no image loaded and no image references this</param>
        /// <param name="argIsDeleting">Is this a deleting operation</param>
        /// <param name="argKeepCopyInSourceDirectory">If true the sidecar files are not deleted from source but copied to destination</param>
        /// <returns></returns>
        IFileSystemAtomicOperation CreateSimpleFileSystemOperation(string argSrc, string argDst, bool argCanBeIgnored, bool argIsDeleting, bool argKeepCopyInSourceDirectory = false);

    }
}
