namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ImgCore;
  using GARTARO.ModelCoreWrapper;
  using System.Drawing;
using ALLATO.Common.ImageCore;

  #endregion

  /// <summary>
  /// Crops position transformer interface.
  /// </summary>
  public interface ICropPositionTransformer
  {
    /// <returns>Edited Crop.</returns>
    CropRectangle CalculateDisplacementAndMoveCropInCanvas(
        double argScaledValue,
        IModifyCropSettings argModifySettings,
        CropRectangle originalCrop,
        IC_ProcessSettings settings,
        IVariantGeometryTransformer argGeometryTransformer,
        ref bool cropMoved);

    /// <summary>
    /// Move the crop if it can be moved.
    /// </summary>
    /// <param name="argSettings">IC ProcessSettings.</param>
    /// <param name="argOriginalCrop">initial crop.</param>
    /// <param name="argDisplacement">PointF displacement.</param>
    /// <param name="argVariantGeomteryTransformer">IVariantGeometryTransformer.</param>
    /// <param name="argCropMoved">boolean value.</param>
    /// <returns>CropRectangle. if crop canot be transfrmed, return the initial crop.</returns>
    CropRectangle MoveCrop(
         IC_ProcessSettings argSettings,
        CropRectangle argOriginalCrop,
        PointF argDisplacement,
        IVariantGeometryTransformer argVariantGeomteryTransformer,
        ref bool argCropMoved);
  }
}
