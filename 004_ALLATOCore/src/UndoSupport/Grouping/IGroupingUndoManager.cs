namespace ALLATO.Core.UndoSupport.Grouping
{
  public interface IGroupingUndoManager {

    /// <summary>
    /// Nesting depth of open groupings; zero means no grouping is active.
    /// </summary>
    int GroupingLevel { get; }
    /// <summary>
    /// Scope variants return a disposable; the Begin variants need a matching EndUndoGrouping call.
    /// </summary>
    IGroupingScope UndoGroupingKeepAllScope(string argName);
    /// <summary>
    /// Keeps only the first action recorded inside the group.
    /// </summary>
    IGroupingScope UndoGroupingKeepFirstActionOnlyScope(string argName);
    /// <summary>
    /// Keeps only the last action recorded inside the group.
    /// </summary>
    IGroupingScope UndoGroupingKeepLastActionOnlyScope(string argName);
    /// <summary>
    /// Begins the undo grouping for the specific action name. Will return the object that collects the amount of actions in the group.
    /// This object should be discarded after use, since it can't be re-activated.
    /// </summary>
    /// <param name="argName">Name of the action.</param>
    /// <returns></returns>
    IGroupingActionCounter BeginUndoGroupingKeepAll(string argName);
    /// <summary>
    /// Keeps only the first action recorded while the group is open.
    /// </summary>
    IGroupingActionCounter BeginUndoGroupingKeepFirstActionOnly(string argName);
    /// <summary>
    /// Keeps only the last action recorded while the group is open.
    /// </summary>
    IGroupingActionCounter BeginUndoGroupingKeepLastActionOnly(string argName);

    /// <summary>
    /// Must pair with each Begin call; an unmatched call leaves GroupingLevel wrong.
    /// </summary>
    void EndUndoGrouping();
  }
}
