namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using GARTARO.ResharperAnnotations;
  using System;

  #endregion

  /// <summary>
  /// Defines object that resposible logic involved while performing retake picture action.
  /// </summary>
  public interface IRetakePictureManager
  {
    /// <summary>
    /// Swaps old picture with new one.
    /// </summary>
    /// <param name="argImageToBeSwaped">Image to be swapped.</param>
    /// <param name="argNewImage">New image.</param>
    /// <param name="argCallBack">The call back.</param>
    void SwapRetakenPicture([CanBeNull] IImage argImageToBeSwaped, [CanBeNull] IImage argNewImage, Action argCallBack = null);
  }
}
