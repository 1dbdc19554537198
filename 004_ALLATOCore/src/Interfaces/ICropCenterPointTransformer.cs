namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using GARTARO.ModelCoreWrapper;
  using System.Drawing;
using ALLATO.Common.ImageCore;

  #endregion

  /// <summary>
  /// Computes how far a crop's centre moves when it is resized. The position setting picks which
  /// point of the crop stays fixed while the original crop becomes the edited one.
  /// </summary>
  public interface ICropCenterPointTransformer
  {
    /// <summary>
    /// Calculate the new cropCenterPoint value with original crop and edited crop.
    /// </summary>
    /// <param name="argModifySettings">Modify Crop Settings.</param>
    /// <param name="originalCrop">the original crop.</param>
    /// <param name="editedCrop">the edited crop.</param>
    /// <returns>New displacement point.</returns>
    PointF CalculateNewDisplacementPoint(CropPositionEnum argModifySettings, CropRectangle originalCrop, CropRectangle editedCrop);
  }
}
