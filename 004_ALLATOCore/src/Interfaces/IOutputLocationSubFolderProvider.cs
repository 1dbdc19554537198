using ALLATO.Core.ModelEntities;
using System.ComponentModel;

namespace ALLATO.Core.Interfaces {
   /// <summary>
   /// The subfolder text holds tokens expanded when output is produced.
   /// </summary>
   public interface IOutputLocationSubFolderProvider : INotifyPropertyChanged {
      /// <summary>
      ///     Output location subfolder that uses tokens
      /// </summary>
      /// <value>
      ///     Value that contains Tokens.
      /// </value>
      string OutputLocationTokenBasedSubFolder { get; set; }
   }
}
