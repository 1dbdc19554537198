/*
 * Declares one internal contract that fills an IC_ProcessSettings passed by reference from an
 * image and a non-null read-only variant property set, with a flag for preparing update-API
 * settings.
 */
#region Using Directives



using ImgCore;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

#endregion

namespace ALLATO.Core.LocalAdjustments
{
    internal interface IImagCoreLocalAdjustmentsLayerCollection
    {
        void FillProcessSettings(ref IC_ProcessSettings argIcSettings, ICoreImage argImg, [NotNull] IReadOnlyPropertySet argVariantProperties, bool argPreparingSettingsForUpdateApi);
    }
}
