/*
 * Disposable undo grouping scope that exposes its action counter and an EndScope call.
 */
using System;

namespace ALLATO.Core.UndoSupport.Grouping {

  public interface IGroupingScope : IDisposable {
    IGroupingActionCounter GroupingActionCount { get; }
    void EndScope();
  }
}
