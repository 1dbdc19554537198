using System.Collections.Generic;
using ALLATO.Common.ImageCore;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.ImageCore;

/// <summary>
/// Reads one of an opened image's information blocks (metadata, defaults, ranges) as the engine
/// version gives it, entry by entry.
/// </summary>
public interface IInfoBlockReader
{
    IEnumerable<ImageCoreImage.InfoBlockEntry> ReadInfoBlock(IC_InfoBlockType argType, ProcessingEngine argEngine);
}
