
/*
 * Undo entry for changing a spot's removal type through SetTypeNoUndo.
 */
using I18N = ALLATO.Core.Resources.I18N;

namespace ALLATO.Core.SpotRemoval
{
    internal class SetSpotTypeAction : UndoableAction
    {
        private SpotRemovalList.Spot mSpot;
        private ImgCore.IC_SpotRemovalType newType;
        private ImgCore.IC_SpotRemovalType oldType;

        public SetSpotTypeAction(SpotRemovalList.Spot spot, ImgCore.IC_SpotRemovalType type)
        {
            this.mSpot = spot;
            this.newType = type;
        }

        public override void Do()
        {
            if (mSpot != null)
            {
                // The old type is read when Do runs, not at construction, so each redo captures
                // the type in force at that moment.
                oldType = mSpot.Type;
                this.mSpot.SetTypeNoUndo(newType);
            }
        }

        /// <summary>
        /// Relies on Do having run first, since only Do records the old type.
        /// </summary>
        public override void Undo()
        {
            if (mSpot != null)
            {
                this.mSpot.SetTypeNoUndo(oldType);
            }
        }

        public override string Name
        {
            get { return I18N.CHANGE_SPOT_TYPE; }
        }
    }
}
