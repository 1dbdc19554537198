/*
 * Configuration that exposes an entry directory and a list of known entries, both annotated as
 * never null.
 */
namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using GARTARO.ResharperAnnotations;
  using System.Collections.Generic;

  #endregion

  public interface INetMapConfig
  {
    [NotNull]
    string NetMapEntryDir { get; }

    [NotNull]
    List<string> KnownNetMapEntries { get; }
  }
}
