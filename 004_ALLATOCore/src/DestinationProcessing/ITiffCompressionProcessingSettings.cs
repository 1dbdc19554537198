/*
 * TIFF output options, with property-change notification: the compression method, the tile
 * dimension, and whether to skip the thumbnail.
 */
using System.ComponentModel;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.DestinationProcessing;

public interface ITiffCompressionProcessingSettings : INotifyPropertyChanged
{
    TiffCompressionMethod TiffCompression { get; set; }
    int TileDimension { get; set; }
    bool SkipThumbnail { get; set; }
}
