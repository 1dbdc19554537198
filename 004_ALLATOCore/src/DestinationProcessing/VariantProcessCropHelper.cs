/*
 * Picks the crop rectangle, in canvas coordinates, to use for export. Export methods that ignore
 * the active crop get the full image extent: the crop is reset on a copy of the process settings,
 * and only its raw center is mapped to canvas coordinates. Any other method uses the geometry's
 * constrained canvas crop.
 */
using GARTARO.ModelCoreWrapper;
using ALLATO.Common.ImageCore;
using ImgCore;
using System.Drawing;
using System.Linq;

namespace ALLATO.Core.DestinationProcessing
{
    public static class VariantProcessCropHelper
    {
        public static bool DoIgnoreActiveCrop(CropExportMethod argCropExportMethod)
        {
            return argCropExportMethod == CropExportMethod.WholeImage || argCropExportMethod == CropExportMethod.FillCanvas;
        }

        public static CropRectangle GetCrop(IC_ProcessSettings argSettings, CropExportMethod argCropExportMethod, IVariantGeometryTransformer argVariantGeometry)
        {
            if (DoIgnoreActiveCrop(argCropExportMethod))
            {
                // Maps one point through the array overload of Raw2Canvas and takes its single
                // result.
                var convertCenter = new System.Func<PointF, PointF>(p => argVariantGeometry.Raw2Canvas(new PointF[] { new PointF(p.X, p.Y) }).Single());
                return GetFullCrop(ref argSettings, convertCenter);
            }
            else
            {
                return argVariantGeometry.CropCanvasConstrained;
            }
        }

        public static Size GetFullCropSizeRound(ICoreVariant argVariant, IC_ProcessSettings argProcessSettings)
        {
            VariantGeometryTransformer variantGeometry = VariantGeometryTransformer.FromVariant(argVariant);
            // Rounds the full, uncropped rectangle to an integer size.
            return ScaleCalc.CropFToSizeRound(GetFullCrop(argProcessSettings, variantGeometry));
        }

        public static CropRectangle GetFullCrop(IC_ProcessSettings argIcSettings, IVariantGeometryTransformer argVariantGeometry)
        {
            var convertCenter = new System.Func<PointF, PointF>(p => argVariantGeometry.Raw2Canvas(new PointF[] { new PointF(p.X, p.Y) }).Single());
            return GetFullCrop(ref argIcSettings, convertCenter);
        }

        private static CropRectangle GetFullCrop(ref IC_ProcessSettings argIcSettings, System.Func<PointF, PointF> argRaw2Canvas)
        {
            // The crop is reset on this copy, not on argIcSettings directly.
            IC_ProcessSettings clone = argIcSettings;

            ImgCoreDll.IC_ResetCrop(ref clone);
            // Only the center is converted to canvas space; the width and height are used exactly
            // as the reset settings give them.
            var c = argRaw2Canvas(new PointF(clone.cropCenterX, clone.cropCenterY));

            return new CropRectangle(c.X, c.Y, clone.cropWidth, clone.cropHeight);
        }
    }
}
