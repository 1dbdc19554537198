namespace ALLATO.Framework.ExternalProcess
{
  /// <summary>
  /// An information package about an installed program
  /// </summary>
  public class ProgramInstallationInformation
  {
    /// <summary>
    /// Plain data holder. Every property is a string, so the date and version keep whatever text
    /// they were read as.
    /// </summary>
    public string InstallLocation { get; set; }

    public string DisplayName { get; set; }

    public string InstallDate { get; set; }

    public string InnoSetup_AppPath { get; set; }

    public string InnoSetup_User { get; set; }

    public string Version { get; set; }
  }
}
