namespace ALLATO.Core.Barcode;

/// <summary>
/// Base class for issues that can occur on installing a scanner.
/// </summary>
public class ScannerSetupError
{
    /// <summary>
    /// A user-readable message describing the error.
    /// </summary>
    public readonly string Message;

    /// <summary>
    /// Constructor for ScannerSetupError
    /// </summary>
    /// <param name="argMessage">Passed to <see cref="Message"/></param>
    public ScannerSetupError(string argMessage) => Message = argMessage;
}
