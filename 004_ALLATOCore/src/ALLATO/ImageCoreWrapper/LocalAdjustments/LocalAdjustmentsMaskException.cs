namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// A mask operation failed: the engine gave no mask back, or the named arrow is not on the mask.
/// </summary>
public class LocalAdjustmentsMaskException : Exception
{
    public LocalAdjustmentsMaskException(string argMessage) : base(argMessage)
    {
    }
}
