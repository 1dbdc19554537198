/*
 * Joins the general and WPF coordinate transforms, and adds the canvas size and a crop rectangle
 * constrained to the canvas.
 */
using System.Drawing;
using GARTARO.ModelCoreWrapper;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core
{
	public interface IGeometryTransformer : ICoordinateTransformer, ICoordinateTransformerWpf
	{
		SizeF CanvasSize { get; }

		CropRectangle CropCanvasConstrained { get; }
	}
}
