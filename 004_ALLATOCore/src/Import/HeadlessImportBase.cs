/*
 * Runs an image import for a document without user interaction and can select the first variant
 * once it ends. PerformSilentImport asks the subclass for the import arguments, hooks the
 * completion event of the document's import manager, and then starts the import. When the import
 * completes, the handler unhooks itself, runs the subclass hook and, if requested, selects the
 * first variant of the primary selected collection. ImportInProgress is the guard that rejects a
 * second import while one is running. m_selectFirst carries the caller's choice from the start
 * call to the completion handler.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;

namespace ALLATO.Core.Import
{
    public abstract class HeadlessImportBase<TDocument> : IHeadlessImporter
        where TDocument : class, IBriviVelDocument
    {
        public bool ImportInProgress { get; private set; }

        /// <summary>
        /// Set only after the in-progress guard passes, so a rejected second call cannot overwrite
        /// the value the pending completion handler will read.
        /// </summary>
        private bool m_selectFirst;
        private readonly TDocument m_document;

        public HeadlessImportBase(TDocument argDocument)
        {
            m_document = argDocument;
        }

        public virtual ImportArgs CreateImportArgsForDocument(IList<string> argFiles, string argImportToPath = "")
        {
            return null;
        }

        public virtual void ImportCompletedDocumentSpecificHandler()
        {
        }

        public virtual bool PerformSilentImport(IList<string> argFiles, bool argSelectFirst, string argImportToPath = null)
        {
            // An empty file list, or an import that is already running, returns false before the
            // document is touched.
            if (argFiles.Count == 0 || ImportInProgress)
            {
                return false;
            }

            m_selectFirst = argSelectFirst;

            var importArgs = CreateImportArgsForDocument(argFiles, argImportToPath ?? string.Empty);

            // Subscribed before ImportImages so the completion event cannot be missed. If
            // ImportImages returns false, the handler is detached and ImportInProgress is
            // cleared.
            m_document.ImageImportManager.ImportCompleted += ImportManager_ImportCompleted;

            ImportInProgress = true;

            if (!m_document.ImageImportManager.ImportImages(importArgs))
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Import, "PerformSilentImport was was not success");
                m_document.ImageImportManager.ImportCompleted -= ImportManager_ImportCompleted;
                ImportInProgress = false;
                // The hook runs on failure too, so state changed in CreateImportArgsForDocument is
                // restored; the catalog subclass shows its import button again here.
                ImportCompletedDocumentSpecificHandler();
                return false;
            }

            return true;
        }

        private void ImportManager_ImportCompleted(object argSender, RunWorkerCompletedEventArgs argArgs)
        {
            ImportInProgress = false;
            ImportCompletedDocumentSpecificHandler();
            m_document.ImageImportManager.ImportCompleted -= ImportManager_ImportCompleted;

            // The cast assumes the document also implements ISelectedCollectionsProvider; when it
            // has no primary collection, the handler stops here.
            var targetCollection = ((ISelectedCollectionsProvider)m_document).PrimarySelectedCollection;
            if (targetCollection == null)
            {
                return;
            }

            // select first if requested and not already selected by the user
            if (m_selectFirst && !targetCollection.UserSelectedVariantsAfterLoading)
            {
                ((ISimpleCollection)targetCollection).SelectedVariants.SelectFirst();
            }
        }
    }
}
