/*
 * LCC action that runs the base application and then copies the dust removal, color cast and light
 * falloff switches from a source variant onto a destination variant. Each switch is enabled only
 * where the destination reports that feature as valid. The falloff amount comes from the
 * application setting when that setting is enabled, and from the source otherwise.
 */
using GARTARO.ModelCoreWrapper;
namespace ALLATO.Core.UndoSupport
{

    public class SetLccActionFromImage : SetLccAction
    {
        private readonly ICoreVariant m_destinationVariant;
        private readonly ICoreVariant m_sourceVariant;
        private readonly bool m_appSettingsLCCApplyLightFalloffEnabled;
        private readonly float m_appSettingsLCCApplyLightFalloffValue;

        public SetLccActionFromImage(McLCCProfile argSideCar, ICoreVariant argDestinationVariant
                                     , ICoreVariant argSourceVariant, bool argAlsoEnableLensColorCastProperty, bool argPostAndPreProcess
                                     , bool argAppSettingsLCCApplyLightFalloffEnabled, float argAppSettingsLCCApplyLightFalloffValue)
            : base(argSideCar, argDestinationVariant, argDestinationVariant, argAlsoEnableLensColorCastProperty, argPostAndPreProcess)
        {
            m_sourceVariant = argSourceVariant;
            m_destinationVariant = argDestinationVariant;
            m_appSettingsLCCApplyLightFalloffEnabled = argAppSettingsLCCApplyLightFalloffEnabled;
            m_appSettingsLCCApplyLightFalloffValue = argAppSettingsLCCApplyLightFalloffValue;
        }

        protected override void ActualApplication()
        {
            // The base application runs first, so the flags set below override whatever it left on
            // the destination.
            base.ActualApplication();

            // A source flag carries over only if the feature is valid on the destination. For
            // example, a source that is enabled with a destination that is invalid gives false.
            m_destinationVariant.LensLccDustRemovalEnabled = m_destinationVariant.LensLccDustRemovalValid && m_sourceVariant.LensLccDustRemovalEnabled;
            m_destinationVariant.LensColorCast = m_destinationVariant.LensColorCastValid && m_sourceVariant.LensColorCast;
            if (m_appSettingsLCCApplyLightFalloffEnabled)
            {
                m_destinationVariant.LensLccLightFalloff = m_appSettingsLCCApplyLightFalloffEnabled && m_destinationVariant.LensLccLightFalloffValid && m_sourceVariant.LensLccLightFalloff;
                // The amount comes from the app setting even when the falloff flag above ends up
                // false.
                m_destinationVariant.LensLccLightFalloffAmount = m_appSettingsLCCApplyLightFalloffValue;
            }
            else
            {
                m_destinationVariant.LensLccLightFalloff = m_destinationVariant.LensLccLightFalloffValid && m_sourceVariant.LensLccLightFalloff;
                m_destinationVariant.LensLccLightFalloffAmount = m_sourceVariant.LensLccLightFalloffAmount;
            }
        }
    }
}
