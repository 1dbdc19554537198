using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Author name kept in both engineering and marketing forms.
  /// </summary>
  public class AuthorInfo
  {
    /// <summary>
    ///  Author name on the engineering side. Not localized, will change when rebranding
    /// </summary>
    [NotNull]
    public string EngineeringName { get; }

    /// <summary>
    ///  Author name on the marketing side. Localized, will change when rebranding
    /// </summary>
    [NotNull]
    public string MarketingName { get; }

    /// <summary>
    /// Both names are marked not null, but the constructor does not check them.
    /// </summary>
    public AuthorInfo([NotNull] string argEngineeringName, [NotNull] string argMarketingName)
    {
      EngineeringName = argEngineeringName;
      MarketingName = argMarketingName;
    }
  }
}
