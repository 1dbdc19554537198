namespace ALLATO.Core.UndoSupport.Grouping {

  /// <summary>
  /// Stores the amount of actions (during scope), and can be used later on
  /// to determine the amount of performed actions in Undo/Redo
  /// </summary>
  public interface IGroupingActionCounter {
    /// <summary>
    ///   Gets the number of actions performed within the group.
    /// </summary>
    /// <value>
    ///   The count value.
    /// </value>
    int Count { get; }
  }
}
