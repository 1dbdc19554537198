
/*
 * Undo entry for moving or resizing a spot, applying a new radius and position through
 * SetBoundsNoUndo.
 */
using I18N = ALLATO.Core.Resources.I18N;

namespace ALLATO.Core.SpotRemoval
{
    internal class SetSpotBoundsAction : UndoableAction
    {
        private SpotRemovalList.Spot mSpot;
        private float oldRadius;
        private float newRadius;
        private ImgCore.IC_POINTF oldPosition;
        private ImgCore.IC_POINTF newPosition;

        public SetSpotBoundsAction(SpotRemovalList.Spot spot, float radius, ImgCore.IC_POINTF position)
        {
            this.mSpot = spot;
            this.newRadius = radius;
            this.newPosition = position;
        }

        /// <summary>
        /// The old bounds are read when Do runs, not at construction, so each redo first captures
        /// the spot's current bounds.
        /// </summary>
        public override void Do()
        {
            if (mSpot != null)
            {
                oldRadius = this.mSpot.Radius;
                oldPosition = this.mSpot.Position;
                this.mSpot.SetBoundsNoUndo(newRadius, newPosition);
            }
        }

        /// <summary>
        /// Relies on Do having run first, since only Do records the old radius and position.
        /// </summary>
        public override void Undo()
        {
            if (mSpot != null)
            {
                this.mSpot.SetBoundsNoUndo(oldRadius, oldPosition);
            }
        }

        public override string Name
        {
            get { return I18N.MOVE_RESIZE_SPOT; }
        }
    }
}
