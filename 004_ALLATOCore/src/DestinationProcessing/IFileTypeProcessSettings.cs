/*
 * Exposes the output file format as a settable property for processing settings.
 */
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.DestinationProcessing;

public interface IFileTypeProcessSettings
{
    FileFormat FileType { get; set; }
}
