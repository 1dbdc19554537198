namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Crop transformer interface.
  /// </summary>
  public interface ICropTransformer
  {
    /// <summary>
    /// Check the variants and exclude unsupported ones
    /// (e.g. Non-ImgCore raw variants and flat images).
    /// </summary>
    /// <param name="argModifySettings">modification setting.</param>
    /// <param name="argReportProgress">Action.</param>
    /// <param name="argCancelOperation">Func.</param>
    /// <param name="argShowWarningMessage">Func.</param>
    /// <param name="argVariants">Variant Collection.</param>
    /// <returns>Boolean.</returns>
    bool StartCropBatchModification(
        IModifyCropSettings argModifySettings,
        System.Action<int, string> argReportProgress,
        System.Func<bool> argCancelOperation,
        System.Func<double, bool> argShowWarningMessage,
        System.Collections.Generic.IEnumerable<IVariant> argVariants);
  }
}
