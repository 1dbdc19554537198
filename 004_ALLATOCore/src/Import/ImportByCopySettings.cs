namespace ALLATO.Core.Import;

/// <summary>
/// Settings for importing by copy at among others the catalog level.
/// </summary>
public class ImportByCopySettings
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ImportByCopySettings"/> class.
    /// </summary>
    /// <param name="argEraseSourceImages">
    /// Whether to remove source images after importing (if importing by copy).
    /// </param>
    public ImportByCopySettings(bool argEraseSourceImages = false)
    {
        // Defaults to keeping the source images.
        this.EraseSourceImages = argEraseSourceImages;
    }

    /// <summary>
    /// Gets a value indicating whether to remove source images after importing (if importing by copy).
    /// </summary>
    public bool EraseSourceImages { get; }
}
