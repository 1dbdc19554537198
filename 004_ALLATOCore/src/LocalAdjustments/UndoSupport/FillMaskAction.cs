using System;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Local Adjustments mask selection using the Fill Mask or Delete Mask
	/// button.  Pressing the fill mask button makes the mask cover the entire
	/// image and the delete button removes it.  This undoable action reverses
	/// the effect of clicking either button.
	/// </summary>
    internal class FillMaskAction : UndoableAction
    {
        readonly ICoreImage mOwningImage;
        readonly CoreLocalAdjustmentsLayer mLayer;

        /// <summary>
        /// No mask state is copied here. Both Do and Undo act on whatever the layer holds at the
        /// moment they run.
        /// </summary>
        public FillMaskAction( ICoreImage owningImage, CoreLocalAdjustmentsLayer layer)
        {
            this.mOwningImage = owningImage;
            this.mLayer = layer;
        }

        public override void Do()
        {
			mLayer.FillNoUndo(mOwningImage);
        }

        public override void Undo()
        {
			mLayer.FillNoUndo(mOwningImage);
        }

        public override string Name
        {
            get
            {
                string result = I18N.FILL_MASK;

                return result;
            }
        }
    }
}
