namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Callback invoked per image after a file system operation is complete.
  /// </summary>
  /// <param name="argImage">Image the operation was performed on.</param>
  /// <param name="argResult">Result of the operation.</param>
  public delegate void PostImageOperationCallback(IImage argImage, bool argResult);
}
