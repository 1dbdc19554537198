/*
 * Debug-only helpers whose calls are removed at compile time unless DEBUG is defined where they
 * are called. Each method passes its optional user name to UserNameMatch, which compares it with
 * the current Windows account using the comparer and team list from DeveloperNames.
 */
using System;
using System.Diagnostics;
using ResharperAnnotations = GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
public class DebugUtilities
{
  public static void Pass()
  {
  }
}

public static class DebugExtensions
{
  /// <summary>
  /// Because of Conditional("DEBUG"), the argument expressions at a call site are not evaluated at
  /// all in a non-DEBUG build.
  /// </summary>
  [Conditional("DEBUG")]
  public static void Fail(string argMessage, string argUserName = null)
  {
    UserNameMatch(argUserName);
  }

  [Conditional("DEBUG")]
  public static void Assert(bool argCondition, string argMessage, string argUserName = null)
  {
    UserNameMatch(argUserName);
  }

  [Conditional("DEBUG")]
  public static void WriteLine([ResharperAnnotations.NotNull] string argMessage, string argUserName = null)
  {
    UserNameMatch(argUserName);
  }

  [Conditional("DEBUG")]
  public static void WriteLineIf(bool argCondition, [ResharperAnnotations.NotNull] string argMessage, string argUserName = null)
  {
    UserNameMatch(argUserName);
  }

  [Conditional("DEBUG")]
  public static void Print([ResharperAnnotations.NotNull] string argMessage, string argUserName = null)
  {
    UserNameMatch(argUserName);
  }
  
  /// <summary>
  /// A null name matches everyone, an empty name matches no one, otherwise the name must equal the
  /// account name or be WIN_TEAM with the account in the team set; for example "windowsteam" with
  /// account "dvb" matches, since comparison ignores case.
  /// </summary>
  private static bool UserNameMatch(string argUserName = null)
  {
    var mcName = Environment.UserName;

    if (argUserName == null)
      return true;

    if (string.IsNullOrEmpty(argUserName))
      return false;

    if (DeveloperNames.EqualityComparer.Compare(argUserName, mcName) == 0)
      return true;

    if (DeveloperNames.EqualityComparer.Compare(argUserName, DeveloperNames.WIN_TEAM) == 0 &&
      DeveloperNames.IsWinDeveloper(mcName))
      return true;

    return false;
  }
}
}
