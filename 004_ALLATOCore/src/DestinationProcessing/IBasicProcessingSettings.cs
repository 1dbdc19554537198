/*
 * Gathers the color profile, TIFF compression, resolution, scale, auto-open and file type settings
 * into one interface, and adds TIFF bit depth, JPEG quality, a JPEG size target in bytes, and
 * whether adjustments are included.
 */
using System.ComponentModel;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.DestinationProcessing
{
	public interface IBasicProcessingSettings : IColorProfileProcessingSettings, INotifyPropertyChanged, ITiffCompressionProcessingSettings,
												IResolutionProcessingSettings, IScaleProcessingSettings, IAutoOpenProcessingSettings, IFileTypeProcessSettings
	{
		int TiffBits { get; set; }

		int JpegQuality { get; set; }

		int JpegFileSizeTargetInBytes { get; set; }

		ExportOriginalAdjustments IncludeAdjustments { get; set; }
	}
}
