/*
 * Plugin state with a settable relative path and enabled flag, plus a get-only list of strings.
 */
namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;

  #endregion

  public interface ISerializablePlugin
  {
    string RelativePath { get; set; }

    bool IsEnabled { get; set; }

    List<string> ImplementedInterfaces { get; }
  }
}
