/*
 * Describes where processed output is written: the file name, sub name and subfolder, a root
 * folder choice with a custom root path, and what happens when the output file already exists.
 */
using System.ComponentModel;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.DestinationProcessing;

public interface IPathProcessingSettings: INotifyPropertyChanged
{
    string DestinationFilename { get; set; }
    string DestinationSubName { get; set; }
    string DestinationSubFolder { get; set; }
    DestinationRootFolder DestinationRootFolder { get; set; }
    string DestinationCustomRootFolder { get; set; }
    ProcessedFileOverwriteAction FileOverwriteAction { get; set; }
    void ResetLocationSettings();
}
