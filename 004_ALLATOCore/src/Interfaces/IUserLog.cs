namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.ComponentModel;

  #endregion

  /// <summary>
  /// Interface for user log.
  /// </summary>
  public interface IUserLog
  {
    /// <summary>
    /// Logs Error to the user log.
    /// </summary>
    /// <param name="argDescription">Description.</param>
    /// <param name="argDetails">Details.</param>
    /// <param name="argSilent">If set to true the user log will be showing even when its empty.</param>
    /// <returns>Returns true if there is no error while logging, otherwise returns false.</returns>
    bool LogError([Localizable(false)] string argDescription, [Localizable(false)] string argDetails, bool argSilent = false);

    /// <summary>
    /// Logs Info to the user log.
    /// </summary>
    /// <param name="argDescription">Description.</param>
    /// <param name="argDetails">Details.</param>
    /// <param name="argSilent">If set to true the user log will be showing even when its empty.</param>
    /// <returns>Returns true if there is no error while logging, otherwise returns false.</returns>
    bool LogInfo(string argDescription, string argDetails = null, bool argSilent = false);

    /// <summary>
    /// Logs Warning to the user log.
    /// </summary>
    /// <param name="argDescription">Description.</param>
    /// <param name="argDetails">Details.</param>
    /// <param name="argSilent">If set to true the user log will be showing even when its empty.</param>
    /// <returns>Returns true if there is no error while logging, otherwise returns false.</returns>
    bool LogWarning(string argDescription, string argDetails, bool argSilent = false);    
  }
}
