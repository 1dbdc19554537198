/*
 * Event data for a change in which collections are selected: the primary one, the side selection,
 * and those just removed from the selection. A null sequence becomes an empty array, and a
 * non-null one is copied with ToArray. Later changes to the caller's sequences therefore do not
 * show here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.Interfaces
{
    public class CollectionsSelectionChangedEventArgs : EventArgs
    {
        internal CollectionsSelectionChangedEventArgs(ISelectedCollection primarySelected,
            IEnumerable<ISelectedCollection> currentSideCollections,
            IEnumerable<ISelectedCollection> removedFromSelcetion)
        {
            CurrentPrimary = primarySelected;
            CurrentSideSelection = currentSideCollections == null
                ? new ISelectedCollection[0]
                : currentSideCollections.ToArray();
            RemovedFromSelection = removedFromSelcetion == null
                ? new ISelectedCollection[0]
                : removedFromSelcetion.ToArray();
        }

        public ISelectedCollection CurrentPrimary { get; private set; }

        public ISelectedCollection[] CurrentSideSelection { get; private set; }

        public ISelectedCollection[] RemovedFromSelection { get; private set; }
    }
}
