/*
 * Converts points and crop rectangles between raw-image and canvas coordinates according to one
 * geometry-settings object. The static factories build that settings object from ready geometry
 * settings, from core process settings, or from a variant's process settings. Every conversion
 * method and derived property passes the same settings to ImageCore. The canvas size and the
 * canvas-space crop are computed on first access and then cached.
 */
using System;
using System.Drawing;
using System.Windows;
using ImgCore;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.ImageCore;
using GARTARO.ModelCoreWrapper;
using CropRectangle = ALLATO.Common.ImageCore.CropRectangle;
using Point = System.Windows.Point;

namespace ALLATO.Core;

public class VariantGeometryTransformer : IVariantGeometryTransformer
{
    public static VariantGeometryTransformer FromGeometrySettings(GeometryProcessSettings argGeometryProcessSettings)
    {
        return new VariantGeometryTransformer(argGeometryProcessSettings);
    }

    public static VariantGeometryTransformer FromProcessSettings(ref IC_ProcessSettings argProcessSettings)
    {
        return new VariantGeometryTransformer(new GeometryProcessSettings(ref argProcessSettings));
    }

    /// <summary>
    /// A null variant, a null CoreImage or a corrupt image each make the `== false` test fail, so
    /// default process settings are used instead of throwing.
    /// </summary>
    public static VariantGeometryTransformer FromVariant(ICoreVariant argVariant)
    {
        var processSettings = argVariant?.CoreImage?.IsCorrupt == false
            ? argVariant.GetProcessSettingsNoLocalAdjLayers(true).Get()
            : ImageCoreProcessor.GetDefaultProcessSettings();

        return FromProcessSettings(ref processSettings);
    }

    /// <summary>
    /// Both Lazy fields run their ImageCore call at most once, so later changes inside the settings
    /// object are not reflected here.
    /// </summary>
    private readonly Lazy<SizeF> m_canvasSize;
    private readonly Lazy<CropRectangle> m_cropCanvasConstrained;

    private VariantGeometryTransformer(GeometryProcessSettings argGeometryProcessSettings)
    {
        GeometryProcessSettings = argGeometryProcessSettings;
        m_canvasSize = new Lazy<SizeF>(() => ImageCore.GetCanvasSize(GeometryProcessSettings));
        // Only the crop center is mapped to the canvas, taken as element 0 of the one-point
        // result. The raw crop size is copied unchanged. Because this reads the virtual
        // CropRawConstrained, an override of that property also changes this result.
        m_cropCanvasConstrained = new Lazy<CropRectangle>(() => new CropRectangle(
            ImageCore.Raw2Canvas(GeometryProcessSettings, CropRawConstrained.Center)[0],
            CropRawConstrained.Size));
    }

    public virtual SizeF CanvasSize => m_canvasSize.Value;

    public virtual CropRectangle CropRawConstrained => GeometryProcessSettings.CropRawConstrained;

    public virtual CropRectangle CropCanvasConstrained => m_cropCanvasConstrained.Value;

    public float CropScale => GeometryProcessSettings.CropScale;

    public GeometryProcessSettings GeometryProcessSettings { get; }

    /// <summary>
    /// Each conversion overload forwards its whole params array to ImageCore with the shared
    /// settings and returns ImageCore's array.
    /// </summary>
    public virtual PointF[] Raw2Canvas(params PointF[] argRaw)
    {
        return ImageCore.Raw2Canvas(GeometryProcessSettings, argRaw);
    }

    public virtual Point[] Raw2Canvas(params Point[] argRaw)
    {
        return ImageCore.Raw2Canvas(GeometryProcessSettings, argRaw);
    }

    public virtual CanvasCoordinate[] RawToCanvas(params RawCoordinate[] argRaw)
    {
        return ImageCore.Raw2Canvas(GeometryProcessSettings, argRaw);
    }

    public virtual PointF[] Canvas2Raw(params PointF[] argCanvas)
    {
        return ImageCore.Canvas2Raw(GeometryProcessSettings, argCanvas);
    }

    public virtual Point[] Canvas2Raw(params Point[] argCanvas)
    {
        return ImageCore.Canvas2Raw(GeometryProcessSettings, argCanvas);
    }

    public virtual RawCoordinate[] CanvasToRaw(params CanvasCoordinate[] argCanvas)
    {
        return ImageCore.Canvas2Raw(GeometryProcessSettings, argCanvas);
    }
}
