/*
 * Imports silently into a session document, where the destination album and directory are prepared
 * at once rather than on first use. CreateImportArgsForDocument may override the target folder in
 * the settings and mark it as a regular folder. It then asks the prepare-session helper for the
 * destination and builds ImportArgs. No document-specific work is done on completion.
 */
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.FileSystem;

namespace ALLATO.Core.Import
{
    public class HeadlessImportIntoSession : HeadlessImportBase<ISessionDocument>
    {
        private readonly ISessionDocument m_document;
        private readonly IFileSystem m_fileSystem;
        private readonly IImportSettings m_importSettings;
        private readonly IImportHelperFunctionsProvider m_helperFunctionsProvider;
        private readonly IImportPrepareSessionHelper m_prepareSessionHelper;

        public HeadlessImportIntoSession(ISessionDocument argDocument, IFileSystem argFileSystem,
            IImportSettings argSettings, IImportHelperFunctionsProvider argImportFunctionsProvider,
            IImportPrepareSessionHelper argPrepareSessionHelper)
            : base(argDocument)
        {
            m_document = argDocument;
            m_fileSystem = argFileSystem;
            m_importSettings = argSettings;
            m_helperFunctionsProvider = argImportFunctionsProvider;
            m_prepareSessionHelper = argPrepareSessionHelper;
        }

        public override void ImportCompletedDocumentSpecificHandler()
        {
        }

        public override ImportArgs CreateImportArgsForDocument(IList<string> argFiles, string argImportToPath = "")
        {
            if (!string.IsNullOrWhiteSpace(argImportToPath))
            {
                m_importSettings.ToFolder = argImportToPath.EndsWith("\\")
                    ? argImportToPath
                    : argImportToPath + "\\";
                // With no path given, the folder and folder type already in the settings are used
                // unchanged.
                m_importSettings.ToFolderType = ImportFolderType.RegularFolder;
            }

            // Must come after the folder override, because the helper is handed m_importSettings
            // and so sees the new folder.
            var importLazy = CreateSessionImportTuple();

            return new ImportArgs(m_importSettings, argFiles, m_fileSystem, m_helperFunctionsProvider, null,
                importLazy);
        }

        private System.Lazy<(IImportedCollection, IImportedImageConsumerCollection, string)> CreateSessionImportTuple()
        {
            // Called at once, not inside the lazy, so preparation happens while the arguments are
            // being built; the lazy only returns values already computed.
            var importDstTuple = m_prepareSessionHelper.PrepareForSessionImport(m_importSettings);
            var dstAlbum = importDstTuple.Item1;
            var dstDir = importDstTuple.Item2;

            // The collection slot is null for a session import, and the prepared album serves as
            // the consumer collection.
            return new System.Lazy<(IImportedCollection, IImportedImageConsumerCollection, string)>(() =>
                (null, dstAlbum, dstDir));
        }
    }
}
