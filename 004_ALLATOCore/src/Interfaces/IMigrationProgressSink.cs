namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Progress sink for document migration.
  /// </summary>
  public interface IMigrationProgressSink
  {
    /// <summary>
    /// On progress contnet has changed.
    /// </summary>
    /// <param name="data">Progress data.</param>
    void MigrationProgressChanged(IMigrationProgressData data);
  }
}
