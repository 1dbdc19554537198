using System;

namespace ALLATO.Core.Import.Image
{
  /// <summary>
  /// An exception that indicates that an image can't be imported because it already exists in the database.
  /// </summary>
  class ImageIsAlreadyReferencedByDatabaseException : Exception
  {
    /// <summary>Initializes a new instance of the <see cref="ImageIsAlreadyReferencedByDatabaseException"/> class.</summary>
    public ImageIsAlreadyReferencedByDatabaseException() { }
  }
}
