/*
 * Imports silently into a catalog document, and creates the destination collection only when the
 * importer first reads it. CreateImportArgsForDocument hides the document's import button and may
 * override the target folder. It then packs the settings, the files and a lazy collection factory
 * into ImportArgs. The base class shows the button again through
 * ImportCompletedDocumentSpecificHandler, both when the import finishes and when it fails to
 * start.
 */
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.FileSystem;
using ALLATO.Framework;

namespace ALLATO.Core.Import
{
    public class HeadlessImportIntoCatalog : HeadlessImportBase<ICatalogDocument>
    {
        private readonly ICatalogDocument m_document;
        private readonly IFileSystem m_fileSystem;
        private readonly IImportSettings m_importSettings;
        private readonly IImportHelperFunctionsProvider m_helperFunctionsProvider;
        private readonly ImportCollectionSelector m_collectionSelector;

        public HeadlessImportIntoCatalog(ICatalogDocument argDocument, IFileSystem argFileSystem, IImportSettings argSettings, IImportHelperFunctionsProvider argImportFunctionsProvider)
            : base(argDocument)
        {
            m_document = argDocument;
            m_fileSystem = argFileSystem;
            m_importSettings = argSettings;
            m_helperFunctionsProvider = argImportFunctionsProvider;
            m_collectionSelector = new ImportCollectionSelector();
        }

        public override void ImportCompletedDocumentSpecificHandler()
        {
            m_document.ShowImportButtonViewForDocument = true;
        }

        public override ImportArgs CreateImportArgsForDocument(IList<string> argFiles, string argImportToPath = "")
        {
            m_document.ShowImportButtonViewForDocument = false;

            // Deferred, so the collection is created and, under the open-before-import behaviour,
            // selected only when Value is first read. The same object fills both collection slots,
            // and the directory slot is empty.
            var importLazy = new System.Lazy<(IImportedCollection, IImportedImageConsumerCollection, string)>(() =>
            {
                var collectionPair = m_collectionSelector.CreateImportCollection(m_document);
                m_collectionSelector.SelectImportCollectionIfRequested(collectionPair, ImportOpenFolderBehaviour.OpenBeforeImport, m_document);
                return (collectionPair, (IImportedImageConsumerCollection)collectionPair, string.Empty);
            });

            if (!string.IsNullOrWhiteSpace(argImportToPath))
            {
                // Ensures a trailing backslash, so C:\Photos becomes C:\Photos\. This writes to
                // the settings object held in the field, so the value stays on it after this
                // import.
                m_importSettings.ToFolder = argImportToPath.EndsWith("\\")
                    ? argImportToPath
                    : argImportToPath + "\\";
            }

            return new ImportArgs(m_importSettings, argFiles, m_fileSystem, m_helperFunctionsProvider, null,
                importLazy);
        }
    }
}
