using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.Retouching;

/// <summary>
/// Skin tone of a detected face. Measuring it is the engine's analysis of the processed pixels,
/// which its stand-in does not do, so detection fails with <see cref="SkinToneException"/>.
/// </summary>
public static class SkinToneOperations
{
    public static ColorRGB DetectSkinChroma(ImageCoreProcessor argProcessor, ImgCoreDll.IC_DetectedFace argFace)
    {
        throw new SkinToneException($"No skin chroma detected ({IC_Result.resUnsupported})");
    }
}

public class SkinToneException : Exception
{
    public SkinToneException(string argMessage)
        : base(argMessage)
    {
    }
}
