/*
 * Undo entry for removing a spot, the mirror of AddSpotAction. Do takes the stored spot out of its
 * list through RemoveSpotNoUndo, and Undo puts the same instance back through AddSpotNoUndo.
 * Nothing happens when the list or spot is null. Any exception is logged at error level under the
 * UndoRedo tag and not rethrown.
 */
using System;
using ALLATO.Framework;
using I18N = ALLATO.Core.Resources.I18N;

namespace ALLATO.Core.SpotRemoval
{
    internal class RemoveSpotAction : UndoableAction
    {
        private SpotRemovalList mList;
        private SpotRemovalList.Spot mSpot;

        public RemoveSpotAction(SpotRemovalList list, SpotRemovalList.Spot spot)
        {
            this.mList = list;
            this.mSpot = spot;
        }

        public override void Do()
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
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.UndoRedo, "Can't do RemoveSpotAction: " + e.ToString());
            }
        }

        /// <summary>
        /// Re-adds the very object that was removed, so anything holding that spot sees it return.
        /// </summary>
        public override void Undo()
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
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.UndoRedo, "Can't undo RemoveSpotAction: " + e.ToString());
            }
        }

        public override string Name
        {
            get { return I18N.REMOVE_SPOT; }
        }
    }
}
