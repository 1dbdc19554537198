using System;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities.Internals.Collections;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.ModelEntities.Internals.Document;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Contracts required to instantiate new images.
    /// </summary>
    internal interface IImageProvider
    {

        /// <summary>
        /// Instantiates an image for the given params.
        /// </summary>
        /// <param name="argDocument">owner document</param>
        /// <param name="argImageFileSystemPath">image file system path</param>
        /// <param name="argImportDate">image import date</param>
        /// <param name="argEngine">processing engine to use</param>
        /// <param name="argOverrideDefaultsMethod">delegate for processing rule used to override defaults, may be null</param>
        /// <param name="argDisableDefaultLensCorrection">True if lens correction should be disabled for this processing</param>
        /// <param name="argCheckforDuplicate">Determines whether duplicate variants must be rejected from creation</param>
        /// <returns>Instantiated image</returns>
        BriviVelImage CreateImage(IBriviVelDocument argDocument, string argImageFileSystemPath, DateTime argImportDate, CoProcessingEngine argEngine, Action<ICoreVariant, ALLATO.Core.IPropertySet> argOverrideDefaultsMethod, bool argDisableDefaultLensCorrection, bool argCheckforDuplicate);
    }
}
