using ALLATO.Common.ImageCore;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.Interfaces;

/// <summary>
/// An engine processor that renders one source image to the file destinations it is given.
/// </summary>
public interface IImageCoreProcessor
{
    IC_Result SetSource(SourceSettings argSettings);

    IC_Result ClearFileDestinations();

    IC_Result AddFileDestination(IC_FileDestination argFileDestination);

    IC_Result ProcessToFiles(IC_ProcessSettings argProcessSettings, IC_ProcessQuality argDetailMode, ICPStatusCallback argStatusCallback);
}
