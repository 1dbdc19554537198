/*
 * Holds the adjustment settings for output: crop export method, and sharpening amount, radius,
 * threshold, viewing distance with its unit, and control mode. All of them are read-write and
 * raise change notifications.
 */
using System.ComponentModel;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.DestinationProcessing
{
	public interface IAdjustmentsProcessingSettings : INotifyPropertyChanged
	{
		CropExportMethod CropExportMethod { get; set; }

		float SharpeningOutputAmount { get; set; }

		float SharpeningOutputRadius { get; set; }

		float SharpeningOutputThreshold { get; set; }

		float SharpeningOutputViewingDistance { get; set; }

		SharpeningOutputViewingDistanceUnit SharpeningOutputViewingDistanceUnit { get; set; }

		SharpeningOutputControl SharpeningOutputControl { get; set; }
	}
}
