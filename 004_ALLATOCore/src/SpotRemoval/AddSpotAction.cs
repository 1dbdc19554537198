/*
 * Undo entry for adding a spot. Do adds the stored spot to its list through AddSpotNoUndo, and
 * Undo removes that same object through RemoveSpotNoUndo. A redo re-adds the identical instance.
 * Both steps do nothing when the list or spot is null. Any exception is logged at error level
 * under the UndoRedo tag instead of being thrown, so the undo stack carries on.
 */
using System;
using ALLATO.Framework;
using I18N = ALLATO.Core.Resources.I18N;

namespace ALLATO.Core.SpotRemoval
{
    internal class AddSpotAction : UndoableAction
    {
        private SpotRemovalList mList;
        private SpotRemovalList.Spot mSpot;

        public AddSpotAction(SpotRemovalList list, SpotRemovalList.Spot spot)
        {
            this.mList = list;
            this.mSpot = spot;
        }

        /// <summary>
        /// Also serves as redo, acting on the same spot object each time.
        /// </summary>
        public override void Do()
        {
            try
            {
                if (this.mList != null && this.mSpot != null)
                {
                    this.mList.AddSpotNoUndo(this.mSpot);
                }
            }
            catch (Exception e)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.UndoRedo, "Can't do AddSpotAction: " + e.ToString());
            }
        }

        public override void Undo()
        {
            try
            {
                if (this.mList != null && this.mSpot != null)
                {
                    this.mList.RemoveSpotNoUndo(this.mSpot);
                }
            }
            catch (Exception e)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.UndoRedo, "Can't undo AddSpotAction: " + e.ToString());
            }
        }

        public override string Name
        {
            get { return I18N.ADD_SPOT; }
        }
    }
}
