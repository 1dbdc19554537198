/*
 * Holds eleven independent on/off flags for automatic image adjustments, with factories for a
 * default preset and an all-off preset, a copy constructor and a check for whether any flag is on.
 * The class enforces no rule between flags, so several keystone options can be on together.
 */
#pragma warning disable MA0048
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core;

public class AutoAdjustParameters
{
    public bool AutoWhiteBalance { get; set; }

    public bool AutoLevels { get; set; }

    public bool AutoHDR { get; set; }

    public bool AutoExposure { get; set; }

    public bool AutoKeystoneUsingCameraData { get; set; }

    public bool AutoKeystoneVertical { get; set; }

    public bool AutoKeystoneHorizontal { get; set; }

    public bool AutoKeystoneBoth { get; set; }

    public bool AutoRotation { get; set; }

    public bool AutoDustRemoval { get; set; }

    public bool AutoBrightnessContrast { get; set; }

    /// <summary>
    /// Every flag starts false because that is the default for bool, which gives the same state as
    /// NewAllFalse.
    /// </summary>
    public AutoAdjustParameters()
    {
    }

    /// <summary>
    /// Copies all eleven flags one by one; because they are plain bools, later changes to either
    /// object do not affect the other.
    /// </summary>
    public AutoAdjustParameters([NotNull] AutoAdjustParameters argOther)
    {
        AutoWhiteBalance = argOther.AutoWhiteBalance;
        AutoHDR = argOther.AutoHDR;
        AutoKeystoneUsingCameraData = argOther.AutoKeystoneUsingCameraData;
        AutoKeystoneVertical = argOther.AutoKeystoneVertical;
        AutoKeystoneHorizontal = argOther.AutoKeystoneHorizontal;
        AutoKeystoneBoth = argOther.AutoKeystoneBoth;
        AutoExposure = argOther.AutoExposure;
        AutoLevels = argOther.AutoLevels;
        AutoRotation = argOther.AutoRotation;
        AutoBrightnessContrast = argOther.AutoBrightnessContrast;
        AutoDustRemoval = argOther.AutoDustRemoval;
    }

    [NotNull]
    public static AutoAdjustParameters NewDefault()
    {
        // Only AutoExposure, AutoHDR and AutoLevels are on in this preset; the other eight flags
        // are off.
        return new AutoAdjustParameters
               {
                   AutoExposure = true,
                   AutoHDR = true,
                   AutoKeystoneUsingCameraData = false,
                   AutoKeystoneVertical = false,
                   AutoKeystoneHorizontal = false,
                   AutoKeystoneBoth = false,
                   AutoLevels = true,
                   AutoRotation = false,
                   AutoWhiteBalance = false,
                   AutoBrightnessContrast = false,
                   AutoDustRemoval = false
               };
    }

    [NotNull]
    public static AutoAdjustParameters NewAllFalse()
    {
        return new AutoAdjustParameters
               {
                   AutoExposure = false,
                   AutoHDR = false,
                   AutoKeystoneUsingCameraData = false,
                   AutoKeystoneVertical = false,
                   AutoKeystoneHorizontal = false,
                   AutoKeystoneBoth = false,
                   AutoLevels = false,
                   AutoRotation = false,
                   AutoWhiteBalance = false,
                   AutoBrightnessContrast = false,
                   AutoDustRemoval = false,
               };
    }

    /// <summary>
    /// Returns true if at least one of the eleven flags is set; for example, NewDefault gives true
    /// and NewAllFalse gives false.
    /// </summary>
    public bool IsAnyAutoAdjustOptionEnabled()
    {
        return AutoHDR ||
               AutoRotation ||
               AutoWhiteBalance ||
               AutoKeystoneUsingCameraData ||
               AutoKeystoneVertical ||
               AutoKeystoneHorizontal ||
               AutoKeystoneBoth ||
               AutoBrightnessContrast ||
               AutoExposure ||
               AutoLevels ||
               AutoDustRemoval;
    }
}
