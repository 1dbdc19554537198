/*
 * An import filter that keeps only the candidate files present in a picked set. Each file is
 * matched by an ID built from its modified date and its path. It plugs into the filter chain of
 * ImportProcess.GetListOfCandidatesFiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Import.Persistence;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;
using ALLATO.FileSystem.CoreExtensions;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import
{
    public class PickedImagesImportFileFilter : IImportFileFilter
    {
        [NotNull]
        private readonly IncludeExcludeSet<string> m_pickedFiles;
        private readonly IFileSystem m_fileSystem;

        public PickedImagesImportFileFilter([NotNull] IncludeExcludeSet<string> argPickedFiles, IFileSystem argFileSystem)
        {
            m_pickedFiles = argPickedFiles;
            m_fileSystem = argFileSystem;
        }

        /// <summary>
        /// Keeps the input order and returns an empty array once cancellation is requested. A path
        /// the file system cannot resolve gives a null date, which still goes into the ID.
        /// </summary>
        public string[] FilterCandidateFiles(IEnumerable<string> argCandidateFiles, BackgroundWorker argWorker, ImportImagesProgressToken argProgressToken, IEventLogger argEventLogger)
        {
            List<string> list = new List<string>();
            foreach (string item in argCandidateFiles)
            {
                if (argWorker.CancellationPending)
                {
                    return Array.Empty<string>();
                }
                if (m_pickedFiles.IsIncluded(ImporterViewModelStateSerializer.CreateImageIdString(m_fileSystem.GetFile(item)?.DateModified, item)))
                {
                    list.Add(item);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Never assigned, so it always reports 0.
        /// </summary>
        public int FoundDuplicates
        {
            get;
        }
    }
}
