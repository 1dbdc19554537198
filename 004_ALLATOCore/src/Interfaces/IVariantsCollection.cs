namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System.Collections.Generic;
  using System.ComponentModel;

  #endregion

  /// <summary>
  /// IVariantsCollection service.
  /// </summary>
  public interface IVariantsCollection : IImagesProvider, IDocumentProvider, INotifyPropertyChanged
  {
    /// <summary>
    /// Gets a value indicating whether contents can be modified.
    /// </summary>
    bool CanModifyContents { get; }

    /// <summary>
    /// Gets a value indicating whether collection can receive particular image files when dropped onto it (for creation of images from external files).
    /// </summary>
    bool CanReceiveDroppedExternalImageFiles { get; }

    /// <summary>
    /// Test variants for if they can be added to this collection.
    /// </summary>
    /// <param name="argVariants">Variants to test.</param>
    /// <returns>Indicating whether the argument collection can be added.</returns>
    bool CanAddVariants(IEnumerable<IVariant> argVariants);

    /// <summary>
    /// Tests whether the collections is able to receive particular variants when dropped onto it (for creation of images from external files).
    /// </summary>
    /// <param name="argVariants">Variants to test.</param>
    /// <returns>Indicating whether the argument collection is able to receive particular variants.</returns>
    bool CanDropVariantsInside(IEnumerable<IVariant> argVariants);

    /// <summary>
    /// Gets a value indicating whether it is possible to drag variants outside.
    /// </summary>
    bool CanDragVariantsOutside { get; }

    /// <summary>
    /// Tests whether argument variants can be removed.
    /// </summary>
    /// <param name="argVariants">Collection to test.</param>
    /// <returns>Indicating whether the argument variants can be removed.</returns>
    bool CanRemoveVariants(IEnumerable<IVariant> argVariants);

    /// <summary>
    /// Adds the argument variants.
    /// </summary>
    /// <param name="argVariants">Variants to be added.</param>
    /// <remarks>Does not do anything in the Ambient implementation.</remarks>
    void AddVariants(IEnumerable<IVariant> argVariants);

    /// <summary>
    /// Removes the argument variants.
    /// </summary>
    /// <param name="argVariants">Variants to remove.</param>
    /// <remarks>Does not do anything in the Ambient implementation.</remarks>
    void RemoveVariants(IEnumerable<IVariant> argVariants);

    /// <summary>
    /// Gets a value indicating whether this instance can copy variants.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can copy variants; otherwise, <c>false</c>.
    /// </value>
    bool CanCopyVariants { get; }
  }
}
