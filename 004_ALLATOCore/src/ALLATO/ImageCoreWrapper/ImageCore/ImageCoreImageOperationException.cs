namespace ALLATO.ImageCoreWrapper.ImageCore;

/// <summary>
/// An operation on an opened image could not be carried out by the engine.
/// </summary>
public class ImageCoreImageOperationException : Exception
{
    public ImageCoreImageOperationException(string argMessage) : base(argMessage)
    {
    }

    public ImageCoreImageOperationException(string argMessage, Exception argInner) : base(argMessage, argInner)
    {
    }
}
