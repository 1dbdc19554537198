namespace ALLATO.Core.Import.DuplicatesChecking.Extensions;

/// <summary>Provides extended methods for the <see cref="ICoreImage"/> and <see cref="ICoreVariant"/> objects to better
/// integrate the duplicate check functionality into the core library.</summary>
public static class ImageDuplicatesChecking
{
  /// <summary>
  /// Extends the <see cref="ICoreImage"/> class to determine if the image is potentially a duplicate.
  /// </summary>
  /// <param name="argImage">An <see cref="ICoreImage"/> object on which the extension method is invoked.</param>
  /// <returns>True, if the image is potentially a duplicate; otherwise false.</returns>
  public static bool IsPerhapsDuplicate(this ICoreImage argImage) =>
    argImage.IsDuplicate == EDuplicatesCheckerImageStatus.IdentifiedAsDuplicate ||
    argImage.IsDuplicate == EDuplicatesCheckerImageStatus.UnknownNotDisplayed;

  /// <summary>
  /// Extends the <see cref="ICoreImage"/> class to determine if the image status is unknown.
  /// </summary>
  /// <param name="argImage">An <see cref="ICoreImage"/> object on which the extension method is invoked.</param>
  /// <returns>True, if the image is unknown and false if it is known.</returns>
  public static bool IsDuplicationUnknown(this ICoreImage argImage) => argImage.IsDuplicate == EDuplicatesCheckerImageStatus.Unknown ||
    argImage.IsDuplicate == EDuplicatesCheckerImageStatus.UnknownNotDisplayed;

  /// <summary>
  /// Extends the <see cref="ICoreVariant"/> class to determine if the variant image is a duplicate.
  /// </summary>
  /// <param name="argVariant">An <see cref="ICoreVariant"/> object on which the extension method is invoked.</param>
  /// <returns>True, if the variant image is a duplicate and false if it is not a duplicate.</returns>
  public static bool IsDuplicate(this ICoreVariant argVariant) => IsDuplicate(argVariant.CoreImage);

  /// <summary>
  /// Extends the <see cref="ICoreVariant"/> class to determine if the variant image is not a duplicate.
  /// </summary>
  /// <param name="argVariant">An <see cref="ICoreVariant"/> object on which the extension method is invoked.</param>
  /// <returns>True, if the variant image is not a duplicate and false if it is a duplicate.</returns>
  public static bool IsNotDuplicate(this ICoreVariant argVariant) => argVariant.CoreImage.IsNotDuplicate();

  /// <summary>
  /// Extends the <see cref="ICoreImage"/> class to determine if the image is a duplicate.
  /// </summary>
  /// <param name="argImage">An <see cref="ICoreImage"/> object on which the extension method is invoked.</param>
  /// <returns>True, if the image is a duplicate and false if it is not a duplicate.</returns>
  public static bool IsDuplicate(this ICoreImage argImage) =>
    argImage.IsDuplicate == EDuplicatesCheckerImageStatus.IdentifiedAsDuplicate;

  /// <summary>
  /// Extends the <see cref="ICoreImage"/> class to determine if the image is not a duplicate.
  /// </summary>
  /// <param name="argImage">An <see cref="ICoreImage"/> object on which the extension method is invoked.</param>
  /// <returns>True, if the image is not a duplicate and false if it is a duplicate.</returns>
  public static bool IsNotDuplicate(this ICoreImage argImage) =>
    argImage.IsDuplicate == EDuplicatesCheckerImageStatus.IdentifiedAsNotDuplicate;
}
