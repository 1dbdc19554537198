namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Simple variant persistency data.
  /// </summary>
  public interface IVariantSimplePersistencyData
  {
    /// <summary>
    /// Gets variant RowID.
    /// </summary>
    /// <value>The variant row I.</value>
    long VariantRowID { get; }

    /// <summary>
    /// Gets image RowID.
    /// </summary>
    /// <value>The image row I.</value>
    long ImageRowID { get; }
  }
}
