namespace ALLATO.Core.Import;

using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using GARTARO.ResharperAnnotations;

/// <summary>
/// Handles the import collection creation and selection
/// </summary>
public sealed class ImportCollectionSelector
{
    /// <summary>Create an import collection in the documents recent import collection provider if the import settings has the check enabled</summary>
    /// <param name="argCatalogDocument">The catalog document to create the collection in</param>
    /// <returns>An import collection created inside the catalog, else null if nothing should be created</returns>
    public IImportedCollection? CreateImportCollection([NotNull] ICatalogDocument argCatalogDocument)
    {
        // Null when there is no catalog or no recent imports provider, so callers must handle no
        // collection.
        if (argCatalogDocument is null || argCatalogDocument.RecentImportsCollection is null)
        {
            return null;
        }

        ICollectionCreationParameters importCollectionParameters = CollectionCreationArgumentsFactory.GetParamsForIImportedCollection();
        IImportedCollection importCollection = argCatalogDocument.CreateCollection<IImportedCollection>(importCollectionParameters);

        // The collection is returned even when it cannot be listed among recent imports.
        if (argCatalogDocument.RecentImportsCollection.CanAddRecentCollection(importCollection))
        {
            argCatalogDocument.RecentImportsCollection.AddRecentCollection(importCollection);
        }

        return importCollection;
    }

    /// <summary>Selects the import collection if the setting specifies it, i.e. ImportOpenFolderBehaviour is OpenBeforeImport</summary>
    /// <param name="argDestinationAlbum">The album to select</param>
    /// <param name="argImportOpenFolderBehaviour">The settings used in the import panel</param>
    /// <param name="argDocument">The document to select the album in</param>
    public void SelectImportCollectionIfRequested([NotNull] IImportedImageConsumerCollection? argDestinationAlbum, [NotNull] ImportOpenFolderBehaviour argImportOpenFolderBehaviour, [NotNull] IBriviVelDocument argDocument)
    {
        // If Album exists and should be opened before the import.
        if (argDestinationAlbum != null && argImportOpenFolderBehaviour == ImportOpenFolderBehaviour.OpenBeforeImport)
        {
            // Create a selected collection
            ISelectedCollection selectedCollection = CollectionSelectionFactory.CreateCollectionSelection(argDestinationAlbum, null);

            // if we can select the album then select it
            if (argDocument.CanSelectOnly(selectedCollection))
            {
                argDocument.SelectOnly(selectedCollection, true);
            }
        }
    }
}
