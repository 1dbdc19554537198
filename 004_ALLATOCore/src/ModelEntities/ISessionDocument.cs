using System;
using System.Collections.Generic;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Sync.Interfaces;
using System.Collections;
using ALLATO.Core.Interfaces;
using System.ComponentModel;
using ALLATO.FileSystem;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Represents a session as used by the session interface plugin.
    /// </summary>
    public interface ISessionDocument : IBriviVelDocument, IFileLocationProvider, IUndo, IOutputRecipeProvider, IStandardLocationsProvider, INotifyPropertyChanged, ISelectedCollectionsProvider, ICollectionFactory, ICaptureSettingsProvider, IImportSettingsProvider, ICapturePilotServerSettingsProvider, IBarcodeProvider, ICoreImageAvailabilityChecker, ISyncCoreDocumentInstance
    {

        /// <summary>
        /// Gets the folder collection corresponding to the capture folder.
        /// In a catalog this method should return null.
        /// </summary>
        /// <value>The capture folder collection or null</value>
        IFolderCollection CaptureFolderCollection { get; }

        /// <summary>
        /// Gets the folder collection corresponding to the output folder.
        /// In a catalog this method should return null.
        /// </summary>
        /// <value>The output folder collection or null</value>
        IFolderCollection OutputFolderCollection { get; }

        /// <summary>
        /// Gets the folder collection corresponding to selects folder.
        /// In a catalog this method should return null.
        /// </summary>
        /// <value>The select folder collection or null</value>
        IFolderCollection SelectsFolderCollection { get; }

        /// <summary>
        /// Gets the folder collection corresponding to the trash folder.
        /// In a catalog this method should return null.
        /// </summary>
        /// <value>The trash folder collection or null</value>
        IFolderCollection TrashFolderCollection { get; }
        
        /// <summary>
        /// Selects the folder given as argument, using the selection strategy given as the second argument.
        /// If the the argument type is a non fixed toolvariant such as a subfolder, the variant will be toggled. 
        /// If it is fixed, it will be selected even if previously selected.
        /// </summary>
        /// <param name="argFolder">Folder to select</param>
        /// <param name="argCollectionSelectionOrigin">argument describing how selection criteria affects current selection</param>
        /// <param name="argEnsureVisibility">if true, the collection of images obtained selecting the folder will not be filtered</param>
        void SelectFolder(IDirectoryInfo argFolder, int argCollectionSelectionOrigin = -1, object argSelector = null, bool argEnsureVisibility = false);



        /// <summary>
        /// True if the given argPath can be added to the favorite folder locations list.
        /// </summary>
        /// <param name="argPath">Path in question/param>
        /// <returns>True if can be added</returns>
        bool CanAddToFavoriteFolders(IPathProvider argPath);

        /// <summary>
        /// True if the given argPath is an already defined favorite folder location (at the collections level)
        /// </summary>
        /// <param name="argPath">Path in question</param>
        /// <returns>Is already a favorite folder?</returns>
        bool IsFavoriteFolder(IPathProvider argPath);

        /// <summary>
        /// Adds the given path to the the favorite folders. The operation is handled in the UI thread and can asynchronously fail or succed.
        /// </summary>
        /// <param name="argPath">Path provider</param>
        void AddToFavoriteFolders(IPathProvider argPath);

        /// <summary>
        /// Adds the given path to the the favorite folders. The operation is handled in the UI thread and can asynchronously fail or succed.
        /// </summary>
        /// <param name="argPath">Path provider</param>
        /// <param name="argReferenceCollection">Reference album for adding it as a new child</param>
        /// <param name="argAddBeforeReferenceCollection">True if it should be added before the reference collection, false if after</param>
        void AddToFavoriteFolders(IPathProvider argPath, ICollection argReferenceCollection, bool argAddBeforeReferenceCollection);

        /// <summary>
        /// Removes the given path from the favorite collections.
        /// </summary>
        /// <param name="argPath">Path of the collection to remove.</param>
        void RemoveFromFavoriteFolders(IPathProvider argPath);


        /// <summary>
        /// Adds the given path to the the favorite folders. The operation is handled in the UI thread and can asynchronously fail or succed.
        /// </summary>
        /// <param name="argPath">Path</param>
        void AddToFavoriteFolders(string argPath);


        /// <summary>
        /// Creates or replace the special folders at the given path
        /// </summary>
        /// <param name="argFolderPath">Path</param>
        /// <param name="argUuid">UUID to override if CaptureFolder</param>
        /// <param name="argLocationType">Special folder type</param>
        /// <returns>The replaced folder collection</returns>
        IFolderCollection CreateOrReplaceSpecialFolderCollection(string argFolderPath, Guid argUuid, StandardLocationType argLocationType);

        /// <summary>
        /// Creates all the session folders at current (capture folder, output folder and select folder).
        /// NOTE that output folder has special hierarchical behaviour (and selects as well, date separated) so it is created as we go down the hierarchy.
        /// </summary>
        /// <param name="argParentPath">Path to look into. The path should be a, or a child of, standard location path. Otherwise no action is taken.</param>
        void CreateAllSessionFolderCollections(string argParentPath);

        /// <summary>
        /// Performs a recursive search to find subdirectories to display to session.
        /// </summary>
        /// <param name="argParentPath">Parent path</param>
        void CreateAllChildrenSessionFolderCollections(string argParentPath);

        /// <summary>
        /// Updates (creates and/or deletes) session collections at the given path, which should be a, or a valid child of, special folder path, recursing to children as needed.
        /// </summary>
        /// <param name="argParentPath">Directory path to update against special location collections</param>
        void UpdateSessionFolderCollections(string argParentPath);

        /// <summary>
        /// Returns the first of the parents of the given path which has a corresponding special location collection.
        /// </summary>
        /// <param name="argChildCollectionPath">Child path</param>
        /// <returns>Parent of this collection</returns>
        ICollection GetParentSessionFolderCollection(string argChildCollectionPath);

        /// <summary>
        /// Begins the watchdogs for the folders.
        /// </summary>
        void StartObservingFileSystemForSessionFolders();


        /// <summary>
        /// Deletes the trash folder collection (if exists).
        /// </summary>
        void DeleteTrashSessionFolderCollection();


        /// <summary>
        /// Deletes all output hierarchy folders collections.
        /// </summary>
        void DeleteOutputFoldersHierarchyFolderCollections();

        /// <summary>
        /// Deletes sesion folder collections that are not needed, based on the current state.
        /// </summary>
        /// <param name="argParentCollection">Parent collection to delete against the specials collections.</param>
        void DeleteNotNeededSessionFolderCollections(ISessionFolderCollection argParentCollection);

        /// <summary>        
        /// Deletes sesion folder collections that are not needed, based on the current state.
        /// </summary>
        /// <param name="argParentPath">Parent of the collections to delete (if can be and should be deleted)</param>
        void DeleteNotNeededSessionFolderCollections(string argParentPath);


        /// <summary>
        /// Deletes all session folder collections that are currently existing.
        /// </summary>
        void DeleteAllSessionFolderCollections();



        /// <summary>
        /// Returns true if the given path should be part of the somewhere in the hierarchy of the session.
        /// Note on Windows if there are user separate hierarchies rooted for the session the function returns
        /// true of the given path matches any of them.
        /// </summary>
        /// <param name="argPath">Path to verify</param>
        /// <returns>True if path given should be part of the session</returns>
        bool IsSessionFolder(IPathProvider argPath);


        /// <summary>
        /// Creates a folder collection or gets existing one at the given path.
        /// </summary>
        /// <param name="arg">Parameters for creating a collection at this path</param>
        /// <returns>The folder collection</returns>
        IFolderCollectionBase GetFolderCollection(ICollectionCreationParameters arg);

        
        /// <summary>
        /// True if the given path should be part of the session file system hierarchy, be it select folder, the output folder, capture folder, root folder.
        /// Note that root folder validity depends on platform specific Settings.
        /// </summary>
        /// <param name="argPath">Path</param>
        /// <returns>True if the path should have a Collection as a session directory.</returns>
        bool ShouldPathBePartOfSessionFolders(string argPath);
        
        /// <summary>
        /// Occurs when [session favorites changed].
        /// </summary>
        event EventHandler<SessionFavoritesChangedEventArgs> SessionFavoritesChanged;
    }
}
