namespace ALLATO.ImageCoreWrapper.Dehaze;

/// <summary>
/// Why calculating the dehaze colour or levels failed.
/// </summary>
public enum ErrorType
{
    /// <summary>
    /// The engine could not make the proxy it analyses (a video card error): worth retrying later.
    /// </summary>
    ProxyErrorVideoCard,
    CalculationFailed
}

/// <summary>
/// Calculating the dehaze colour or levels failed; <see cref="ErrorType"/> tells why.
/// </summary>
public class DehazeException : Exception
{
    public DehazeException(ErrorType argErrorType, string argMessage)
        : base(argMessage)
    {
        ErrorType = argErrorType;
    }

    public ErrorType ErrorType { get; }
}
