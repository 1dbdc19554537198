namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using GARTARO.ModelCoreWrapper;
  using System.Collections.Generic;

  #endregion

  /// <summary>
  /// Settings for a batch crop edit. The location shift and size values are read in the selected
  /// scaling unit, and the Must flags gate whether location or size is changed at all.
  /// </summary>
  public interface IModifyCropSettings
  {
    /// <summary>
    /// Gets or sets the current crop position selection.
    /// </summary>
    CropPositionEnum SelectedCropPosition { get; set; }

    /// <summary>
    /// Gets the current scaling unit selection.
    /// </summary>
    KeyValuePair<ScalingUnit, string> SelectedScalingUnit { get; }

    /// <summary>
    /// Gets or sets the width value for crop location modification.
    /// </summary>
    double LocationXShiftValue { get; set; }

    /// <summary>
    ///  Gets or sets the height value for crop location modification.
    /// </summary>
    double LocationYShiftValue { get; set; }

    /// <summary>
    /// Gets or sets the Width value for crop size modification.
    /// </summary>
    double ModifySizeWidthValue { get; set; }

    /// <summary>
    /// Gets or sets the height value for crop size modification.
    /// </summary>
    double ModifySizeHeightValue { get; set; }

    /// <summary>
    /// Gets a value indicating whether MustModifyCropLocation.
    /// </summary>
    bool MustModifyCropLocation { get; }

    /// <summary>
    /// Gets a value indicating whether MustModifyCropSize.
    /// </summary>
    bool MustModifyCropSize { get; }
  }
}
