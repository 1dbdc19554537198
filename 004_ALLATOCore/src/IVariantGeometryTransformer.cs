/*
 * Extends the geometry transformer with WinForms coordinates and a crop rectangle constrained in
 * raw coordinates.
 */
using GARTARO.ModelCoreWrapper;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core
{
	public interface IVariantGeometryTransformer : IGeometryTransformer, ICoordinateTransformer, ICoordinateTransformerWpf, ICoordinateTransformerWinforms
	{
		CropRectangle CropRawConstrained { get; }
	}
}
