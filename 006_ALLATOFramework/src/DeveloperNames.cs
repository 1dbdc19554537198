/*
 * Holds the developer names and one invariant-culture, case-insensitive comparer, which is shared
 * by the name set here and by the user-name checks in DebugExtensions.
 */
using System.Collections.Generic;

namespace ALLATO.Framework
{
public static class DeveloperNames
{
  public const string APL = "DVA";
  public const string LBA = "DVB";
  public const string MSO = "DVC";
  public const string NBU = "DVD";
  public const string PEE = "DVE";
  public const string THH = "DVF";
  public const string WIN_TEAM = "WindowsTeam";

  public static readonly System.StringComparer EqualityComparer = System.StringComparer.InvariantCultureIgnoreCase;
  
  // Create HashSet of devnames, specifying that string comparisons should be case insensitive.
  static readonly HashSet<string> s_devNames = new HashSet<string>(EqualityComparer)
  {
    APL,
    LBA,
    MSO,
    NBU,
    PEE,
    THH
  };

  /// <summary>
  /// Only the six individual names are members, not WIN_TEAM, and case is ignored, so "dvc" is
  /// found.
  /// </summary>
  public static bool IsWinDeveloper(string argName)
  {
    return s_devNames.Contains(argName);
  }
}
}
