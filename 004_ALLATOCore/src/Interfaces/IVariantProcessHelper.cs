namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Defines object that provides action for the image procesing in respects of variant.
  /// </summary>
  public interface IVariantProcessHelper
  {
    /// <summary>
    /// Creates the proxy image for variant if needed.
    /// </summary>
    /// <param name="argVariant">The variant.</param>
    /// <returns>True if creat proxy worked without errors.</returns>
    bool CreateProxyForVariantIfNeeded(ICoreVariant argVariant);
  }
}
