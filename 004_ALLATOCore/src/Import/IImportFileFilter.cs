/*
 * Filters candidate import files on a background worker with progress and logging, returns the
 * resulting paths, and exposes the duplicate count.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.Import;

public interface IImportFileFilter
{
    int FoundDuplicates { get; }
    string[] FilterCandidateFiles(IEnumerable<string> argCandidateFiles, BackgroundWorker argWorker, 
        ImportImagesProgressToken argProgressToken, IEventLogger argEventLogger);
}
