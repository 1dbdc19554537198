/*
 * Settings for a thumbnail zoom slider: size bounds, slider range and increment, button zoom
 * ratio, label visibility and tooltip.
 */
namespace ALLATO.Core.Slipstream.Interfaces
{
	public interface IThumbnailBrowserZoomSlider
	{
		int MinimumThumbnailSize { get; set; }

		int MaximumThumbnailSize { get; set; }

		int ZoomCommandIncreaseRatioButton { get; set; }

		float SliderMinimum { get; set; }

		float SliderMaximum { get; set; }

		float IncrementValue { get; set; }

		bool ShowSliderValueLabel { get; set; }

		string ZoomTextToolTip { get; set; }
	}
}
