/*
 * Acts as the root project collection of a Session. It accepts standard album, smart and folder
 * collections as children. Its persistency row also carries the database keys of the session's
 * trash, capture, selects and output folder collections. SetCollectionPersistencyData pushes
 * stored keys onto those collections, and GetCollectionPersistencyData reads their current
 * DatabaseID values back into the row.
 */
using System;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class SessionRootProjectCollection : ProjectCollectionBase
    {

        /// <summary>
        /// Any type rejected by all three checks returns false.
        /// </summary>
        public override bool CanContainCollection(Type argCollectionType)
        {
            if (CollectionTypeValidations.IsStandardAlbumCollectionType(argCollectionType))
            {
                return true;
            }

            if (CollectionTypeValidations.IsSmartCollectionType(argCollectionType))
            {
                return true;
            }

            if (CollectionTypeValidations.IsFolderCollection(argCollectionType))
                return true;

            return false;
        }
        
        public SessionRootProjectCollection(Session argSession, IBriviVelDocumentSearchStatsEngine argStatsEngine)
            : base(argSession, null, null, argStatsEngine)
        {

        }

        /// <summary>
        /// The root row last loaded, whose keys name the session's folder collections as they are loaded.
        /// </summary>
        internal IPersistencyCollectionData LoadedData { get; private set; }

        /// <summary>
        /// Acts only when the base accepts the row; otherwise it returns false and leaves
        /// LoadedData and the folder keys untouched. Session collections that do not implement
        /// IPersistencyCollection are skipped.
        /// </summary>
        public override bool SetCollectionPersistencyData(IPersistencyCollectionData argData)
        {
            if (base.SetCollectionPersistencyData(argData))
            {
                LoadedData = argData;
                var session = Document as Session;
                if (session != null)
                {
                    // A null key leaves that collection's current DatabaseID as it is.
                    if (argData.TrashCollectionPK != null)
                    {
                        var p = session.TrashFolderCollection as IPersistencyCollection;
                        if (p != null)
                        {
                            p.DatabaseID = argData.TrashCollectionPK.Value;
                        }
                    }
                    if (argData.CaptureCollectionPK != null)
                    {
                        var p = session.CaptureFolderCollection as IPersistencyCollection;
                        if (p != null)
                        {
                            p.DatabaseID = argData.CaptureCollectionPK.Value;
                        }
                    }
                    if (argData.SelectsCollectionPK != null)
                    {
                        var p = session.SelectsFolderCollection as IPersistencyCollection;
                        if (p != null)
                        {
                            p.DatabaseID = argData.SelectsCollectionPK.Value;
                        }
                    }
                    if (argData.ProcessCollectionPK != null)
                    {
                        // The output folder collection is stored under ProcessCollectionPK.
                        // GetCollectionPersistencyData must use the same mapping, or the key would
                        // come back on the wrong collection.
                        var p = session.OutputFolderCollection as IPersistencyCollection;
                        if (p != null)
                        {
                            p.DatabaseID = argData.ProcessCollectionPK.Value;
                        }
                    }
                }

                // Marked clean because the in-memory state now matches the row just loaded.
                IsDirty = false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from the base row, or from a fresh DatabaseCollectionData when the base returns
        /// null. A key field stays as the base set it when its collection is null or not an
        /// IPersistencyCollection.
        /// </summary>
        protected override IPersistencyCollectionData GetCollectionPersistencyData()
        {
            var data = base.GetCollectionPersistencyData() ?? new DatabaseCollectionData();

            var session = Document as Session;
            if (session != null)
            {
                if (session.TrashFolderCollection != null)
                {
                    var p = session.TrashFolderCollection as IPersistencyCollection;
                    if (p != null)
                    {
                        data.TrashCollectionPK = p.DatabaseID;
                    }
                }
                if (session.CaptureFolderCollection != null)
                {
                    var p = session.CaptureFolderCollection as IPersistencyCollection;
                    if (p != null)
                    {
                        data.CaptureCollectionPK = p.DatabaseID;
                    }
                }
                if (session.SelectsFolderCollection != null)
                {
                    var p = session.SelectsFolderCollection as IPersistencyCollection;
                    if (p != null)
                    {
                        data.SelectsCollectionPK = p.DatabaseID;
                    }
                }
                if (session.OutputFolderCollection != null)
                {
                    var p = session.OutputFolderCollection as IPersistencyCollection;
                    if (p != null)
                    {
                        data.ProcessCollectionPK = p.DatabaseID;
                    }
                }
            }
            return data;
        }
    }
}
