namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Result of document migration.
  /// </summary>
  public interface IMigrationResult
  {
    /// <summary>
    /// Gets a value indicating whether migrtaion was successful.
    /// </summary>
    bool Success { get; set; }

    /// <summary>
    /// Adds a warning to the report.
    /// </summary>
    /// <param name="warning">Warning title.</param>
    /// <param name="warningDetails">Warning details.</param>
    void AddWarning(string warning, string warningDetails);

    /// <summary>
    /// Adds error to the report.
    /// </summary>
    /// <param name="error">Error title.</param>
    /// <param name="errorDetails">Error details.</param>
    void AddError(string error, string errorDetails);
  }
}
