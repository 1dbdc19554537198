/*
 * Declares an image overlay that holds a loaded bitmap and its path, plus opacity, scaling,
 * horizontal and vertical offsets and a crop-following flag, each with its own reset method. It
 * declares a PropertyChanged event for observers. Geometry queries need a non-null transformer,
 * and GetOverlayRect returns a nullable rectangle, so callers must handle the case where it has
 * none.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using GARTARO.ResharperAnnotations;
using ALLATO.Common.ColorProfiles;

namespace ALLATO.Core.Overlay
{
	public interface IOverlayProvider
	{
		BitmapSource Bitmap { get; }

		bool Enabled { get; set; }

		bool FollowCrop { get; set; }

		float HorizontalOffset { get; set; }

		int Opacity { get; set; }

		string Path { get; }

		IEnumerable<string> RecentOverlays { get; }

		float Scaling { get; set; }

		float VerticalOffset { get; set; }

		event PropertyChangedEventHandler PropertyChanged;

		void Clear();

		BitmapSource GetColorConvertedBitmap(ProofingSettings argProofingSettings, string argMonitorProfilePath);

		Rect? GetOverlayRect([NotNull] IGeometryTransformer argTransformer);

		Rect GetRectTheOverlayIsRelativeTo([NotNull] IGeometryTransformer argTransformer);

		float GetScale(IGeometryTransformer argTransformer, bool argDeviceIndependent = false);

		/// <summary>
		/// Load reports its outcome as a bool, and argIsInitialize defaults to false.
		/// </summary>
		bool Load(string argPath, bool argIsInitialize = false);

		void Reset();

		void ResetHorizontalOffset();

		void ResetOpacity();

		void ResetScaling();

		void ResetVerticalOffset();
	}
}
