namespace ALLATO.Core
{
  /// <summary>
  /// Immutable record of one change: the key plus its value before and after.
  /// </summary>
  public class ChangeDescriptor
  {
    public string Key { get; private set; }
    public object OldVal { get; private set; }
    public object NewVal { get; private set; }

    /// <summary>
    /// A change of argS whose values are not told.
    /// </summary>
    public ChangeDescriptor(string argS)
      : this(argS, null, null)
    {
    }

    /// <summary>
    /// No argument is checked, so the key and either value may be null.
    /// </summary>
    public ChangeDescriptor(string argS, object argOld, object argNew)
    {
      Key = argS;
      OldVal = argOld;
      NewVal = argNew;
    }
  }
}
