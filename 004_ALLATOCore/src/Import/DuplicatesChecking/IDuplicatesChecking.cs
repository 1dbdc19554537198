/*
 * Duplicate-checking run with start, stop, restart and cancel controls. Events report updates,
 * changes to the selection of duplicates, and whether a check is running.
 */
using System;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Import.DuplicatesChecking;

public interface IDuplicatesChecking
{
    IDuplicatesCheckManager DuplicatesCheckManager { get; }
    
    //SimpleCollection storing the files
    ISimpleCollection Collection { get; set; }
    
    bool AddingPendingFilesComplete { get; set; }
    bool FilterUnknownNotDisplayedImages { get; set; }

    event Action Update;
    event Action<IVariant[]> OnSelectionForDuplicateChanged;
    event Action<bool> OnDuplicateCheckRunning;
    
    void Start();
    void Stop();
    void Restart();
    void Cancel();
}
