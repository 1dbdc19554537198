namespace ALLATO.Core.Interfaces
{
  using GARTARO.ResharperAnnotations;

  /// <summary>
  /// Event logger interface.
  /// </summary>
  public interface IEventLogger
  {
    /// <summary>
    /// Writes event to the log.
    /// </summary>
    /// <param name="argDescription">Message.</param>
    /// <param name="argDetails">Details.</param>
    /// <param name="argSilent">When true will log without showing log window.</param>
    /// <returns>Log success.</returns>
    bool LogEvent([LocalizationRequired] string argDescription, [LocalizationRequired] string argDetails, bool argSilent);

    /// <summary>
    /// Writes warning to the log.
    /// </summary>
    /// <param name="argDescription">Message.</param>
    /// <param name="argDetails">Details.</param>
    /// <param name="argSilent">When true will log without showing log window.</param>
    /// <returns>Log success.</returns>
    bool LogWarning([LocalizationRequired] string argDescription, [LocalizationRequired] string argDetails, bool argSilent);

    /// <summary>
    /// Writes error to the log.
    /// </summary>
    /// <param name="argDescription">Message.</param>
    /// <param name="argDetails">Details.</param>
    /// <param name="argSilent">When true will log without showing log window.</param>
    /// <returns>Log success.</returns>
    bool LogError([LocalizationRequired] string argDescription, [LocalizationRequired] string argDetails, bool argSilent);

    /// <summary>
    /// Writes info to the log.
    /// </summary>
    /// <param name="argDescription">Message.</param>
    /// <param name="argDetails">Details.</param>
    /// <param name="argSilent">When true will log without showing log window.</param>
    /// <returns>Log success.</returns>
    bool LogInfo([LocalizationRequired] string argDescription, [LocalizationRequired] string argDetails, bool argSilent);
  }
}
