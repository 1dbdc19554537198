using System;

using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ALLATO.FileSystem;
using ALLATO.Core.Interfaces;
using ALLATO.ModelEntities;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// Source for creating brivivel images. Responsible for creating only images associated with document.
    /// </summary>
    internal interface IImageObjectSource
    {
        
        /// <summary>
        /// Instantiate a new image for the specified data spec, in which there is also the associated document.
        /// </summary>
        /// <param name="argFileSystemPath">The image file system path.</param>
        /// <param name="argImportDate">The image import date.</param>
        /// <param name="argSidecarPath">The image sidecar path if any</param>
        /// <param name="argCallback">The callback to invoke when the image has its general data loaded - required for reading/writing the settings into the defaultvariant</param>
        /// <param name="argHandlingEvaluator">The argHandlingEvaluator evaluated on the value of class type.</param>
        /// <param name="argFlags">The flags passed to the the construction of the image</param>
        /// <param name="argAttemptToQueryPersistencyData">If this source should try to look at a persistency query layer for the image specifications - avoid trying to load batches of images when not necessary</param>
        /// <param name="argGpsLocation">GPS location to be set when constructing an image</param>
        /// <returns>The instatiated image with it's default variant attached</returns>
        BriviVelImage CreateImage([NotNull] string argFileSystemPath, DateTime argImportDate, string argSidecarPath, ImageSettingsLoaderCallback argCallback, CanHandle argHandlingEvaluator, BriviVelImage.ImageConstructFlags argFlags, bool argAttemptToQueryPersistencyData, GPSCoordinates argGpsLocation = null);



        /// <summary>
        /// Instantiate a new image based on the specification passed as argument.
        /// </summary>
        /// <param name="argImagedata">The specification for the image to be loaded from persistency layer.</param>
        /// <param name="argCallback">The callback to invoke when the image has its general data loaded - required for reading/writing the settings into the defaultvariant</param>
        /// <param name="argFlags">The flags passed to the constructor</param>
        /// <returns>The settings of the image to be loaded, which we normally assume was previously logged to the persistency layer.</returns>
        BriviVelImage CreateImage([NotNull] ILoadImageSettings argImagedata, ImageSettingsLoaderCallback argCallback, BriviVelImage.ImageConstructFlags argFlags);
    }
}
