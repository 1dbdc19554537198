using System.ComponentModel;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.DestinationProcessing;

/// <summary>
/// Settings interface for including content credentials in output
/// </summary>
public interface IContentCredentialsProcessSettings: IFileTypeProcessSettings, INotifyPropertyChanged
{
    /// <summary>
    /// Implementers also carry FileType through IFileTypeProcessSettings and raise PropertyChanged
    /// for these flags.
    /// </summary>
    bool IncludeContentCredentials { get; set; }
    
    bool ContentCredentialsIncludeAuthor { get; set; }
    /// <summary>
    /// Paired with ContentCredentialsIncludeAuthor; this contract does not require a non-empty name
    /// when that flag is set.
    /// </summary>
    string ContentCredentialsAuthorName { get; set; }
    
    bool ContentCredentialsIncludeEditsAndActivity { get; set; }
}
