using System;
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Documents supporting standard folder locations - path/uri 
    /// locations for capture, output, select and trash.
    /// </summary>
    public interface IStandardLocationsProvider
        : INotifyPropertyChanged
    {

        /// <summary>
        /// Gets the trash location provider.
        /// </summary>
        /// <value>The trash location provider.</value>
        IEditablePathProvider TrashLocationProvider { get; }
        
        /// <summary>
        /// Gets the select location provider.
        /// </summary>
        /// <value>The select location provider.</value>
        IEditablePathProvider SelectsLocationProvider { get; }
        
        /// <summary>
        /// Gets the output location provider.
        /// </summary>
        /// <value>The output location provider.</value>
        IEditablePathProvider OutputLocationProvider { get; }
        
        /// <summary>
        /// Gets the capture location provider.
        /// </summary>
        /// <value>The capture location provider.</value>
        IEditablePathProvider CaptureLocationProvider { get; }

        /// <summary>
        /// Gets or sets the capture destination collection option.
        /// For sessions this will be a location, a related collection is created from it - the capture collection.
        /// </summary>
        /// <value>The capture destination collection option.</value>
        ImportToWhichAlbum CaptureDestinationCollectionOption { get; set; }
        
        /// <summary>
        /// Gets or sets the output destination collection option.
        /// For sessions this will be a location, a related collection is created from it - the output collection.
        /// </summary>
        /// <value>The output destination collection option.</value>
        ImportToWhichAlbum OutputDestinationCollectionOption { get; set; }


        /// <summary>
        /// Sets the derived standard location provider by path.
        /// </summary>
        /// <param name="argNewLocation">The path provider of the collection corresponding to the format location.</param>
        /// <param name="argLocation">The standard location type to set</param>
        /// <returns>True if can be set this location type</returns>
        bool SetStandardLocation([NotNull]IPathProvider argNewLocation, StandardLocationType argLocation);

        /// <summary>
        /// Gets the standard location path provider at the given location.
        /// </summary>
        /// <param name="argLocation">The standard location type to retrieve the path for</param>
        /// <returns>Path provider instance or null</returns>
        IEditablePathProvider GetStandardLocation(StandardLocationType argLocation);


        /// <summary>
        /// Moves the currently selected images to the selects collection.
        /// </summary>
        /// <param name="argEditMultiple">If true, currently selected images will be updated to show the newly moved location</param>
        /// <param name="argSelectNextCallback">Callback to select the next item after operation is completed successfully</param>
        void MoveSelectedImagesToSelectsCollection(bool argEditMultiple, Action argSelectNextCallback);

        /// <summary>
        /// Moves the images to the selects collection.
        /// </summary>
        /// <param name="argImages">Images to move to selects collection</param>
        void MoveImagesToSelectsCollection([NotNull]IEnumerable<IImage> argImages);

    }
}
