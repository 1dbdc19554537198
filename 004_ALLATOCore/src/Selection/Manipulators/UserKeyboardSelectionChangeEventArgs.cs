namespace ALLATO.Core.Selection.Manipulators;

/// <summary>
/// Arguments passed in <see cref="SelectionManipulator.UserKeyboardSelectionChangedExternally"/>
/// </summary>
public class UserKeyboardSelectionChangeEventArgs : EventArgs
{
  /// <summary>
  /// Array of <see cref="ICoreVariant"/>s selected prior to the change
  /// </summary>
  public ICoreVariant[] BeforeChange { get; }

  /// <summary>
  /// Array of <see cref="ICoreVariant"/>s selected after the change
  /// </summary>
  public ICoreVariant[] AfterChange { get; }

  /// <summary>
  /// Sets up new argument carrying the before and after state of the <see cref="ICoreVariant"/> selection
  /// </summary>
  /// <param name="argBeforeChange">array of <see cref="ICoreVariant"/>s before the change</param>
  /// <param name="argAfterChange">array of <see cref="ICoreVariant"/>s after the change</param>
  public UserKeyboardSelectionChangeEventArgs(ICoreVariant[] argBeforeChange, ICoreVariant[] argAfterChange)
  {
    // The arrays are stored as given, with no copying and no null checks.
    BeforeChange = argBeforeChange;
    AfterChange = argAfterChange;
  }
}
