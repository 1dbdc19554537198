/*
 * Controls the capture resolution ruler: its visibility, its position from two points, its length
 * and resolution values and their units, a too-big resolution flag, and a reset. It raises
 * property change events, and the position, length and resolution setters return a bool.
 */
using System.ComponentModel;
using System.Windows;
using ALLATO.Core.CaptureResolutionRuler;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Components.CaptureResolutionRuler
{
	public interface IRulerController
	{
		event PropertyChangedEventHandler PropertyChanged;

		bool IsVisible { get; set; }

		[NotNull]
		IRulerData Data { get; }

		bool SetNewPosition(Point argStartPoint, Point argEndPoint);

		bool SetLength(double argValue);

		bool SetResolution(double argValue);

		void SetLengthUnit(LengthUnit argValue);

		void SetResolutionUnit(LengthUnit argValue);

		bool IsResolutionTooBig { get; }

		void Reset();
	}
}
