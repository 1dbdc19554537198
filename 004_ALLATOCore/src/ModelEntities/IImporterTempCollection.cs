using System;
using System.Collections.Generic;

using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ALLATO.FileSystem;
using ALLATO.Framework;

using ALLATO.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Collection used to import images into catalog or to capture.
    /// It is a collection used to group the imported images, before
    /// specifying the target for the import.
    /// </summary>
    public interface IImporterTempCollection:
        ICollection,
        ISimpleCollection
    {
        /// <summary>
        /// Adds the given file in the import collection
        /// if can be handled by a camera plugin.
        /// </summary>
        /// <param name="imageFileSystemPath">Image path to be added to the import container</param>
        /// <param name="engine">Processing engine to use</param>
        /// <param name="overrideDefaultsMethod">Processing values to be applied at creating of the image, delegated if null</param>
        /// <param name="disableDefaultLensCorrection">Flags whether to disable default lens correction</param>
        /// <param name="argCheckForDuplicates">Performs an additional check for duplicates found in the db</param>
        /// <param name="argFileSystem">File system to be used to retrieve image file info</param>
        /// <returns>True if successfully added to collection</returns>
        bool AddFileIfCanHandle(
            [NotNull] string imageFileSystemPath,
            CoProcessingEngine engine,
            Action<ICoreVariant, IPropertySet> overrideDefaultsMethod,
            bool disableDefaultLensCorrection,
            bool argCheckForDuplicates,
            IFileSystem argFileSystem
            );

        /// <summary>
        /// Gets the metadata provider.
        /// </summary>
        /// <value>The metadata provider.</value>
        MetadataProvider MetadataProvider { get; }
    }
}
