/*
 * Wraps a mask refinement as an undoable step tied to its owning image: Do refines with the stored
 * radius, and Undo reverts the mask to its original. Both steps do nothing while
 * IsDimensionChanged reports true.
 */
using System;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.Resources;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
    /// <summary>
    /// UndoableAction to wrap the <see cref="IRefineMaskOperation.RefineMask"/>
    /// operation so that it is applied only to the correct image and can be undone/redone if necessary. 
    /// </summary>
    internal class RefineMaskAction: GeometryAwareAction
    {
        private readonly IRefineMaskOperation m_operation;        

        private readonly float m_radius;

        /// <summary>
        /// When set, the first Do after construction only clears m_isFirstTime and returns, so the
        /// initial Do does not refine but every later Do (a redo) does.
        /// </summary>
        private readonly bool m_ignoreFirstTime;
        private bool m_isFirstTime = true;

        public RefineMaskAction(
            [NotNull]
            ICoreImage argOwningImage,
            [NotNull]
            IRefineMaskOperation argOperation,
            float argRadius,
            bool argIgnoreFirstTime)
            : base(argOwningImage)
        {
            m_operation = argOperation;
            m_radius = argRadius;
            m_ignoreFirstTime = argIgnoreFirstTime;
        }

        public override void Do()
        {
            if (m_ignoreFirstTime && m_isFirstTime)
            {
                m_isFirstTime = false;
                return;
            }
            if (IsDimensionChanged())
            {
                return;
            }
            m_operation.RefineMask(m_radius);
        }

        public override void Undo()
        {
            // Undo never resets m_isFirstTime, so once the first Do has passed, a redo after an
            // undo always refines.
            if (IsDimensionChanged())
            {
                return;
            }
            m_operation.RevertMaskToOriginal();
        }        

        public override String Name
            => I18N.REFINE_MASK; 
    }
}
