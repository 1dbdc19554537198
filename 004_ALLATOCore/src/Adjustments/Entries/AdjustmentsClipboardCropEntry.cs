/*
 * Copies a crop rectangle together with the source canvas size, image dimensions and out-of-image
 * flag, so the crop can be refitted to a target of a different size or orientation. When a
 * geometry transformer is available, both copy paths move the crop's center from raw into canvas
 * coordinates and keep its size. TransferCrop then rescales the crop against the target and
 * converts the center back to raw coordinates. Paste always writes the transferred crop, while the
 * style-layer paste writes it only when the stored crop differs from the default struct.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using ALLATO.ImageCoreWrapper.CoordinateSystem;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries;

using ALLATO.Common.ImageCore;

using ImgCore;

using ModelEntities;

public class AdjustmentsClipboardCropEntry : AdjustmentsClipboardEntry {
  private CropRectangle m_crop;
  private SizeF m_canvasSize;
  private SizeF m_imageDimensions;
  private bool m_allowCropOutsideOfImage;

  public AdjustmentsClipboardCropEntry()
    : base("CropRawUnconstrained") {
  }

  public override IEnumerable<string> AffectedProperties {
    get { return new[] { "CropRawUnconstrained" }; }
  }

  public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
    // The found/absent result is ignored here. IsDefaultValue comes from comparing with the
    // variant's default crop, and it is false when no variant is given.
    DefaultCopy(argPs, "CropRawUnconstrained", out m_crop);

    IsDefaultValue = IsDefaultCrop(argV, m_crop);

    VariantGeometryTransformer? geometryTransformer = null;
    if (argV is not null) {
      geometryTransformer = VariantGeometryTransformer.FromVariant(argV);
    }

    // An empty crop is stored without center conversion.
    if (!m_crop.IsEmpty && geometryTransformer != null) {
      m_crop = ConvertCropCenterToCanvasCoordinate(geometryTransformer, m_crop);
    }

    if (argV is not null && geometryTransformer is not null) {
      m_canvasSize = geometryTransformer.CanvasSize;
      m_imageDimensions = argV.ImageDimensions;
      m_allowCropOutsideOfImage = argV.AllowCropOutsideOfImage;
    }
    else {
      // With no variant or transformer, the canvas size, image dimensions and flag are read from
      // the property set instead.
      argPs.TryGetValue("CanvasSize", out m_canvasSize);
      argPs.TryGetValue("ImageDimensions", out m_imageDimensions);
      argPs.TryGetValue("AllowCropOutsideOfImage", out m_allowCropOutsideOfImage);
    }
  }

  public override void Copy(ICoreVariant argV) {
    m_crop = argV.CropRawUnconstrained;

    IsDefaultValue = IsDefaultCrop(argV, m_crop);

    var geometryTransformer = VariantGeometryTransformer.FromVariant(argV);

    if (!m_crop.IsEmpty) {
      m_crop = ConvertCropCenterToCanvasCoordinate(geometryTransformer, m_crop);
    }

    m_canvasSize = geometryTransformer.CanvasSize;
    m_imageDimensions = argV.ImageDimensions;
    m_allowCropOutsideOfImage = argV.AllowCropOutsideOfImage;
  }

  public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
    argTargetLayer.SetValue("CropRawUnconstrained", m_crop);
    // Empty sizes are not written. TransferCrop returns the crop unchanged, still in the stored
    // coordinates, whenever either source size is empty.
    if (m_canvasSize != SizeF.Empty) {
      argTargetLayer.SetValue("CanvasSize", m_canvasSize);
    }

    if (m_imageDimensions != SizeF.Empty) {
      argTargetLayer.SetValue("ImageDimensions", m_imageDimensions);
    }
  }

  public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
    if (m_crop != default(CropRectangle)) {
      argTargetLayer.SetValue<CropRectangle>("CropRawUnconstrained", TransferCrop(argReadOnlyVariant));
    }
  }

  public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
    argV.CropRawUnconstrained = TransferCrop(argV);
  }

  private CropRectangle TransferCrop(ICoreVariant argV) {
    if (m_canvasSize == SizeF.Empty || m_imageDimensions == SizeF.Empty) {
      return m_crop;
    }

    var geometryTransformer = VariantGeometryTransformer.FromVariant(argV);
    CropRectangle srcCrop = m_crop;
    SizeF srcCanvasSize = m_canvasSize;
    SizeF dstCanvasSize = geometryTransformer.CanvasSize;

    // Height greater than width marks a portrait canvas. When source and target differ, the crop
    // is turned by 90 degrees and the source canvas size is swapped, so the ratios below line up
    // with the target.
    bool haveSourceLayerSwappedDimensions = srcCanvasSize.Height > srcCanvasSize.Width;
    bool haveTargetLayerSwappedDimensions = dstCanvasSize.Height > dstCanvasSize.Width;
    if (haveSourceLayerSwappedDimensions != haveTargetLayerSwappedDimensions) {
      srcCrop = RotateCropInCanvas90Degrees(srcCrop, srcCanvasSize, haveSourceLayerSwappedDimensions);
      srcCanvasSize = new SizeF(srcCanvasSize.Height, srcCanvasSize.Width);
    }

    float srcImageArea = m_imageDimensions.Width * m_imageDimensions.Height;

    // scale it back to 100%:
    float ratioX = srcCrop.CenterX / srcCanvasSize.Width;
    float ratioY = srcCrop.CenterY / srcCanvasSize.Height;

    // Target crop center X and Y:
    SizeF dstImageDimensions = argV.ImageDimensions;
    // The crop size scales by the square root of the image-area ratio, which keeps its share of
    // the image area, while the center keeps its relative canvas position. Example: a source
    // canvas of 6000x4000 holds a crop with center (3000,2000) and size 3000x2000, and the image
    // is 6000x4000. The target canvas is 4000x6000 and the target image is 3000x2000. The
    // orientations differ, so the crop becomes center (2000,3000) with size 2000x3000. Both ratios
    // are 0.5 and sqrt(6M/24M) is 0.5, giving center (2000,3000) and size 1000x1500.
    float dstSizeToImageSizeRatio = (float)Math.Sqrt(dstImageDimensions.Width * dstImageDimensions.Height / srcImageArea);
    var resizedSourceCropSize = new SizeF(dstSizeToImageSizeRatio * srcCrop.Width, dstSizeToImageSizeRatio * srcCrop.Height);
    var dstCropCenter = new PointF(dstCanvasSize.Width * ratioX, dstCanvasSize.Height * ratioY);
    var dstCrop = new CropRectangle(dstCropCenter, resizedSourceCropSize);
    // When crops may not leave the image, the size is clamped using the target's geometry settings
    // before the center goes back to raw coordinates.
    if (!m_allowCropOutsideOfImage) {
      dstCrop = ImageCore.LimitCropSize(geometryTransformer.GeometryProcessSettings, dstCrop);
    }

    return ConvertCropCenterToRawCoordinate(geometryTransformer, dstCrop);
  }

  private static CropRectangle RotateCropInCanvas90Degrees(CropRectangle argCrop, SizeF argSrcCanvasSize, bool argRotateClockwise) {
    // With the flag set, new X is the canvas height minus center Y and new Y is center X.
    // Otherwise new X is center Y and new Y is the canvas width minus center X. Width and height
    // swap in both cases.
    float dstCenterX = argRotateClockwise ? argSrcCanvasSize.Height - argCrop.CenterY : argCrop.CenterY;
    float dstCenterY = argRotateClockwise ? argCrop.CenterX : argSrcCanvasSize.Width - argCrop.CenterX;
    return new CropRectangle(new PointF(dstCenterX, dstCenterY), new SizeF(argCrop.Height, argCrop.Width));
  }

  private static CropRectangle ConvertCropCenterToCanvasCoordinate(ICoordinateTransformer argCoordinateTransformer, CropRectangle argCrop) {
    var transformedCropCenter = argCoordinateTransformer.RawToCanvas(new[] { argCrop.Center.ToRawCoordinate() })
                                                        .First()
                                                        .ToDrawingPointF();
    return new CropRectangle(transformedCropCenter, argCrop.Size);
  }

  private static CropRectangle ConvertCropCenterToRawCoordinate(ICoordinateTransformer argCoordinateTransformer, CropRectangle argCrop) {
    var transformedCropCenter = argCoordinateTransformer.CanvasToRaw(new[] { argCrop.Center.ToCanvasCoordinate() })
                                                        .First()
                                                        .ToDrawingPointF();
    return new CropRectangle(transformedCropCenter, argCrop.Size);
  }

  private static bool IsDefaultCrop(ICoreVariant? argVariant, CropRectangle argCrop) {
    if (argVariant is null) {
      return false;
    }

    CropRectangle defaultCrop = argVariant.Settings.GetDefaultValue<CropRectangle>("CropRawUnconstrained");
    return argCrop.Equals(defaultCrop);
  }
}
