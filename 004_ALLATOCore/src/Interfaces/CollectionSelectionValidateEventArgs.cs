/*
 * Event data carrying one settable primary selected collection and an initially empty additional
 * list that callers fill in place, with Handled inherited from HandledEventArgs.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ALLATO.Core.Interfaces
{
    public class CollectionSelectionValidateEventArgs : HandledEventArgs
    {
        internal CollectionSelectionValidateEventArgs() : base()
        {
            AdditionalSelectedCollections = new List<ISelectedCollection>();
        }

        public ISelectedCollection PrimarySelectedCollection { get; set; }
        public List<ISelectedCollection> AdditionalSelectedCollections { get; private set; }
    }
}
