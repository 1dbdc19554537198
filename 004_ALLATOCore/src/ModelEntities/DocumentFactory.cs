/*
 * Builds a Catalog or Session document over a DocumentPersistency layer, from a path and many
 * injected services. The database info already present at the path decides the type, so the
 * requested type applies only when nothing exists there. Both branches follow the same order:
 * create the persistency, create the document with it, hand the document back to the persistency,
 * initialize the database, then initialize the document.
 */
using System;
using ALLATO.Core.Components.Library;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.Messaging;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.IO;
using ALLATO.Framework.Iterating;
using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities
{
    public static class DocumentFactory
    {
        /// <summary>
        /// Options are combined with bitwise OR and tested with HasFlag below; None means no
        /// options.
        /// </summary>
        [Flags]
        public enum CreationFlags
        {
            None = 0,
            OpenAsReadOnly = (1 << 1),
            InitializeWithGenerateFullReferencedFoldersTree = (1 << 2),
            DontCreateJustOpen = (1 << 3),
            ShowContentsOfSubfolders = (1 << 4)
        }

        public static IBriviVelDocument CreateDocument(string path,
            IDocumentContentProvider contentProvider,
            BriviVelDocumentType type,
            IImageFileSystemOperationsProvider operationsProvider,
            IFileSystem fileSystem,
            CreationFlags flags,
            bool argSkipValidation,
            IAppSettingsProvider argAppSettingsProvider,
            IImageMetadataHandler argMetadataHandler,
            AuthorInfo argAuthor,
            Internals.Document.CreateVariantParameters argCreateVariantParameters,
            IProgressUpdate argProgressUpdate,
            Func<IBriviVelDocument, ISyncCoreDocumentManager> argSyncCoreDocumentManagerFactory,
            IPersistenceService argPersistenceService,
            IErrorWhenManuallySorting argShowError, 
            DocumentMigrationExtraData argDocumentMigrationExtraData,
            ISessionFoldersAppSettingsBridge argAppSettingsBridge)
        {
            // Reads any existing database info for the path, using the content provider's version
            // info and the migration data.
            var info = DocumentPersistencyHelpers.GetDocumentDatabaseInfo(path, contentProvider.VersionInfo, fileSystem, argDocumentMigrationExtraData, false);

            // An existing database overrides the type argument. Without one, DontCreateJustOpen
            // makes the method return null instead of creating a new document.
            if (info != null)
            {
                type = info.DocumentType;
            }
            else if (flags.HasFlag(CreationFlags.DontCreateJustOpen))
            {
                return null;
            }

            switch (type)
            {
                case BriviVelDocumentType.Catalog:
                    {
                        // The read-only flag reaches both the persistency and the catalog, so the
                        // two agree on write access.
                        var persistency = new DocumentPersistency(contentProvider,
                            argPersistenceService,
                            new FileServices(),
                            t => new PersistencyLayerCollectionsAddingThread(t),
                            flags.HasFlag(CreationFlags.OpenAsReadOnly),
                            5);

                        var document = new Catalog(path, persistency,
                            fileSystem,
                            flags.HasFlag(CreationFlags.OpenAsReadOnly),
                            flags.HasFlag(CreationFlags.InitializeWithGenerateFullReferencedFoldersTree),
                            flags.HasFlag(CreationFlags.ShowContentsOfSubfolders),
                            operationsProvider,
                            argAppSettingsProvider,
                            MessageBusProvider.DefaultInstance,
                            argMetadataHandler,
                            argAuthor,
                            argCreateVariantParameters,
                            argProgressUpdate,
                            argSyncCoreDocumentManagerFactory, argShowError);
                        // The persistency and the document refer to each other, so this link is
                        // set after construction. It is set before the database and the document
                        // are initialized.
                        persistency.SetDocument(document);
                        document.InitializeDatabase(argSkipValidation, argDocumentMigrationExtraData);
                        document.Initialize();
                        return document;
                    }
                case BriviVelDocumentType.Session:
                    {
                        // Session persistency is always opened writable. The OpenAsReadOnly,
                        // referenced-folders-tree and subfolder flags are ignored for sessions.
                        var persistency = new DocumentPersistency(contentProvider,
                            argPersistenceService,
                            new FileServices(),
                            t => new PersistencyLayerCollectionsAddingThread(t),
                            false,
                            5);

                        // Sessions also receive retry settings and the session folders settings
                        // bridge, neither of which the catalog takes.
                        var document = new Session(path, persistency,
                            fileSystem,
                            operationsProvider,
                            argAppSettingsProvider,
                            MessageBusProvider.DefaultInstance,
                            argMetadataHandler,
                            argAuthor,
                            argCreateVariantParameters,
                            argProgressUpdate,
                            argSyncCoreDocumentManagerFactory,
                            new RetrySettings(TimeSpan.FromMilliseconds(200), 50),
                            argAppSettingsBridge);
                        persistency.SetDocument(document);
                        document.InitializeDatabase(argSkipValidation, argDocumentMigrationExtraData);
                        document.Initialize();
                        return document;
                    }
                // Any other document type, including one read from an existing database, throws
                // ArgumentException.
                default:
                    throw new ArgumentException("type");
            }
        }
    }
}
