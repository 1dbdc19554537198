namespace ALLATO.ImageCoreWrapper.Interfaces;

/// <summary>
/// What adding files to a catalog or collection asks of the engine: whether it can open a file,
/// and as which kind of file.
/// </summary>
public interface IImageCoreService
{
    bool CanHandle(string argPath, out uint argFileClassification);
}
