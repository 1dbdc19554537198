/*
 * Bundles four caller-supplied delegates that give defaults for creating a variant: the processing
 * engine, a lens-correction switch, crop aspect ratios and a hook that overrides variant defaults
 * on a property set. Each accessor invokes its delegate again on every call, so results are not
 * cached and reflect whatever state the delegate reads at that moment.
 */
using System;
using System.Collections.Generic;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Document;

public class CreateVariantParameters
{
    [NotNull]
    private readonly Func<CoProcessingEngine> m_getDefaultProcessingEngine;

    [NotNull]
    private readonly Func<bool> m_disableDefaultLensCorrection;

    [NotNull]
    private readonly Func<Dictionary<string, float>> m_cropAspectRatios;

    [NotNull]
    private readonly Action<ICoreVariant, IPropertySet> m_overrideVariantDefaults;

    /// <summary>
    /// The delegates are stored without checks, so a null one fails only when its accessor is first
    /// called.
    /// </summary>
    public CreateVariantParameters(
        [NotNull] Func<CoProcessingEngine> argGetDefaultProcessingEnging,
        [NotNull] Func<bool> argDisableDefaultLensCorrection,
        [NotNull] Action<ICoreVariant, IPropertySet> argOverrideVariantDefaults,
        Func<Dictionary<string, float>> argCropAspectRatios
    )
    {
        m_getDefaultProcessingEngine = argGetDefaultProcessingEnging;
        m_disableDefaultLensCorrection = argDisableDefaultLensCorrection;
        m_overrideVariantDefaults = argOverrideVariantDefaults;
        m_cropAspectRatios = argCropAspectRatios;
    }

    public CoProcessingEngine GetDefaultProcessingEngineToUse()
    {
        return m_getDefaultProcessingEngine();
    }

    public bool DisableDefaultLensCorrection()
    {
        return m_disableDefaultLensCorrection();
    }

    public Dictionary<string, float> CropAspectRatios()
    {
        return m_cropAspectRatios();
    }

    /// <summary>
    /// Both arguments go unchanged to the stored action, which applies any overrides to the target
    /// layer itself.
    /// </summary>
    public void OverrideVariantDefaults(ICoreVariant argVariant, IPropertySet argTargetLayer)
    {
        m_overrideVariantDefaults(argVariant, argTargetLayer);
    }
}
