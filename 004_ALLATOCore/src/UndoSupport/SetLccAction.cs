using System.Linq;
using ALLATO.Core.Lens;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.UndoSupport
{
    /// <summary>
    /// Sets the LCC profile of a variant layer (a null or empty profile clears it) and refills the
    /// lens values that follow from it; undo puts back the layer's lens values as they were.
    /// </summary>
    public class SetLccAction : UndoableAction
    {
        protected readonly McLCCProfile m_sideCar;
        protected readonly ICoreVariant m_variant;
        protected readonly IPropertySet m_destinationLayer;
        private readonly bool m_alsoEnableLensColorCast;
        private IReadOnlyPropertySet m_undoValues;

        public SetLccAction(McLCCProfile argSideCar, ICoreVariant argVariant, IPropertySet argDestinationLayer, bool argAlsoEnableLensColorCastProperty, bool argIsSourceFile)
        {
            m_sideCar = argSideCar;
            m_variant = argVariant;
            m_destinationLayer = argDestinationLayer;
            m_alsoEnableLensColorCast = argAlsoEnableLensColorCastProperty;
        }

        public override void Do()
        {
            // Unset keys come back as PropertySet.NoValue, which unsets them again on undo.
            m_undoValues = m_destinationLayer.GetValues(AddVariantStyleAction.LensProperties.ToArray());
            ActualApplication();
        }

        protected virtual void ActualApplication()
        {
            LccManager.ApplyLCCToVariantNonUndoable(m_variant, m_destinationLayer, m_sideCar);
            if (m_alsoEnableLensColorCast && m_sideCar != null && !m_sideCar.Empty)
            {
                m_destinationLayer.SetValue("LensColorCast", true);
            }
        }

        public override void Undo()
        {
            m_destinationLayer.SetValues(m_undoValues);
        }
    }
}
