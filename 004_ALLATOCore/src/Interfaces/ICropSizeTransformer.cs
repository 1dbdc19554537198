namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using GARTARO.ModelCoreWrapper;
using ALLATO.Common.ImageCore;

  #endregion

  /// <summary>
  /// Crop size transformer interface.
  /// </summary>
  public interface ICropSizeTransformer
  {
    /// <summary>
    /// Create a new Crop with modified width.
    /// </summary>
    /// <param name="scaledWidth">Value for width.</param>
    /// <param name="argModifySettings">Modify Crop settings.</param>
    /// <param name="originalCrop">initial Crop.</param>
    /// <returns>Modified Crop.</returns>
    CropRectangle CreateNewCropWithModifiedWidth(
        double scaledWidth,
        IModifyCropSettings argModifySettings,
        CropRectangle originalCrop);

    /// <summary>
    /// Create a new crop with modified height.
    /// </summary>
    /// <param name="scaledHeight">Value of the height.</param>
    /// <param name="argModifySettings">Modify Crop settings.</param>
    /// <param name="argWidthEditedCrop">Cropwidth.</param>
    /// <returns>Modified Crop.</returns>
    CropRectangle CreateNewCropWithModifiedHeight(
        double scaledHeight,
        IModifyCropSettings argModifySettings,
        CropRectangle argWidthEditedCrop);
  }
}
