/*
 * Extends picking with a count, a pick-all flag and the active collection. The whole pick state
 * can be exported or replaced as an include/exclude set of strings.
 */
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.Import;

public interface IPickedImages : IPickImage, INotifyPropertyChanged
{
    int Count { get; }
    bool PickAll{ get; set; }
    bool IsEverythingPicked();     
    bool IsAnythingPicked();
    
    ISimpleCollection ActiveCollection { get; set; }

    IncludeExcludeSet<string> CreatePickedFilesList();
    IncludeExcludeSet<string> DumpState();
    void ReplaceState(IncludeExcludeSet<string> argState);
}
