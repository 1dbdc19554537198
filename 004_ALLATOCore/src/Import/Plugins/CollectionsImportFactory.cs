/*
 * Builds the collection tree described by an imported catalog inside a document, then places
 * imported images and variants into it. The factory returns an ImportedCollections. Its Create
 * first runs the constructor, which may register a recent-imports collection, and then
 * ImportCollections, which creates a uniquely named root folder and recursively creates project,
 * group and album collections below it, indexing albums by their catalog identifier. Callers then
 * pass images to AddImageToAlbums and variants to AddVariantToVariantBasedAlbums. Images that join
 * no album go to a default album that is created under the root when first needed. RemoveAll
 * deletes only the root collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework.Extensions;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Plugins
{
  public sealed class CollectionsImportFactory : ICollectionsImportFactory
  {
    public IImportedCollections CreateCollections([NotNull] IBriviVelDocument argDocument, [NotNull] ImportedCatalogProperties argSource)
    {
      return ImportedCollections.Create(argDocument, argSource);
    }

    private class ImportedCollections : IImportedCollections
    {
      [NotNull]
      private readonly Dictionary<string, ICollection> m_importedAlbums;
      [NotNull]
      private readonly Dictionary<IImage, HashSet<string>> m_assignedAlbums;
      [NotNull]
      private readonly IBriviVelDocument m_document;

      [CanBeNull]
      private ICollection m_rootCollection;
      [CanBeNull]
      private IAlbumCollection m_defaultImportsAlbum;
      [CanBeNull]
      private readonly IImportedCollection m_recentImportsAlbum;

      private ImportedCollections([NotNull] IBriviVelDocument argDocument, Int32 argExpectedImageCount)
      {
        m_document = argDocument;
        m_importedAlbums = new Dictionary<String, ICollection>(StringComparer.Ordinal);
        m_assignedAlbums = new Dictionary<IImage, HashSet<String>>(argExpectedImageCount);
        // Runs before Create imports any collections, so it does not depend on the catalog tree.
        m_recentImportsAlbum = CreateRecentImportsCollection();
      }

      public static ImportedCollections Create([NotNull] IBriviVelDocument argDocument, ImportedCatalogProperties argSource)
      {
        ImportedCollections cols = new ImportedCollections(argDocument, argSource.MediaCount);
        cols.ImportCollections(argSource);
        return cols;
      }

      public void AddImage([NotNull] IImage argImage)
      {
        // A repeated call is ignored, so the image is not put into recent imports twice and its
        // recorded album ids are not reset.
        if (m_assignedAlbums.ContainsKey(argImage))
          return; //already added

        m_recentImportsAlbum?.AddImportedImage(argImage);
        m_assignedAlbums[argImage] = new HashSet<String>();
      }

      public void AddImageToAlbums([NotNull] IImage argImage, [CanBeNull] IEnumerable<string> argAlbumIds)
      {
        HashSet<String> usedAlbumIds;
        // AddImage always leaves the key in place, so this loop body runs at most once.
        while (!m_assignedAlbums.TryGetValue(argImage, out usedAlbumIds))
        {
          // Add image without any album association -- used when initially adding image
          AddImage(argImage);
        }

        if (argAlbumIds != null)
        {
          foreach (String albumId in argAlbumIds)
          {
            ICollection col;
            // Skips album ids this image already joined and ids not created during the import;
            // variant-based albums are filled per variant instead, but count as joined.
            if (!usedAlbumIds.Contains(albumId)
              && m_importedAlbums.TryGetValue(albumId, out col))
            {
              // Variant-based albums are filled through AddVariantToVariantBasedAlbums, but the id
              // still counts as joined here, so the image is not also sent to the default album.
              if (!col.IsVariantBased)
                col.AddVariants(argImage.Variants);
              usedAlbumIds.Add(albumId);
            }
          }
        }

        // Zero when the ids are null, empty or all unknown. Example: ids {"a","x"} where only "a"
        // was imported gives {"a"}, so no default album is used.
        if (usedAlbumIds.Count == 0)
        {
          //Image has no album association - add it to the default import-album
          if (m_defaultImportsAlbum == null && m_rootCollection != null)
            m_defaultImportsAlbum = CreateAlbumCollection(m_rootCollection.Name + ' ' + Localization.I18N.IMAGES, m_rootCollection);

          // Without a root collection, the image is placed in no album at all.
          m_defaultImportsAlbum?.AddVariants(argImage.Variants);
        }
      }

      public void AddVariantToVariantBasedAlbums([NotNull] IVariant argVariant, [CanBeNull] IEnumerable<String> argAlbumIds)
      {
        if (argAlbumIds != null)
        {
          foreach (String albumId in argAlbumIds)
          {
            ICollection col;
            // Unknown ids and albums that are not variant-based are skipped; those albums receive
            // whole images in AddImageToAlbums.
            if (m_importedAlbums.TryGetValue(albumId, out col) && col.IsVariantBased)
            {
              List<IVariant> variant = new List<IVariant>(1) { argVariant };
              col.AddVariants(variant);
            }
          }
        }
      }

      /// <summary>
      /// The recent-imports collection is left untouched.
      /// </summary>
      public void RemoveAll()
      {
        if (m_rootCollection != null)
          m_document.DeleteCollection(m_rootCollection);
      }

      /// <summary>
      /// Tries to import the collections from the catalogconfig-file.
      /// If an exception occurs in between, a (already created) collections was NOT deleted.
      /// </summary>
      private void ImportCollections(ImportedCatalogProperties argSource)
      {
        // Without a catalog name or with zero media, nothing is created and every album lookup
        // later misses.
        if (String.IsNullOrEmpty(argSource.CatalogName) || argSource.MediaCount == 0)
          return;
        // Compares against existing names case-insensitively and appends the " ({0})" pattern on a
        // clash.
        String uniqueCatName = argSource.CatalogName.Uniquify(m_document.Collections.Select(c => c.Name), StringComparer.OrdinalIgnoreCase, " ({0})", 100);
        // A null parent makes AddToHierarchy attach the root at document level.
        m_rootCollection = CreateVirtualCollection(uniqueCatName, null);
        if (m_rootCollection == null)
          return;

        if (argSource.Collections != null)
        {
          foreach (var importedCol in argSource.Collections)
            ImportCollection(importedCol, m_rootCollection);
        }
      }

      private void ImportCollection([NotNull] ImportedCatalogProperties.Collection argCollection, [NotNull] ICollection argParent)
      {
        String colName = argCollection.Name;
        // An unnamed collection is named after its parent plus the localized images text.
        if (String.IsNullOrEmpty(colName))
          colName = argParent.Name + " " + Localization.I18N.IMAGES;
        ICollection col = null;
        // A null or unrecognized kind leaves col null, so that collection and its whole subtree
        // are skipped.
        switch (argCollection.Kind)
        {
          case "project":
            col = CreateProjectCollection(colName, argParent);
            break;
          case "group":
            col = CreateVirtualCollection(colName, argParent);
            break;
          case "album":
            // Returning here also skips the album's children.
            if (String.IsNullOrEmpty(argCollection.Id))//album-collections must have an Id
              return;
            col = CreateAlbumCollection(colName, argParent);
            // With a duplicate id, the later album is still created but never registered, so no
            // images reach it.
            if (!m_importedAlbums.ContainsKey(argCollection.Id))
              m_importedAlbums.Add(argCollection.Id, col);
            break;
        }

        //import subcollections
        if (argCollection.HasChildren && col != null)
        {
          foreach (var childCol in argCollection.Children)
            ImportCollection(childCol, col);
        }
      }

      private IAlbumCollection CreateAlbumCollection(String argName, ICollection argParent)
      {
        var creationArgs = Utilities.CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection(argName, null, null, null);
        return CreateCollectionAndAdd<IAlbumCollection>(creationArgs, argParent);
      }

      private IVirtualFolderCollection CreateVirtualCollection(String argName, ICollection argParent)
      {
        var creationArgs = Utilities.CollectionCreationArgumentsFactory.GetParamsForIVirtualFolderCollection(argName, null, null, null);
        return CreateCollectionAndAdd<IVirtualFolderCollection>(creationArgs, argParent);
      }

      private IProjectCollection CreateProjectCollection(String argName, ICollection argParent)
      {
        var creationArgs = Utilities.CollectionCreationArgumentsFactory.GetParamsForIProjectCollection(argName, null, null, null);
        return CreateCollectionAndAdd<IProjectCollection>(creationArgs, argParent);
      }

      private IImportedCollection CreateRecentImportsCollection()
      {
        // Only catalog documents that have a recent-imports collection get one.
        ICatalogDocument doc = m_document as ICatalogDocument;
        if (doc?.RecentImportsCollection == null)
          return null;
        var creationArgs = Utilities.CollectionCreationArgumentsFactory.GetParamsForIImportedCollection();
        IImportedCollection recentImportsCollection = CreateCollection<IImportedCollection>(creationArgs);
        // If the recent-imports collection refuses it, null is returned and AddImage's
        // null-conditional call skips it.
        if (doc.RecentImportsCollection.CanAddRecentCollection(recentImportsCollection) == false)
        {
          return null;
        }
        doc.RecentImportsCollection.AddRecentCollection(recentImportsCollection);
        return recentImportsCollection;
      }

      /// <summary>
      /// Returns null without touching the hierarchy when the document refuses creation.
      /// </summary>
      private T CreateCollectionAndAdd<T>(Interfaces.ICollectionCreationParameters argCreationParameters, ICollection argParent)
          where T : class, ICollection
      {
        T col = CreateCollection<T>(argCreationParameters);
        if (col != null)
          AddToHierarchy(col, argParent);
        return col;
      }

      private T CreateCollection<T>(Interfaces.ICollectionCreationParameters argCreationParameters) where T : class, ICollection
      {
        if (!m_document.CanCreateCollection<T>(argCreationParameters))
          return null;
        return m_document.CreateCollection<T>(argCreationParameters);
      }

      private void AddToHierarchy(ICollection argCol, ICollection argParent)
      {
        // Falls back to the document level when there is no parent or the parent refuses the
        // child; if the document also refuses, the collection stays outside the hierarchy.
        if (argParent != null && argParent.CanAddCollection(argCol))
        {
          argParent.AddCollection(argCol, null, true);
        }
        else if (m_document.CanAddCollection(argCol))
        {
          m_document.AddCollection(argCol, null, true);
        }
      }
    }
  }
}
