/*
 * Represents a catalog's root project. On save, it records the database ids of the catalog's
 * special collections. On load, it places those special collections into the catalog's properties
 * instead of keeping them as children. Imported and captured albums read from storage are handed
 * to the recent imports or recent captures collections. Every collection added through
 * AddCollection is written to the database right after the base insertion. Cloning for another
 * catalog yields a virtual folder with the same name and criteria, or null for an exact clone.
 */
using System;
using ALLATO.Core.Filters;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework.Collections;
using Catalog = ALLATO.Core.ModelEntities.Internals.Document.Catalog;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class CatalogRootProjectCollection : ProjectCollectionBase, ICatalogRootProjectCollection
    {
        /// <summary>
        /// Passes the catalog as the document, null for the two middle base arguments, and the
        /// stats engine.
        /// </summary>
        public CatalogRootProjectCollection(Catalog argCatalog, IBriviVelDocumentSearchStatsEngine argStatsEngine) : base(argCatalog, null, null, argStatsEngine)
        {
        }

        #region Clone methods

        /// <summary>
        /// An exact clone yields null. Otherwise the clone is a VirtualFolderCollection in the
        /// destination, with this root's name, search and filter criteria and the destination's
        /// search engine. The destination must be a BriviVelDocument, or the casts throw
        /// InvalidCastException.
        /// </summary>
        public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
        {
            if (argExactClone)
                return null;

            return new VirtualFolderCollection((BriviVelDocument) argDestinationDocument, Name, SearchCriteria, FiltersCriteria, ((BriviVelDocument) argDestinationDocument).SearchEngine);
        }

        #endregion

        /// <summary>
        /// The name is taken from the stored record and the dirty flag is cleared only when the
        /// base accepts the data, so loading does not leave the root marked as changed. A rejected
        /// record leaves both untouched and returns false.
        /// </summary>
        public override bool SetCollectionPersistencyData(IPersistencyCollectionData argData)
        {
            if (base.SetCollectionPersistencyData(argData))
            {
                Name = argData.CollectionName;
                IsDirty = false;

                return true;
            }

            return false;
        }

        protected override IPersistencyCollectionData GetCollectionPersistencyData()
        {
            // Falls back to a new DatabaseCollectionData when the base returns null, so the
            // special ids always have somewhere to go.
            var data = base.GetCollectionPersistencyData() ?? new DatabaseCollectionData();

            // The special ids are filled only for an ICatalogDocument. Each id is written only
            // when its collection exists and is an IPersistencyCollection; otherwise that field
            // keeps whatever the base or the new object holds.
            if (Document is ICatalogDocument catalog)
            {
                if (catalog.TrashCollection != null)
                {
                    var coll = catalog.TrashCollection as IPersistencyCollection;
                    if (coll != null)
                        data.TrashCollectionPK = coll.DatabaseID;
                }

                if (catalog.AllImagesCollection != null)
                {
                    var coll = catalog.AllImagesCollection as IPersistencyCollection;
                    if (coll != null)
                        data.AllImagesCollectionPK = coll.DatabaseID;
                }

                if (catalog.RecentImportsCollection != null)
                {
                    var coll = catalog.RecentImportsCollection as IPersistencyCollection;
                    if (coll != null)
                        data.RecentImportsCollectionPK = coll.DatabaseID;
                }

                if (catalog.RecentCapturesCollection != null)
                {
                    var coll = catalog.RecentCapturesCollection as IPersistencyCollection;
                    if (coll != null)
                        data.RecentCapturesCollectionPK = coll.DatabaseID;
                }

                if (catalog.CaptureCollection != null)
                {
                    var coll = catalog.CaptureCollection as IPersistencyCollection;
                    if (coll != null)
                        data.CaptureCollectionPK = coll.DatabaseID;
                }

                // The outputs collection's id goes into the ProcessCollectionPK field.
                if (catalog.OutputsCollection != null)
                {
                    var coll = catalog.OutputsCollection as IPersistencyCollection;
                    if (coll != null)
                        data.ProcessCollectionPK = coll.DatabaseID;
                }

                if (catalog.SelectsCollection != null)
                {
                    var coll = catalog.SelectsCollection as IPersistencyCollection;
                    if (coll != null)
                        data.SelectsCollectionPK = coll.DatabaseID;
                }
            }

            return data;
        }

        /// <summary>
        /// Widens the base rule so that loaded all-images, recent captures, recent imports and
        /// trash collections are also accepted.
        /// </summary>
        protected override bool CanInsertLoadedCollection(Collection argCollection)
        {
            return base.CanInsertLoadedCollection(argCollection)
                || argCollection is ICatalogAllImagesCollection
                || argCollection is ICatalogRecentCapturesCollection
                || argCollection is ICatalogRecentImportsCollection
                || argCollection is ITrashCollection;
        }

        protected override bool InsertLoadedCollection(Collection argCollection)
        {
            // Returns false without inserting anything when the document is not a Catalog.
            if (!(Document is Catalog cat))
                return false;

            // Types that neither this class nor the base accepts are an error, not a soft failure.
            if (!CanInsertLoadedCollection(argCollection))
                throw new InvalidOperationException("Cannot insert new collection");

            // Imported albums do not become children of the root; they go into the recent imports
            // collection. The call returns false if that collection is not set yet, so it must be
            // loaded before its albums.
            if (argCollection is ImportedAlbumCollection)
            {
                var recentImportsCollection = cat.RecentImportsCollection;
                if (recentImportsCollection == null)
                    return false;

                recentImportsCollection.AddRecentCollection(argCollection, false, true);
                return true;
            }

            if (argCollection is CapturedAlbumCollection)
            {
                var recentCapturesCollection = cat.RecentCapturesCollection;
                if (recentCapturesCollection == null)
                    return false;

                recentCapturesCollection.AddRecentCollection(argCollection, false, true);
                return true;
            }

            // Each special collection type replaces the catalog's matching property. A later
            // loaded instance of the same type overwrites the earlier one.
            if (argCollection is CatalogAllImagesCollection)
            {
                cat.AllImagesCollection = (CatalogAllImagesCollection) argCollection;
                return true;
            }

            if (argCollection is CatalogRecentCapturesCollection)
            {
                cat.RecentCapturesCollection = (CatalogRecentCapturesCollection) argCollection;
                return true;
            }

            if (argCollection is CatalogRecentImportsCollection)
            {
                cat.RecentImportsCollection = (CatalogRecentImportsCollection) argCollection;
                return true;
            }

            if (argCollection is CatalogTrashCollection)
            {
                cat.TrashCollection = (CatalogTrashCollection) argCollection;
                return true;
            }

            return base.InsertLoadedCollection(argCollection);
        }

        /// <summary>
        /// A type is allowed if the base allows it, or if it is a standard project, imported album
        /// or captured album type. Anything else gives false.
        /// </summary>
        public override bool CanContainCollection(Type argCollectionType)
        {
            if (base.CanContainCollection(argCollectionType))
                return true;

            if (CollectionTypeValidations.IsStandardProjectType(argCollectionType))
                return true;

            if (CollectionTypeValidations.IsImportedAlbumCollection(argCollectionType))
                return true;

            if (CollectionTypeValidations.IsCapturedAlbumCollection(argCollectionType))
                return true;

            return false;
        }

        /// <summary>
        /// The base insertion runs first and the database write follows, on every call, not only
        /// during loading.
        /// </summary>
        public override void AddCollection(Collection collection, Collection referencePoint = null, bool argInsertBeforeReference = true)
        {
            base.AddCollection(collection, referencePoint, argInsertBeforeReference);

            //When the catalog is loaded, references are kept between standard collections by their database id
            //When a standard collections are created and inserted, persistent collection records will be saved in the DB
            //SO we need to save relations by updating the collection in the DB right after the insertion
            InsertOrUpdateCollectionToDBWithoutInsertingStacksRecursive(collection);
        }
    }
}
