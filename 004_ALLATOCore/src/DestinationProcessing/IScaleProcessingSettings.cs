using System.ComponentModel;
using System.Drawing;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.DestinationProcessing;

public interface IScaleProcessingSettings : INotifyPropertyChanged
{
    /// <summary>
    /// Several scale values coexist here. ScaleType and ScaleUnit decide how they are read, so copy
    /// all of them together.
    /// </summary>
    ScalingUnit ScaleUnit { get; set; }

    ScalingMethod ScaleType { get; set; }

    double ScaleFixed { get; set; }

    double ScaleLongEdge { get; set; }

    double ScaleShortEdge { get; set; }

    /// <summary>
    /// SizeF holds float components, unlike the double edge and fixed values.
    /// </summary>
    SizeF ScaleWidthByHeight { get; set; }


    bool NeverUpscale { get; set; }

    /// <summary>
    /// This returns the width defined by current scaling type pluss crop aspect ratio.
    /// The returned value is NEVER pixels. 
    /// It may be inches, mm, cm or percent of crop.
    /// </summary>
    double ScaleWidth { get; set; }

    /// <summary>
    /// This returns the height defined by the current scaling type plus crop aspect ratio.
    /// The returned value is NEVER pixels. 
    /// It may be inches, mm, cm or percent of crop.
    /// </summary>
    double ScaleHeight { get; set; }

    /// <summary>
    /// This returns the width and height defined by the current scaling type plus crop aspect ratio.
    /// The returned value in this case is NEVER pixels. 
    /// It may be inches, mm, cm or percent of crop.
    /// </summary>
    SizeF ScaleSize { get; set; }
}
