using System;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;

namespace ALLATO.Core.Utilities
{
    /// <summary>
    /// Factory for creating a struct of collection creation parameters that can be used in the IBriviVelDocument.AddFolderCollection and related methods (AddIImportedCollection for example).
    /// </summary>
    public static class CollectionCreationArgumentsFactory
    {
        /// <summary>
        /// gets parameters that can be used with document.AddCollection for adding an IAlbumCollection to the collection tree.
        /// </summary>
        /// <param name="argAlbumName">Required. The name the album should show in the CO UI.</param>
        /// <param name="argInitialSearch">optional. The initial search the album should have in the UI.</param>
        /// <param name="argInitialFilter">optional. A filter that will be applied when the album is created.</param>
        public static ICollectionCreationParameters GetParamsForIAlbumCollection(string argAlbumName,
            ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null, Guid? argUUID = null)
        {
            // Fields follow the constructor order: name, folder path, smart criteria, folder,
            // initial search, initial filter, then UUID.
            return new InternalArgumentsImplementation(argAlbumName, null, null, null, argInitialSearch,
                argInitialFilter, argUUID);
        }
        
        /// <summary>
        /// Gets parameters for adding an IImportedCollection instance using the document.AddCollection(ICollectionCreationParameters, bool, bool) method.
        /// </summary>
        public static ICollectionCreationParameters GetParamsForIImportedCollection()
        {
            // Imported collections need no name, path or criteria, so every field is left null.
            return new InternalArgumentsImplementation(null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Gets parameters for adding an IFolderCollection instance using the document.AddCollection(ICollectionCreationParameters, bool, bool) method.
        /// </summary>
        public static ICollectionCreationParameters GetParamsForICapturedCollection()
        {
            // Captured collections likewise take no parameters.
            return new InternalArgumentsImplementation(null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an ISmartCollection to the collection tree.
        /// </summary>
        /// <param name="argName">Required. The name the smart collection should have in the UI.</param>
        /// <param name="argSmartCriteria">Required. The criteria that determines what images are shown in the smart collection</param>
        /// <param name="argInitialSearch">Semi optional. The initial search that will initially be written in the search bar in the UI. If not supplied the search bar will be empty.</param>
        /// <param name="argInitialFilter">semi optional. An initial filter above the search that will initially be applied in the UI. If not supplied no initial filter will be applied</param>
        public static ICollectionCreationParameters GetParamsForISmartCollection(string argName,
            ISearchCriteria argSmartCriteria, ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null, Guid? argUUID = null)
        {
            // Only smart collections set the smart criteria field, which selects the images the
            // collection shows.
            return new InternalArgumentsImplementation(argName, null, argSmartCriteria, null, argInitialSearch,
                argInitialFilter, argUUID);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an IFolderCollection to the collection tree.
        /// </summary>
        /// <param name="argAbsoluteFilesystemPath">Required. The path to the folder.</param>
        public static ICollectionCreationParameters GetParamsForIFolderCollection(string argAbsoluteFilesystemPath, Guid? argUUID = null)
        {
            // This overload carries the path as a string in FolderPath; the IDirectoryInfo
            // overload sets Folder instead. Only this overload passes a UUID.
            return new InternalArgumentsImplementation(null, argAbsoluteFilesystemPath, null, null, null, null, argUUID);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an IFolderCollection to the collection tree.
        /// </summary>
        /// <param name="argFolder">Required. The path to the folder.</param>
        /// <param name="argInitialSearch">optional. The initial search the folder should have in the UI.</param>
        /// <param name="argInitialFilter">optional. A filter that will be applied when the folder is created.</param>
        public static ICollectionCreationParameters GetParamsForIFolderCollection(IDirectoryInfo argFolder,
            ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null)
        {
            // No UUID is passed, so it stays null.
            return new InternalArgumentsImplementation(null, null, null, argFolder, argInitialSearch,
                argInitialFilter);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an ISlideshowCollection to the collection tree.
        /// </summary>
        public static ICollectionCreationParameters GetParamsForISlideshowCollection(string argSlideshowName,
            ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null)
        {
            // Slideshows, Wcs collections and temp folders pass no UUID, so it stays null.
            return new InternalArgumentsImplementation(argSlideshowName, null, null, null, argInitialSearch, argInitialFilter);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an IWcsCollection to the collection tree.
        /// </summary>
        public static ICollectionCreationParameters GetParamsForIWcsCollection(string argWcsName,
            ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null)
        {
            return new InternalArgumentsImplementation(argWcsName, null, null, null, argInitialSearch, argInitialFilter);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an IVirtualFolderCollection to the collection tree.
        /// </summary>
        public static ICollectionCreationParameters GetParamsForIVirtualFolderCollection(string argVirtualFolderCollectionName,
            ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null, Guid? argUUID = null)
        {
            // argUUID is passed on as the UUID.
            return new InternalArgumentsImplementation(argVirtualFolderCollectionName, null, null, null,
                argInitialSearch, argInitialFilter, argUUID);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an IProjectCollection to the collection tree.
        /// </summary>
        public static ICollectionCreationParameters GetParamsForIProjectCollection(string argProjectCollectionName,
            ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null, Guid? argUUID = null)
        {
            // argUUID is passed on as the UUID.
            return new InternalArgumentsImplementation(argProjectCollectionName, null, null, null, argInitialSearch,
                argInitialFilter, argUUID);
        }

        /// <summary>
        /// Gets parameters that can be used with document.AddCollection for adding an ITempFolderCollection to the collection tree.
        /// </summary>
        public static ICollectionCreationParameters GetParamsForITempFolderCollection(IDirectoryInfo argFolder,
            ISearchCriteria argInitialSearch = null, ISearchCriteria argInitialFilter = null)
        {
            return new InternalArgumentsImplementation(null, null, null, argFolder, argInitialSearch, argInitialFilter);
        }

        /// <summary>
        /// Immutable holder for creation values; unused fields stay null.
        /// </summary>
        private class InternalArgumentsImplementation : ICollectionCreationParameters
        {
            public InternalArgumentsImplementation(string argName, string argFolderFileSystemPath,
                ISearchCriteria argSmartCriteria, IDirectoryInfo argFolder, ISearchCriteria argInitialSearch,
                ISearchCriteria argInitialFilter, Guid? argUUID = null)
            {
                Name = argName;
                FolderPath = argFolderFileSystemPath;
                SmartCriteria = argSmartCriteria;
                Folder = argFolder;
                InitialSearchCriteria = argInitialSearch;
                InitialFilterCriteria = argInitialFilter;
                UUID = argUUID;
            }

            public string Name { get; private set; }
            public string FolderPath { get; private set; }
            public IDirectoryInfo Folder { get; private set; }
            public ISearchCriteria InitialSearchCriteria { get; private set; }
            public ISearchCriteria InitialFilterCriteria { get; private set; }
            public ISearchCriteria SmartCriteria { get; private set; }
            public Guid? UUID { get; private set; }
        }
    }
}
